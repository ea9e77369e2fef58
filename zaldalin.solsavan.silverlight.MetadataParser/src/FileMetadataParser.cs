using System;
using System.IO;
using TagLib;

namespace zaldalin.solsavan.silverlight.MetadataParser
{
    /// <summary>
    /// Class to create and parse file and audio specific metadata.
    /// </summary>
    public static class FileMetadataParser
    {
        #region Properties
        /// <summary>
        /// FilePath and TagFile are static and shared by all callers, so each parse sets and reads
        /// them under this lock.
        /// </summary>
        private static readonly object _parseLock = new object();
        private static String _filePath;
        private static String FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                if (ExtTools.IsNullOrLikeEmpty(value))
                {
                    throw new ArgumentException("No file path specified.");
                }

                // Path and extension are checked before TagLib opens the file. On failure FilePath
                // keeps its previous value.
                if (!FileExtensions.Check(value))
                {
                    throw new ArgumentException("Not allowed file format: '" + Path.GetExtension(value).TrimStart('.') + "'. Please check FileExtensions.Allowed and FileExtensions.Forbidden lists.");
                }
                _filePath = value;
            }
        }

        private static TagLib.File TagFile { get; set; }
        #endregion

        //
        // Summary:
        //     Parses the specified file by it's file path.
        //
        // Parameters:
        //   filePath:
        //     The file path of the file to parse
        //
        // Returns:
        //     A new instance of FileMetadata.
        public static FileMetadata Parse(String filePath)
        {
            return ParseFile(filePath);
        }

        public static FileMetadata Parse(System.IO.Stream stream, String name)
        {
            return ParseStream(stream, name);
        }

        public static FileMetadata ParseStream(System.IO.Stream stream, String name)
        {
            // The constructor throws ArgumentException for Stream.Null or a blank name. Unlike
            // ParseFile, the extension lists are not checked here.
            TagLib.File.IFileAbstraction streamAbstraction = new StreamFileAbstraction(stream, name);
            lock (_parseLock)
            {
                TagFile = TagLib.File.Create(streamAbstraction);
                return new FileMetadata(TagFile);
            }
        }

        //
        // Summary:
        //     Parses the specified file by it's file path.
        //
        // Parameters:
        //   filePath:
        //     The file path of the file to parse
        //
        // Returns:
        //     A new instance of FileMetadata.
        public static FileMetadata ParseFile(String filePath)
        {
            lock (_parseLock)
            {
                FilePath = filePath;
                // TagLib throws for unsupported or corrupt files. The exception passes to the caller.
                TagFile = TagLib.File.Create(FilePath);
                return new FileMetadata(TagFile);
            }
        }
    }
}
