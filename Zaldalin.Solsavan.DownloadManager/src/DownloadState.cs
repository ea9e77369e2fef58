namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Whether a download waits in the queue (DownloadableContent.DownloadState, DownloadItem.State).
    /// </summary>
    public enum DownloadState
    {
        None,
        Queued
    }
}
