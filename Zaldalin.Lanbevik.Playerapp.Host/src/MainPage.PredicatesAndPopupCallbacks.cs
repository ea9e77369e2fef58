/*
 * Holds the small helpers and popup callbacks of the main page. Most helpers take one or two items
 * and return a bool or a key, comparing playlist items, active downloads, tree nodes, visited
 * links or favourite radios by path, URL, Guid, title or node type. The callbacks close the shared
 * ctrlPopupWindow and then act on page state: they rename or delete the selected playlist through
 * _playlistService, re-mark the playing row after an error popup, or build a report-a-bug message.
 * Two dispatcher-timer handlers stop their timer after one run, and ShowSuggestions fills one of
 * two search boxes. Several callbacks read _selectedTreeItem, so it must be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.AdvertisementRegion;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DataGridPlayList.Controls;
using Zaldalin.Solsavan.DataGridPlayList.Objects;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.PopupWindow.Views;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using ActiveDownload = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.ActiveDownload;
using DownloadableItem = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.DownloadableItem;
using EventArguments = Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using FavouriteRadios = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.FavouriteRadios;
using InfrastructureServices = Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using ListBoxWithDropDown = Zaldalin.Solsavan.ListBoxWithDropDown;
using Notification = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.Notification;
using TopPopupMenu = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.TopPopupMenu;
using TreeNodes = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.TreeNodes;


namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Stream song lookups

        /// <summary>
        /// Calls Equals on obj.MediaSource, so the item's MediaSource must be non-null; it matches
        /// when it equals the MediaSource of the _streamSong field.
        /// </summary>
        private bool IsStreamSongItem(PlaylistItem obj)
        {
            return obj.MediaSource.Equals(_streamSong.MediaSource);
        }

        /// <summary>
        /// Same test as IsStreamSongItem, with an identical body.
        /// </summary>
        private bool IsStreamSongItemWhenMissing(PlaylistItem obj)
        {
            return obj.MediaSource.Equals(_streamSong.MediaSource);
        }

        #endregion

        #region Selected playlist downloads

        /// <summary>
        /// PlaylistName lists the playlists a download is for; the selected playlist's name must be
        /// one of them (ordinal, case-sensitive).
        /// </summary>
        private bool IsDownloadOfSelectedPlaylist(ActiveDownload s)
        {
            // _selectedTreeItem must be non-null here, since its NodeName is read for every
            // download tested.
            return s.PlaylistName.Contains(_selectedTreeItem.NodeName);
        }

        /// <summary>
        /// Same test as IsDownloadOfSelectedPlaylist, with an identical body.
        /// </summary>
        private bool IsActiveDownloadOfSelectedPlaylist(ActiveDownload s)
        {
            return s.PlaylistName.Contains(_selectedTreeItem.NodeName);
        }

        #endregion

        #region EditPlaylist

        /// <summary>
        /// Gets the entered name, trimmed. If it equals the selected node's name, it only closes
        /// the popup. If it differs and no playlist has that name, it starts an async rename.
        /// Otherwise it shows an error. For example, "  Rock " with the selected node "Rock" trims
        /// to "Rock" and just closes the popup.
        /// </summary>
        private void _popupEditPlaylist_ClosePopup(string value)
        {
            // Trimming means surrounding whitespace alone never counts as a new name. value must
            // be non-null, since Trim is called on it.
            string _newPlaylistName = value.Trim();
            if (_newPlaylistName != _selectedTreeItem.NodeName)
            {
                if (!_playlistService.PlaylistExists(_newPlaylistName))
                {
                    // The rename only starts here and runs asynchronously. This branch does not
                    // close the popup.
                    _playlistService.RenamePlaylistAsync(_selectedTreeItem.NodeName, _newPlaylistName);

                }
                else
                {
                    // The taken name is put into the localized message's placeholder using the
                    // invariant culture.
                    ShowError(string.Format(CultureInfo.InvariantCulture, ApplicationStrings.PlaylistAlreadyExistsText, _newPlaylistName), false);
                }

            }
            else
            {
                // The name is unchanged, so there is nothing to rename and the popup is just
                // closed.
                ctrlPopupWindow.Close(PopupWindowResultType.Custom);

            }

        }
        /// <summary>
        /// Closes the popup without reading or checking the entered name.
        /// </summary>
        private void _popupEditPlaylist_ClosePopupWindow(object sender, EventArgs e)
        {
            ctrlPopupWindow.Close(PopupWindowResultType.Custom);
        }

        #endregion

        #region ReportABugPopup

        private void _popupErrorDisplay_ClosePopupWindow(object sender, CustomEventArgs<string> e)
        {
            // Turns the text carried in e.Value into a notification whose first button is labelled
            // with the OK text and whose second label is empty.
            Notification _informationToastScreen = new Notification(e.Value, Notification.LaunchType.Notification, ApplicationStrings.OkText, string.Empty, Visibility.Visible, Visibility.Collapsed);
            AddNewNotification(_informationToastScreen);

        }

        #endregion

        #region Tree item filters

        /// <summary>
        /// Exact negation of IsPlaylistTreeItem over the same six node types, so any other type,
        /// AddPlaylist included, returns true.
        /// </summary>
        private static bool IsNotPlaylistTreeItem(TreeItem i)
        {
            return i.NodeType != TreeItem.Type.PersonalPlaylist &&
                   i.NodeType != TreeItem.Type.PersonalOfflinePlaylist &&
                   i.NodeType != TreeItem.Type.PublicPlaylist &&
                   i.NodeType != TreeItem.Type.PublicSharelist &&
                   i.NodeType != TreeItem.Type.FriendsSharelist &&
                   i.NodeType != TreeItem.Type.PersonalSharelist;
        }

        private static string GetTreeItemName(TreeItem i)
        {
            return i.NodeName;
        }

        /// <summary>
        /// True for the six personal, offline, public and friends playlist and sharelist types, and
        /// false for every other node type.
        /// </summary>
        private static bool IsPlaylistTreeItem(TreeItem i)
        {
            return i.NodeType == TreeItem.Type.PersonalPlaylist ||
                   i.NodeType == TreeItem.Type.PersonalOfflinePlaylist ||
                   i.NodeType == TreeItem.Type.PublicPlaylist ||
                   i.NodeType == TreeItem.Type.PublicSharelist ||
                   i.NodeType == TreeItem.Type.FriendsSharelist ||
                   i.NodeType == TreeItem.Type.PersonalSharelist;
        }

        private static bool IsAddPlaylistTreeItem(TreeItem itm)
        {
            // Both the node type and the Title must match, so an AddPlaylist node carrying any
            // other title is rejected.
            return itm.NodeType == TreeItem.Type.AddPlaylist && itm.Title == TreeNodes.LanbeVikAddPlaylist;
        }

        /// <summary>
        /// Same selector as GetTreeItemName.
        /// </summary>
        private static string GetNodeName(TreeItem i)
        {
            return i.NodeName;
        }

        private static string GetFavouriteRadioTitle(FavouriteRadios s)
        {
            return s.Title;
        }

        #endregion

        #region Playlist item grouping

        private static bool HasAlbumArt(PlaylistItem i)
        {
            // Same test as HasAlbumArtUrl; items with a null AlbumArtUrl are excluded.
            return i.AlbumArtUrl != null;
        }

        private static bool HasAlbumArtUrl(PlaylistItem i)
        {
            return i.AlbumArtUrl != null;
        }

        /// <summary>
        /// Can return null unless items have first been filtered with HasAlbumArt or
        /// HasAlbumArtUrl.
        /// </summary>
        private static Uri GetAlbumArtUrl(PlaylistItem i)
        {
            return i.AlbumArtUrl;
        }

        private static int GetGroupCount(IGrouping<Uri, PlaylistItem> i)
        {
            // Count() enumerates the group's items to count them.
            return i.Count();
        }

        private static double GetDurationSeconds(PlaylistItem i)
        {
            // A missing Duration counts as zero seconds. Items of 90 s, no duration and 30 s
            // therefore add up to 120 s.
            return i.Duration.HasValue ? i.Duration.Value.TotalSeconds : 0d;
        }

        private static string GetAlbum(PlaylistItem playListItem)
        {
            return playListItem.Album;
        }

        private static IGrouping<string, PlaylistItem> GetAlbumGroup(IGrouping<string, PlaylistItem> albumGroup)
        {
            // Identity selector that returns the group unchanged.
            return albumGroup;
        }

        #endregion

        #region Visited links

        private static bool IsMyLanbevikLink(ListBoxWithDropDown.PortalLinkVisitedItem e)
        {
            // Compares the title with the MyLanbevik menu title using string equality, which is
            // case-sensitive.
            return e.Title == TopPopupMenu.FileMenu.Titles.MyLanbevik;
        }

        private static bool IsSharelistLink(ListBoxWithDropDown.PortalLinkVisitedItem e)
        {
            // Compares the title with the Sharelist menu title using string equality, which is
            // case-sensitive.
            return e.Title == TopPopupMenu.FileMenu.Titles.Sharelist;
        }

        private static bool IsMyLanbevikVisitedLink(ListBoxWithDropDown.PortalLinkVisitedItem e)
        {
            // Same test as IsMyLanbevikLink.
            return e.Title == TopPopupMenu.FileMenu.Titles.MyLanbevik;
        }

        private static bool IsSharelistVisitedLink(ListBoxWithDropDown.PortalLinkVisitedItem e)
        {
            // Same test as IsSharelistLink.
            return e.Title == TopPopupMenu.FileMenu.Titles.Sharelist;
        }

        #endregion

        #region Silent downloads

        private static bool IsSilentDownload(ActiveDownload i)
        {
            // DownloadableContent must be non-null, because its flag is read directly.
            return i.DownloadableContent.IsSilentDownload;
        }

        private static bool IsSilentActiveDownload(ActiveDownload i)
        {
            // Same test as IsSilentDownload.
            return i.DownloadableContent.IsSilentDownload;
        }

        private static bool IsNonSilentDownload(ActiveDownload i)
        {
            // Exact negation of IsSilentDownload.
            return !i.DownloadableContent.IsSilentDownload;
        }

        private static bool IsNonSilentActiveDownload(ActiveDownload i)
        {
            // Same test as IsNonSilentDownload.
            return !i.DownloadableContent.IsSilentDownload;
        }

        #endregion

        #region Log reporter implementation

        private void RaiseLogReport(EventHandler<LoggerEventArgs> handler, LogInfo info)
        {
            // The handler is invoked directly with this page as sender, so callers must pass a
            // non-null handler.
            handler(this, new LoggerEventArgs(info));
        }

        private void AppendToLog(string toLog)
        {
            // Appends the text with no separator, so the caller supplies any line break.
            ctrlLog.Text += toLog;
        }

        #endregion

        #region Playlist item matching

        private static bool HasSameLocalFilePath(PlaylistItem item, PlaylistItem playlistItem)
        {
            // Compares the two local paths with string equality, so case and separators must match
            // exactly.
            return item.LocalFilePath == playlistItem.LocalFilePath;
        }

        private static bool IsItemWithSameLocalFilePath(PlaylistItem item, PlaylistItem playlistItem)
        {
            // Same test as HasSameLocalFilePath.
            return item.LocalFilePath == playlistItem.LocalFilePath;
        }

        private static bool HasSameMediaSource(PlaylistItem item, PlaylistItem playlistItem)
        {
            // Compares the two media sources with the == operator of the MediaSource type.
            return item.MediaSource == playlistItem.MediaSource;
        }

        private static bool IsItemWithSameMediaSource(PlaylistItem item, PlaylistItem playlistItem)
        {
            // Same test as HasSameMediaSource.
            return item.MediaSource == playlistItem.MediaSource;
        }

        #endregion

        #region Error popup

        /// <summary>
        /// Closes the popup, optionally restores the tree selection, and shows the browsers again.
        /// It then re-marks the current player item as playing in the grid when a matching row
        /// exists.
        /// </summary>
        private void _popupError_ClosePopupWindow(bool isSelectOldTreeItemOnClose)
        {
            ctrlPopupWindow.Close(PopupWindowResultType.Custom);

            // Restores the previously selected tree item only when the caller asks for it.
            if (isSelectOldTreeItemOnClose)
            {

                SelectOldTreeItemOnCreatePlaylist(isSelectOldTreeItemOnClose);

            }

            ToggleBrowsersVisibility(Visibility.Visible);

            // Offline items are matched to grid rows by LocalFilePath. The Count() > 0 guard
            // ensures the FirstOrDefault below finds a row.
            if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsOffline && ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().Where(item => item.LocalFilePath == ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath).Count() > 0)
            {
                {

                    this.ctrlDataGridPlaylist.SetPlayingItem(ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().Where(item => item.LocalFilePath == ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath).FirstOrDefault());
                }
            }
            else
            {
                // Online items are matched by MediaSource instead. If neither branch finds a row,
                // the playing marker is left unchanged.
                if (ctrlPlayer.Player.CurrentPlaylistItem != null && !ctrlPlayer.Player.CurrentPlaylistItem.IsOffline && ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().Where(item => item.MediaSource == ctrlPlayer.Player.CurrentPlaylistItem.MediaSource).Count() > 0)
                {
                    {
                        this.ctrlDataGridPlaylist.SetPlayingItem(ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().Where(item => item.MediaSource == ctrlPlayer.Player.CurrentPlaylistItem.MediaSource).FirstOrDefault());

                    }
                }
            }
        }

        /// <summary>
        /// Closes the popup first, builds a URL-encoded description from the error text and the OS
        /// version, logs it, and opens the report-a-bug popup with it. Any exception is logged
        /// twice, as an error and as info.
        /// </summary>
        private void _popupError_OnReportBugButtonClicked(PopupError popupErrorUI)
        {
            try
            {
                ctrlPopupWindow.Close(PopupWindowResultType.Custom);

                // For example, an error text of "Load failed" becomes "Load failed Platform - "
                // followed by the OS version string.
                String _errorMessage = string.Concat(popupErrorUI.ErrorMessage, " Platform - ", Environment.OSVersion.ToString());
                // The character class covers backslash, slash, colon, asterisk, question mark,
                // double quote, angle brackets, pipe, parentheses and any whitespace.
                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"[\\/\:\*?""\<\>\|\(\)\s]");
                // Each matched character becomes one space, with no merging. "a/b (c)" becomes "a
                // b  c ", and tabs or newlines also turn into spaces.
                _errorMessage = rgx.Replace(_errorMessage, " ");
                string encodedString = System.Windows.Browser.HttpUtility.UrlEncode(_errorMessage);

                // The encoded description is logged at Warning level before the popup is shown.
                DoLog(new LogInfo("Report this Error url deccription:" + encodedString, "ShowError.OnReportBugButtonClicked", LogInfo.LogType.Warning));
                ShowReportABugPopup(encodedString);

            }
            catch (Exception er)
            {
                // If the failure happens after Close, the error popup is already gone when this
                // runs.
                DoLog(new LogInfo(er, "ShowError.OnReportBugButtonClicked", LogInfo.LogType.Error));
                // Logs the same exception again, as formatted text at Info level.
                DoLog(new LogInfo(String.Format(CultureInfo.InvariantCulture,"url: {0}", er), "ShowError.OnReportBugButtonClicked", LogInfo.LogType.Info));


            }
        }

        #endregion

        #region Ad banner stuff

        /// <summary>
        /// Advertisements handed to RefreshAds on the ad timer's tick; none until a caller sets them.
        /// </summary>
        private List<Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.Advertisement> _advertisingServiceData;

        private void AdsRefreshDispatcherTimer_Tick(System.Windows.Threading.DispatcherTimer _adsRefreshDispatcherTimer)
        {
            // Passes the current list, which may still be null if no caller has set it.
            RefreshAds(_advertisingServiceData);
            // Stopping after the refresh means each Start of the timer gives exactly one ad
            // refresh.
            _adsRefreshDispatcherTimer.Stop();
        }

        #endregion

        /// <summary>
        /// Each tick creates a new user-guide popup, shows it at 900 by 545, and stops the timer,
        /// so one popup appears per Start.
        /// </summary>
        private void UserGuidePopupDispatcherTimer_Tick(System.Windows.Threading.DispatcherTimer _userGuidePopupDispatcherTimer)
        {
            //show popup
            PopupUserGuide _popupDialog = new PopupUserGuide();
            // The close handler is attached to the new popup instance each time it is created.
            _popupDialog.ClosePopup += (popupUserGuide_ClosePopup);
            ctrlPopupWindow.Show(_popupDialog, ApplicationStrings.UserGuideText, 900, 545, true);
            _userGuidePopupDispatcherTimer.Stop();
        }

        #region Suggestions

        /// <summary>
        /// Stores the server's suggestions in _suggestions and binds them to one search box, then
        /// opens that box's drop-down.
        /// </summary>
        private void ShowSuggestions(EventArguments.GetSuggestionsFromServerCompletedEventArgs e)
        {
            DoLog(new LogInfo("_suggestions.Clear() called", "_suggestionsService_GetSuggestionsFromServerCompleted", LogInfo.LogType.Warning));
            _suggestions = new List<string>();
            // The field now refers to the list carried by the event args.
            _suggestions = e.Suggestions;

            // _isFromSearchHome picks between the home search box and the main search box; only
            // the chosen box is updated.
            if (_isFromSearchHome)
            {
                ctrlSearchHomeBox.ItemsSource = _suggestions;
                ctrlSearchHomeBox.IsDropDownOpen = true;
            }
            else
            {
                ctrlSearchBox.ItemsSource = _suggestions;
                ctrlSearchBox.IsDropDownOpen = true;

            }
        }

        #endregion

        #region Active download matching

        private static bool IsDownloadWithUrlOf(ActiveDownload i, ActiveDownload activeDownload)
        {
            // Matches two downloads by their item's DownloadUrl using string equality.
            return i.Item.DownloadUrl == activeDownload.Item.DownloadUrl;
        }

        private static bool HasDownloadUrlOf(ActiveDownload s, ActiveDownload i)
        {
            // Same test as IsDownloadWithUrlOf, with the arguments named differently.
            return s.Item.DownloadUrl == i.Item.DownloadUrl;
        }

        private static bool IsContentOfDownload(Zaldalin.Solsavan.DownloadManager.DownloadableContent i, ActiveDownload download)
        {
            // Matches downloadable content to a download by Guid.
            return i.Guid == download.DownloadableContent.Guid;
        }

        private static bool IsDownloadForPlaylistPath(ActiveDownload i, EventArguments.ParseDownloadPlaylistCommandCompletedEventArgs e)
        {
            // Matches when the download's PlaylistPath equals the parsed command's path.
            return i.PlaylistPath == e.PlaylistPath;
        }

        private static bool IsActiveDownloadForPlaylistPath(ActiveDownload i, EventArguments.ParseDownloadPlaylistCommandCompletedEventArgs e)
        {
            // Same test as IsDownloadForPlaylistPath.
            return i.PlaylistPath == e.PlaylistPath;
        }

        private static bool IsDownloadOfLocalFile(ActiveDownload i, PlaylistItem item)
        {
            // Matches a download to a playlist item when the download's target file name equals
            // the item's local path.
            return i.DownloadableContent.FullFileName == item.LocalFilePath;
        }

        private static bool IsDownloadOfItemUrl(ActiveDownload i, PlaylistItem item)
        {
            // Matches a download to a playlist item by DownloadUrl.
            return i.Item.DownloadUrl == item.DownloadUrl;
        }

        private static bool IsActiveDownloadOfItemUrl(ActiveDownload i, PlaylistItem item)
        {
            // Same test as IsDownloadOfItemUrl.
            return i.Item.DownloadUrl == item.DownloadUrl;
        }

        private static bool IsSilentDownloadOfUrl(ActiveDownload i, ActiveDownload activeDownload)
        {
            // Requires both the same DownloadUrl and a silent download; a non-silent download with
            // the same URL does not match.
            return i.Item.DownloadUrl == activeDownload.Item.DownloadUrl && i.DownloadableContent.IsSilentDownload;
        }

        private static bool IsSilentActiveDownloadOfUrl(ActiveDownload i, ActiveDownload activeDownload)
        {
            // Same test as IsSilentDownloadOfUrl.
            return i.Item.DownloadUrl == activeDownload.Item.DownloadUrl && i.DownloadableContent.IsSilentDownload;
        }

        private static bool IsSilentItemDownloadOfUrl(ActiveDownload i, ActiveDownload activeDownload)
        {
            // Same test as IsSilentDownloadOfUrl.
            return i.Item.DownloadUrl == activeDownload.Item.DownloadUrl && i.DownloadableContent.IsSilentDownload;
        }

        private static bool IsDownloadOfContent(ActiveDownload i, Zaldalin.Solsavan.DownloadManager.DownloadableContentInfoEventArgs e)
        {
            // Matches a download to the content reported by a download-manager event by Guid.
            return i.DownloadableContent.Guid == e.Content.Guid;
        }

        private static bool IsActiveDownloadOfContent(ActiveDownload i, Zaldalin.Solsavan.DownloadManager.DownloadableContentInfoEventArgs e)
        {
            // Same test as IsDownloadOfContent.
            return i.DownloadableContent.Guid == e.Content.Guid;
        }

        private static bool IsDownloadOfFile(ActiveDownload i, Zaldalin.Solsavan.DownloadManager.DownloadedContentEventArgs e)
        {
            // Matches a download to a downloaded-file event by comparing its Guid with FileGuid.
            return i.DownloadableContent.Guid == e.FileGuid;
        }

        private static bool IsActiveDownloadOfFile(ActiveDownload i, Zaldalin.Solsavan.DownloadManager.DownloadedContentEventArgs e)
        {
            // Same test as IsDownloadOfFile.
            return i.DownloadableContent.Guid == e.FileGuid;
        }

        private static bool IsDownloadOfPlayItem(ActiveDownload i, DownloadableItem e)
        {
            // Matches by comparing the download's target file name with the play item's local
            // path.
            return i.DownloadableContent.FullFileName == e.PlayItem.LocalFilePath;
        }

        #endregion

        #region Play all matching

        private static bool HasRadioItemTitle(PlaylistItem obj, EventArguments.ParseRadioPlayAllCommandCompletedEventArgs e, int i)
        {
            // i must be a valid index into e.Items. obj.Title must be non-null, since Equals is
            // called on it.
            return obj.Title.Equals(e.Items[i].Title);
        }

        private static bool HasPlayAllItemSource(PlaylistItem obj, EventArguments.ParsePlayAllCommandCompletedEventArgs e, int i)
        {
            // i must be a valid index into e.Items. obj.MediaSource must be non-null.
            return obj.MediaSource.Equals(e.Items[i].MediaSource);
        }

        #endregion

        #region Radio tree items

        /// <summary>
        /// A node counts as another station only when all three hold: its type is RadioStation, its
        /// icon is the same template object as the "RadioIconNormal" resource, and its name is not
        /// the given node's name.
        /// </summary>
        private bool IsOtherRadioTreeItem(TreeItem item, TreeItem radioChildTreeItem)
        {
            // The icon resource is looked up on every call, so the test uses whatever template is
            // stored under that key at that moment.
            return item.NodeType == TreeItem.Type.RadioStation &&
                   item.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconNormal"] &&
                   item.NodeName != radioChildTreeItem.NodeName;
        }

        private bool IsOtherRadioStationTreeItem(TreeItem item, TreeItem radioChildTreeItem)
        {
            // Same test as IsOtherRadioTreeItem, with an identical body.
            return item.NodeType == TreeItem.Type.RadioStation &&
                   item.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconNormal"] &&
                   item.NodeName != radioChildTreeItem.NodeName;
        }

        #endregion

        #region Sharelist handlers

        private static bool IsDeletedSharelistItem(TreeItem i, EventArguments.ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            // Matches a tree node whose SharelistId equals the deleted sharelist's id, whatever
            // its node type.
            return i.SharelistId == e.SharelistId;
        }

        private static bool IsDeletedSharelistChild(TreeItem i, EventArguments.ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            // Same test as IsDeletedSharelistItem.
            return i.SharelistId == e.SharelistId;
        }

        private static bool IsDeletedPersonalSharelist(TreeItem i, EventArguments.ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            // Narrower than IsDeletedSharelistItem: the node must also be of the PersonalSharelist
            // type.
            return i.NodeType == TreeItem.Type.PersonalSharelist && i.SharelistId == e.SharelistId;
        }

        private static bool IsUpdatedSharelistItem(TreeItem i, EventArguments.ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            // Matches by SharelistId, as the delete tests do.
            return i.SharelistId == e.SharelistId;
        }

        private static bool IsUpdatedSharelistChild(TreeItem i, EventArguments.ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            // Same test as IsUpdatedSharelistItem.
            return i.SharelistId == e.SharelistId;
        }

        private static bool IsRenamedSharelistItem(TreeItem i, EventArguments.ParseRenameSharelistCommandCompletedEventArgs e)
        {
            // Matches the renamed sharelist's node by SharelistId.
            return i.SharelistId == e.SharelistId;
        }

        private static bool IsRenamedSharelistChild(TreeItem i, EventArguments.ParseRenameSharelistCommandCompletedEventArgs e)
        {
            // Same test as IsRenamedSharelistItem.
            return i.SharelistId == e.SharelistId;
        }

        #endregion

        #region btnConfirmDelete

        /// <summary>
        /// Closes the popup, then acts only when the user confirmed. If the selected node is the
        /// active playlist, playback stops and the player's playlist is cleared, and then the async
        /// delete starts.
        /// </summary>
        private void _popupMessageBoxDeleteConfirm_ClosePopup(PopupMessageBox _popupMessageBoxDeleteConfirm)
        {
            ctrlPopupWindow.Close(PopupWindowResultType.Custom);

            if (_popupMessageBoxDeleteConfirm.DialogResult) //delete
            {
                // The player is cleared only when the node being deleted is the one now playing;
                // deleting any other playlist leaves playback running.
                if (_selectedTreeItem != null && ActivePlaylist != null && ActivePlaylist == _selectedTreeItem)
                {
                    {
                        // Playback is stopped before the playlist is cleared.
                        ctrlPlayer.Player.Stop();
                        ctrlPlayer.Player.Playlist.Clear();
                    }
                }

                // Reads _selectedTreeItem without the null check used above, so a confirmed delete
                // needs a selected node.
                _playlistService.DeletePlaylistAsync(_selectedTreeItem.FilePath, _selectedTreeItem.NodeName);


            }

        }

        #endregion
    }

}
