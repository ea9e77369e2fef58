/*
 * Adapts one DownloadWorker from DownloadHelper to the IFileDownloader events for a single
 * DownloadableContent. StartDownload builds the DownloadItem from the content and attaches
 * translators to the worker's reports. AbortDownload sets a flag that every translator checks, so
 * after it only DownloadCanceled is still raised. A worker exists to delete only once
 * StartDownload has run.
 */
using System;
using System.IO;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Downloads the file of one DownloadableContent over HTTP: DownloadHelper starts a DownloadWorker
    /// that writes "FullFileName.qdownload", and the worker's reports become IFileDownloader events.
    /// Once aborted, the worker's later reports are dropped.
    /// </summary>
    public class HttpFileDownloader : IFileDownloader
    {
        private readonly DownloadableContent _content;
        /// <summary>
        /// Set only by AbortDownload and never cleared, so once it is set every later report
        /// passing through Raise or the completion handler is dropped.
        /// </summary>
        private bool _aborted;

        /// <summary>
        /// The worker doing the transfer; DownloadableContent reads its file path and pauses or resumes it.
        /// </summary>
        internal DownloadWorker _downloadWorker;

        public event EventHandler DownloadFinished;
        public event EventHandler<DownloadedDataEventArgs> DataDownloaded;
        public event EventHandler<DownloadErrorOccurredEventArgs> DownloadErrorOccurred;
        public event EventHandler<DownloadableDataFileSize> FileSizeAvailable;
        public event EventHandler DownloadCanceled;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        public HttpFileDownloader(DownloadableContent content)
        {
            _content = content;
        }

        public void StartDownload()
        {
            // For a FullFileName of C:\Music\a.wma, the worker gets the directory C:\Music and the
            // file name a.wma plus the partial-download extension, so it writes beside the final
            // path, not onto it.
            var item = new DownloadItem
            {
                Id = _content.Guid.ToString(),
                SourceURL = _content.SourceUri.AbsoluteUri,
                DestinationURL = Path.GetDirectoryName(_content.FullFileName),
                FileName = Path.GetFileName(_content.FullFileName) + DownloadManagerConstants.PartialDownloadSongExtension
            };
            _downloadWorker = DownloadHelper.Instance.StartDownload(item);
            // A null worker means no transfer began; the error is raised at once and no handlers
            // are attached.
            if (_downloadWorker == null)
            {
                Fail(this);
                return;
            }
            _downloadWorker.BWFileSizeDetermined += (s, size, path) => Raise(FileSizeAvailable, new DownloadableDataFileSize(size));
            // The rate argument is dropped; DataDownloaded carries only the running total.
            _downloadWorker.BWReportDataTransfer += (s, rate, total) => Raise(DataDownloaded, new DownloadedDataEventArgs(total));
            _downloadWorker.BWCompleted += s =>
            {
                if (!_aborted && DownloadFinished != null)
                {
                    DownloadFinished(this, EventArgs.Empty);
                }
            };
            // Fail takes just a sender, so it serves both as this handler and for the null-worker
            // case above.
            _downloadWorker.BWReportFailedDownload += Fail;
        }

        public void AbortDownload()
        {
            // The flag is set before DeleteDownload so that reports the deletion may cause are
            // dropped. DownloadCanceled is raised directly because Raise would now drop it.
            _aborted = true;
            if (_downloadWorker != null)
            {
                _downloadWorker.DeleteDownload();
            }
            DownloadCanceled?.Invoke(this, EventArgs.Empty);
        }

        private void Fail(object sender)
        {
            Raise(DownloadErrorOccurred, new DownloadErrorOccurredEventArgs("Download of " + _content.SourceUri + " failed.",
                _content.Guid, _content.FileName, _content.FullFileName));
        }

        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (!_aborted && handler != null)
            {
                handler(this, e);
            }
        }
    }
}
