/*
 * Model for one downloadable file: it holds the metadata and progress that the UI binds to, drives
 * an HttpFileDownloader, and turns the downloader's events into changes of State. Download creates
 * a fresh downloader and subscribes to its events. Each handler marshals its work onto
 * UIDispatcher with BeginInvoke, so UIDispatcher must be set before Download is called, and
 * property changes are raised on that dispatcher's thread. Cancel, retry and delete requests share
 * flags on SyncObject: RetryDownload and DeleteDownload set their flag and then cancel, and the
 * Canceled handler reads the flags to choose the final state. Download errors are retried while
 * RetryCount is below MaximumRetryCount and end in Error after that.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Threading;
using System.Globalization;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Represents downloadable content.
    /// </summary>
    public class DownloadableContent : INotifyPropertyChanged, ILogReporter
    {
        #region Fields

        #region Events

        /// <summary> 
        /// Implement the log event
        /// </summary>
        public event EventHandler<LoggerEventArgs> OnLogReady;

        #endregion

        Constants.FileStates _state;
        string _fileName;
        string _title;
        Uri _albumUrl;
        string _artistName;
        string _timeDuration;
        string _albumName;
        Stream _fileStream;
        IFileDownloader _fileDownloader;
        Guid _guid;
        bool _isDeleted;
        bool _isRetrying;
        bool _isCanceled;
        bool _isRetryEnabled;
        /// <summary>
        /// Download resets _bytesDownloaded and _percentage directly, bypassing the setters, so
        /// that reset raises no PropertyChanged.
        /// </summary>
        long _bytesDownloaded = 0;
        long _fileSize = 0;
        int _percentage = 0;
        int _retryCount = 0;
        bool _isSilentDownload = false;

        // Download by Pause
        public enum DownloadPauseType
        {
            None = 0,
            SilentDownload = 1,
            ManualDownload = 2,
            AllDownload = 3,
            /// <summary>
            /// The names from here on are aliases that share the numbers of the first four members,
            /// so AutomaticPause == Silent == SilentDownload (all 1). A switch cannot list two
            /// aliases of one value as separate case labels.
            /// </summary>
            Regular = ManualDownload,
            Silent = SilentDownload,
            AutomaticPause = SilentDownload,
            UserSignIn = ManualDownload,
            UserRequest = AllDownload,
        }

        #endregion

        #region Properties

        public string CallbackId { get; set; }

        public Uri SourceUri { get; set; }

        /// <summary>
        /// The Guid is the item's identity: Equals, GetHashCode and every log line use it. Changing
        /// it while the item is in a hash-based collection makes the item unfindable there.
        /// </summary>
        public Guid Guid { get { return _guid; } set { _guid = value; } }

        /// <summary>
        /// Every downloader event handler calls BeginInvoke on this, so a null dispatcher makes the
        /// handler throw NullReferenceException.
        /// </summary>
        public Dispatcher UIDispatcher { get; set; }

        public int ChunkSizeKB { get; set; }

        /// <summary>
        /// Defaults to 0, which sends the first download error straight to Error with no automatic
        /// retry.
        /// </summary>
        public int MaximumRetryCount { get; set; }

        /// <summary>
        /// Worked example with MaximumRetryCount 3: errors seen at counts 0, 1 and 2 each retry and
        /// raise the count to 3, and the fourth error ends in Error.
        /// </summary>
        public int RetryCount
        {
            get
            {
                return _retryCount;
            }
            set
            {
                if (_retryCount != value)
                {
                    _retryCount = value;
                    NotifyPropertyChanged("RetryCount");
                }
            }
        }

        /// <summary>
        /// This is a plain property with no change notification; in this class it is only written
        /// into log lines.
        /// </summary>
        public string FullFileName { get; set; }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        public Uri AlbumUrl
        {
            get
            {
                return _albumUrl;
            }
            set
            {
                if (_albumUrl != value)
                {
                    _albumUrl = value;
                    NotifyPropertyChanged("AlbumUrl");
                }
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public string Artist
        {
            get
            {
                return _artistName;
            }
            set
            {
                if (_artistName != value)
                {
                    _artistName = value;
                    NotifyPropertyChanged("Artist");
                }
            }
        }

        public string Playtime
        {
            get
            {
                return _timeDuration;
            }
            set
            {
                if (_timeDuration != value)
                {
                    _timeDuration = value;
                    NotifyPropertyChanged("Playtime");
                }
            }
        }

        public string Album 
        {
            get
            {
                return _albumName;
            }
            set
            {
                if (_albumName != value)
                {
                    _albumName = value;
                    NotifyPropertyChanged("Album");
                }
            }
        }

        /// <summary>
        /// The setter copies Length into _fileSize directly, so FileSize raises no PropertyChanged
        /// here. Length throws NotSupportedException for a stream that cannot seek.
        /// </summary>
        public Stream FileStream
        {
            get
            {
                return _fileStream;
            }
            internal set
            {
                _fileStream = value;
                if (_fileStream != null)
                    _fileSize = _fileStream.Length;
            }
        }

        public long FileSize
        {
            get
            {
                return _fileSize;
            }
            internal set
            {
                if (_fileSize != value)
                {
                    _fileSize = value;
                    NotifyPropertyChanged("FileSize");
                }
            }
        }

        public long BytesDownloaded
        {
            get
            {
                return _bytesDownloaded;
            }
            internal set
            {
                // Percentage changes only here, when the byte count changes. Worked example:
                // FileSize 8,000,000 and value 2,000,000 give 200,000,000 / 8,000,000 = 25.
                // Multiplying before dividing, in long, keeps the fraction: 999 of 1000 gives
                // 99900 / 1000 = 99, truncated rather than rounded.
                if (_bytesDownloaded != value)
                {
                    _bytesDownloaded = value;
                    NotifyPropertyChanged("BytesDownloaded");
                    // A FileSize of zero or less means the size is not known (yet, or ever: -1 when
                    // the server sends no length); the guard avoids a divide by zero and shows 0%.
                    if (FileSize <= 0)
                        Percentage = 0;
                    else
                        Percentage = (int)((value * 100) / FileSize);
                }
            }
        }

        public int Percentage
        {
            get
            {
                return _percentage;
            }
            internal set
            {
                if (_percentage != value)
                {
                    _percentage = value;
                    NotifyPropertyChanged("Percentage");
                }
            }
        }

        /// <summary>
        /// This is set only when automatic retries run out, to the downloader's error text, and it
        /// raises no PropertyChanged.
        /// </summary>
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// Queued while the item waits in the list (State Pending).
        /// </summary>
        public DownloadState DownloadState
        {
            // The value is computed on each read from State, and no PropertyChanged is raised
            // under the name DownloadState.
            get { return State == Constants.FileStates.Pending ? DownloadState.Queued : DownloadState.None; }
        }

        /// <summary>
        /// State of the file.
        /// </summary>
        public Constants.FileStates State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// This is true for Finished, Canceled and Error only; Canceling, Retrying, Pending and
        /// Deleted count as not completed. No PropertyChanged is raised under this name.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return _state == Constants.FileStates.Finished ||
                       _state == Constants.FileStates.Canceled ||
                       _state == Constants.FileStates.Error;
            }
        }

        /// <summary>
        /// Whether the download is in the queue to be retried.
        /// </summary>
        public bool IsRetrying
        {
            get
            {
                return _isRetrying;
            }
            internal set
            {
                if (_isRetrying != value)
                {
                    _isRetrying = value;
                    NotifyPropertyChanged("IsRetrying");
                }
            }
        }

        public bool IsCanceled
        {
            get
            {
                return _isCanceled;
            }
            internal set
            {
                if (_isCanceled != value)
                {
                    _isCanceled = value;
                    NotifyPropertyChanged("IsCanceled");
                }
            }
        }

        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            internal set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    NotifyPropertyChanged("IsDeleted");
                }
            }
        }

        /// <summary>
        /// Becomes true when the first data event is handled on the dispatcher.
        /// </summary>
        public bool IsRetryEnabled
        {
            get
            {
                return _isRetryEnabled;
            }
            internal set
            {
                if (_isRetryEnabled != value)
                {
                    _isRetryEnabled = value;
                    NotifyPropertyChanged("IsRetryEnabled");
                }
            }
        }

        // Download by Pause
        public bool IsSilentDownload
        {
            get
            {
                return _isSilentDownload;
            }
            set
            {
                if (_isSilentDownload != value)
                {
                    _isSilentDownload = value;
                    NotifyPropertyChanged("IsSilentDownload");
                }
            }
        }

        /// <summary>
        /// Generates the log with the specified log message.        
        /// </summary>
        /// <param name="msg">Message to be logged.</param>
        private void DoLog(string msg, string error = null)
        {
            // Example: DoLog("Request pause.") yields "Request pause.
            // [GUID:<guid>][FILENAME:a.mp3][FULLNAME:<full name>]", with "[ERROR:text]" appended
            // only when error is non-blank.
            var toLog = string.Format(CultureInfo.InvariantCulture, "{0} " +
                                                                    "[GUID:{1}]" +
                                                                    "[FILENAME:{2}]" +
                                                                    "[FULLNAME:{3}]",
                                                                        msg,
                                                                        Guid,
                                                                        FileName,
                                                                        FullFileName);
            if (!string.IsNullOrWhiteSpace(error))
                toLog += string.Format(CultureInfo.InvariantCulture,
                                        "[ERROR:{0}]",
                                        error);

            // The event is raised on the caller's thread, and every entry is logged as Verbose.
            OnLogReady.IfNotNull((i) =>
                i(this, new LoggerEventArgs(new Logger.LogInfo(toLog,
                                        "DownloadableContent",
                                        Logger.LogInfo.LogType.Verbose,
                                        ""))));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadableContent"/> class.
        /// </summary>
        public DownloadableContent()
        {
            // Each instance gets a new Guid, so two items for the same file are still unequal.
            _guid = Guid.NewGuid();
            ChunkSizeKB = 4096;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Starts the download.
        /// </summary>
        internal void Download()
        {
            DoLog("Download requested.");
            // A repeat call while Downloading returns early, so no second downloader is created
            // and no duplicate handlers are subscribed.
            if (State == Constants.FileStates.Downloading)
            {
                DoLog("Already downloading, download won't be initiated.");
                return;
            }
            lock (SyncObject)
            {
                State = Constants.FileStates.Downloading;

                if (State == Constants.FileStates.Pending)
                    return;

                // Clears flags left by an earlier run. Otherwise a stale CancelRequested would
                // make CancelDownload return at once, and a stale RetryRequested would turn this
                // run's cancel into Retrying.
                SyncObject.CancelRequested = false;
                SyncObject.RetryRequested = false;
            }

            _bytesDownloaded = 0;
            _percentage = 0;

            // A new downloader is made for each run, and all handlers are attached before
            // StartDownload so no early event is missed.
            _fileDownloader = new HttpFileDownloader(this);
            _fileDownloader.DownloadFinished += _fileDownloader_DownloadFinished;
            _fileDownloader.DataDownloaded += _fileDownloader_DataDownloaded;
            _fileDownloader.DownloadErrorOccurred += _fileDownloader_DownloadErrorOccurred;
            _fileDownloader.FileSizeAvailable += _fileDownloader_FileSizeAvailable;
            _fileDownloader.DownloadCanceled += this._fileDownloader_DownloadCanceled;
            _fileDownloader.OnLogReady += _fileDownloader_OnLogReady;
            _fileDownloader.StartDownload();
        }

        /// <summary>
        /// Pauses the download.
        /// </summary>
        internal void PauseDownload()
        {
            DoLog("Request pause.");
            if (_fileDownloader != null)
            {
                // Pause and resume call the handlers directly rather than waiting for downloader
                // events; the handlers reach the DownloadWorker inside the HttpFileDownloader on
                // the dispatcher.
                _fileDownloader_DownloadPaused(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resumes the download.
        /// </summary>
        internal void ResumeDownload()
        {
            DoLog("Request resume.");
            if (_fileDownloader != null)
            {
                _fileDownloader_DownloadResume(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cancel the download.
        /// </summary>
        public void CancelDownload()
        {
            //// stop if the cancel is requested
            lock (SyncObject)
            {
                // A cancel already in progress makes repeated calls return here.
                if (SyncObject.CancelRequested)
                    return;
            }

            // For an active download the state goes to Canceling, and the final state is set later
            // by the DownloadCanceled handler once the abort is reported.
            if (_fileDownloader != null && State == Constants.FileStates.Downloading)
            {
                lock (SyncObject)
                {
                    DoLog("Request cancel.");
                    SyncObject.CancelRequested = true;
                }
                State = Constants.FileStates.Canceling;
                _fileDownloader.AbortDownload();
            }
            else
            {
                // A Pending item has no downloader to abort, so it is only marked PendingDeleted.
                if (State == Constants.FileStates.Pending)
                {
                    State = Constants.FileStates.PendingDeleted;
                }
                if (_fileDownloader == null && (State == Constants.FileStates.Error || State == Constants.FileStates.Canceled))
                {
                    ////  if the downloader is null but the download error occurred or was canceled,
                    ////  no cancelation which is the event refered after aborting
                    ////  the download will occur. Fire the cancel manually.
                    _fileDownloader_DownloadCanceled(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Restarts the download.
        /// </summary>
        public void RetryDownload()
        {
            DoLog("Request retry.");
            lock (SyncObject)
            {
                // The flag is set before the cancel so that the Canceled handler sees it. Trace:
                // Downloading → Canceling → Canceled → Retrying; an Error item with no downloader
                // gets there through the direct call in CancelDownload.
                SyncObject.RetryRequested = true;
            }
            CancelDownload();
        }

        /// <summary>
        /// Deletes the item if it is completed.
        /// </summary>
        public void DeleteDownload()
        {
            DoLog("Request delete.");
            lock (SyncObject)
            {
                // In the Canceled handler the delete flag is checked first, so delete wins over a
                // pending retry.
                SyncObject.DeleteRequested = true;
            }
            CancelDownload();
        }

        void _fileDownloader_OnLogReady(object sender, LoggerEventArgs e)
        {
            // Forwards the downloader's log entries on the dispatcher and keeps the original
            // sender.
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                OnLogReady.IfNotNull(i => i(sender, e));
            }));
        }

        /// <summary>
        /// Sets the state of the object when the download is canceled.
        /// </summary>
        void _fileDownloader_DownloadCanceled(object sender, EventArgs e)
        {
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                DoLog("Item download canceled.");

                // The order in this callback: dispose the stream, drop the downloader, set
                // Canceled, apply any delete or retry override, and then remove the partially
                // downloaded file.
                if(FileStream != null)
                    FileStream.Dispose();
                this._fileDownloader = null;
                // Canceled is set first, and the flags below may change it again, so listeners can
                // see two State changes in one callback.
                State = Constants.FileStates.Canceled;

                lock (SyncObject)
                {
                    if (SyncObject.DeleteRequested)
                    {
                        DoLog("Deleting item.");
                        State = Constants.FileStates.Deleted;
                    }
                    else if (SyncObject.RetryRequested)
                    {
                        DoLog("Retrying item download.");
                        State = Constants.FileStates.Retrying;
                    }
                }

                // When CancelDownload calls this directly, the sender is this object, so `as`
                // gives null and no file is deleted.
                HttpFileDownloader downloader = sender as HttpFileDownloader;
                if (downloader != null && downloader._downloadWorker != null)
                {
                    string fpath = downloader._downloadWorker._localFilePath;
                    if (File.Exists(fpath))
                    {
                        File.Delete(fpath);
                    }
                }
            }));
        }

        void _fileDownloader_DownloadPaused(object sender, EventArgs e)
        {
            // The downloader is taken when the pause is asked, as PauseDownload checked it; a download
            // that finishes before the dispatcher runs this has cleared the field by then.
            HttpFileDownloader downloader = (HttpFileDownloader)((DownloadableContent)sender)._fileDownloader;
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                DoLog("Item download paused.");
                DownloadWorker worker = downloader._downloadWorker;
                if (worker != null) worker.PauseDownload();
            }));
        }

        void _fileDownloader_DownloadResume(object sender, EventArgs e)
        {
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                DoLog("Item download resume.");
                // A download that finished, failed or was canceled before the dispatcher runs this
                // has cleared the field by then, and has nothing to resume.
                HttpFileDownloader downloader = (HttpFileDownloader)((DownloadableContent)sender)._fileDownloader;
                DownloadWorker worker = downloader == null ? null : downloader._downloadWorker;
                if (worker != null) worker.ResumeDownload();
            }));
        }

        /// <summary>
        /// Sets the state of the object when the download is finished.
        /// </summary>
        void _fileDownloader_DownloadFinished(object sender, EventArgs e)
        {
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                DoLog("Item download finished.");

                if(FileStream != null)
                    FileStream.Dispose();

                string oldfilepath = ((HttpFileDownloader)sender)._downloadWorker._localFilePath;
                // Replace removes every occurrence of the partial-download extension anywhere in
                // the path, not only a trailing one.
                string newfilepath = ((HttpFileDownloader)sender)._downloadWorker._localFilePath.Replace(DownloadManagerConstants.PartialDownloadSongExtension, "");

                ////  rename the downloaded file.
                try
                {
                    //// remove the file already exists, because File.Move(.., ..) doesnt support
                    //// forcing, and the this is valid only if the app runs the first
                    //// time for this session.
                    if (File.Exists(newfilepath))
                        File.Delete(newfilepath);

                    // File.Move has no overwrite option, which is why an existing target is
                    // deleted first.
                    File.Move(oldfilepath, newfilepath);

                    // The downloader is cleared only after a successful move; on failure the error
                    // handler clears it instead.
                    this._fileDownloader = null;
                    State = Constants.FileStates.Finished;
                }
                catch (Exception ex)
                {
                    DoLog(ex.StackTrace);
                    DoLog("Item renaming failed for :" + oldfilepath);
                    // A failed rename is handled as a failed download: the item is downloaded again
                    // while retries are left, and then ends in Error.
                    _fileDownloader_DownloadErrorOccurred(sender, new DownloadErrorOccurredEventArgs(ex.Message, Guid, FileName, FullFileName));
                }
            }));
        }

        /// <summary>
        /// Sets the state of the object when the download error occurred.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Zaldalin.Solsavan.DownloadManager.DownloadErrorOccurredEventArgs"/> instance containing the event data.</param>
        void _fileDownloader_DownloadErrorOccurred(object sender, DownloadErrorOccurredEventArgs e)
        {
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                DoLog("Error occurred during item download.", e.Error);
                // Retry-or-fail is decided under the lock, so the RetryRequested it writes cannot
                // interleave with cancel or retry requests.
                lock (SyncObject)
                {
                    if (FileStream != null)
                        FileStream.Dispose();

                    this._fileDownloader = null;

                    if (RetryCount < MaximumRetryCount)
                    {
                        DoLog(string.Format(CultureInfo.InvariantCulture,
                            "Retrying item download: {0}/{1}.",
                            RetryCount,
                            MaximumRetryCount));

                        ////  not enough retries are spent, so retry.
                        RetryCount++;

                        // An automatic retry sets the same flag and state as a manual
                        // RetryDownload.
                        this.SyncObject.RetryRequested = true;
                        State = Constants.FileStates.Retrying;
                    }
                    else
                    {
                        ////  we are out of the retries, stop trying.
                        DoLog("Stop trying.", e.Error);

                        // The flag is cleared so that a later cancel of this errored item does not
                        // turn it into Retrying unless RetryDownload sets the flag again.
                        this.SyncObject.RetryRequested = false;
                        ErrorMessage = e.Error;
                        State = Constants.FileStates.Error;
                    }
                }
            }));
        }

        /// <summary>
        /// Updates the BytesDownloaded when data is downloaded.
        /// </summary>
        void _fileDownloader_DataDownloaded(object sender, DownloadedDataEventArgs e)
        {
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                IsRetryEnabled = true;
                // The setter also recomputes Percentage from FileSize.
                BytesDownloaded = e.DownloadedBytes;
            }));
        }

        /// <summary>
        /// Updates the FileSize when it is available.
        /// </summary>
        void _fileDownloader_FileSizeAvailable(object sender, DownloadableDataFileSize e)
        {
            UIDispatcher.BeginInvoke((Action)(() =>
            {
                // Until this arrives, FileSize stays at its old value, and a value of 0 or less
                // keeps Percentage at 0.
                FileSize = e.FileSize;
            }));
        }

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="prop">The prop.</param>
        void NotifyPropertyChanged(string prop)
        {
            // The event is raised synchronously on the calling thread; the downloader handlers
            // call this from the dispatcher.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// UserFile SyncState Object
        /// </summary>
        public UserFileSyncState SyncObject = new UserFileSyncState();

        #endregion

        #region Overriddens

        //override to be able to use this class with IndexOf method.
        public override bool Equals(object obj)
        {
            // Two items are equal when their Guids match, so list lookups such as IndexOf and
            // Remove find an item by identity no matter what its other properties hold.
            DownloadableContent dContent = obj as DownloadableContent;
            if (dContent == null)
                return false;

            if (dContent.Guid != null && this.Guid.Equals(dContent.Guid))
                return true;

            return false;
        }

        //override to be able to use this class with IndexOf method.
        public override int GetHashCode()
        {
            // The hash comes from the same Guid as Equals, so the two stay consistent.
            return this.Guid.GetHashCode();
        }

        #endregion
    }
}
