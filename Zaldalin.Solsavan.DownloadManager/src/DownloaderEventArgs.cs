namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Event data of the downloader control's OnDownloadCompleted and OnDownloadDeleted: the
    /// download concerned.
    /// </summary>
    public class DownloaderEventArgs : DownloadableContentInfoEventArgs
    {
        public DownloadableContent ValidActiveDownload { get { return Content; } }

        public DownloaderEventArgs(DownloadableContent content)
            : base(content)
        {
        }
    }
}
