/*
 * Handles playback requests and keeps the surrounding UI in step with what the player and the song
 * grid hold. Play gates each request on a trial-period check and per-item sign-in, drives the
 * media player, then updates the "playing from" marker, the tree icons and any pending reorder
 * state of the selected tree node. When a track list finishes loading, the grid's source, the
 * empty-list text, the sort order, the search filter and the playlist artwork are refreshed.
 * AddCountToTitle and SetSummaryHeaderInfo share the job of keeping the node's "(n)" title suffix
 * and the track, album and duration header in line with the grid's current view.
 */
namespace Zaldalin.Lanbevik.Playerapp.Host
{
    #region "Namespace"
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Zaldalin.Solsavan.CustomTreeView;
    using Zaldalin.Solsavan.HorizontalListBoxControl;
    using Zaldalin.Solsavan.ListBoxWithDropDown;
    using Zaldalin.Solsavan.Logger;
    using Zaldalin.Solsavan.PopupWindow;
    using Zaldalin.Solsavan.PopupWindow.Controls;
    using Zaldalin.Solsavan.RadioImageListBox;
    using Zaldalin.Solsavan.RecentVisitedRadio;
    using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
    using System.Windows.Threading;
    using Zaldalin.Solsavan.Resource.LanguageResources;
    using Zaldalin.Lanbevik.Playerapp.Infrastructure.Enums;
    using Zaldalin.Solsavan.baseplayer.infrastructure;
    using Microsoft.SilverlightMediaFramework.Core.Media;
    #endregion

    public partial class MainPage
    {
        #region "Private Methods"
        /// <summary>
        /// Plays the given playlist item
        /// </summary>
        /// <param name="item"></param>
        private void Play(PlaylistItem item)
        {
            // Logs the lock state first, so every request leaves a trace even when a check below
            // returns early.
            DoLog(new Solsavan.Logger.LogInfo(ctrlPlayer.Player.AreControlsLocked.ToString(), "Play", LogInfo.LogType.Debug, ""));
            // The trial check runs only while isVisibleMyLanbevik is false; when it is true, only
            // the per-item authentication below applies.
            if (!isVisibleMyLanbevik)
            {
                // No trial answer yet, so the item is parked and playback is handed to
                // CheckTrialPeriod with the Play processing type; the parked item is what gets
                // played once that check completes.
                if (trialPeriodResponse == null)
                {
                    _playItemAfterTrialCheck = item;

                    CheckTrialPeriod(ProcessingType.Play);

                    return;
                }
                // A denied trial ends the request: the sign-in page is shown and the
                // authentication state is reset with empty values before returning.
                if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Denied)
                {
                    ShowSigninPage(true);
                    SwitchAuthenticationStates(false, "", "");
                    return;
                }
            }
            // Any return inside this try also skips the tree and reorder updates after the catch,
            // but a caught exception falls through and still runs them.
            try
            {
                if (item != null)
                    DoLog(new LogInfo("Playing item: " + item.Title, "MainPage.Play", LogInfo.LogType.Debug, "IsDRM:" + item.IsDRM));
                // The false argument is passed through unchanged to IsPlaylistItemAuthenticated;
                // an item that fails there only gets the login message and is never sent to the
                // player.
                if (!IsPlaylistItemAuthenticated(item, false)) {
                    ShowError(LanguageResources.ApplicationStrings.LoginMessageText,false);
                    return;
                }
                // A single-play item added earlier is taken out of the player's playlist before
                // the new item is played, so it does not remain queued.
                if (_onePlayItem != null)
                {
                    ctrlPlayer.Player.Playlist.Remove(_onePlayItem);
                    _onePlayItem = null;
                }
                // Locked controls with nothing current would block the play step below, so the
                // lock is released in that one case.
                if (ctrlPlayer.Player.CurrentPlaylistItem == null && ctrlPlayer.Player.AreControlsLocked)
                {
                    ctrlPlayer.Player.AreControlsLocked = false;
                }
                // Plays only when the item is already in the player's playlist and the controls
                // are unlocked; otherwise the request does nothing to the player.
                if(!(ctrlPlayer == null || ctrlPlayer.Player == null || !ctrlPlayer.Player.Playlist.Contains(item) || ctrlPlayer.Player.AreControlsLocked))
                {
                    ctrlPlayer.Player.GoToPlaylistItem(item);
                    ctrlPlayer.Player.Play();
                    // The duration is copied from the requested item onto the player's current
                    // item after the switch, so the player shows the length stored on the playlist
                    // item.
                    ctrlPlayer.Player.CurrentPlaylistItem.Duration = item.Duration;
                }

            }
            catch (Exception exception)
            {
                DoLog(new LogInfo(exception, "ctrlDataGridPlaylist_ItemDoubleClicked", LogInfo.LogType.Error, ""));
                // Forces the failed item to be current so the notification, the grid's error
                // marker and PlayNextPlaylistItem all act on it.
                ctrlPlayer.Player.CurrentPlaylistItem = item;
                Notification n = new Notification(string.Format(System.Globalization.CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.UnableToPlayTrackText, ctrlPlayer.Player.CurrentPlaylistItem.Title.Trim()), (int)Notification.Type.Error, LanguageResources.ApplicationStrings.OkText, LanguageResources.ApplicationStrings.CancelText,Visibility.Visible,Visibility.Collapsed);
                AddNewNotification(n);
                this.ctrlDataGridPlaylist.RaiseErrorOnPlaylistItem(ctrlPlayer.Player.CurrentPlaylistItem, exception);
                PlayNextPlaylistItem();
            }

            // Records which tree section playback comes from, using the node selected when Play
            // runs. Streaming and radio nodes also switch their icons to the active variants here.
            if (_selectedTreeItem.NodeType == TreeItem.Type.LanbeVikPlaylists)
            {
                ctrlDataGridPlaylist.PlayingFromTreeSelectionName = TreeNodes.LanbeVikPlaylists;
                DisablePlayingState();
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.MediaLibrary && searchInProgress == false)
            {
                ctrlDataGridPlaylist.PlayingFromTreeSelectionName = TreeNodes.LanbeVikMediaLibrary;
                DisablePlayingState();
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.Streaming)
            {
                // With no active streams the streaming branch changes nothing, including the
                // "playing from" name.
                if (_activeStreaming.Count > 0)
                {
                    ctrlDataGridPlaylist.PlayingFromTreeSelectionName = TreeNodes.LanbeVikStreaming;
                    _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconActive"];
                    // Resets any radio child still showing an active icon back to its normal icon,
                    // since streaming is now the active source.
                    if (_radioTreeItem.Items != null || (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0))
                    {
                        foreach (TreeItem t in _radioTreeItem.Items)
                        {
                            if (t.NodeType == TreeItem.Type.RadioBookmark && t.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"])
                                t.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                            else if (t.NodeType == TreeItem.Type.RadioShow && t.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"])
                                t.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                        }
                    }
                }
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.RadioBookmark || _selectedTreeItem.NodeType == TreeItem.Type.RadioShow)
            {
                // The marker is set only when a radio list is active; the node's own name becomes
                // the "playing from" value.
                if (_activeRadio.Count > 0)
                {
                    ctrlDataGridPlaylist.PlayingFromTreeSelectionName = _selectedTreeItem.NodeName;
                    // The tree child to highlight is found by the title of the first entry in the
                    // recently visited radio list.
                    var radioChildTreeItem = FindRadioChildItem(ctrlRadioVisited.LinkItemsSource[0].Title);
                    // All radio children are reset to normal icons first, so only the child found
                    // above ends up marked active.
                    if (_radioTreeItem.Items != null || (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0))
                    {
                        foreach (TreeItem t in _radioTreeItem.Items)
                        {
                            if (t.NodeType == TreeItem.Type.RadioBookmark)
                                t.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                            else if (t.NodeType == TreeItem.Type.RadioShow)
                                t.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                        }
                    }
                    if (radioChildTreeItem.NodeType == TreeItem.Type.RadioBookmark)
                        radioChildTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"];
                    else if (radioChildTreeItem.NodeType == TreeItem.Type.RadioShow)
                        radioChildTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconActive"];
                    // After marking, the temporary preparing node under the radio tree is removed
                    // from the tree, as PlayFirstRadioPlayListItem does; the bookmarks stay.
                    if (_radioTreeItem.Items.Where(x => x.NodeType == TreeItem.Type.RadioPreparing).Any())
                    {
                        // Removes only the first preparing node found.
                        _radioTreeItem.Items.Remove(_radioTreeItem.Items.Where(x => x.NodeType == TreeItem.Type.RadioPreparing).FirstOrDefault());
                    }
                    // Radio now plays, so an active streaming icon goes back to normal.
                    if (_streamingTreeItem.XamlIcon == (DataTemplate)_iconsTree.Resources["StreamingIconActive"])
                    {
                        _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"];
                    }
                }
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.Playlist || _selectedTreeItem.NodeType == TreeItem.Type.SharelistIShared || _selectedTreeItem.NodeType == TreeItem.Type.SharelistISubscribed)
            {
                // For user playlists and sharelists the marker is set only when the node holds at
                // least one item; an empty node leaves the previous name.
                DisablePlayingState();
                if ((_selectedTreeItem.PlaylistItems != null && _selectedTreeItem.PlaylistItems.Count >0))
                {
                    ctrlDataGridPlaylist.PlayingFromTreeSelectionName = _selectedTreeItem.NodeName;
                }
            }
            // A reorder started in the tree is saved before it is marked finished; a reorder that
            // came from the grid is only marked finished, with no save.
            if (_selectedTreeItem.TreeItemReorderState == TreeItem.ReorderState.Started)
            {
                this.SaveOrdering(_selectedTreeItem);
                _selectedTreeItem.TreeItemReorderState = TreeItem.ReorderState.Finished;
            }
            else if (_selectedTreeItem.TreeItemReorderState == TreeItem.ReorderState.DataGridOrderChange)
            {
                _selectedTreeItem.TreeItemReorderState = TreeItem.ReorderState.Finished;
            }
            ShowPlayingFromIconOnPlayer();
        }

        /// <summary>
        /// To show the icon of item which is being played
        /// </summary>
        private void ShowPlayingFromIconOnPlayer()
        {
            // With no active playlist the player's source icon is left as it was; an active node
            // type not listed below clears the icon.
            if (this.ActivePlaylist != null)
            {
                // Radio bookmarks, radio shows and visited radio share one icon, and the generic
                // playlist nodes share another.
                if (this.ActivePlaylist.NodeType == TreeItem.Type.RadioBookmark || this.ActivePlaylist.NodeType == TreeItem.Type.RadioShow || this.ActivePlaylist.NodeType == TreeItem.Type.RadioVisited)
                {
                    SongRedirect.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/RadioList.png", UriKind.Relative));
                }
                else if (this.ActivePlaylist.NodeType == TreeItem.Type.Streaming)
                {
                    SongRedirect.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/StreamList.png", UriKind.Relative));
                }
                else if (this.ActivePlaylist.NodeType == TreeItem.Type.MediaLibrary)
                {
                    SongRedirect.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/MediaList.png", UriKind.Relative));
                }
                else if (this.ActivePlaylist.NodeType == TreeItem.Type.LanbeVikPlaylists || this.ActivePlaylist.NodeType == TreeItem.Type.Playlist)
                {
                    SongRedirect.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/PlaylistList.png", UriKind.Relative));
                }
                else if (this.ActivePlaylist.NodeType == TreeItem.Type.SharelistISubscribed || this.ActivePlaylist.NodeType == TreeItem.Type.SharelistIShared)
                {
                    SongRedirect.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/SharelistList.png", UriKind.Relative));
                }
                else
                {
                    SongRedirect.Source = null;
                }
            }
        }
        
        /// <summary>
        /// Event Handler to handle the event of item deletion from playlist
        /// </summary>
        /// <param name="sender">Control on which delete operation was performed</param>
        /// <param name="e">Event Argument</param>
        private void ctrlDataGridPlaylist_ItemDeleted(object sender, CustomEventArgs<PlaylistItem> e)
        {
            try
            {
                // Deletions matter here only while the streaming node is selected, because only
                // that list is mirrored in _activeStreaming.
                if (_selectedTreeItem != null && _selectedTreeItem.NodeType == TreeItem.Type.Streaming)
                {
                    _activeStreaming.Remove(e.Value);
                    // Two streams left gives a "(2)" suffix through AddCountToTitle. When the last
                    // one is removed, the title is reset to the base streaming name with no count.
                    if (_activeStreaming.Count > 0)
                    {
                        AddCountToTitle(_streamingTreeItem, _activeStreaming.Count);
                    }
                    else
                    {
                        _streamingTreeItem.Title = TreeNodes.LanbeVikStreaming;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is shown as a cannot-delete message as well as being logged.
                ShowError(LanguageResources.ApplicationStrings.CantdeletetrackText,false);
                DoLog(new Solsavan.Logger.LogInfo(exception, "ctrlDataGridPlaylist_ItemDeleted", LogInfo.LogType.Error, ""));
            }
        }
        /// <summary>
        /// Event handler to handle the event raised when the song list is loaded i.e. Playlist,Media Library etc.
        /// </summary>
        /// <param name="sender">Control on which loading has completed</param>
        /// <param name="e">Event Argument</param>
        private void ctrlDataGridPlaylist_LoadingPlaylistItemsCompleted(object sender, Zaldalin.Solsavan.DataGridPlayList.Objects.LoadPlaylistItemsCompleted e)
        {
            // On a load error the spinner is hidden and an error is shown; the grid, the titles
            // and the header stay as they were.
            if (e.Error != null)
            {
                LoadingCenterGrid(false);
                DoLog(new Solsavan.Logger.LogInfo(e.Error, "ctrlDataGridPlaylist_LoadingPlaylistItemsCompleted", LogInfo.LogType.Error, ""));
                ShowError(LanguageResources.ApplicationStrings.LoadingPlaylistItemErrorText,false);
            }
            else
            {
                // A rename waits for this reload before its popup is closed with an Ok result, and
                // the flag is cleared so later loads do not close it again.
                if (_wasPlaylistRenamed)
                {
                    ctrlPopupWindow.Close(PopupWindowResultType.Ok);
                    _wasPlaylistRenamed = false;
                }
                if (e.LoadInBackground == false)
                {
                    // Background loads, and loads for a node that is no longer selected, do not
                    // touch the grid. Only their title count is refreshed below.
                    if (e.SelectedTreeItem == _selectedTreeItem)
                    {
                        if (e.PlaylistItems != null && e.PlaylistItems.Count > 0)
                        {
                            // A fresh PagedCollectionView replaces the grid source on every
                            // foreground load, so any sorting has to be added again below.
                            this.ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(e.PlaylistItems);
                            this.txtNoSharelistTracks.Visibility = Visibility.Collapsed;

                            SetAlbumsinListItems(e.PlaylistItems.ToList());                           
                        }
                        else
                        {
                            // An empty list still gets an empty view, so later code reading
                            // PCVSource counts zero instead of using stale items.
                            this.ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(new List<PlaylistItem>());
                            this.ctrlDataGridPlaylist.Visibility = Visibility.Collapsed;
                            this.txtNoSharelistTracks.Visibility = Visibility.Visible;
                            this.txtNoSharelistTracks.Text = Solsavan.Resource.LanguageResources.ApplicationStrings.NoTrackInPlaylistText;
                        }

                        // The node's stored sort is re-added to the new view only when it names a
                        // property.
                        if (_selectedTreeItem.SortDescriptionDataGrid != null)
                        {
                            if (_selectedTreeItem.SortDescriptionDataGrid.PropertyName != null)
                            {
                                this.ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(_selectedTreeItem.SortDescriptionDataGrid);
                            }
                        }
                    }
                }
                // Runs for background loads as well, so a node's "(n)" suffix stays current even
                // when another node is selected.
                AddCountToTitle(e.SelectedTreeItem, e.PlaylistItems.Count);
                if (e.LoadInBackground == false)
                {
                    // A Media Library load triggered by a search applies the search box text as
                    // the filter and ends the search state. If the loaded list was not empty but
                    // the filter matched nothing, the grid is hidden and the no-result text is
                    // shown.
                    if (_selectedTreeItem != null && _selectedTreeItem.NodeType == TreeItem.Type.MediaLibrary && searchInProgress == true)
                    {
                        activeSearchText = ctrlSearchBox.Text;
                        ctrlDataGridPlaylist.ApplyFilter(activeSearchText);
                        SetSummaryHeaderInfo(e.SelectedTreeItem);
                        this.searchInProgress = false;
                        if (e.PlaylistItems != null && e.PlaylistItems.Count > 0)
                        {
                            if (ctrlDataGridPlaylist.PCVSource.Count > 0)
                            {
                                ctrlDataGridPlaylist.Visibility = Visibility.Visible;
                                txtNoResult.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                ctrlDataGridPlaylist.Visibility = Visibility.Collapsed;
                                txtNoResult.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else if (_selectedTreeItem != null && _selectedTreeItem.NodeType == TreeItem.Type.LanbeVikPlaylists)
                    {
                        // Artwork for the top playlists node comes only from non-DRM items that
                        // have an album art URL; if there are none, a built-in icon is shown
                        // unstretched.
                        if (e.PlaylistItems.Where(x => x.AlbumArtUrl != null && x.IsDRM == false).Any())
                        {
                            // Picks the most common URL. For example, items with art A, A and B
                            // group into A (2) and B (1), so an item with A is used.
                            PlaylistItem item = e.PlaylistItems.Where(x => x.AlbumArtUrl != null && x.IsDRM == false).GroupBy(x => x.AlbumArtUrl).OrderByDescending(x => x.Count()).FirstOrDefault().FirstOrDefault();
                            imgPlaylistSummary.Source = new System.Windows.Media.Imaging.BitmapImage(item.AlbumArtUrl);
                            imgPlaylistSummary.Stretch = Stretch.Fill;
                            // If the chosen image fails to load, imgPlaylistSummary_ImageFailed
                            // falls back to the built-in playlist icon.
                            this.imgPlaylistSummary.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(imgPlaylistSummary_ImageFailed);
                        }
                        else
                        {
                            imgPlaylistSummary.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/playlist36.png", UriKind.Relative));
                            imgPlaylistSummary.Stretch = Stretch.None;
                        }
                    }
                    // When the reloaded node is also the one playing, the saved search text is put
                    // back into the search box and reapplied to the new view.
                    if (ActivePlaylist == _selectedTreeItem)
                    {
                        ctrlSearchBox.Text = activeSearchText;
                        ctrlDataGridPlaylist.ApplyFilter(activeSearchText);
                        SetSummaryHeaderInfo(e.SelectedTreeItem);
                    }
                }
                // Runs after every successful load, foreground or background, before the loading
                // spinner is hidden.
                SetSelectedElementInGrid();
                
                LoadingCenterGrid(false);
            }
        }

        private void imgPlaylistSummary_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            imgPlaylistSummary.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/playlist36.png", UriKind.Relative));
            imgPlaylistSummary.Stretch = Stretch.None;
        }

        /// <summary>
        /// To add the count of song avaliable in list
        /// </summary>
        /// <param name="songListTreeItem">The selected list node</param>
        /// <param name="count">Number of song</param>
        private void AddCountToTitle(TreeItem songListTreeItem, int count)
        {            
            try
            {
                // The pattern is greedy. It removes everything from the first "(" to the last ")",
                // so "Favorites (12)" becomes "Favorites" before the new count is appended.
                Regex r = new Regex(@"\(.*\)");
                // A count of 15 gives "Favorites (15)", while a count of 0 gives plain
                // "Favorites". A title such as "Mix (live) (3)" loses both brackets and becomes
                // "Mix".
                songListTreeItem.Title = r.Replace(songListTreeItem.Title, "").Trim() + (count > 0 ? string.Format(System.Globalization.CultureInfo.InvariantCulture, " ({0})", count) : "");
                // The header is refreshed together with the title, but SetSummaryHeaderInfo does
                // nothing unless this node is the selected one.
                SetSummaryHeaderInfo(songListTreeItem);

            }
            catch(Exception e)
            {
                // Failures, for example a null title, are only logged; the title and header keep
                // their previous values.
                DoLog(new Solsavan.Logger.LogInfo(e, "AddCountToTitle", LogInfo.LogType.Error, "Issue while setting count of tracks and albums"));
            }
        }

        /// <summary>
        /// To set the information of songs and albums in number of songs and albums text blocks
        /// </summary>
        /// <param name="songListTreeItem">SelectedTreeItem</param>
        private void SetSummaryHeaderInfo(TreeItem songListTreeItem)
        {
            try
            {
                
                // The header shows only the selected node, so updates for any other node are
                // ignored.
                if (_selectedTreeItem == songListTreeItem)
                {
                    // The track count comes from the view's TotalItemCount, while the duration and
                    // album figures below come from the grid's filtered items.
                    txtTracksCount.Text = ctrlDataGridPlaylist.PCVSource != null ? ctrlDataGridPlaylist.PCVSource.TotalItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
                    string duration = "";
                    int totalSec = 0;
                    List<PlaylistItem> itemList = new List<PlaylistItem>();
                    // When the view is missing or empty, itemList stays empty, which leaves the
                    // duration blank and the album count at 0.
                    if (ctrlDataGridPlaylist.PCVSource != null && ctrlDataGridPlaylist.PCVSource.TotalItemCount > 0)
                    {
                        itemList = this.ctrlDataGridPlaylist.GetFilteredItems();
                        totalSec = Convert.ToInt32(itemList.Sum(x => GetDurationSeconds(x)));
                    }
                    if (totalSec > 0)
                    {
                        // TimeSpan.ToString gives "hh:mm:ss"; for example, 3725 seconds becomes
                        // "01:02:05" before FormatTimeSpan formats it. Totals of a day or more
                        // gain a "d." prefix such as "1.01:02:05".
                        string totalHours = TimeSpan.FromSeconds(totalSec).ToString();
                        duration = FormatTimeSpan(totalHours);
                    }
                    txtTotalDuration.Text = duration;
                    // The separator between albums and duration is shown only when there is a
                    // duration and the node is not a radio bookmark or radio show.
                    if (!string.IsNullOrEmpty(txtTotalDuration.Text) && songListTreeItem.NodeType != TreeItem.Type.RadioShow && songListTreeItem.NodeType != TreeItem.Type.RadioBookmark)
                    {
                        txtAlbumDurationSeperator.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtAlbumDurationSeperator.Visibility = Visibility.Collapsed;
                    }

                    // Counts distinct Album values among the filtered items. Items with a null
                    // album together form one group, so albums X, X and null count as 2.
                    IEnumerable<IGrouping<string, PlaylistItem>> grp = itemList.GroupBy(x => x.Album).Select(x => x);
                    txtAlbumsCount.Text = grp != null ? grp.Count().ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
                }
            }
            catch(Exception e)
            {
                DoLog(new Solsavan.Logger.LogInfo(e, "SetSummaryHeaderInfo", LogInfo.LogType.Error, "Issue while setting summary information on playlist header"));
            }
        }

        #endregion
    }
}
