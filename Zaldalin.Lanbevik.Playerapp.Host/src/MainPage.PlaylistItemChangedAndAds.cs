/*
 * Handles the player moving to a new track. If a Next change lands on the first item with repeat
 * and shuffle off, playback stops and the playlist is cleared. Otherwise the code may rebuild the
 * player's playlist from the grid's filter, a changed sort or a manual reorder and then jump to
 * the item next to the one that was playing. After that it chooses between a local copy, a queued
 * silent download or playing as is, blocks signed-out users from protected items and refreshes the
 * ads. The handlers share ActivePlaylist, _selectedTreeItem, playlistSortDescription,
 * activeSearchText, _activeDownloads and _adArgumentsReplacements with the rest of MainPage.
 */
using System;
using System.Linq;
using System.Windows;
using Zaldalin.Solsavan.Logger;
using System.IO.IsolatedStorage;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Core;
using Zaldalin.Solsavan.DownloadManager;
using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Advertisement = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.Advertisement;
using Zaldalin.Solsavan.DataGridPlayList;
using Zaldalin.Solsavan.CustomTreeView;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Globalization;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;
using System.Windows.Data;
using System.Net.NetworkInformation;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Public Methods
        /// <summary>
        /// Playlist item change notification sent by the player
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">item encapsulated within the CustomEventArgs value property</param>
        private void Player_PlaylistItemChanged(object sender, CustomEventArgs<PlaylistItem> e)
        {
            // Running off the end of the list can only happen when the change came from advancing
            // to the next item.
            if (ctrlPlayer.Player.PlaylistItemChangeReason == PlaylistItemChangeReasonType.Next)
            {
                // Reaching index 0 through Next with repeat and shuffle both off means the last
                // track has finished, so playback ends instead of starting the list again.
                if (ctrlPlayer.Player.Playlist.IndexOf(e.Value) == 0 && !ctrlPlayer.Player.PlaylistItemRepeat && !ctrlPlayer.Player.PlaylistItemShuffle)
                {
                    ctrlPlayer.Player.Stop();
                    // if explicit end of playlist then clear current playlist
                    if (ctrlPlayer.Player.Playlist.Count > 0)
                    {
                        ctrlPlayer.Player.Playlist.Clear();
                        // Passing null clears the grid's playing-item marker once the player's
                        // list is empty.
                        ctrlDataGridPlaylist.SetPlayingItem(null);
                    }
                    // This return skips the reorder, download, authentication and ad steps, and
                    // also the SongRedirect and icon update at the end of the method.
                    return;
                }
            }

            // A null item skips all per-track work but still reaches the SongRedirect and icon
            // update at the end.
            if (e.Value != null)
            {
                PlaylistItem objPlaylistItemForSearch;
                int? indexFound;

                #region SortState Auto
                
                // Reordering runs only when the grid has a view, a playlist is playing and a tree
                // node is selected. Otherwise the item the player picked is kept.
                if (ctrlDataGridPlaylist.PCVSource != null && ActivePlaylist != null && _selectedTreeItem != null)
                {
                    // check if no item filter is applied to current playlist
                    bool CurrentPlaylistHaveFilter = false;
                    // The filter is inferred, not read: the playing playlist is the selected node,
                    // and the grid view's item count differs from the player's count. Example: the
                    // player holds 20 items and a search leaves 5 in the view, so the filtered
                    // path runs.
                    if (ActivePlaylist == (object)_selectedTreeItem && ctrlDataGridPlaylist.PCVSource.TotalItemCount != ctrlPlayer.Player.Playlist.Count)
                    {
                        CurrentPlaylistHaveFilter = true;
                    }
                    //When filter is applied to playlist be if have item or no item
                    if (CurrentPlaylistHaveFilter)
                    {
                        // At least one visible item means the next track comes from the filtered
                        // view. An empty view stops everything below.
                        if (ctrlDataGridPlaylist.PCVSource.TotalItemCount > 0)
                        {
                            // The search starts from the item that played before this change, or
                            // from the new item when there was none.
                            objPlaylistItemForSearch = ctrlPlayer.Player.PrevPlaylistItem;
                            if (objPlaylistItemForSearch == null)
                            {
                                objPlaylistItemForSearch = e.Value;
                            }

                            // If the starting item passes the filter, its position in the view
                            // sets the next index. Otherwise playback restarts at the view's first
                            // row.
                            if (ctrlDataGridPlaylist.PCVSource.PassesFilter(objPlaylistItemForSearch))
                            {
                                indexFound = ctrlDataGridPlaylist.PCVSource.IndexOf(objPlaylistItemForSearch);
                                if (indexFound != null)
                                {
                                    // Example: 5 visible items and the previous item at index 2
                                    // gives 3. At index 4 with continuous play on, it wraps to 0.
                                    int indexToPlay = (indexFound.Value == ctrlDataGridPlaylist.PCVSource.TotalItemCount - 1 && ctrlPlayer.Player.ContinuousPlay) ? 0 : indexFound.Value + 1;
                                    // The playlist is rebuilt from the view before the jump. The
                                    // same item is then passed for both GoToPlaylistItem
                                    // arguments, together with the original change reason.
                                    CreatePlaylistFromDataGridState(ctrlDataGridPlaylist.PCVSource);
                                    ctrlPlayer.Player.GoToPlaylistItem((PlaylistItem)ctrlDataGridPlaylist.PCVSource[indexToPlay], (PlaylistItem)ctrlDataGridPlaylist.PCVSource[indexToPlay], ctrlPlayer.Player.PlaylistItemChangeReason);
                                }
                            }
                            else
                            {
                                CreatePlaylistFromDataGridState(ctrlDataGridPlaylist.PCVSource);
                                ctrlPlayer.Player.GoToPlaylistItem((PlaylistItem)ctrlDataGridPlaylist.PCVSource[0], (PlaylistItem)ctrlDataGridPlaylist.PCVSource[0], ctrlPlayer.Player.PlaylistItemChangeReason);
                            }
                        }
                        else
                        {
                            // No item passes the filter, so the grid's marker is cleared, playback
                            // stops and the player's playlist is emptied.
                            ctrlDataGridPlaylist.SetPlayingItem(null);
                            ctrlPlayer.Player.Stop();
                            ctrlPlayer.Player.Playlist.Clear();
                        }

                        // The filtered case returns here in every outcome, so no download,
                        // authentication or ad step runs for this change.
                        return;
                    }
                    // when no filter is applied to current playlist

                    if (ctrlPlayer.Player.PlaylistItemChangeReason != PlaylistItemChangeReasonType.NewTrack)
                    {
                        // keep sorting of current datagrid
                        if (ActivePlaylist == _selectedTreeItem)
                        {
                            // When the playing playlist is also the one on screen, its grid sort
                            // is saved to the node before the comparison below reads
                            // ActivePlaylist.SortDescriptionDataGrid.
                            SaveSortDescriptions(_selectedTreeItem);
                        }

                        // give first preference to a changed sort state of the playing playlist
                        if (ActivePlaylist.SortDescriptionDataGrid.PropertyName != playlistSortDescription.PropertyName || ActivePlaylist.SortDescriptionDataGrid.Direction != playlistSortDescription.Direction)
                        {
                            // A stored sort that differs in property or direction from the last
                            // applied sort takes first place. It becomes the applied sort, so the
                            // next change compares against it.
                            playlistSortDescription = ActivePlaylist.SortDescriptionDataGrid;

                            PagedCollectionView pcvSource;
                            if (ActivePlaylist == _selectedTreeItem)
                            {
                                pcvSource = ctrlDataGridPlaylist.PCVSource;
                            }
                            else
                            {
                                // For a playlist that is not on screen, a fresh view over the
                                // player's current list is sorted by the stored description. A
                                // null property name adds no sort.
                                pcvSource = new PagedCollectionView(ctrlPlayer.Player.Playlist);
                                if (playlistSortDescription.PropertyName != null)
                                {
                                    pcvSource.SortDescriptions.Add(playlistSortDescription);
                                }
                            }

                            // The previously playing item's position in the sorted view anchors
                            // the step forward or back.
                            indexFound = pcvSource.IndexOf(ctrlPlayer.Player.PrevPlaylistItem);
                            if (indexFound != null)
                            {
                                // Any change reason other than Next or Previous leaves the target
                                // at index 0.
                                int indexToPlay = 0;
                                if (ctrlPlayer.Player.PlaylistItemChangeReason == PlaylistItemChangeReasonType.Next)
                                {
                                    // Next wraps from the last index to 0 only with continuous
                                    // play on. Example: 10 items with the previous one at 9 gives
                                    // 0, and at 4 gives 5.
                                    indexToPlay = (indexFound.Value == ctrlPlayer.Player.Playlist.Count - 1 && ctrlPlayer.Player.ContinuousPlay) ? 0 : indexFound.Value + 1;
                                }
                                else if (ctrlPlayer.Player.PlaylistItemChangeReason == PlaylistItemChangeReasonType.Previous)
                                {
                                    // Previous wraps from 0 to the last index only with continuous
                                    // play on. Example: 10 items with the previous one at 0 gives
                                    // 9, and at 3 gives 2.
                                    indexToPlay = (indexFound.Value == 0 && ctrlPlayer.Player.ContinuousPlay) ? ctrlPlayer.Player.Playlist.Count - 1 : indexFound.Value - 1;
                                }
                                CreatePlaylistFromDataGridState(pcvSource);
                                // The target is read by index from the player's rebuilt playlist,
                                // so the rebuild must come first for the index to match the sorted
                                // order.
                                ctrlPlayer.Player.GoToPlaylistItem(ctrlPlayer.Player.Playlist[indexToPlay], ctrlPlayer.Player.Playlist[indexToPlay], ctrlPlayer.Player.PlaylistItemChangeReason);
                                return;
                            }
                        }
                        // second preference to Manual Order change
                        else if ((ActivePlaylist == _selectedTreeItem && ActivePlaylist.TreeItemReorderState == TreeItem.ReorderState.Reorder) || ActivePlaylist.TreeItemReorderState == TreeItem.ReorderState.ReOrdered)
                        {
                            // Manual order applies when the on-screen playing playlist is in
                            // Reorder state or the playing node is already ReOrdered. A pending
                            // Reorder is saved before the source is read.
                            if (ActivePlaylist.TreeItemReorderState == TreeItem.ReorderState.Reorder)
                            {
                                SaveOrdering(ActivePlaylist);
                            }

                            // get latest source for playlist change
                            PagedCollectionView pcvSource;
                            if (ActivePlaylist == _selectedTreeItem)
                            {
                                pcvSource = ctrlDataGridPlaylist.PCVSource;
                            }
                            else
                            {
                                // A playlist that is not on screen is reloaded by node type. The
                                // current search text, if any, is applied as the filter, so the
                                // view matches what the grid would show.
                                pcvSource = new PagedCollectionView(GetLatestPlaylist(ActivePlaylist));
                                if (!string.IsNullOrEmpty(activeSearchText))
                                {
                                    pcvSource.Filter = FilterBySearchText;
                                }
                            }

                            indexFound = pcvSource.IndexOf(ctrlPlayer.Player.PrevPlaylistItem);
                            // The state is reset right after the lookup, even when the item is not
                            // found. A reorder therefore affects only one track change until it is
                            // set again.
                            ActivePlaylist.TreeItemReorderState = TreeItem.ReorderState.Resetted;
                            if (indexFound != null)
                            {
                                int indexToPlay = 0;
                                if (ctrlPlayer.Player.PlaylistItemChangeReason == PlaylistItemChangeReasonType.Next)
                                {
                                    // The bounds here come from the view's TotalItemCount, which
                                    // can differ from the player's count when a search filter is
                                    // set.
                                    indexToPlay = (indexFound.Value == pcvSource.TotalItemCount - 1 && ctrlPlayer.Player.ContinuousPlay) ? 0 : indexFound.Value + 1;
                                }
                                else if (ctrlPlayer.Player.PlaylistItemChangeReason == PlaylistItemChangeReasonType.Previous)
                                {
                                    indexToPlay = (indexFound.Value == 0 && ctrlPlayer.Player.ContinuousPlay) ? pcvSource.TotalItemCount - 1 : indexFound.Value - 1;
                                }
                                CreatePlaylistFromDataGridState(pcvSource);
                                ctrlPlayer.Player.GoToPlaylistItem(ctrlPlayer.Player.Playlist[indexToPlay], ctrlPlayer.Player.Playlist[indexToPlay], ctrlPlayer.Player.PlaylistItemChangeReason);
                                return;
                            }
                        }
                    }
                    // auto sort only if new track of datagrid is played
                    else
                    {
                        // For a new track chosen from the on-screen grid, only the view's first
                        // sort description is remembered. The player's choice of item is kept.
                        if (ActivePlaylist == _selectedTreeItem)
                        {
                            if (ctrlDataGridPlaylist.PCVSource.SortDescriptions.Count > 0)
                            {
                                playlistSortDescription = ctrlDataGridPlaylist.PCVSource.SortDescriptions.FirstOrDefault();
                            }
                        }
                    }
                }

                #endregion
                //Download file and mark current file downloading completed as false
                bool canPlay = true;
                // Reset for each played item before the download handling below runs.
                _currentFileDownloadingCompleted = false;

                //Add Item to list of Files to download
                if (!e.Value.IsOffline && string.IsNullOrEmpty(e.Value.LocalFilePath))
                {
                    //1. Check in Personal Playlist

                    string localFilePath = _playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.SystemPlaylistPath, e.Value);
                    // An online item whose download URL is found in the system playlist is
                    // switched to that local file path, and silent downloads are resumed.
                    if (!string.IsNullOrEmpty(localFilePath))
                    {
                        DoLog(new LogInfo("Local file path set for item played.", "Player_PlaylistItemChanged", LogInfo.LogType.Info));
                        DoLog(new LogInfo(localFilePath, "Player_PlaylistItemChanged", LogInfo.LogType.Info));
                        e.Value.LocalFilePath = localFilePath;
                        ResumeSilentDownloads(false);
                    }
                    else
                    {
                        //Get LanbevikOptions
                        InitializationParameters.LanbevikOptions objLanbevikOptions = new InitializationParameters.LanbevikOptions();
                        // Options saved in isolated storage take priority over the defaults from
                        // the initialization parameters.
                        if (Settings.Contains(InitializationParameters.LanbevikUserOptionsSaved))
                        {
                            objLanbevikOptions = (InitializationParameters.LanbevikOptions)CommonMethod.GetValueFromIsolatedMemory(InitializationParameters.LanbevikUserOptionsSaved, Settings);
                        }
                        else
                        {
                            objLanbevikOptions = InitializationParameters.LanbevikUserOptions;
                        }

                        //2. Check in Silent Downloads

                        string silentFilePath = _playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.PersistedDownloadsFilePath, e.Value);
                        // A silent download is queued only when the URL is not among the persisted
                        // downloads, the user options allow downloading and the user is signed in.
                        // Every other case only logs.
                        if (String.IsNullOrEmpty(silentFilePath) && objLanbevikOptions.LanbevikUserSettings.AllowDownloadSong && _isAuthenticated)
                        {
                            AddDownloadItemToSilentDownloads(e.Value);
                        }
                        else
                        {
                            DoLog(new LogInfo("File is not permitted for silent Download .", "Player_PlaylistItemChanged", LogInfo.LogType.Info));
                        }
                        //Pause Silent Downloads to Play current Track
                        PauseSilentDownloads();
                    }
                }
                else
                {
                    //Resume silent downloads even when it is going to play offline item
                    ResumeSilentDownloads(false);
                }

                DoLog(new LogInfo("Playing item: " + e.Value.Title, "MainPage.Player_PlaylistItemChanged", LogInfo.LogType.Info, "IsDRM:"+e.Value.IsDRM+", Isoffline:" + e.Value.IsOffline.ToString()));

                // A signed-out user who fails this check sees the login message, and the
                // missing-file check, substitution refill and ad refresh are all skipped.
                if (!IsPlaylistItemAuthenticated(e.Value, false))
                {
                    ShowError(ApplicationStrings.LoginMessageText,false);
                    return;
                }

                // The missing-file check reads the player's CurrentPlaylistItem rather than
                // e.Value, and runs only for offline items.
                if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsOffline)
                {
                    // Show message if file doesn't exists and move to next track
                    if (!_playlistService.CheckifLocalFileExists(ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath))
                    {
                        Notification notification = new Notification(string.Format(CultureInfo.InvariantCulture,ApplicationStrings.UnableToPlayTrackText, ctrlPlayer.Player.CurrentPlaylistItem.Title.Trim()), 1, ApplicationStrings.OkText, ApplicationStrings.CancelText, Visibility.Visible, Visibility.Collapsed);
                        AddNewNotification(notification);

                        // Besides the notification, the grid row of the missing item is marked
                        // with an error.
                        ctrlDataGridPlaylist.RaiseErrorOnPlaylistItem(ctrlPlayer.Player.CurrentPlaylistItem, new Exception("File Doesn't Exist"));
                        canPlay = false;
                    }

                }
                if (!canPlay)
                {
                    // A missing file moves on to the next track, but the substitution refill and
                    // ad refresh below still run for this change.
                    PlayNextPlaylistItem();
                }
                FillInSubstitutionsDictionary();
                // Called without ads, so each ad definition keeps its stored arguments and only
                // the replacement values can change the URLs.
                RefreshAds();
            }
            // With no current item the redirect image is cleared. Otherwise the icon showing where
            // playback comes from is updated.
            if (ctrlPlayer.Player.CurrentPlaylistItem == null)
            {
                SongRedirect.Source = null;
            }
            else
            {
                ShowPlayingFromIconOnPlayer();
            }
        }

        #region Filter for Datagrid source
        /// <summary>
        /// Matches activeSearchText case-insensitively as a substring of album, artist or title. A
        /// null item never passes. An empty search text matches every item, because IndexOf of an
        /// empty string returns 0.
        /// </summary>
        public bool FilterBySearchText(object item)
        {
            if (item != null)
            {
                PlaylistItem track = item as PlaylistItem;
                return (
                    track.Album.IndexOf(activeSearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                     track.Artist.IndexOf(activeSearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                      track.Title.IndexOf(activeSearchText, StringComparison.OrdinalIgnoreCase) >= 0
                    );
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Picks the item source for a tree node by its type. Local kinds return the node's own
        /// list, the media library and personal playlists come from the playlist service, and radio
        /// and stream kinds are copied from the active lists. Any other type yields an empty list.
        /// </summary>
        private ObservableCollection<PlaylistItem> GetLatestPlaylist(TreeItem treeItem)
        {
            // A local playlist's node holds the list its grid showed and reordered: the items the
            // player plays, so the playing one is found in it.
            if (treeItem.NodeType == TreeItem.Type.Playlist ||
                treeItem.NodeType == TreeItem.Type.Streaming ||
                treeItem.NodeType == TreeItem.Type.RecentSession ||
                treeItem.NodeType == TreeItem.Type.RecentVisited)
            {
                return treeItem.PlaylistItems;
            }
            // If selected tree item is media library
            else if (treeItem.NodeType == TreeItem.Type.MediaLibrary)
            {
                return _playlistService.GetAllTracks();
            }
            // If selected tree item is personal playlist
            else if (treeItem.NodeType == TreeItem.Type.PersonalPlaylist)
            {
                // The lookup uses ActivePlaylist's name rather than the treeItem argument's. The
                // call above passes ActivePlaylist, so the two match there.
                return _playlistService.GetPlaylistbyName(ActivePlaylist.NodeName);
            }
            // If selected tree item is radio
            else if (treeItem.NodeType == TreeItem.Type.Radio ||
                treeItem.NodeType == TreeItem.Type.LanbevikRadio ||
                treeItem.NodeType == TreeItem.Type.Station)
            {
                // A new ObservableCollection copies the elements, so adding to or removing from
                // the returned list leaves _activeRadio unchanged.
                return new ObservableCollection<PlaylistItem>(_activeRadio);
            }
            // If selected tree item is streams
            else if (treeItem.NodeType == TreeItem.Type.Stream)
            {
                return new ObservableCollection<PlaylistItem>(_activeStreaming);
            }
            // Default
            return new ObservableCollection<PlaylistItem>();
        }
        #endregion
        #region Add Silent Download

        /// <summary>
        /// Add Item to Silent Download.
        /// </summary>
        /// <param name="objPlaylistItem"></param>
        private void AddDownloadItemToSilentDownloads(PlaylistItem objPlaylistItem)
        {
            // Builds an offline copy of the item, queues it with the downloader and persists it.
            // Nothing is queued when an active download with the same title exists.
            DoLog(new LogInfo("File is permitted for silent Download .", "AddDownloadItemToSilentDownloads", LogInfo.LogType.Info));
            DoLog(new LogInfo("Preparing File to add to silent Download .", "AddDownloadItemToSilentDownloads", LogInfo.LogType.Info));

            try
            {
                var playlistItem = new PlaylistItem();
                playlistItem = objPlaylistItem.Clone();
                // The file name is the title with unusable characters replaced, plus .wma, and it
                // is also used as the download callback id. Example: AC/DC: Live becomes AC_DC_
                // Live.wma.
                playlistItem.Filename = GetDownloadFileName(objPlaylistItem.Title) + ".wma";
                playlistItem.IsOffline = true;
                // The copy is recorded as offline, with its path under the media library root
                // folder.
                playlistItem.LocalFilePath = System.IO.Path.Combine(InitializationParameters.MLRootFolderPath, playlistItem.Filename);

                // The download is tied to the Media Library playlist file in the same root folder,
                // with an empty playlist name.
                string playlistPath = InitializationParameters.MLRootFolderPath + @"\" + "Media Library.qpl";
                string playlistName = string.Empty;
                string time = string.Empty;
                // A missing duration is taken from the player's current item before it is
                // formatted.
                if (!playlistItem.Duration.HasValue) playlistItem.Duration = ctrlPlayer.Player.CurrentPlaylistItem.Duration;

                if (playlistItem.Duration != null)
                {
                    time = playlistItem.Duration.ToString();

                    // The duration prints as a TimeSpan, and a leading zero-hours part is dropped.
                    // Example: 00:03:45 becomes 03:45, while 01:02:03 is kept as is.
                    if (time.StartsWith("00:"))
                    {
                        time = time.Substring(3);
                    }
                }

                // The source URI is the item's download URL with the configured append string
                // added, and the chunk size comes from the downloader settings.
                DownloadableContent downloadableContent = new DownloadableContent
                {
                    AlbumUrl = playlistItem.AlbumUrl,
                    Title = playlistItem.Title,
                    CallbackId = playlistItem.Filename,
                    FullFileName = playlistItem.LocalFilePath,
                    FileName = playlistItem.Filename,
                    Artist = playlistItem.Artist,
                    Playtime = time,
                    Album = playlistItem.Album,
                    SourceUri = new Uri(playlistItem.DownloadUrl.AbsoluteUri + InitializationParameters.DownloadAppendString),
                    ChunkSizeKB = (int)InitializationParameters.DownloaderSetings.ChunkSize,
                    UIDispatcher = Dispatcher,
                    IsSilentDownload = true
                };

                ActiveDownload activeDownload = new ActiveDownload()
                {
                    PlaylistPath = playlistPath,
                    PlaylistName = new List<string>(),
                    Item = playlistItem,
                    DownloadableContent = downloadableContent
                };
                activeDownload.PlaylistName.Add(playlistName);

                //Check if item with same name already exists
                ActiveDownload existingItem = _activeDownloads.Where(ac => ac.Item.Title == playlistItem.Title).FirstOrDefault();

                DoLog(new LogInfo("Preparing File completed to add to silent Download .", "AddDownloadItemToSilentDownloads", LogInfo.LogType.Info));
                DoLog(new LogInfo("Download Url:" + playlistItem.DownloadUrl.ToString(), "AddDownloadItemToSilentDownloads", LogInfo.LogType.Info));

                // Duplicates are detected by title only.
                if (null == existingItem)
                {
                    // The download is tracked, persisted and started only if the downloader's file
                    // list accepts it. A rejected add is not logged.
                    if (ctrlDownloader.Files.Add(downloadableContent))
                    {
                        _activeDownloads.Add(activeDownload);

                        DoLog(new LogInfo("File added to list of silent Downloads .", "AddDownloadItemToSilentDownloads", LogInfo.LogType.Info));
                        _PersistedSilentDownloadsService.PersistDownloadAsync(activeDownload);
                        ctrlDownloader.DownloadFiles();
                    }
                }
                else
                {
                    DoLog(new LogInfo("File already exists in list of silent Downloads .", "AddDownloadItemToSilentDownloads", LogInfo.LogType.Info));
                }
            }
            catch (Exception ex)
            {
                // Any exception while preparing or adding the download is logged and swallowed, so
                // the track change goes on.
                DoLog(new LogInfo(ex, "AddDownloadItemToSilentDownloads", LogInfo.LogType.Error, "Exception while Preparing File to add to silent Download"));
            }
        }
        /// <summary>
        /// Builds a single file name from a track title.
        /// </summary>
        /// <param name="title"></param>
        private static string GetDownloadFileName(string title)
        {
            // Each invalid file-name character, and also backslash, slash and colon, becomes an
            // underscore. A null title gives an empty name.
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
            char[] chars = (title ?? string.Empty)
                .Select(c => (invalidChars.Contains(c) || c == '\\' || c == '/' || c == ':') ? '_' : c)
                .ToArray();
            return new string(chars);
        }
        #endregion Add Silent Download

        /// <summary>
        /// Signed-in users pass every item. A signed-out user is refused any item with an album URL
        /// and any online item. Otherwise DRM blocks the item only when checkDRM is true. Example:
        /// an offline item without an album URL passes unless checkDRM is set and IsDRM is true.
        /// </summary>
        private bool IsPlaylistItemAuthenticated(PlaylistItem item, bool checkDRM = false)
        {
            if (_isAuthenticated) return true;

            if (item != null && (item.AlbumUrl != null || !item.IsOffline)) return false;

            if (checkDRM && item.IsDRM)
                return false;

            return true;
        }

        /// <summary>
        /// Dynamically updates advertisement ads
        /// </summary>
        private void RefreshAds(List<Advertisement> ads = null)
        {
            try
            {
                // When running out of browser with no network, no ad URL is rebuilt or loaded.
                if (Application.Current.IsRunningOutOfBrowser && !NetworkInterface.GetIsNetworkAvailable())
                {
                    DoLog(new LogInfo("Can't refresh ads. Network is unavailable.", "RefreshAds", LogInfo.LogType.Info));
                    return;
                }

                // With nothing playing, the replacements are emptied, so the query strings are
                // built without them.
                if (ctrlPlayer.Player.CurrentPlaylistItem == null) _adArgumentsReplacements.Clear();
                foreach (var adDefinition in InitializationParameters.AdvertisementsList)
                {
                    // When ads are given, each definition takes the arguments of the first ad for
                    // the same region. Without ads, stored arguments are kept.
                    if (ads != null)
                    {
                        foreach (var ad in ads)
                        {
                            if (adDefinition.Region == ad.Region)
                            {
                                // Only the first ad for a region is used. Example: two Bottom ads
                                // in the list leave the definition with the first one's arguments.
                                adDefinition.Arguments = ad.Arguments;
                                break;
                            }
                        }
                    }
                    
                    // The query string is appended directly when Source already ends in a question
                    // mark; otherwise a question mark is inserted first.
                    Uri uri = new Uri(adDefinition.Source + (adDefinition.Source.ToString().EndsWith("?")
                        ? adDefinition.Arguments.ToQueryString(_adArgumentsReplacements)
                        : "?" + adDefinition.Arguments.ToQueryString(_adArgumentsReplacements)));
                    // Only the Bottom and Right regions have controls in this method.
                    if (adDefinition.Region == Advertisement.Regions.Bottom)
                    {
                        ctrlBottomAdRegion.Refresh(uri);
                        // A zero height or width keeps the region's current size.
                        if (adDefinition.Height != 0) ctrlBottomAdRegion.Height = adDefinition.Height;
                        if (adDefinition.Width != 0) ctrlBottomAdRegion.Width = adDefinition.Width;
                    }
                    else if (adDefinition.Region == Advertisement.Regions.Right)
                    {
                        ctrlRightAdRegion.Refresh(uri);
                        if (adDefinition.Height != 0) ctrlRightAdRegion.Height = adDefinition.Height;
                        if (adDefinition.Width != 0) ctrlRightAdRegion.Width = adDefinition.Width;
                    }
                }
            }
            catch (Exception ex)
            {
                // One try wraps the whole loop, so definitions after a failing one are not
                // refreshed.
                DoLog(new LogInfo(ex, "RefreshAds", LogInfo.LogType.Error, ""));
            }
        }

        /// <summary>
        /// Handler for media failure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Player_MediaFailed(object sender, CustomEventArgs<Exception> e)
        {
            // Logs the failure, shows a notification with the current item's title and marks its
            // grid row with the exception. It does not move on to another track.
            DoLog(new LogInfo(e.Value, "Player_MediaFailed", LogInfo.LogType.Error, ""));
            Notification objnotification = new Notification(string.Format(CultureInfo.InvariantCulture,ApplicationStrings.UnableToPlayTrackText, ctrlPlayer.Player.CurrentPlaylistItem.Title.Trim()), 1, ApplicationStrings.OkText, ApplicationStrings.CancelText, Visibility.Visible, Visibility.Collapsed);
            AddNewNotification(objnotification);
            ctrlDataGridPlaylist.RaiseErrorOnPlaylistItem(ctrlPlayer.Player.CurrentPlaylistItem, e.Value);
        }

        #endregion
    }
}
