namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Constants of the download manager.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// States of one download (DownloadableContent.State).
        /// </summary>
        public enum FileStates
        {
            Pending,
            Downloading,
            Canceling,
            Canceled,
            Finished,
            Error,
            Retrying,
            Deleted,
            PendingDeleted
        }
    }
}
