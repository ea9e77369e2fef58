/*
 * Handles the results of parsed download, queue-all and radio play-all commands, and rebuilds the
 * radio view when a station's tracks arrive. A download result is checked against the item's
 * availability, the persisted downloads, the system playlist and the disk. It then raises a
 * notification or queues the track with the downloader under _lockDownloads. A radio result drops
 * tracks with a repeated CallBackId, refreshes the grid, tree icons, bookmark buttons and artist
 * cache, then advances the command parsing queue. Refreshing a station stops playback if that
 * station is playing and issues a new request for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using Zaldalin.Solsavan.Baseplayer.Host;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DataGridPlayList;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.media.LicenseAcquirer;
using Zaldalin.Solsavan.PopupWindow;
using Zaldalin.Solsavan.RadioImageListBox;
using Zaldalin.Solsavan.RecentVisitedRadio;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;

using SL4PopupMenu;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region ParseDownloadCommandCompleted

        /// <summary>
        /// On success, a track is queued only when it is available and its download URL matches
        /// neither the persisted downloads nor the system playlist. Every other case ends in an
        /// error message or a notification, and nothing is added to _activeDownloads.
        /// </summary>
        private void _cmdParsingService_DownloadCommandParseCompleted(object sender, ParseDownloadCommandCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_cmdParsingService_DownloadCommandParseCompleted", LogInfo.LogType.Error));

                // On the error path PlayItem can be null, so the title is used only when an item
                // with a non-empty title came back.
                if (e.PlayItem != null && !string.IsNullOrEmpty(e.PlayItem.Title))
                    ShowError(string.Format(CultureInfo.InvariantCulture, ApplicationStrings.DownloadTrackErrorText, e.PlayItem.Title), false);
                else
                    ShowError(ApplicationStrings.DownloadErrorText, false);
            }
            else
            {
                // Only the success path clears _playAllInitiated; an errored parse leaves it
                // unchanged.
                _playAllInitiated = false;
                if (!e.PlayItem.IsAvailable)
                {
                    ShowError(ApplicationStrings.ItemUnavailableText, false);
                    DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Playlist item {0} from {1} playlist is unavailable and won't be downloaded.", new object[] { e.PlayItem.Title, e.PlaylistName }), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.Information));
                }
                else
                {
                    //check if track item already exists
                    if (!string.IsNullOrEmpty(_playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.PersistedDownloadsFilePath, e.PlayItem)))
                    {
                        // This notification carries no item, so nothing is queued from it. Its
                        // last visibility argument is Collapsed, unlike the replace confirmation
                        // below.
                        Notification notification = new Notification(string.Format(CultureInfo.InvariantCulture, ApplicationStrings.FileAlreadyExistsinDownloadsText, e.PlayItem.Filename), NotificationType.FileAlreadyExistinDownloads, ApplicationStrings.OkText, ApplicationStrings.CancelText, Visibility.Visible, Visibility.Collapsed);
                        AddNewNotification(notification);
                    }
                    else
                    {
                        // The item is built before the system playlist check so that the replace
                        // confirmation can carry it with its playlist name and path.
                        var item = new DownloadableItem { PlayItem = e.PlayItem, PlaylistName = e.PlaylistName, PlaylistPath = e.PlaylistPath };
                        // A non-empty result means an entry with the same download URL already
                        // exists in the system playlist.
                        string result = _playlistService.CheckIfItemExistsByDownloadUrl(InitializationParameters.SystemPlaylistPath, e.PlayItem);
                        if (!string.IsNullOrEmpty(result))
                        {
                            Notification notification = new Notification(item, string.Format(CultureInfo.InvariantCulture, ApplicationStrings.FileAlreadyExistsandReplaceConfirmationText, e.PlayItem.Filename), NotificationType.FileAlreadyExistandReplaceConfirmation, ApplicationStrings.OkText, ApplicationStrings.CancelText, Visibility.Visible, Visibility.Visible);
                            AddNewNotification(notification);
                        }
                        else
                        {
                            // The track is in neither playlist, but a file already sits at its
                            // target path, so a new target name is computed rather than writing
                            // over that file.
                            if (System.IO.File.Exists(e.PlayItem.LocalFilePath))
                            {
                                e.PlayItem.LocalFilePath = _playlistService.CalculateDuplicatefileName(new System.IO.FileInfo(e.PlayItem.LocalFilePath), 1);
                            }

                            // This is the only branch of the handler that queues the download
                            // straight away.
                            AddFileToDownloadList(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks and updates to _activeDownloads happen under _lockDownloads, so the name-clash
        /// test, the MediaSource test and the add form one step for every holder of that lock.
        /// </summary>
        private void AddFileToDownloadList(DownloadableItem e)
        {
            lock (_lockDownloads)
            {
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Active downloads has {0} items.", _activeDownloads.Count()), "_cmdParsingService_DownloadPlaylistCommandCompleted", LogInfo.LogType.Information));

                // Two queued downloads must not share a target path, so a clash with an active
                // download of another track gets a new duplicate file name before the content is
                // built from LocalFilePath.
                if (_activeDownloads.Any(item => item.Item.LocalFilePath.Equals(e.PlayItem.LocalFilePath) && !item.Item.MediaSource.Equals(e.PlayItem.MediaSource)))
                {
                    e.PlayItem.LocalFilePath = _playlistService.CalculateDuplicatefileName(new System.IO.FileInfo(e.PlayItem.LocalFilePath), 1);
                }

                // Playtime drops a leading zero hour. A duration printing as 00:03:45 becomes
                // 03:45, one printing as 01:02:03 stays whole, and an item with no duration gets
                // an empty string.
                string duration = string.Empty;
                if (e.PlayItem.Duration.HasValue)
                {
                    duration = e.PlayItem.Duration.ToString();
                    if (duration.StartsWith("00:"))
                    {
                        duration = duration.Substring(3);
                    }
                }

                // SourceUri is the download URL's absolute form with DownloadAppendString
                // concatenated as plain text. CallbackId and FileName both take the item's
                // Filename, and the chunk size is cast to int.
                var content = new DownloadableContent
                {
                    AlbumUrl = e.PlayItem.AlbumUrl,
                    Title = e.PlayItem.Title,
                    CallbackId = e.PlayItem.Filename,
                    FullFileName = e.PlayItem.LocalFilePath,
                    FileName = e.PlayItem.Filename,
                    Artist = e.PlayItem.Artist,
                    Playtime = duration,
                    Album = e.PlayItem.Album,
                    SourceUri = new Uri(e.PlayItem.DownloadUrl.AbsoluteUri + InitializationParameters.DownloadAppendString),
                    ChunkSizeKB = (int)InitializationParameters.DownloaderSetings.ChunkSize,
                    UIDispatcher =
                        this.Dispatcher
                };

                // PlaylistName is a list seeded with this request's playlist name only.
                ActiveDownload activeDownload = new ActiveDownload { PlaylistPath = e.PlaylistPath, PlaylistName = new List<string>(), Item = e.PlayItem, DownloadableContent = content };
                activeDownload.PlaylistName.Add(e.PlaylistName);

                // A track whose MediaSource is already in the active list is not queued a second time; the
                // existing entry is handed to ShiftfromSilenttomanualDownload instead, so one file
                // never has two downloads running.
                if (_activeDownloads.Where(data => data.Item.MediaSource.Equals(e.PlayItem.MediaSource)).Any())
                {
                    ShiftfromSilenttomanualDownload(activeDownload);
                }
                else
                {
                    // The entry is recorded, persisted and the downloader started only when
                    // Files.Add returns true. On false the track is silently dropped, with no log
                    // and no message.
                    if (ctrlDownloader.Files.Add(content))
                    {
                        _activeDownloads.Add(activeDownload);
                        _persistedDownloadsService.PersistDownloadAsync(activeDownload);

                        // DownloadFiles is called after every successful add.
                        ctrlDownloader.DownloadFiles();
                    }
                }
            }
        }

        #endregion


        #region ParseQueueAllCommandCompleted

        /// <summary>
        /// On error only a restart or reinstall message is shown. On success the parsed items are
        /// added asynchronously to the playlist named "Media Library".
        /// </summary>
        private void _cmdParsingService_QueueAllCommandParseCompleted(object sender, ParseQueueAllCommandCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_cmdParsingService_QueueAllCommandParseCompleted", LogInfo.LogType.Error));

                ShowError(ApplicationStrings.RestartReinstallMessageText, false);
            }
            else
            {
                _playAllInitiated = false;
                _playlistService.AddPlaylistItemsAsync("Media Library", e.Items, false, null);
            }
        }

        #endregion


        #region ParseRadioPlayAllCommandCompleted

        /// <summary>
        /// Silent downloads are resumed first, whatever the outcome. Both paths then remove queue
        /// entry 0 and process the queue, so the command queue advances even when the radio request
        /// failed.
        /// </summary>
        private void _cmdParsingService_RadioPlayAllCommandParseCompleted(object sender, ParseRadioPlayAllCommandCompletedEventArgs e)
        {
            // resume the silent downloads
            ResumeSilentDownloads(false);

            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_cmdParsingService_RadioPlayAllCommandParseCompleted", LogInfo.LogType.Error));

                // After an error the radio view is not rebuilt, and the loading flags set
                // elsewhere are not cleared here.
                ShowError(ApplicationStrings.RadioTracksErrorText, false);

                // Allowing the access Media library tracks even from the offline mode.
                // It should also update the playback queue because the radio is not working and may happen
                // that songs does not get loaded even if some Media Library tracks are in the queue.
                _cmdParsingService.RemoveFromCommandParsingQueue(0);
                _cmdParsingService.ProcessCommandParsingQueue();
            }
            else
            {
                try
                {
                    // _activeRadio is replaced with a fresh list, so tracks from an earlier
                    // station never mix with these.
                    _activeRadio = new List<PlaylistItem>();
                    if (e.Items.Count > 0)
                    {
                        for (int i = 0; i < e.Items.Count; i++)
                        {
                            // This log entry is written once per incoming item, with the item
                            // count passed as its second argument.
                            DoLog(new LogInfo("Adding items to PlayList", e.Items.Count.ToString(CultureInfo.InvariantCulture), Zaldalin.Solsavan.Logger.LogInfo.LogType.Information));
                            // Tracks are deduplicated by CallBackId, keeping the first. For
                            // incoming ids A, B, A, the list becomes A, B and one duplicate is
                            // logged. Every item is cast to RadioPlaylistItem, so any other item
                            // type throws into the catch below.
                            if (!_activeRadio.Any(item => ((RadioPlaylistItem)item).CallBackId == ((RadioPlaylistItem)e.Items[i]).CallBackId))
                            {
                                _activeRadio.Add(e.Items[i]);
                            }
                            else
                            {
                                DoLog(new LogInfo("Tried to add duplicate track - Operation aborted.", "_cmdParsingService_PlayAllCommandParseCompleted", Zaldalin.Solsavan.Logger.LogInfo.LogType.Information));
                            }
                        }
                    }

                    // This is called even for an empty list, so the view is still reset and the
                    // empty-station branch hides the album strip.
                    AddRadioTracks(_activeRadio);
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged; the user sees no message. The finally block
                    // still advances the queue.
                    DoLog(new LogInfo(ex, "_cmdParsingService_RadioPlayAllCommandParseCompleted", LogInfo.LogType.Error));
                }
                finally
                {
                    _cmdParsingService.RemoveFromCommandParsingQueue(0);
                    _cmdParsingService.ProcessCommandParsingQueue();
                }
            }
        }

        /// <summary>
        /// The station is the tree child named after the first visited-radio entry. The grid is
        /// updated only if it currently shows that node. Icons, the artist cache, the title count
        /// and the albums are refreshed next, then loading flags are cleared, the view switches to
        /// the node, and playback optionally starts.
        /// </summary>
        private void AddRadioTracks(List<PlaylistItem> listRadioItems)
        {
            _activeRadio = listRadioItems;
            TreeItem treeChildItem = FindRadioChildItem(ctrlRadioVisited.LinkItemsSource.ElementAt(0).Title);

            // The grid is given the new tracks only when it is displaying this station's node. The
            // node's saved sort is re-added only when it names a property.
            if (ctrlDataGridPlaylist.TreeSelectionName == treeChildItem.NodeName)
            {
                ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(_activeRadio);
                if (treeChildItem.SortDescriptionDataGrid.PropertyName != null)
                    this.ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(treeChildItem.SortDescriptionDataGrid);
            }

            //Making the 'Preparing...' node to its original position once radio is recreated
            if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
            {
                // Each node first loses its Preparing icon. The node that is the active playlist
                // then gets its active icon, so the active icon wins whatever the node had before.
                foreach (TreeItem tempTreeChildItem in _radioTreeItem.Items)
                {
                    if (tempTreeChildItem.NodeType == TreeItem.Type.RadioBookmark && tempTreeChildItem.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkIconPreparing"])
                        tempTreeChildItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                    else if (tempTreeChildItem.NodeType == TreeItem.Type.RadioCurrentPlayingItem && tempTreeChildItem.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconPreparing"])
                        tempTreeChildItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];

                    if (tempTreeChildItem == ActivePlaylist)
                    {
                        if (tempTreeChildItem.NodeType == TreeItem.Type.RadioBookmark)
                            tempTreeChildItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"];
                        else if (tempTreeChildItem.NodeType == TreeItem.Type.RadioCurrentPlayingItem)
                            tempTreeChildItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconActive"];
                    }
                }
            }

            // The cached RadioArtist with this station's id gets the new tracks. It is then
            // removed and added again, which moves it to the end of _radioArtists.
            if (_activeRadio.Count > 0)
            {
                if (_radioArtists.AsEnumerable().Where(tempTreeChildItem => tempTreeChildItem.InputParameter == treeChildItem.RadioTrackStationId).Any())
                {
                    RadioArtist radioArtist = new RadioArtist();
                    radioArtist = _radioArtists.AsEnumerable().Where(tempTreeChildItem => tempTreeChildItem.InputParameter == treeChildItem.RadioTrackStationId).FirstOrDefault();
                    radioArtist.Tracks = _activeRadio;
                    _radioArtists.Remove(_radioArtists.AsEnumerable().Where(templistRadioArtists => templistRadioArtists.InputParameter == treeChildItem.RadioTrackStationId).FirstOrDefault());
                    _radioArtists.Add(radioArtist);
                }

                // The track count goes into the node's title, which is why station lookups compare
                // NodeName, or use Contains on Title.
                AddCountToTitle(treeChildItem,_activeRadio.Count);
                SetAlbumsinListItems(_activeRadio);
            }
            else
            {
                listBoxAlbumsinRadioList.Items.Clear();
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
            }

            // The page-level sort description is reset to an empty SortDescription before the
            // loading indicator is hidden.
            playlistSortDescription = new System.ComponentModel.SortDescription();
            _radioLoading = false;
            LoadingCenterGrid(false);

            //Make radio widgets to top
            this.scrollViewerRadioWidgets.ScrollToVerticalOffset(0);
            this.ctrlRadioVisited.ScrollToTop();
            this.ctrlRadioSuggested.ScrollToTop();

            // The bookmark buttons default to "add". They switch to "delete" when a bookmark
            // child's title contains the station title, for example a title with a track count
            // appended.
            imgAddBookmark.Visibility = Visibility.Visible;
            imgAddBookmarkHeader.Visibility = Visibility.Visible;
            imgDeleteBookmark.Visibility = Visibility.Collapsed;
            imgDeleteBookmarkHeader.Visibility = Visibility.Collapsed;

            if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
            {
                foreach (TreeItem child in _radioTreeItem.Items)
                {
                    if (child.Title.Contains(ctrlRadioVisited.LinkItemsSource.ElementAt(0).Title) && child.NodeType == TreeItem.Type.RadioBookmark)
                    {
                        imgAddBookmark.Visibility = Visibility.Collapsed;
                        imgAddBookmarkHeader.Visibility = Visibility.Collapsed;
                        imgDeleteBookmark.Visibility = Visibility.Visible;
                        imgDeleteBookmarkHeader.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }

            // The view switches to the station node only after its tracks, icons and buttons are
            // in place.
            SwitchTo(treeChildItem);


            this.ctrlPlayer.Focus();
            // If this station is already the one playing, the search text saved when playback
            // began is restored and reapplied as the grid filter.
            if (ActivePlaylist == treeChildItem)
            {
                this.ctrlSearchBox.Text = activeSearchText;
                ctrlDataGridPlaylist.ApplyFilter(activeSearchText);
                SetSummaryHeaderInfo(_selectedTreeItem);
            }
            this.rectHeaderBottom.Visibility = Visibility.Visible;
            // Both request flags are cleared here, so a new station request can be made once the
            // tracks have been shown.
            _radioLoadedFirstTime = false;
            _requestinProgress = false;

            // Autoplay runs at most once per request, because the flag is consumed right after.
            if (_playRadioFromTop) PlayFirstRadioPlayListItem();
            _playRadioFromTop = false;
        }

        /// <summary>
        /// The radio tree's child for the station title, or null when there is none. The node's
        /// name is compared, since its title may carry a track count.
        /// </summary>
        private TreeItem FindRadioChildItem(string title)
        {
            return _radioTreeItem.Items.FirstOrDefault(child => child.NodeName == title);
        }

        #endregion

        #region Radio Bookmarks
        /// <summary>
        /// Click handler that starts the selected station from its first visible track.
        /// </summary>
        private void PlayFirstRadioItem(object sender, RoutedEventArgs e)
        {
            PlayFirstRadioPlayListItem();
        }
        /// <summary>
        /// The station is _selectedTreeItem, and nothing is played unless _activeRadio has tracks.
        /// The player's playlist is built from the grid's view, so its current sort and filter
        /// decide the order, and the first entry is played. Radio icons are reset with only this
        /// node marked active.
        /// </summary>
        private void PlayFirstRadioPlayListItem()
        {
            TreeItem radioChildTreeItem = _selectedTreeItem;
            if (_activeRadio.Count > 0)
            {
                CreatePlaylistFromDataGridState(ctrlDataGridPlaylist.PCVSource);
                if (ctrlDataGridPlaylist.PCVSource.Filter != null)
                {
                    // The search text is saved only when a filter is active, so AddRadioTracks can
                    // restore it when the station is shown again.
                    this.activeSearchText = this.ctrlSearchBox.Text.Trim();
                }
                else
                {
                    this.activeSearchText = string.Empty;
                }

                Play(ctrlPlayer.Player.Playlist.FirstOrDefault());
                ActivePlaylist = radioChildTreeItem;
                ctrlDataGridPlaylist.PlayingFromTreeSelectionName = radioChildTreeItem.NodeName;

                if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                {
                    foreach (TreeItem treeChildItem in _radioTreeItem.Items)
                    {
                        if (treeChildItem.NodeType == TreeItem.Type.RadioBookmark)
                            treeChildItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                        else if (treeChildItem.NodeType == TreeItem.Type.RadioCurrentPlayingItem)
                            treeChildItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                    }
                }

                if (radioChildTreeItem.NodeType == TreeItem.Type.RadioBookmark)
                    radioChildTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"];
                else if (radioChildTreeItem.NodeType == TreeItem.Type.RadioCurrentPlayingItem)
                    radioChildTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconActive"];

                // Only the first Preparing node is removed, once playback starts.
                if (_radioTreeItem.Items.Any(item => item.NodeType == TreeItem.Type.RadioPreparing))
                {
                    _radioTreeItem.Items.Remove(_radioTreeItem.Items.Where(child => child.NodeType == TreeItem.Type.RadioPreparing).FirstOrDefault());
                }

                // The streaming node loses its active icon, since the radio node is now the
                // playing source.
                if ((_streamingTreeItem.XamlIcon == (DataTemplate)_iconsTree.Resources["StreamingIconActive"]))
                {
                    _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"];
                }
            }

            // This runs even when the station has no tracks.
            ShowPlayingFromIconOnPlayer();
        }
        #endregion

        /// <summary>
        /// This acts only when a first visited-radio entry exists. If that station is the one
        /// playing, the player is stopped and cleared and ActivePlaylist is reset, so the refreshed
        /// tracks can replace the queue.
        /// </summary>
        private void RefreshRadioTracks(object sender, RoutedEventArgs e)
        {
            if (this.ctrlRadioVisited.LinkItemsSource.Count > 0 && this.ctrlRadioVisited.LinkItemsSource[0] != null)
            {
                // Allowing to refresh the same radio what is playing in the queue.
                if (this.ActivePlaylist == _selectedTreeItem)
                {
                    ctrlDataGridPlaylist.SetPlayingItem(null);
                    ctrlPlayer.Player.Stop();
                    ctrlPlayer.Player.Playlist.Clear();
                    ActivePlaylist = null;
                }

                // A new RadioVisited is built with the entry's title, URL and image URL, and is
                // passed to RadioRequested.
                RadioVisited item = new RadioVisited()
                {
                    Title = this.ctrlRadioVisited.LinkItemsSource[0].Title,
                    Url = this.ctrlRadioVisited.LinkItemsSource[0].Url,
                    ImageUrl = this.ctrlRadioVisited.LinkItemsSource[0].ImageUrl
                };
                RadioRequested(item);
                LoadingCenterGrid(true);
                // After RadioRequested, the loading indicator is shown and a fresh request is sent
                // for the station's URL with an empty second argument.
                _requestsService.Get(item.Url, string.Empty);
            }
        }
    }
}
