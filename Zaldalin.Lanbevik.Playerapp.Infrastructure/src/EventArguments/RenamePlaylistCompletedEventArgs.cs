/*
 * Reports a playlist rename: the success constructor sets the new name and path and leaves Error
 * null, while the failure constructor sets only Error, leaving both strings null.
 */
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A renamed playlist's new name and file, or the error.
    /// </summary>
    public class RenamePlaylistCompletedEventArgs : BaseEventArgs
    {
        public string NewFilename { get; private set; }
        public string NewFilePath { get; private set; }

        public RenamePlaylistCompletedEventArgs(string newFilename, string newFilePath)
        {
            NewFilename = newFilename;
            NewFilePath = newFilePath;
        }

        public RenamePlaylistCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
