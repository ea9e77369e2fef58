using System;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Event data with the number of downloads in the list: all, manual and silent ones.
    /// </summary>
    public class ActiveDownloadCountChangedEventArgs : EventArgs
    {
        public int TotalDownloadCount { get; private set; }
        public int ManualDownloadCount { get; private set; }
        public int SilentDownloadCount { get; private set; }

        public ActiveDownloadCountChangedEventArgs(int total, int manual, int silent)
        {
            TotalDownloadCount = total;
            ManualDownloadCount = manual;
            SilentDownloadCount = silent;
        }
    }
}
