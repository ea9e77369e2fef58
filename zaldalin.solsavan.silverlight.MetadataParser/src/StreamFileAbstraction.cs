/*
 * Wraps a caller-supplied stream and name in TagLib's file abstraction, so
 * FileMetadataParser.ParseStream can read tags without a file path. The one stream serves as both
 * ReadStream and WriteStream, and CloseStream closes whatever stream TagLib passes back. The
 * constructor rejects Stream.Null or a blank name with an ArgumentException.
 */
using System;
using System.IO;
using TagLib;

namespace zaldalin.solsavan.silverlight.MetadataParser
{
    public class StreamFileAbstraction : TagLib.File.IFileAbstraction
    {
        private string _name = "";
        private Stream _stream = Stream.Null;

        #region Properties

        private Stream Stream
        {
            set
            {
                if (value == System.IO.Stream.Null)
                {
                    throw new ArgumentException("Invalid stream or NULL value given.");
                }
                _stream = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            private set
            {
                if(ExtTools.IsNullOrLikeEmpty(value)) {
                    throw new ArgumentException("Invalid or empty stream name.");
                }
                _name = value;
            }
        }

        public System.IO.Stream ReadStream
        {
            get
            {
                return _stream;
            }
        }

        public System.IO.Stream WriteStream
        {
            // This is the same object as ReadStream, so reads and writes share one position.
            get
            {
                return _stream;
            }
        }
        #endregion

        public void CloseStream(System.IO.Stream stream)
        {
            stream.Close();
        }

        public StreamFileAbstraction(Stream stream, string name)
        {
            // The stream is checked before the name, so an invalid stream throws even when the
            // name is blank too.
            Stream = stream;
            Name = name;
        }
    }
}
