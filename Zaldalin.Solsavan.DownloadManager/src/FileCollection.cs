/*
 * Keeps a queue of download items in which every manual item sits ahead of every silent one,
 * starts pending items up to a limit for each kind, and reacts to each item's state changes. Two
 * counters, one for manual and one for silent transfers, track the slots in use. DownloadFiles and
 * DownloadSilentFiles take a slot when they start a pending item. item_PropertyChanged gives a
 * slot back when an item finishes, fails, is canceled or is deleted, then calls DownloadFiles to
 * fill freed manual slots. Each decision about an item is made while holding that item's
 * SyncObject monitor, whose delete, retry and cancel flags steer the passes. Remove and
 * RemoveAllDownloadFiles only call DeleteDownload; the list drops an item in item_PropertyChanged
 * when it reports Finished, Deleted or PendingDeleted, or when it turns from silent to manual.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;
using System.Collections.Generic;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using System.Globalization;
using System.ComponentModel;
using System.IO;

namespace Zaldalin.Solsavan.DownloadManager
{
    public class FileCollection :
        ObservableCollection<DownloadableContent>,
        ILogReporter
    {
        #region Public Variables

        /// <summary>
        /// Caps manual and silent transfers separately, so with the default of 2, up to two manual
        /// and two silent items can be downloading at once.
        /// </summary>
        public int MaxDownloads { get; set; }
        /// <summary>
        /// Copied into each item's MaximumRetryCount when the item is added; changing it later
        /// leaves items already in the list unaffected.
        /// </summary>
        public int MaxRetryCount { get; set; }

        #endregion

        #region Private Variables

        private readonly object _sync = new object();
        /// <summary>
        /// Manual slots in use. DownloadFiles and a silent item turning manual raise it. A finish,
        /// an error, or a cancel or delete with CancelRequested set lowers it. ResetIndex zeroes
        /// it.
        /// </summary>
        private int _currentDownload = 0;
        /// <summary>
        /// Silent counterpart of _currentDownload; it is raised only by DownloadSilentFiles and
        /// lowered when a started silent item turns manual or gives its slot back.
        /// </summary>
        private int _currentSilentDownload = 0;

        #endregion

        #region Events

        public event EventHandler<ActiveDownloadCountChangedEventArgs> ActiveDownloadCountChanged;
        public event EventHandler<DownloadableContentInfoEventArgs> DownloadDeleted;
        public event EventHandler<DownloadableContentInfoEventArgs> DownloadCanceled;
        public event EventHandler<DownloadedContentEventArgs> SingleFileDownloadFinished;
        public event EventHandler<DownloadedContentEventArgs> IsFileDownloadSilentChanged;
        public event EventHandler<DownloadErrorOccurredEventArgs> ErrorOccurred;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileCollection"/> class.
        /// </summary>
        public FileCollection()
        {
            // Defaults that apply until callers set the properties; MaxRetryCount reaches only
            // items added after it is set.
            MaxDownloads = 2;
            MaxRetryCount = 5;
        }

        #endregion Constructor

        #region Collection Operations

        /// <summary>
        /// Adds/Queues the item specified as a new Pending item in the collection
        /// </summary>
        /// <param name="item"></param>
        public new bool Add(DownloadableContent item)
        {
            bool result = true;

            DoLog(@"Adding new item into file collection.", item);

            // Check to see whether or not this item is already in the collection.
            var singleItem = this.Where(
                i => i.FullFileName == item.FullFileName && i.State == Constants.FileStates.Pending).SingleOrDefault();
            // Only a Pending item with the same FullFileName counts as a duplicate; an item with
            // that name in any other state does not block the add. A rejected item gets no
            // handlers.
            if (singleItem != null) { return false; }

            // Listen to its own property changed event.
            item.PropertyChanged += item_PropertyChanged;
            // The slot counters are driven from these handlers, so an item must be hooked before
            // it can be counted; PrepareItemForRemoval undoes both subscriptions.
            item.OnLogReady += item_OnLogReady;
            item.MaximumRetryCount = MaxRetryCount;
            
            // If we did not find that item in the collection,
            // we are good to add it in.
            if (item.IsSilentDownload)
            {
                base.Add(item);
            }
            else
            {
                // Insert it before the silent downloads
                var silentCount = this.Where(i => i.IsSilentDownload).Count();
                // Manual items go just ahead of the silent block, keeping every manual item before
                // every silent one. With three manual and two silent items, Count is 5 and
                // silentCount is 2, so the new item lands at index 3.
                base.Insert(Count - silentCount, item);
            }
            
            // The counts sent are queued totals by kind, not running transfers, and manual plus
            // silent always equals Count.
            ActiveDownloadCountChanged.IfNotNull(
                i => i.Invoke(this,
                new ActiveDownloadCountChangedEventArgs(Count, this.GetManualDownloadsCount(), this.GetSilentDownloadsCount())));

            // Reaching this point always returns true; false comes only from the duplicate check.
            return result;
        }

        /// <summary>
        /// Loops through the items and downloads the pending item
        /// </summary>
        public void DownloadFiles()
        {
            DoLog("Enumerating through items to see which ones to download...");
            // Walks the list in order, so pending manual items start in list order until
            // MaxDownloads slots are taken.
            foreach (var item in this)
            {
                // Movie will download only when the silent download is false
                if (item.IsSilentDownload) continue;

                bool lockTaken = false;
                UserFileSyncState syncObject = null;
                try
                {
                    // Assigning syncObject inside the call keeps the locked object for the finally
                    // block, and lockTaken makes Exit run only if Enter succeeded, including when
                    // continue leaves the try.
                    System.Threading.Monitor.Enter(syncObject = item.SyncObject, ref lockTaken);
                    if (item.SyncObject.DeleteRequested)
                    {
                        DoLog(@"Item is marked as deleted. Download won't be initiated.", item);
                        continue;
                    }

                    // A retry restarts the item without touching _currentDownload and without
                    // checking the MaxDownloads cap.
                    if (item.SyncObject.RetryRequested)
                    {
                        DoLog(@"Item is marked as retrying. Retry item download.", item);
                        item.Download();
                    }
                    else if ((_currentDownload < MaxDownloads) &&
                        !item.SyncObject.CancelRequested &&
                        item.State == Constants.FileStates.Pending)
                    {
                        // Check to see whether we are on max-allowed download.
                        DoLog(@"Item is marked as pending. Start download.", item);

                        // Each start takes one manual slot. For example, with MaxDownloads at 2
                        // and one transfer running, one more pending item starts here and the rest
                        // wait for a freed slot.
                        item.Download();

                        _currentDownload++;
                        ActiveDownloadCountChanged.IfNotNull(
                            i => i.Invoke(this,
                            new ActiveDownloadCountChangedEventArgs(Count, this.GetManualDownloadsCount(), this.GetSilentDownloadsCount())));
                    }
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(syncObject);
                }
            }
        }

		/// <summary>
        /// Loops through the items and downloads the pending item
        /// </summary>
        public void DownloadSilentFiles()
        {
            DoLog("Enumerating through items to see which ones to download...");
            // Mirrors DownloadFiles for silent items, checking _currentSilentDownload against the
            // same MaxDownloads cap. item_PropertyChanged never calls this method, so a freed
            // silent slot is filled only when a caller runs it again.
            foreach (var item in this)
            {
                // Only silent downloads are handled here
                if (!item.IsSilentDownload) continue;

                bool lockTaken = false;
                UserFileSyncState syncObject = null;
                try
                {
                    System.Threading.Monitor.Enter(syncObject = item.SyncObject, ref lockTaken);
                    if (item.SyncObject.DeleteRequested)
                    {
                        DoLog(@"Item is marked as deleted. Download won't be initiated.", item);
                        continue;
                    }

                    if (item.SyncObject.RetryRequested)
                    {
                        DoLog(@"Item is marked as retrying. Retry item download.", item);
                        item.Download();
                    }
                    else if ((_currentSilentDownload < MaxDownloads) &&
                        !item.SyncObject.CancelRequested &&
                        item.State == Constants.FileStates.Pending)
                    {
                        // Check to see whether we are on max-allowed download.
                        DoLog(@"Item is marked as pending. Start download.", item);

                        item.Download();

                        _currentSilentDownload++;
                        ActiveDownloadCountChanged.IfNotNull(
                            i => i.Invoke(this,
                            new ActiveDownloadCountChangedEventArgs(Count, this.GetManualDownloadsCount(), this.GetSilentDownloadsCount())));
                    }
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(syncObject);
                }
            }
        }

		
		/// <summary>
        ///  action taken to pause all downloads
        /// </summary>
        public void PauseAllDownloadFiles(DownloadableContent.DownloadPauseType downloadPauseType)
        {
            DoLog("Enumerating through items to Pause All Download Files...");

            foreach (var item in this)
            {
                // AllDownload matches every item regardless of its silent flag; the other two
                // types select one kind.
                if ((downloadPauseType == DownloadableContent.DownloadPauseType.SilentDownload && item.IsSilentDownload == true) ||
                    (downloadPauseType == DownloadableContent.DownloadPauseType.ManualDownload && item.IsSilentDownload == false) ||
                    (downloadPauseType == DownloadableContent.DownloadPauseType.AllDownload))
                {
                    item.PauseDownload();
                }
            } // End of foreach
        }

        /// <summary>
        ///  action taken to resume all downloads
        /// </summary>
        public void ResumeAllDownloadFiles(DownloadableContent.DownloadPauseType downloadPauseType)
        {
            DoLog("Enumerating through items to Pause All Download Files...");

            foreach (var item in this)
            {
                if ((downloadPauseType == DownloadableContent.DownloadPauseType.SilentDownload && item.IsSilentDownload == true) ||
                    (downloadPauseType == DownloadableContent.DownloadPauseType.ManualDownload && item.IsSilentDownload == false) ||
                    (downloadPauseType == DownloadableContent.DownloadPauseType.AllDownload))
                {
                    item.ResumeDownload();
                }
            } // End of foreach
        }

        /// <summary>
        /// Remove all files from download
        /// </summary>
        public void RemoveAllDownloadFiles(FileCollection objFileCollection, DownloadableContent.DownloadPauseType downloadPauseType)
        {
            // Works on the collection passed in rather than on this instance.
            try
            {
                var itemCount = objFileCollection.Count;

                if (itemCount > 0)
                {
                    // Walks from the last index down, so if a deletion takes an item out of the
                    // list, the items still to visit keep their indexes.
                    for (int i = itemCount - 1; i >= 0; i--)
                    {

                        if ((downloadPauseType == DownloadableContent.DownloadPauseType.SilentDownload && objFileCollection[i].IsSilentDownload == true) ||
                            (downloadPauseType == DownloadableContent.DownloadPauseType.ManualDownload && objFileCollection[i].IsSilentDownload == false) ||
                            (downloadPauseType == DownloadableContent.DownloadPauseType.AllDownload))
                        {

                            objFileCollection[i].DeleteDownload();
                        }

                    } // End of for loop
                } // End if
            }
            catch (Exception objException)
            {
                // An exception ends the loop, and items not yet reached are left as they were.
                DoLog("Error removing all items from download list.", null, objException.ToString());
            }
        }

        /// <summary>
        /// Remove it from the file collection.
        /// </summary>
        /// <param name="index"></param>
        public void Remove(FileCollection objFileCollection, int index)
        {
            try
            {
                // Asks the item to delete itself instead of taking it out of the list; an index
                // out of range is caught and logged.
                objFileCollection[index].DeleteDownload();
            }
            catch (Exception objException)
            {
                DoLog("Error removing item from download list.", null, objException.ToString());
            }
        }

        /// <summary>
        /// Remove it from the collection and perform necessary clean up on the item. It will 
        /// trigger the PropertyChanged to change to the State Deleted to the item.
        /// </summary>
        /// <param name="index"></param>
        protected override void RemoveItem(int index)
        {
            try
            {
                DoLog("Removing item from the collection.", this[index]);
                // Runs for every removal through the base class, including Remove(file) in
                // item_PropertyChanged. Cleanup comes before the base removal, so if it throws,
                // the item stays in the list and the error is only logged.
                PrepareItemForRemoval(this[index]);
                base.RemoveItem(index);
                DoLog("Item removed from the collection successfully.");
            }
            catch (Exception exc)
            {
                DoLog("Error removing item from the collection.", null, exc.ToString());
            }
        }

        /// <summary>
        /// Clears all the items in the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Cleanup the event listener and anything else owned
            // by the DownloadableContent.
            foreach (var item in this)
            {
                // Each item gets the same unhooking and stream disposal as a single removal before
                // the list is emptied.
                PrepareItemForRemoval(item);
            }
            base.ClearItems();
        }

        /// <summary>
        /// Unhooking means a removed item no longer changes the slot counters or forwards logs; the
        /// Remove then Add sequence in item_PropertyChanged relies on this so the item is not
        /// subscribed twice.
        /// </summary>
        private void PrepareItemForRemoval(DownloadableContent file)
        {
            // We no longer be monitoring this item's properties after the removal.
            file.PropertyChanged -= item_PropertyChanged;
            file.OnLogReady -= item_OnLogReady;

            // Clean up the file too... Close it if it's still open.
            if(file.FileStream != null)
                file.FileStream.Dispose();
        }

        #endregion

        #region Private Methods

        void DoLog(string msg, DownloadableContent content = null, string error = null)
        {
            string toLog = string.Format(CultureInfo.InvariantCulture, @"{0}", msg);

            if (content != null)
            {
                toLog += string.Format(CultureInfo.InvariantCulture, @" [GUID:{0}][FILENAME:{1}][FULLNAME:{2}]",
                    content.Guid,
                    content.FileName,
                    content.FullFileName);    
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                toLog += string.Format(CultureInfo.InvariantCulture, @"[ERROR:{0}]", error);
            }
            // Every entry goes out at DEBUG level under the Downloader category, with item
            // identifiers and then the error text appended to the message.
            OnLogReady.IfNotNull(i => i.Invoke(this, new LoggerEventArgs(new LogInfo(
                toLog, "Downloader", LogInfo.LogType.DEBUG, ""))));
        }

        void item_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A sender that is not a DownloadableContent throws here, and the general catch
                // below logs it.
                var file = (DownloadableContent)sender;

                if (e.PropertyName == @"State")
                {
                    DoLog(string.Format(CultureInfo.InvariantCulture, @"Item state changed to '{0}'.", file.State), file);

                    // Finished items leave the list before DownloadFiles runs, so the counts sent
                    // afterwards exclude them; a finished silent item frees a silent slot, but
                    // only manual items are started here.
                    if (file.State == Constants.FileStates.Finished)
                    {
                        // File is finished. We no longer need this file to be listed
                        // in the file-collection.
                        Remove(file);

                        if (file.IsSilentDownload)
                        {
                            _currentSilentDownload--;
                        }
                        else
                        {
                            _currentDownload--;
                        }

                        DownloadFiles();
                        ActiveDownloadCountChanged.IfNotNull(
                            i => i.Invoke(this,
                            new ActiveDownloadCountChangedEventArgs(Count, this.GetManualDownloadsCount(), this.GetSilentDownloadsCount())));
                        OnSingleFileDownloadFinished(new DownloadedContentEventArgs(file));
                    }
                    else if (file.State == Constants.FileStates.Error)
                    {
                        // An errored item frees its slot but stays in the list, so it still shows
                        // in the counts until it is deleted.
                        if (file.IsSilentDownload)
                        {
                            _currentSilentDownload--;
                        }
                        else
                        {
                            _currentDownload--;
                        }

                        DownloadFiles();
                        ActiveDownloadCountChanged.IfNotNull(
                            i => i.Invoke(this,
                            new ActiveDownloadCountChangedEventArgs(Count, this.GetManualDownloadsCount(), this.GetSilentDownloadsCount())));
                        OnErrorOccurred(new DownloadErrorOccurredEventArgs(file.ErrorMessage, file.Guid, file.FileName, file.FullFileName));
                    }
                    else if (file.State == Constants.FileStates.Retrying)
                    {
                        // DownloadFiles passes over silent items, so a silent one is retried here;
                        // it keeps the slot it had.
                        if (file.IsSilentDownload)
                        {
                            file.Download();
                        }
                        // A manual item is restarted by DownloadFiles only if its SyncObject has
                        // RetryRequested set, and neither kind changes a counter here.
                        DownloadFiles();
                    }
                    else if (file.State == Constants.FileStates.Canceled &&
                        !file.SyncObject.DeleteRequested && !file.SyncObject.RetryRequested)
                    {
                        // A plain cancel gives back the slot of the transfer it aborted (an errored
                        // item gave its slot back already) and is reported.
                        if (file.SyncObject.CancelRequested && file.IsSilentDownload)
                        {
                            _currentSilentDownload--;
                        }
                        else if (file.SyncObject.CancelRequested)
                        {
                            _currentDownload--;
                        }
                        // Clearing the flag after releasing the slot means a later Canceled report
                        // for the item gives back nothing, and DownloadFiles no longer skips the
                        // item as being canceled.
                        file.SyncObject.CancelRequested = false;

                        DownloadFiles();
                        // The event is raised after DownloadFiles, so handlers see any item that
                        // pass started.
                        OnDownloadCanceled(new DownloadableContentInfoEventArgs(file));
                    }
                    else if (file.State == Constants.FileStates.Deleted)
                    {
                        // If the file was downloading (an errored item gave its slot back already)
                        DoLog(@"Item marked as deleted.", file);
                        if (file.SyncObject.CancelRequested && file.IsSilentDownload)
                        {
                            _currentSilentDownload--;
                        }
                        else if (file.SyncObject.CancelRequested)
                        {
                            _currentDownload--;
                        }
						
                        // The item leaves the list and its partial file is removed from disk
                        // before the deleted event is raised.
                        Remove(file);
                        RemovePhysicalFile(file);

                        ActiveDownloadCountChanged.IfNotNull(i => i.Invoke(this,
                            new ActiveDownloadCountChangedEventArgs(Count, GetManualDownloadsCount(), GetSilentDownloadsCount())));
                        OnDownloadDeleted(new DownloadableContentInfoEventArgs(file));

                        file = null;

                        //Start Hack for work around to resume downloading paused items
                        DownloadFiles();
                        //End Hack for work around to resume downloading paused items                         
                    }
                    else if (file.State == Constants.FileStates.PendingDeleted)
                    {

                        // Remove the file from the download list
                        DoLog(@"Item marked as deleted.", file);

                        // PendingDeleted gives back no slot. Unlike Deleted, the event is raised
                        // before the file on disk is removed, and no DownloadFiles pass follows.
                        Remove(file);

                        ActiveDownloadCountChanged.IfNotNull(i => i.Invoke(this,
                            new ActiveDownloadCountChangedEventArgs(Count, GetManualDownloadsCount(), GetSilentDownloadsCount())));

                        OnDownloadDeleted(new DownloadableContentInfoEventArgs(file));

                        RemovePhysicalFile(file);

                        file = null;
                    }
                }
                else if (e.PropertyName == @"IsSilentDownload")
                {
                    // Only a change from silent to manual is handled; an item turning silent keeps
                    // its place in the list.
                    if (!file.IsSilentDownload)
                    {
                        DoLog(@"Item marked as  lanbevik Site.");
                        // If the silent download is set to false, then we need to moved it to manual
                        // download. A started one goes on as a manual one: its slot moves too, and
                        // it is resumed if silent downloads had paused it.
                        if (file.State == Constants.FileStates.Downloading || file.State == Constants.FileStates.Canceling ||
                            file.State == Constants.FileStates.Retrying)
                        {
                            // Moving the slot can push _currentDownload past MaxDownloads. For
                            // example, with MaxDownloads at 2, two manual transfers plus the moved
                            // one give 3, and DownloadFiles starts nothing until the count drops
                            // below 2.
                            _currentSilentDownload--;
                            _currentDownload++;
                            file.ResumeDownload();
                        }
                        // Remove unhooks the item, and Add hooks it again and reinserts it ahead
                        // of the silent block. If Add finds a pending item with the same
                        // FullFileName, this item stays out of the list.
                        Remove(file);
						Add(file);
                        OnFileDownloadSilentChanged(new DownloadedContentEventArgs(file));
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure above is logged and swallowed, so it does not propagate back to
                // whatever raised the property change.
                DoLog(@"General error on StateChanged.", null, exc.ToString());
            }
        }

        /// <summary>
        /// Method that is used to remove the physical file
        /// </summary>
        /// <param name="file"></param>
        void RemovePhysicalFile(DownloadableContent file)
        {
            try
            {
                // A delete failure, such as an IOException for a file still in use, is logged with
                // the exception message only, and the item's removal stands.
                if (File.Exists(file.FullFileName))
                {
                    File.Delete(file.FullFileName);
                }
            }
            catch (Exception exc)
            {
                DoLog("Cannot delete partially downloaded file in method 'FileCollection.RemovePhysicalFile': " + exc.Message);
            }
        }

        /// <summary>
        /// Each On helper raises its event with this collection as the sender.
        /// </summary>
        void OnDownloadCanceled(DownloadableContentInfoEventArgs e)
        {
            DownloadCanceled.IfNotNull(i => i.Invoke(this, e));
        }

        void OnDownloadDeleted(DownloadableContentInfoEventArgs e)
        {
            DownloadDeleted.IfNotNull(i => i.Invoke(this, e));
        }

        void OnSingleFileDownloadFinished(DownloadedContentEventArgs e)
        {
            SingleFileDownloadFinished.IfNotNull(i => i.Invoke(this, e));
        }

        void OnFileDownloadSilentChanged(DownloadedContentEventArgs e)
        {
            IsFileDownloadSilentChanged.IfNotNull(i => i.Invoke(this, e));
        }

        void OnErrorOccurred(DownloadErrorOccurredEventArgs e)
        {
            ErrorOccurred.IfNotNull(i => i.Invoke(this, e));
        }

        void item_OnLogReady(object sender, LoggerEventArgs e)
        {
            // Keeps the sender the item's event supplied instead of replacing it with this
            // collection.
            OnLogReady.IfNotNull(i => i.Invoke(sender, e));
        }

        #endregion

        #region Hack for Work Around to Work item Status of Download Related to Process issue with Resume/Pause

        /// <summary>
        /// Resets the current Index
        /// </summary>
        public void ResetIndex()
        {
            // Only the manual counter is zeroed, so DownloadFiles may then start up to
            // MaxDownloads more pending items even while earlier manual transfers are running;
            // _currentSilentDownload is left as it is.
            _currentDownload = 0;

            DownloadFiles();
        }

        private int GetSilentDownloadsCount()
        {
            // Counts every silent item in the list whatever its state, not only the running ones.
            var arrSilentFiles = from item in this
                                    where item.IsSilentDownload == true
                                    select item;
            return arrSilentFiles.Count();
        }

        private int GetManualDownloadsCount()
        {
            // Counts every manual item in the list; together with the silent count it equals
            // Count.
            var arrManualFiles = from item in this
                                 where item.IsSilentDownload == false
                                    select item;
            return arrManualFiles.Count();
        }

        #endregion
    }
}
