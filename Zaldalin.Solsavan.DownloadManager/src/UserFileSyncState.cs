/*
 * Holds three settable flags that mark cancel, retry and delete requests.
 */
namespace Zaldalin.Solsavan.DownloadManager
{
    public class UserFileSyncState
    {
        public bool CancelRequested { get; set; }

        public bool RetryRequested { get; set; }

        public bool DeleteRequested { get; set; }

    }
}
