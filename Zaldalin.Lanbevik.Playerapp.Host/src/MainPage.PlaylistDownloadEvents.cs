/*
 * Turns a parsed download-playlist command into queued downloads, and keeps the shared download
 * state in step with events from the downloader control. The command handler rejects errors, empty
 * playlists, playlists already in the library and playlists already downloading. For each
 * remaining item it either asks the user about overwriting an existing file or builds an
 * ActiveDownload and adds it to _activePlaylistDownloads. The downloader handlers for delete,
 * cancel, finish and silent change look up the matching entry in _activeDownloads, comparing its
 * the_local_path with the content's FullFileName. Both lists are read and changed only under
 * _lockDownloads. Stored records go to _PersistedSilentDownloadsService or
 * _persistedDownloadsService, chosen by the entry's IsSilentDownload flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Collections.Generic;
//ZALDALIN libraries
using Zaldalin.Solsavan.DownloadManager;
using System.Windows.Browser;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Solsavan.CustomTreeView;
using Microsoft.SilverlightMediaFramework.Core.Media;
using LanbeVikResources = Zaldalin.Solsavan.Resource;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Event handlers


        /// <summary>
        /// CmdParsingService DownloadPlaylistCommandCompleted.
        /// </summary>        
        private void _cmdParsingService_DownloadPlaylistCommandCompleted(object sender, ParseDownloadPlaylistCommandCompletedEventArgs e)
        {
            // These three locals are declared once and reassigned on each loop pass; they only
            // carry values into the overwrite-notification branch.
            string itemFilePath;
            DownloadableItem downloadableItem;
            Notification overwriteNotification;

            // A parse error ends the handler before anything is queued or any playlist is created.
            if (e.Error != null)
            {
                this.DoLog(new LogInfo(e.Error, "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.ERROR));
                // The message names the playlist only when the parser returned its name; otherwise
                // the user gets the generic restart/reinstall text.
                if (!String.IsNullOrEmpty(e.PlaylistName))
                {
                    ShowError(String.Format(CultureInfo.InvariantCulture, LanbeVikResources.LanguageResources.ApplicationStrings.DownloadAllErrorText, e.PlaylistName), false);
                }
                else
                {
                    ShowError(LanbeVikResources.LanguageResources.ApplicationStrings.RestartReinstallMessageText, false);
                }
                return;
            }
            //check if there are items in the playlist
            if (e.Items == null || e.Items.Count <= 0)
            {
                // A null list and an empty list are treated the same: a warning is logged and no
                // playlist is created.
                this.DoLog(new LogInfo("No items to download.", "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.WARNING));
                return;
            }

            // Check if the playlist already exists in the MediaLibrary.
            if (_playlistService.PlaylistExists(e.PlaylistName))
            {
                // A playlist of the same name already in the library blocks the whole download,
                // with no per-item overwrite prompts.
                ShowError(String.Format(CultureInfo.InvariantCulture, LanbeVikResources.LanguageResources.ApplicationStrings.PlaylistAlreadyExistsandRemovePriorDownloading, e.PlaylistName), false);
                return;
            }

            // The duplicate checks and the adds run under the same lock the downloader handlers
            // take, so those handlers cannot change either list between a check and the matching
            // add.
            lock (_lockDownloads)
            {
                DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Active playlist downloads has {0} items.", _activePlaylistDownloads.Count()), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.WARNING));
                DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Active downloads has {0} items.", _activeDownloads.Count()), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.WARNING));
                //check if the item is already downloaded
                if (_activeDownloads.Where(x => x.PlaylistName.Contains(e.PlaylistName)).FirstOrDefault() != null)
                {
                    // PlaylistName is a list of names, so Contains matches only a whole, equal
                    // name and not part of one.
                    ShowError(LanbeVikResources.LanguageResources.ApplicationStrings.SomeitemsalreadydownloadingText, false);
                    return;
                }

                // check if the playlist is already being downloaded. This means
                // that there's no point in downloading it again.
                if (_activePlaylistDownloads.Where(x => x.PlaylistName.Contains(e.PlaylistName)).FirstOrDefault() != null)
                {
                    // The same exact-name test, applied this time to items already queued by an
                    // earlier download command.
                    ShowError(LanbeVikResources.LanguageResources.ApplicationStrings.PlaylistAlreadyDownloadingText, false);
                    return;
                }

                this.DoLog(new LogInfo("Adding items into active playlist downloads.", "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.WARNING));

                // Add the playlist items in the queue to be downloaded.
                foreach (PlaylistItem item in e.Items)
                {
                    // An unavailable item is logged and skipped, and the other items of the
                    // playlist still go ahead.
                    if (!item.IsAvailable)
                    {
                        this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Playlist item {0} from {1} playlist is unavailable and won't be downloaded.", item.Title, e.PlaylistName), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.WARNING));
                        continue;
                    }
                    // Check if item already exists in MediaLibrary
                    itemFilePath = _playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.SystemPlaylistPath, item);
                    // A non-empty path means the library already holds an item with this download
                    // URL, so nothing is queued here. Instead the user gets an OK/Cancel
                    // notification whose sender is a DownloadableItem holding everything needed to
                    // queue the item later.
                    if (!String.IsNullOrEmpty(itemFilePath))
                    {
                        downloadableItem = new DownloadableItem() { PlayItem = item, PlaylistPath = e.PlaylistPath, PlaylistName = e.PlaylistName };
                        overwriteNotification = new Notification(
                                                                downloadableItem, //sender
                                                                String.Format(CultureInfo.InvariantCulture, LanbeVikResources.LanguageResources.ApplicationStrings.FileAlreadyExistsandReplaceConfirmationText, item.Filename),
                                                                3, //icon
                                                                LanbeVikResources.LanguageResources.ApplicationStrings.OkText,
                                                                 LanbeVikResources.LanguageResources.ApplicationStrings.CancelText,
                                                               Visibility.Visible,
                                                               Visibility.Visible);

                        this.AddNewNotification(overwriteNotification);
                    }
                    else
                    {
                        // The file on disk is not in the library by URL, so it is given a new name
                        // with CalculateDuplicatefileName, starting its counter at 1. The existing
                        // file is not overwritten.
                        if (System.IO.File.Exists(item.LocalFilePath))
                        {
                            item.LocalFilePath = _playlistService.CalculateDuplicatefileName(new System.IO.FileInfo(item.LocalFilePath), 1);
                        }

                        string runTime = string.Empty;
                        // runTime stays empty when the duration is unknown. For example, 3 minutes
                        // 45 seconds prints as "00:03:45" and is shown as "03:45", while
                        // "01:02:03" keeps its hour part.
                        if (item.Duration.HasValue)
                        {
                            runTime = item.Duration.ToString();
                            if (runTime.StartsWith("00:"))
                            {
                                runTime = runTime.Substring(3);
                            }
                        }
                        // A second rename covers a file that is not on disk yet but is already the
                        // target of another queued playlist download.
                        if (_activePlaylistDownloads.Any(x => x.Item.LocalFilePath == item.LocalFilePath))
                        {
                            item.LocalFilePath = _playlistService.CalculateDuplicatefileName(new System.IO.FileInfo(item.LocalFilePath), 1);
                        }

                        // The content carries the final, possibly renamed, local path. Its source
                        // URI is the item's absolute download URL with
                        // InitializationParameters.DownloadAppendString appended as plain text.
                        // The chunk size is cast to int, and the download is marked manual (not
                        // silent).
                        var downloadContent = new DownloadableContent()
                        {
                            AlbumUrl = item.AlbumUrl,
                            CallbackId = item.Filename,
                            Title = item.Title,
                            FullFileName = item.LocalFilePath,
                            FileName = item.Filename,
                            Artist = item.Artist,
                            Playtime = runTime,
                            Album = item.Album,
                            SourceUri = new Uri((item.DownloadUrl.AbsoluteUri + InitializationParameters.DownloadAppendString)),
                            ChunkSizeKB = (int)InitializationParameters.DownloaderSetings.ChunkSize,
                            UIDispatcher = this.Dispatcher,
                            IsSilentDownload = false
                        };

                        // The playlist name list starts empty. The branch below decides whether
                        // this playlist's name goes into it.
                        var activeDownload = new ActiveDownload()
                        {
                            PlaylistPath = e.PlaylistPath,
                            PlaylistName = new List<string>(),
                            Item = item,
                            DownloadableContent = downloadContent
                        };

                        // check if there's at least one active download that has the same playlist name
                        bool addItem = true;
                        // If an active download already lists this playlist name, the new entry is
                        // not queued. Otherwise the else branch gives the new entry the name and
                        // marks it for queuing.
                        if (_activeDownloads != null && _activeDownloads.Where(x => x.PlaylistName.Contains(e.PlaylistName)).Any())
                        {
                            ActiveDownload fromActiveDownload = _activeDownloads.Where(x => x.PlaylistName.Contains(e.PlaylistName)).FirstOrDefault();
                            if (!fromActiveDownload.PlaylistName.Contains(e.PlaylistName))
                            {
                                // The stored record is removed and then stored again, so the
                                // persisted copy holds the extended name list.
                                fromActiveDownload.PlaylistName.Add(e.PlaylistName);
                                _persistedDownloadsService.RemovePersistedDownloadAsync(fromActiveDownload);
                                _persistedDownloadsService.PersistDownloadAsync(fromActiveDownload);
                                addItem = false;                            

                            }
                            else
                            { //when the playlist name is the same
                                addItem = false;
                              
                            }
                        }
                        else
                        {                  
                            // A fresh entry belongs to exactly one playlist, the one being
                            // downloaded now.
                            activeDownload.PlaylistName.Add(e.PlaylistName);
                            addItem = true;                      
                        }
                        //When manualDownload and SilentDownload with same item comes then Shifting from SilentDownload to manualDownload
                        if (_activeDownloads.Where(x => (x.the_local_path == item.LocalFilePath)).Any())
                        {
                            // An entry in _activeDownloads already targets this local path, so
                            // that download is switched to manual instead of queuing a second one.
                            // In that case this new entry is never added to
                            // _activePlaylistDownloads.
                            ShiftfromSilenttomanualDownload(activeDownload);
                        }
                        else
                        {
                            if (addItem)
                            {
                                // Only entries that pass both the playlist-name and local-path
                                // tests reach the queue.
                                _activePlaylistDownloads.Add(activeDownload);
                            }
                        }
                    }
                }
                DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Active playlist downloads has {0} files.", _activePlaylistDownloads.Count), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.DEBUG));
            }

            //Asynchronously download this playlist.
            DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Items added into active playlist downloads. Creating playlist {0}", e.PlaylistName), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.WARNING));
            // The playlist is created after the lock is released. It is created for every command
            // that passed the early checks, even when every item was skipped or turned into an
            // overwrite notification.
            _playlistService.CreatePlaylistAsync(InitializationParameters.MLRootFolderPath, e.PlaylistName, PlaylistService.PlaylistType.LocalPlaylist, PlaylistService.PlaylistSource.DownloadPlaylist);

        }

        /// <summary>
        /// For shifting from silentDownload to ManualDownload.
        /// </summary>
        /// <param name="activeDownload"></param>
        /// 
        private void ShiftfromSilenttomanualDownload(ActiveDownload activeDownload)
        {
            // The match is made on the_local_path, which is the same key the downloader event
            // handlers use. If nothing matches, the method does nothing.
            ActiveDownload _currentDownload = _activeDownloads.Where(x => x.the_local_path == activeDownload.the_local_path).FirstOrDefault();

            if (_currentDownload != null)
            {
                // Clearing the flag first means the download is now treated as manual. Its stored
                // record is then moved from the silent store to the manual store, and the
                // downloader is restarted.
                _currentDownload.DownloadableContent.IsSilentDownload = false;
                _PersistedSilentDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                _persistedDownloadsService.PersistDownloadAsync(_currentDownload);
                ctrlDownloader.DownloadFiles();
            }
        }

        /// <summary>
        /// ctrlDownloaderDownloadDeleted
        /// </summary>
        private void ctrlDownloader_DownloadDeleted(object sender, DownloadableContentInfoEventArgs e)
        {
            try
            {
                ActiveDownload _currentDownload;
                lock (_lockDownloads)
                {
                    this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Deleting download: {0}:{1}", e.Content.Guid, e.Content.FullFileName), "ctrlDownloader_DownloadDeleted", LogInfo.LogType.WARNING));
                    // If no active download matches, _currentDownload is null. The dereference
                    // below then throws, and the empty catch ends the handler without logging the
                    // second message.
                    _currentDownload = _activeDownloads.Where(x => x.the_local_path == e.Content.FullFileName).FirstOrDefault();
                   
                    // The entry leaves the in-memory list before its record is deleted. The
                    // IsSilentDownload flag picks which store the record is deleted from.
                    _activeDownloads.Remove(_currentDownload);
                    if (_currentDownload.DownloadableContent.IsSilentDownload == true)
                    {
                        _PersistedSilentDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                    }
                    else
                    {
                        _persistedDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                    }
                    this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Download deleted: {0}:{1}", e.Content.Guid, e.Content.FullFileName), "ctrlDownloader_DownloadDeleted", LogInfo.LogType.WARNING));
                }
            }
            catch { }
        }

        /// <summary>
        /// ctrlDownloader_DownloadCanceled. Its stored record is removed, so a canceled download is
        /// not resumed at the next start. It stays in the download list, to be retried or deleted, so
        /// its active download stays until it finishes (SingleFileDownloadFinished) or is deleted
        /// (DownloadDeleted).
        /// </summary>
        private void ctrlDownloader_DownloadCanceled(object sender, DownloadableContentInfoEventArgs e)
        {
            ActiveDownload _currentDownload;
            try
            {
                lock (_lockDownloads)
                {
                    this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Canceling download: {0}:{1}", e.Content.Guid, e.Content.FullFileName), "ctrlDownloader_DownloadCanceled", LogInfo.LogType.WARNING));
                    _currentDownload = _activeDownloads.Where(x => x.the_local_path == e.Content.FullFileName).FirstOrDefault();
                    // Unlike a delete, the entry stays in _activeDownloads, and only its stored
                    // record is dropped from the store that matches its silent flag.
                    if (_currentDownload.DownloadableContent.IsSilentDownload == true)
                    {
                        _PersistedSilentDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                    }
                    else
                    {
                        _persistedDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                    }
                    this.DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture, "Download canceled: {0}:{1}", e.Content.Guid, e.Content.FullFileName), "ctrlDownloader_DownloadCanceled", LogInfo.LogType.WARNING));
                }
            }
            catch { }
        }

        /// <summary>
        /// ctrlDownloader_SingleFileDownloadFinished
        /// </summary>
        private void ctrlDownloader_SingleFileDownloadFinished(object sender, DownloadedContentEventArgs e)
        {
            try
            {
                // This flag is cleared on every finished file, before the lock is taken.
                _playAllInitiated = false;
                string playlistName;
                ActiveDownload _currentDownload;
                lock (_lockDownloads)
                { //After complete downloading  only refreshing the DynamicPlaylist
                    // Only the recent-downloads part of the dynamic tree is refreshed; other
                    // playlists are not rebuilt here.
                    _dynamicPlaylistService.ApplyRefreshEventOnDynamicTree(TreeItem.RefreshEventType.RecentDownloads, this.ActivePlaylist);
                    _currentDownload = _activeDownloads.Where(x => x.the_local_path == e.Content.FullFileName).FirstOrDefault();
                    // The entry is removed and the item marked offline before it is handed to the
                    // player or to the playlists.
                    _activeDownloads.Remove(_currentDownload);
                    _currentDownload.Item.IsOffline = true;
                    if (_currentDownload.DownloadableContent.IsSilentDownload == true)
                    {
                        _PersistedSilentDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                    }
                    else
                    {
                        _persistedDownloadsService.RemovePersistedDownloadAsync(_currentDownload);
                    }
                    foreach (var name in _currentDownload.PlaylistName)
                    {
                        playlistName = name;
                        // The item is appended to the running player playlist when the user is
                        // viewing one of its playlists. This happens in two cases: the name equals
                        // TreeNodes.LanbeVikMediaLibrary while the library node is active, or the
                        // name equals the active playlist's NodeName. For example, PlaylistName
                        // ["Road Trip"] with the active node "Road Trip" adds the item at once.
                        if (this.ActivePlaylist != null && ((playlistName == TreeNodes.LanbeVikMediaLibrary && this.ActivePlaylist == this._mediaLibraryTreeItem) || playlistName == this.ActivePlaylist.NodeName))
                        {
                            ctrlPlayer.Player.Playlist.Add(_currentDownload.Item);
                        }
                    }
                    // The library entry is added only when no item with this download URL is there
                    // yet. This guards against a duplicate when the same file was also requested
                    // for another playlist.
                    if (String.IsNullOrEmpty(_playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.SystemPlaylistPath, _currentDownload.Item)))
                    {
                        _playlistService.AddPlaylistItemsAsync("Media Library", _currentDownload.Item, true, _currentDownload.PlaylistPath);
                    }
                    foreach (var name in _currentDownload.PlaylistName)
                    {
                        playlistName = name;
                        // Each other named playlist gets the item too; empty names and the literal
                        // "Media Library" are skipped because the step above covers the library.
                        if (!String.IsNullOrEmpty(playlistName) && playlistName != "Media Library")
                        {
                            _playlistService.AddPlaylistItemsAsync(playlistName, _currentDownload.Item, false, null);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// ctrlDownloader_IsFileDownloadSilentChanged
        /// </summary>
        private void ctrlDownloader_IsFileDownloadSilentChanged(object sender, DownloadedContentEventArgs e)
        {
            ActiveDownload _currentDownload;
            // Monitor.Enter with lockTaken is used in place of a lock statement. The finally block
            // releases the lock only if it was really acquired, even when the lookup or the
            // downloader call throws.
            bool lockTaken = false;
            try
            {
                lockTaken = false;
                System.Threading.Monitor.Enter(this._lockDownloads, ref lockTaken);
                _currentDownload = _activeDownloads.Where(x => x.the_local_path == e.Content.FullFileName).FirstOrDefault();
                // The pause-and-restart step runs only when the changed download is now manual. In
                // that case the silent downloads are paused and the download list is started
                // again.
                if (_currentDownload != null && _currentDownload.DownloadableContent.IsSilentDownload == false)
                {
                    this.PauseSilentDownloads();
                    this.ctrlDownloader.Files.DownloadFiles();
                }
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(this._lockDownloads);
            }
        }

        #endregion
    }
}
