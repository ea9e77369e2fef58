using System.Collections.Generic;
using System;
using System.IO;


namespace zaldalin.solsavan.silverlight.MetadataParser
{
    /// <summary>
    ///     A class to work with file extensions. Creates Allowed and Forbidden lists. By default, each of these lists are empty.
    ///     If the Allowed list contains extensions then only the extensions in this lists are allowed.
    ///     Any extension can not be included in both lists, so you should always clean up oder empty a list before including extensions in the other.
    /// </summary>
    public static class FileExtensions
    {
        //
        // Summary:
        //     The List containing the allowed file extensions
        private static List<string> _allowed = new List<string>();

        //
        // Summary:
        //     The List containing the forbidden file extensions
        private static List<string> _forbidden = new List<string>();


        //
        // Summary:
        //     Gets or sets the supported file extensions. Only files with these extensions will be parsed.
        public static List<string> Allowed
        {
            get
            {
                return _allowed;
            }
            set
            {
                // Throws if any entry is in Forbidden, then replaces the whole list with the
                // normalized entries, those already present included. Duplicates inside the given
                // list itself are kept.
                PrepareAllowedList(value);
                _allowed = PrepareExtensions(value);
            }
        }

        //
        // Summary:
        //     Gets or sets the forbidden file extensions. Files with these extensions will not be parsed.
        public static List<string> Forbidden
        {
            get
            {
                return _forbidden;
            }
            set
            {
                // Same as the Allowed setter but checked against Allowed. Assigning an empty list
                // clears Forbidden, since nothing is left to conflict.
                PrepareForbiddenList(value);
                _forbidden = PrepareExtensions(value);
            }
        }


        //
        // Summary:
        //     Adds an file extension to the List of allowed file extensions.
        //
        // Parameters:
        //   ext:
        //     The file extension to add. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are added as "mp3".
        //
        // Exceptions:
        //   T:System.Exception:
        //     Gets thrown if the extension can not be added to the List of allowed extensions, because it is already added to the Forbidden list.
        public static void AddAllowed(string ext)
        {
            List<string> temp = new List<string>();
            temp.Add(ext);
            // PrepareAllowedList throws before anything is added, so a conflicting extension
            // leaves _allowed unchanged.
            _allowed.AddRange(PrepareAllowedList(temp));
        }

        //
        // Summary:
        //     Adds an file extension to the List of forbidden file extensions.
        //
        // Parameters:
        //   ext:
        //     The file extension to add. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are added as "mp3".
        //
        // Exceptions:
        //   T:System.Exception:
        //     Gets thrown if the extension can not be added to the List of forbidden extensions, because it is already added to the Allowed list.
        public static void AddForbidden(string ext)
        {
            List<string> temp = new List<string>();
            temp.Add(ext);
            _forbidden.AddRange(PrepareForbiddenList(temp));
        }

        //
        // Summary:
        //     Adds an List of file extensions to the List of allowed file extensions.
        //
        // Parameters:
        //   extensions:
        //     The List of file extension to add. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are added as "mp3".
        //
        // Exceptions:
        //   T:System.Exception:
        //     Gets thrown if the extension can not be added to the List of allowed extensions, because it is already added to the Forbidden list.
        public static void AddAllowedList(List<string> extensions)
        {
            // If any entry conflicts with Forbidden, none of the list is added, because the check
            // runs over all entries before the copy. Two spellings of one extension in the same
            // call, e.g. "Mp3" and ".mp3", both pass the Allowed.Contains test and are added
            // twice.
            _allowed.AddRange(PrepareAllowedList(extensions));
        }

        //
        // Summary:
        //     Adds an List of file extensions to the List of forbidden file extensions.
        //
        // Parameters:
        //   extensions:
        //     The List of file extension to add. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are added as "mp3".
        //
        // Exceptions:
        //   T:System.Exception:
        //     Gets thrown if the extension can not be added to the List of forbidden extensions, because it is already added to the Allowed list.
        public static void AddForbiddenList(List<string> extensions)
        {
            _forbidden.AddRange(PrepareForbiddenList(extensions));
        }

        //
        // Summary:
        //     Removes the file extension from the List of allowed extensions.
        //
        //
        // Parameters:
        //   ext:
        //     The file extension to remove. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are removed as "mp3". 
        public static void RemoveAllowed(string ext)
        {
            List<string> temp = new List<string>();
            temp.Add(ext);
            // A null or whitespace-only extension is dropped by PrepareExtensions, which leaves
            // temp empty, so the Count check below avoids an index error.
            temp = PrepareExtensions(temp);

            if (temp.Count > 0)
            {
                // List.Remove takes only the first match, so one call removes a single copy of a
                // duplicate.
                _allowed.Remove(temp[0]);
            }
        }

        //
        // Summary:
        //     Removes the file extension from the List of forbidden extensions.
        //
        //
        // Parameters:
        //   ext:
        //     The file extension to remove. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are removed as "mp3". 
        public static void RemoveForbidden(string ext)
        {
            List<string> temp = new List<string>();
            temp.Add(ext);
            temp = PrepareExtensions(temp);

            if (temp.Count > 0)
            {
                _forbidden.Remove(temp[0]);
            }
        }

        //
        // Summary:
        //     Removes list of extension from the list of allowed extensions.
        //
        // Parameters:
        //   ext:
        //     The List if file extensions to remove. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are removed as "mp3".
        public static void RemoveAllowedList(List<string> extensions)
        {
            // The list is normalized first, so ".MP3" removes the stored "mp3".
            extensions = PrepareExtensions(extensions);

            foreach (string ext in extensions)
            {
                _allowed.Remove(ext);
            }
        }

        //
        // Summary:
        //     Removes list of extension from the list of forbidden extensions.
        //
        // Parameters:
        //   ext:
        //     The List if file extensions to remove. [e.g. "mp3", "Mp3", ".mp3"]. "mp3" are removed as "mp3".
        public static void RemoveForbiddenList(List<string> extensions)
        {
            extensions = PrepareExtensions(extensions);

            foreach (string ext in extensions)
            {
                _forbidden.Remove(ext);
            }
        }

        //
        // Summary:
        //     Checks if the given file has an allowed extension. 
        //
        // Parameters:
        //   filename:
        //     The full filename to check.
        //
        //
        public static bool Check(string filename)
        {
            // Path.GetExtension returns an empty string for a name without a dot, which falls
            // through to the length check below as an empty ext.
            string ext = Path.GetExtension(filename);
            // IndexOf returns -1 on an empty string, so the Substring starts at 0 and leaves ext
            // empty. For "Song.MP3" the extension ".MP3" becomes "mp3".
            ext = ext.Substring(ext.IndexOf(".") + 1).ToLower();

            //check if valid extension given
            if (ext.Length < 1 || Forbidden.Contains(ext))
            {
                return false;
            }

            // An empty Allowed list means every extension not forbidden is accepted. A non-empty
            // one acts as a whitelist.
            if (Allowed.Count > 0 && !Allowed.Contains(ext))
            {
                return false;
            }

            return true;
        }

        //
        // Summary:
        //     Prepares all extensions in the list for adding them into the Allowed list. This will also remove any double added extension strings. e.g. Mp3, mp3, .mp3 -> mp3
        //
        // Parameters:
        //   extensions:
        //     The extensions list to prepare.
        //
        //
        //Exceptions:
        //   T:System.Exception:
        //     Gets thrown if the extension can not be added to the List of allowed extensions, because it is already added to the Forbidden list.
        private static List<string> PrepareAllowedList(List<string> extensions)
        {
            //Here we clean and prepare our new list. Inside here we throw the exceptions if the extension is still added to another list.
            extensions = PrepareExtensions(extensions);

            foreach (string ext in extensions)
            {
                // This runs before any filtering, so one conflict rejects the whole batch.
                if (Forbidden.Contains(ext))
                {
                    throw new Exception("'" + ext + "' can not be added to the Allowed list, because it is already added to the Forbidden list.");
                }
            }

            List<string> temp = new List<string>();
            foreach (string ext in extensions)
            {
                // This only skips extensions already stored. It does not remove repeats within the
                // incoming list.
                if (!Allowed.Contains(ext))
                {
                    temp.Add(ext);
                }
            }

            return temp;
        }

        //
        // Summary:
        //     Prepares all extensions in the list for adding them into the Forbidden list. This will also remove any double added extension strings. e.g. Mp3, mp3, .mp3 -> mp3
        //
        // Parameters:
        //   extensions:
        //     The extensions list to prepare.
        //
        //
        //Exceptions:
        //   T:System.Exception:
        //     Gets thrown if the extension can not be added to the List of forbidden extensions, because it is already added to the Allowed list.
        private static List<string> PrepareForbiddenList(List<string> extensions)
        {
            //Here we clean and prepare our new list. Inside here we throw the exceptions if the extension is still added to another list.
            extensions = PrepareExtensions(extensions);

            foreach (string ext in extensions)
            {
                // This mirrors PrepareAllowedList, so an extension can never sit in both lists
                // through these methods. Direct edits via the Allowed/Forbidden getters bypass the
                // check.
                if (Allowed.Contains(ext))
                {
                    throw new Exception("'" + ext + "' can not be added to the Forbidden list, because it is already added to the Allowed list.");
                }
            }

            List<string> temp = new List<string>();
            foreach (string ext in extensions)
            {
                if (!Forbidden.Contains(ext))
                {
                    temp.Add(ext);
                }
            }

            return temp;
        }

        //
        // Summary:
        //     Prepares all extensions in the list for further processing. This will remove strings which are null or empty and normalize the rest. e.g. Mp3, mp3, .mp3 -> mp3
        //
        // Parameters:
        //   extensions:
        //     The extensions list to prepare.
        private static List<string> PrepareExtensions(List<string> extensions)
        {
            //clean list
            List<string> temp = new List<string>();
            string s = "";
            foreach (string ext in extensions)
            {
                if (!ExtTools.IsNullOrLikeEmpty(ext))
                {
                    s = ext.Trim();
                    // Only the text after the last dot is kept: "song.mp3" and ".mp3" both give
                    // "mp3".
                    if (s.Contains("."))
                    {
                        s = s.Substring(s.LastIndexOf(".") + 1);
                    }

                    // A value ending in a dot, such as "mp3.", leaves an empty string and is
                    // skipped.
                    if (s.Length > 0)
                    {
                        temp.Add(s.ToLower());
                    }
                }
            }

            return temp;
        }
    }

    public static class ExtTools
    {
        //
        // Summary:
        //     Indicates whether the string is null or an empty string or null string (e.g. spaces only)
        //
        // Parameters:
        //   str:
        //     The string to test.
        //
        // Returns:
        //     true if the value parameter is null or an empty string (""), or if value consists exclusively of white-space characters.
        public static bool IsNullOrLikeEmpty(string str)
        {
            // Trim() == "" treats whitespace-only strings as empty.
            return (string.IsNullOrEmpty(str) || str.Trim() == "");
        }
    }
}
