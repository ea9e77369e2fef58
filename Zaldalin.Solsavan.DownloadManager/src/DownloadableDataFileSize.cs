using System;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Event data carrying the size of the file, once the server has told it.
    /// </summary>
    public class DownloadableDataFileSize : EventArgs
    {
        public long FileSize { get; private set; }

        public DownloadableDataFileSize(long fileSize)
        {
            FileSize = fileSize;
        }
    }
}
