using System;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Event data carrying the number of bytes of the file downloaded so far.
    /// </summary>
    public class DownloadedDataEventArgs : EventArgs
    {
        public long DownloadedBytes { get; private set; }

        public DownloadedDataEventArgs(long downloadedBytes)
        {
            DownloadedBytes = downloadedBytes;
        }
    }
}
