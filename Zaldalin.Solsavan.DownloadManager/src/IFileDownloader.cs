using System;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Transfers the file of one DownloadableContent and reports how it goes.
    /// </summary>
    public interface IFileDownloader
    {
        event EventHandler DownloadFinished;
        event EventHandler<DownloadedDataEventArgs> DataDownloaded;
        event EventHandler<DownloadErrorOccurredEventArgs> DownloadErrorOccurred;
        event EventHandler<DownloadableDataFileSize> FileSizeAvailable;
        event EventHandler DownloadCanceled;
        event EventHandler<LoggerEventArgs> OnLogReady;

        void StartDownload();

        void AbortDownload();
    }
}
