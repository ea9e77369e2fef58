/*
 * Handles the results of playlist creation and two playlist grid actions for the main page. When a
 * playlist is created, the event's Source decides what follows: a user-added playlist is put into
 * the tree and selected; persisted or playlist-bound downloads are moved into the downloader; or
 * the tracks in _activeStreaming are made offline. Making tracks offline takes three passes over a
 * copy of those tracks. Tracks already in the media library join the playlist directly, tracks
 * already downloading get the playlist name, and the rest become new downloads. The grid handlers
 * copy dropped tracks into the target playlist and confirm deletion through a popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Core.Media;

// Solsavan Modules
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.CustomTreeView.Controls;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DownloadManager.Controls;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.DataGridPlayList.Controls;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.PopupWindow.Views;


namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage
    {
        #region Event Handlers
        private void _playlistService_CreatePlaylistCompleted(object sender, CreatePlaylistEventArgs e)
        {
            int idx;
            // A failed creation is logged and shown to the user, and nothing is added to the tree.
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_playlistService_CreatePlaylistCompleted", LogInfo.LogType.Error));
                ShowError(Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.CreatePlaylistErrorText, false);

                // On failure the persisted downloads and a downloaded playlist's waiting tracks are
                // cleared so a later completion cannot queue them.
                _activePersistedDownloads.Clear();
                _activePlaylistDownloads.Clear();

                return;
            }

            // A playlist added by the user closes the popup with OK, goes into the tree at its
            // sorted place, is selected and is scrolled into view.
            if (e.Source == PlaylistService.PlaylistSource.AddPlaylist)
            {
                ctrlPopupWindow.Close(PopupWindowResultType.OK);
                idx = CalculateNextTreeIndex(e.NewItem);
                _playlistTreeItem.Items.Insert(idx, e.NewItem);
                ctrlTreeView.SelectItem(e.NewItem);
                SetScrollingOnTreeView(idx);
            }
            else if (e.Source == PlaylistService.PlaylistSource.InitializeActiveDownloads)
            {
                // Restores downloads saved earlier once their playlist exists.
                DoLog(new LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Playlist {0} created. Filling in active downloads.", e.NewItem.FilePath), "persDownloadsPlaylistService_CreatePlaylistCompleted", LogInfo.LogType.Info));

                // The matching entries are copied into a new list first, because the loop removes
                // them from _activePersistedDownloads. Removing them while the lazy Where query is
                // still being enumerated would throw.
                var pendingDownloads = new List<ActiveDownload>(_activePersistedDownloads.Where(p => p.DownloadableContent != null && p.DownloadableContent.DownloadState == DownloadState.Queued));
                foreach (ActiveDownload ad in pendingDownloads)
                    if (ctrlDownloader.Files.Add(ad.DownloadableContent))
                    {
                        _activeDownloads.Add(ad);
                        _activePersistedDownloads.Remove(ad);
                    }

                DoLog(new LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Trying to download files. Active downloads has {0} files.", _activeDownloads.Count), "persDownloadsPlaylistService_CreatePlaylistCompleted", LogInfo.LogType.Info));
                // Downloading starts only after every accepted entry has been queued.
                ctrlDownloader.DownloadFiles();
            }
            else if (e.Source == PlaylistService.PlaylistSource.InitializeActiveDownloadsFromPlaylist)
            {
                DoLog(new LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Playlist {0} created.", e.NewItem.FilePath), "playlistService_CreatePlaylistCompleted", LogInfo.LogType.Info));

                // Unlike the AddPlaylist case, the new node is inserted but not selected or
                // scrolled to.
                _playlistTreeItem.Items.Insert(CalculateNextTreeIndex(e.NewItem), e.NewItem);

                bool lockTaken = false;
                try
                {
                    // The overload with lockTaken, together with the finally block, releases
                    // _lockDownloads only if it was actually acquired, even when the loop throws.
                    System.Threading.Monitor.Enter(_lockDownloads, ref lockTaken);

                    _activePlaylistDownloads.ForEach(i =>
                    {
                        if (ctrlDownloader.Files.Add(i.DownloadableContent))
                        {
                            DoLog(new LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Added into active downloads: {0}", i.DownloadableContent.Guid), "playlistService_CreatePlaylistCompleted", LogInfo.LogType.Info));
                            _activeDownloads.Add(i);
                            // Only downloads the downloader accepted are saved, so the saved set
                            // matches what is queued.
                            _persistedDownloadsService.PersistDownloadAsync(i);
                        }
                    });
                    // The list is cleared whether or not each entry was accepted, so rejected
                    // entries are dropped here.
                    _activePlaylistDownloads.Clear();
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(_lockDownloads);
                }

                DoLog(new LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Active downloads has {0} files.", _activeDownloads.Count), "playlistService_CreatePlaylistCompleted", LogInfo.LogType.Info));
                ctrlDownloader.DownloadFiles();
            }
            else if (e.Source == PlaylistService.PlaylistSource.OfflinePlaylist)
            { 
                // Offline case: the streaming tracks are turned into this playlist's contents.
                idx = CalculateNextTreeIndex(e.NewItem);
                _playlistTreeItem.Items.Insert(idx, e.NewItem);
               
                string _playlistName = e.NewItem.NodeName;
                // Working on a copy lets the passes below remove handled tracks without changing
                // _activeStreaming.
                ObservableCollection<PlaylistItem> _Playlist = new ObservableCollection<PlaylistItem>();
                foreach (PlaylistItem _plitem in _activeStreaming)
                {
                    _Playlist.Add(_plitem);
                }

                if (_Playlist != null && _Playlist.Count > 0)
                {
                    int _ocount = _Playlist.Count;

                    if (_ocount > 0)
                    {
                        // First pass runs backwards so that RemoveAt does not shift indices that
                        // have not been visited yet. A match with a non-empty LocalFilePath is
                        // already on disk, so it is added to the playlist without a download.
                        for (int ind_off = _ocount - 1; ind_off >= 0; ind_off--)
                        {    //For all offline files 
                            PlaylistItem offlineFile = _playlistService.CheckIfItemExistsInMediaLibraryByDownloadUrl(_Playlist[ind_off]);
                            if (!(string.IsNullOrEmpty(offlineFile.LocalFilePath)))
                            {
                                _playlistService.AddPlaylistItemsAsync(_playlistName, offlineFile, false, null);   //Add to playlist
                                _Playlist.RemoveAt(ind_off);  //Remove from local collection
                            }
                        }
                    }

                    _ocount = _Playlist.Count;

                    if (_ocount > 0)
                    {
                        // Second pass finds tracks whose DownloadUrl is already being downloaded.
                        // The saved record is removed from both the manual and silent stores and
                        // then saved again only through the manual service. The playlist name is
                        // added so the finished file also reaches this playlist. The break stops
                        // after the first match, so _Playlist[ind_p] is not read again after it is
                        // removed.
                        for (int ind_p = _ocount - 1; ind_p >= 0; ind_p--)
                        { //For all download in progress 
                            foreach (ActiveDownload _activeDown in _activeDownloads)
                            {
                                if (_activeDown.Item.DownloadUrl == _Playlist[ind_p].DownloadUrl)
                                {   //Means file is already in progress, hence put in active downloads
                                    _persistedDownloadsService.RemovePersistedDownloadAsync(_activeDown);
                                    _PersistedSilentDownloadsService.RemovePersistedDownloadAsync(_activeDown);

                                    if (_activeDown.DownloadableContent.IsSilentDownload) { _activeDown.DownloadableContent.IsSilentDownload = false; } // Make manual false
                                    _activeDown.PlaylistName.Add(_playlistName); // So that after download completed, userdownload can be completed
                                    _Playlist.RemoveAt(ind_p);      // Remove from local Collection
                                    _persistedDownloadsService.PersistDownloadAsync(_activeDown);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Every track left after both passes needs a new download.
                foreach (PlaylistItem _plitem in _Playlist)
                {   //Remaining files to be downloaded
                    PlaylistItem item = new PlaylistItem();
                    item = _plitem.Clone();
                    // The file name is the title plus ".wma", placed directly under the media
                    // library root folder.
                    item.Filename = _plitem.Title + ".wma";
                    item.IsOffline = true;
                    item.LocalFilePath = InitializationParameters.MLRootFolderPath + @"\" + item.Filename;
                    item.Duration = _plitem.Duration;
                    // The media library playlist file becomes the PlaylistPath of the new
                    // download.
                    string _MLPath = InitializationParameters.MLRootFolderPath + @"\" + "Media Library.qpl";

                    // If the system playlist already has this URL, the user decides. Cancel skips
                    // the track, and OK reuses the existing file path instead of making a new
                    // file.
                    string existingFilePath = _playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.SystemPlaylistPath, item);
                    if (!string.IsNullOrEmpty(existingFilePath))
                    {   // Item exists
                        if (MessageBox.Show(string.Format(System.Globalization.CultureInfo.InvariantCulture, Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.FileAlreadyExistsandReplaceConfirmationText, item.Filename), "Information", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        { continue; }
                        else
                        {
                            item.LocalFilePath = existingFilePath;
                        }
                    }
                    else
                    {
                        // When the URL is new but a file with the derived name is already on disk,
                        // CalculateDuplicatefileName gives the download a different path.
                        if (File.Exists(item.LocalFilePath))
                        {
                            //Rename the file name
                            item.LocalFilePath = _playlistService.CalculateDuplicatefileName(new FileInfo(item.LocalFilePath), 1);
                        }
                    }


                    // When the duration text starts with "00:", those three characters are
                    // dropped, so "00:03:45" is shown as "03:45" while "01:02:03" stays unchanged.
                    string strDuration = string.Empty;
                    if (item.Duration.HasValue)
                    {
                        strDuration = item.Duration.ToString();
                        if (strDuration.StartsWith("00:")) strDuration = strDuration.Substring(3);
                    }
                    //Check in active downloads if file already exists there in same path
                    if (_activePlaylistDownloads.Any(fp => fp.DownloadableContent.FullFileName == item.LocalFilePath))
                    {
                        item.LocalFilePath = _playlistService.CalculateDuplicatefileName(new FileInfo(item.LocalFilePath), 1);
                    }

                    // The source URI is the track's download URL with DownloadAppendString
                    // appended. The page dispatcher is handed to the content object, and the chunk
                    // size from settings is cast to int.
                    var dc = new DownloadableContent
                    {
                        AlbumUrl = item.AlbumUrl,
                        CallbackId = item.Filename,
                        Title = item.Title,
                        FullFileName = item.LocalFilePath,
                        FileName = item.Filename,
                        Artist = item.Artist,
                        Playtime = strDuration,
                        Album = item.Album,
                        SourceUri = new Uri(item.DownloadUrl.AbsoluteUri + InitializationParameters.DownloadAppendString),
                        ChunkSizeKB = (int)InitializationParameters.DownloaderSetings.ChunkSize,
                        UIDispatcher = this.Dispatcher,
                        IsSilentDownload = false //For Manual download from playlist
                    };

        
                    // PlaylistName is a list, so one download can feed several playlists, as the
                    // second pass above relies on.
                    var activeDownload = new ActiveDownload
                    {
                        PlaylistPath = _MLPath,
                        PlaylistName = new List<string>(),
                        Item = item,
                        DownloadableContent = dc
                    };
                    activeDownload.PlaylistName.Add(_playlistName);

                    // A download for the same URL already exists, so no second download is queued
                    // for it.
                    if (_activeDownloads.Where(a => a.Item.DownloadUrl == item.DownloadUrl).Any())
                    {
                        // If it's in silent downloads, and it should be downloaded into playlist as well, we need to move it to manual downloads
                        ShiftfromSilenttomanualDownload(activeDownload);
                    }
                    else
                    {
                        //Add item to the download Control
                        if (ctrlDownloader.Files.Add(dc))
                        {
                            // The download is tracked, saved and started only when the downloader
                            // accepts it; otherwise the track is silently skipped.
                            _activeDownloads.Add(activeDownload);
                            _persistedDownloadsService.PersistDownloadAsync(activeDownload);
                            ctrlDownloader.DownloadFiles();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the tree so the newly inserted playlist at playlistItemIndex comes into view.
        /// Index 0, the media library position, never scrolls. The percentage counts root items
        /// plus playlist items: with 3 root items, 5 playlists and index 2, it is (3 + 2 + 1) * 100
        /// / 8 = 75. That sum is computed in integer arithmetic before it becomes a double. The
        /// scroll goes through the UI Automation scroll pattern, where -1 leaves the horizontal
        /// position unchanged. Any exception, including a missing peer or pattern, is only logged
        /// as a message.
        /// </summary>
        private void SetScrollingOnTreeView(int playlistItemIndex)
        {
            try
            {
                //scroll only if new tree item is created (excluding media library)
                if (playlistItemIndex != 0)
                {
                    //Force update so that tree view position is updated to include newly added playlist
                    ctrlTreeView.UpdateLayout();
                    //Get Count of Items
                    int totItems = ctrlTreeView.Items.Count + _playlistTreeItem.Items.Count;
                    //Get position where scroll needs to be
                    double sposition = ((ctrlTreeView.Items.Count + playlistItemIndex + 1) * 100) / totItems;
                    //Scroll there
                    TreeViewAutomationPeer treeViewPeer = FrameworkElementAutomationPeer.CreatePeerForElement(ctrlTreeView) as TreeViewAutomationPeer;
                    IScrollProvider scrollProvider = treeViewPeer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
                    scrollProvider.SetScrollPercent(-1, sposition);
                }
            }
            catch (Exception e)
            {
                DoLog(new LogInfo(e, "SetScrollingontreeview", LogInfo.LogType.Message));
            }
        }

        /// <summary>
        /// Returns the insert position that keeps fixed nodes first and user playlists sorted by
        /// NodeName. With 2 fixed nodes and user playlists "Alpha" and "Zeta", a new "Mix" sorts to
        /// position 1 among them, giving index 2 + 1 = 3. This assumes fixed nodes come before user
        /// nodes in Items. An empty tree item gives 0.
        /// </summary>
        private int CalculateNextTreeIndex(TreeItem treeitem)
        {
            int idx;
            // If there are any playlist items
            if (_playlistTreeItem.Items.Count > 0)
            {
                // Create a list of user created playlists
                List<TreeItem> userplaylistitem = _playlistTreeItem.Items.Where(p => p.IsFixed == false).ToList();
                // Add the new playlist item
                userplaylistitem.Add(treeitem);
                // Sort by node name
                userplaylistitem = userplaylistitem.OrderBy(p => p.NodeName).ToList();
                // Return the index
                idx = _playlistTreeItem.Items.Where(p => p.IsFixed == true).Count() + userplaylistitem.IndexOf(treeitem);
            }
            // Or place it in the playlist index of media library
            else
            {
                idx = 0;
            }

            return idx;
        }

        /// <summary>
        /// Copies dragged grid tracks into the playlist under the pointer. A drop with no target
        /// node, or on a node that disallows drops, only shows an error.
        /// </summary>
        private void ctrlDataGridPlaylist_ItemDroppedOnTarget(object sender, CustomEventArgs<List<PlaylistItem>> e)
        {
            if (_draggedOverTreeItem == null || !_draggedOverTreeItem.AllowDrop)
            {
                ShowError(Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.CantmoveitemsText, false);
                return;
            }

            //Create a copy as we will remove any items that already exist
            ObservableCollection<PlaylistItem> itemsToBeMoved = new ObservableCollection<PlaylistItem>(e.Value);
            // The loop runs over a separate copy because itemsToBeMoved is changed inside it.
            // Tracks the target playlist already has are left out, so they are not added twice.
            foreach (PlaylistItem item in new ObservableCollection<PlaylistItem>(e.Value))
            {
                //Check if item already exists in the playlist we are dragging to
                if (_playlistService.CheckIfItemExists(_draggedOverTreeItem.NodeName, item))
                {
                    itemsToBeMoved.Remove(item);
                }
            }

            //Need to make copies as event uses ref type
            var copies = new ObservableCollection<PlaylistItem>(itemsToBeMoved.Select(pl => pl.Clone()));

            // Clones are sent so the target playlist does not share PlaylistItem instances with
            // the source grid; an empty list is still passed on.
            _playlistService.AddPlaylistItemsAsync(_draggedOverTreeItem.NodeName, copies, true, null);
        }

        /// <summary>
        /// Asks for confirmation before deleting the selected grid tracks; nothing is deleted here.
        /// With no selection it shows an error and stops.
        /// </summary>
        private void ctrlDataGridPlaylist_DeleteClicked(object sender, EventArgs e)
        {
            bool doDeletePhysicalFile = false;
            try
            {
                if (ctrlDataGridPlaylist.SelectedItems.Count == 0)
                {
                    ShowError(Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.NoitemselectedttodeleteText, false);
                    return;
                }
                // The OKCancel popup is wired to a DeleteConfirmation that holds this page and the
                // delete flag, passed here as false. Its handler runs when the user chooses.
                var popupMessageBoxDeleteConfirm = new Zaldalin.Solsavan.PopupWindow.Views.PopupMessageBox(Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.DeleteItemsConfirmText, Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.PopupMessageBoxButton.PopupMessageBoxButtons.OKCancel);
                // The confirmation closes the popup; on OK it deletes the selected tracks.
                var confirmation = new DeleteConfirmation { Context = new DeleteContext { Page = this, doDeletePhysicalFile = doDeletePhysicalFile }, _popupMessageBoxDeleteConfirm = popupMessageBoxDeleteConfirm };
                popupMessageBoxDeleteConfirm.OnOkCancelClicked += confirmation.DeleteConfirm_OkCancelClicked;
                ctrlPopupWindow.Show(popupMessageBoxDeleteConfirm,
                    Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.DeleteconfirmText,
                    300,
                    150,
                    false);
            }
            catch (Exception ex)
            {
                // If building or showing the popup fails, the busy indicator is hidden and the
                // error is logged rather than rethrown.
                HidectrlBusyIndicator();
                DoLog(new LogInfo(ex, "ctrlDataGridPlaylist_DeleteClicked", LogInfo.LogType.Error));
            }
        }


        #endregion
    }
}
