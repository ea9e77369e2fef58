using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TagLib;

namespace zaldalin.solsavan.silverlight.MetadataParser
{
    /// <summary>
    /// Class to create and parse file and audio specific metadata of a entire folder.
    /// </summary>
    public static class FolderMetadataParser
    {
        #region Properties
        private static String _folderPath;
        private static String FolderPath
        {
            get
            {
                return _folderPath;
            }
            set
            {
                if (ExtTools.IsNullOrLikeEmpty(value))
                {
                    throw new ArgumentException("No folder path specified");
                }

                _folderPath = value;
            }
        }
        #endregion

        //
        // Summary:
        //     Parses the specified folder by it's file path.
        //
        // Parameters:
        //   folderPath:
        //     The folder path of the folder to parse
        //
        // Returns:
        //     A new instance of List<FileMetadata>.
        public static List<FileMetadata> Parse(String folderPath)
        {
            return ParseFolder(folderPath);
        }

        //
        // Summary:
        //     Parses the specified folder by it's file path.
        //
        // Parameters:
        //   folderPath:
        //     The folder path of the folder to parse
        //
        // Returns:
        //     A new instance of List<FileMetadata>.
        public static List<FileMetadata> ParseFolder(String folderPath)
        {
            FolderPath = folderPath;
            List<FileMetadata> files = new List<FileMetadata>();
            // Files are filtered by extension before parsing, and all subfolders are included.
            // Enumeration is lazy, so directory errors surface inside the foreach.
            IEnumerable<String> fileList = Directory.EnumerateFiles(FolderPath, "*.*", SearchOption.AllDirectories).Where(filename => FileExtensions.Check(filename));
            FileMetadata entry;
            foreach (string path in fileList)
            {
                // Files TagLib cannot read are skipped without notice, so the result can hold
                // fewer entries than there are matching files.
                try
                {
                    // This goes through the static FileMetadataParser, so its FilePath and TagFile
                    // end up set to the last file parsed.
                    entry = FileMetadataParser.Parse(path);
                    files.Add(entry);
                }
                catch (Exception)
                {
                }
            }

            return files;
        }
    }
}
