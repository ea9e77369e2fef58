using System;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Event data of a failed download: the error text and the download it belongs to.
    /// </summary>
    public class DownloadErrorOccurredEventArgs : EventArgs
    {
        public string Error { get; private set; }
        public Guid Guid { get; private set; }
        public string FileName { get; private set; }
        public string FullFileName { get; private set; }

        public DownloadErrorOccurredEventArgs(string error, Guid guid, string fileName, string fullFileName)
        {
            Error = error;
            Guid = guid;
            FileName = fileName;
            FullFileName = fullFileName;
        }
    }
}
