/*
 * Starts downloads through a shared instance created on first use. It turns a DownloadItem's
 * source URL, destination folder and file name into a DownloadWorker, whose events carry the
 * transfer from there.
 */
using System;
using System.Windows.Threading;

namespace Zaldalin.Solsavan.DownloadManager
{
    public class DownloadHelper
    {
        private static DownloadHelper _instance;

        public DownloadHelper()
        {
        }

        public static DownloadHelper Instance
        {
            get
            {
                return _instance ?? (_instance = new DownloadHelper());
            }
        }

        public DownloadWorker StartDownload(DownloadItem downloadItem)
        {
            DownloadWorker bgDownloadOperation = null;
            try
            {
                bgDownloadOperation = PerformDownload(downloadItem);
            }
            catch (Exception)
            {
                // Any exception during setup marks the item paused and leaves the returned worker
                // null.
                downloadItem.DownloadPaused = true;
            }
            return bgDownloadOperation;
        }

        public DownloadWorker PerformDownload(DownloadItem downloadItem)
        {
            string fileURL = downloadItem.SourceURL;
            string downloadLocation = downloadItem.DestinationURL;
            // A retry clears the earlier failure flag before the new worker is made.
            if (downloadItem.DownloadFailed)
            {
                downloadItem.DownloadFailed = false;
            }

            return DownloadWorker.CreateInstance(fileURL, downloadLocation, downloadItem.FileName);
        }
    }
}
