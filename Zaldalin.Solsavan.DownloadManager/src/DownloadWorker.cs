using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Windows.Threading;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Downloads in two steps. A first request reads ContentLength and the final response URL. A
    /// second request fetches the body, appending to any existing local file. Callbacks and events
    /// run on background threads, not the UI thread.
    /// </summary>
    public class DownloadWorker
    {
        public const int buffersize = 1024 * 4;

        #region Delegates

        public delegate void BWCompletedEvent(object sender);

        public delegate void BWProgressChangedEvent(object sender, ProgressChangedEventArgs e);

        public delegate void BWReportDataTransferEvent(object sender, long dataTransferRate, long totalBytesDownloaded);

        public delegate void BWReportFailedDownloadEvent(object sender);

        public delegate void BWReportFileSizeEvent(object sender, long fileSizeBytes, string localFilePath);

        #endregion

        public volatile DispatcherTimer _dataTransferSpeedTimer;
        public List<long> _bytesDownloadedList = new List<long>();
        private string _fileName;
        public long _fileSizeBytes;
        public string _localFilePath;
        public long _localFileSize;

        public long _lastCheckedlocalFileSize;
        public bool _pauseDownload;
        public bool _deleteDownload;
        public bool _requiresPreload;
        public long _totalBytesDownloaded;
        public Stream _stream;
        public WebRequestInfo _webRequestInfo;
        public bool DownloadInProgress = false;
        public Uri AuthenticatedFileUrl = null;
        private string fileURL;

        private DownloadWorker()
        {
        }

        public event BWProgressChangedEvent BWProgressChanged;

        public event BWReportFileSizeEvent BWFileSizeDetermined;

        public event BWCompletedEvent BWCompleted;

        public event BWReportDataTransferEvent BWReportDataTransfer;

        public event BWReportFailedDownloadEvent BWReportFailedDownload;

        public static DownloadWorker CreateInstance(string fileURL, string downloadLocation, string fileName)
        {
            // A setup failure (a folder that cannot be made, a request that cannot start) returns no
            // worker, which the caller reports as a failed download.
            var worker = new DownloadWorker() { _fileName = fileName };
            try
            {
                var downloadDirectory = new DirectoryInfo(downloadLocation);
                if (!downloadDirectory.Exists)
                {
                    downloadDirectory.Create();
                }
                worker._localFilePath = Path.Combine(downloadLocation, worker._fileName);
                worker.fileURL = fileURL;
                worker.CreateClient(new Uri(worker.fileURL),true);
            }
            catch (Exception)
            {
                return null;
            }
            return worker;
        }

        private void CreateClient(Uri downloadUri, bool initialRequest = true)
        {
            Stream saveStream = null;
            try
            {
                // Set before the request so ResumeDownload does not start a second one while this
                // runs.
                DownloadInProgress = true;
                Uri uri = downloadUri;
                // Once the size request has resolved the final URL, every later request goes
                // straight there and skips the size step, resumes included.
                if (AuthenticatedFileUrl != null)
                {
                    uri = AuthenticatedFileUrl;
                    initialRequest = false;
                }

                var request = (HttpWebRequest)WebRequest.Create(uri);
                // The response is read chunk by chunk as it arrives instead of after the whole
                // body is buffered, which progress reporting depends on.
                request.AllowReadStreamBuffering = false;
                if (initialRequest)
                {
                    request.BeginGetResponse(OnHttpSizeResponse, new WebRequestInfo() { WebRequest = request });
                }
                else
                {

                    if (System.IO.File.Exists(_localFilePath))
                    {
                        saveStream = System.IO.File.Open(_localFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                        _localFileSize = saveStream.Length;
                        // A local file already as long as the reported size has nothing left to
                        // fetch.
                        if (_localFileSize == _fileSizeBytes)
                        {
                            if (BWCompleted != null)
                            {
                                BWCompleted(this);
                            }
                            saveStream.Flush();
                            saveStream.Close();
                            return;
                        }
                        // The range starts at the current local length. With 1000 bytes on disk
                        // and a size of 5000, this sends "bytes=1000-5000"; with no known size it
                        // is left open, "bytes=1000-".
                        request.Headers["Range"] = string.Format(
                            CultureInfo.InvariantCulture, _fileSizeBytes > 0 ? "bytes={0}-{1}" : "bytes={0}-", saveStream.Length, this._fileSizeBytes);
                        request.BeginGetResponse(OnHttpResponse, new WebRequestInfo() { WebRequest = request, SaveStream = saveStream });
                    }
                    else
                    {
                        saveStream = System.IO.File.Open(_localFilePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                        request.BeginGetResponse(OnHttpResponse, new WebRequestInfo() { WebRequest = request, SaveStream = saveStream });
                    }
                }

            }
            catch (Exception)
            {
                // A request that cannot start closes the file it opened; the caller reports the
                // failure.
                if (saveStream != null)
                {
                    saveStream.Close();
                }
                throw;
            }
        }

        private void OnHttpResponse(IAsyncResult result)
        {
            try
            {
                _webRequestInfo = (WebRequestInfo)result.AsyncState;
                var response = (HttpWebResponse)_webRequestInfo.WebRequest.EndGetResponse(result);
                _stream = response.GetResponseStream();
                var buffer = new byte[buffersize];
                int bytesRead = _stream.Read(buffer, 0, buffersize);
                // Counting starts from the bytes already on disk, so the percentage covers the
                // whole file. With 2000 of 8000 on disk, one 4096-byte chunk gives 6096*100/8000 =
                // 76.
                _totalBytesDownloaded = _localFileSize;
                bool breakLoop = false;
                long percentComplete = 0;

                while (bytesRead != 0)
                {
                    _webRequestInfo.SaveStream.Write(buffer, 0, bytesRead);
                    // Every chunk is counted. With no known size the percentage stays 0, and no
                    // division by zero happens.
                    _totalBytesDownloaded += bytesRead;
                    if (_fileSizeBytes > 0)
                    {
                        percentComplete = _totalBytesDownloaded * 100 / _fileSizeBytes;
                    }
                    if (BWProgressChanged != null)
                        BWProgressChanged(this, new ProgressChangedEventArgs(Convert.ToInt32(percentComplete), null));
                    if (BWReportDataTransfer != null)
                    {
                        // The rate argument is always 0 here; only the byte total carries
                        // information.
                        BWReportDataTransfer(this, 0, _totalBytesDownloaded);
                    }
                    // Pause and delete are checked only between chunks. Both flags are cleared so
                    // the next start runs normally.
                    if (_pauseDownload == false && _deleteDownload == false)
                    {
                        bytesRead = _stream.Read(buffer, 0, buffersize);
                    }
                    else
                    {
                        DownloadInProgress = false;
                        breakLoop = true;
                        _pauseDownload = false;
                        _deleteDownload = false;
                        break;
                    }

                }
                // Completion needs an uninterrupted loop and, with a known size, an integer
                // percentage of at least 99. For example, 7950 of 8000 gives 99. With no known size
                // the end of the body is the end of the file.
                if (!breakLoop && (_fileSizeBytes <= 0 || percentComplete >= 99))
                {
                    if (BWCompleted != null)
                    {
                        BWCompleted(this);
                    }
                }
                // After a pause the file keeps every written chunk, so a resume appends from its
                // length.
                _stream.Close();
                _webRequestInfo.SaveStream.Flush();
                _webRequestInfo.SaveStream.Close();
            }
            catch (Exception)
            {
                if (_stream != null)
                {
                    _stream.Close();
                }
                if (_webRequestInfo != null)
                {
                    _webRequestInfo.SaveStream.Flush();
                    _webRequestInfo.SaveStream.Close();
                }
                if (BWReportFailedDownload != null)
                {
                    BWReportFailedDownload(this);
                }
            }
        }

        private void OnHttpSizeResponse(IAsyncResult result)
        {
            var webRequestInfo = (WebRequestInfo)result.AsyncState;
            try
            {
                var response = (HttpWebResponse)webRequestInfo.WebRequest.EndGetResponse(result);
                // ContentLength is -1 when the server sends no length. The size then never counts
                // as known, so the progress stays 0 and the end of the body completes the download.
                _fileSizeBytes = response.ContentLength;
                if (BWFileSizeDetermined != null)
                {
                    BWFileSizeDetermined(this, _fileSizeBytes, _localFilePath);
                }
                AuthenticatedFileUrl = response.ResponseUri; //Determining the Authenticated URL response here.We will use this to download the file.
                // Only the headers are needed; the body is not read, so the response is closed to
                // free its connection.
                response.Close();
                CreateClient(AuthenticatedFileUrl, false);
            }
            catch (Exception)
            {
                // A failed size request (404, no connection, ...) or a body request that cannot
                // start is reported like a failed transfer.
                if (BWReportFailedDownload != null)
                {
                    BWReportFailedDownload(this);
                }
            }
        }

        /// <summary>
        /// Only sets a flag; the download stops after the current chunk is written.
        /// </summary>
        public void PauseDownload()
        {
            _pauseDownload = true;
        }

        public void DeleteDownload()
        {
            _deleteDownload = true;
        }

        /// <summary>
        /// While a download is running it only withdraws a pause not yet taken. Otherwise it
        /// resumes by appending to the partial file.
        /// </summary>
        public void ResumeDownload()
        {
            _pauseDownload = false;
            if (!DownloadInProgress)
            {
                DownloadInProgress = true;
                try
                {
                    CreateClient(new Uri(fileURL), true);
                }
                catch (Exception)
                {
                    if (BWReportFailedDownload != null)
                    {
                        BWReportFailedDownload(this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Carries the request into the async callback; SaveStream is null for the size request.
    /// </summary>
    public class WebRequestInfo
    {
        public HttpWebRequest WebRequest { get; set; }

        public Stream SaveStream { get; set; }
    }
}
