using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Host.Helpers;
using Zaldalin.Solsavan.Logger;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using System.Globalization;
using Zaldalin.Solsavan.media.LicenseAcquirer;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Microsoft.SilverlightMediaFramework.Plugins;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {

        private void Player_PlayStateChanged(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<MediaPluginState> e)
        {
            DoLog(new LogInfo(e.Value.ToString(), "Player_PlayStateChanged", LogInfo.LogType.Information, "ctrlPlayer.Player.AreControlsLocked: " + ctrlPlayer.Player.AreControlsLocked.ToString()));
            if (e.Value == MediaPluginState.Complete)
            {
                // Finishing a track unlocks the controls, so a lock set during playback does not
                // outlast the track.
                if (ctrlPlayer.Player.AreControlsLocked)
                {
                    ctrlPlayer.Player.AreControlsLocked = false;
                }
            }
            else if (e.Value == MediaPluginState.FailedWithError)
            {
                // An authentication refresh of the dynamic tree is sent only for DRM items.
                // Failures of unprotected items go no further than the log.
                if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsDRM)
                {
                    _dynamicPlaylistService.ApplyRefreshEventOnDynamicTree(TreeItem.RefreshEventType.AuthenticationFailed, ActivePlaylist);
                }
            }
        }

        private void DisablePlayingState()
        {
            // Icons are compared by reference to the shared templates in the icon resources. Only
            // the first active radio item and the first playing bookmark are reset.
            if (_streamingTreeItem.XamlIcon == (DataTemplate)_iconsTree.Resources["StreamingIconActive"])
            {
                _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"];
            }
            if (_radioTreeItem.Items.Where(p => p.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"]).Any())
            {
                _radioTreeItem.Items.Where(p => p.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"]).FirstOrDefault().XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
            }
            if (_radioTreeItem.Items.Where(p => p.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkPlayingIcon"]).Any())
            {
                _radioTreeItem.Items.Where(p => p.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkPlayingIcon"]).FirstOrDefault().XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
            }
        }

        private void Player_GoToNextAfterMediaFailed(object sender, EventArgs e)
        {
            // After a media failure, playback moves on to the next item instead of stopping.
            PlayNextPlaylistItem();
        }

        /// <summary>
        /// This runs as a track is about to finish, so a play is counted only when the track got
        /// close to its end, not when it was started.
        /// </summary>
        private void Player_BeforeMediaAboutToEnd(object sender, EventArgs e)
        {
            PlaylistItem selectedPlayItem = ctrlPlayer.Player.CurrentPlaylistItem;
            if (selectedPlayItem != null && selectedPlayItem.DownloadUrl != null)
            {
                // The track id is taken from the download URL's query string. Items without a
                // download URL are never reported.
                string trackId = selectedPlayItem.DownloadUrl.Query;
                if (trackId != null)
                {
                    // The query arrives as "?trackId=123" and is reduced to the bare id, "123".
                    // Every "?" and every "trackId=" is removed wherever it appears, not only at
                    // the start. An empty result means no play is reported.
                    trackId = trackId.Replace("?", string.Empty).Trim().Replace("trackId=", string.Empty).Trim();
                    if (!string.IsNullOrEmpty(trackId))
                    {
                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("track_id", trackId);
                        try
                        {
                            // Posting the play is best effort. Any exception is logged and
                            // swallowed, so a tracking failure never interrupts the end of the
                            // track or what plays next.
                            _requestsService.Post("http://tracking.example/tracklog/log_track_play.php", data);
                            DoLog(new LogInfo("Current Playing TrackId Sent", "Player_BeforeMediaAboutToEnd", LogInfo.LogType.Debug, ""));
                        }
                        catch (Exception ex)
                        {
                            DoLog(new LogInfo(ex.ToString(), "Player_BeforeMediaAboutToEnd", LogInfo.LogType.Error, ""));
                        }
                    }
                }
            }
        }

        private void Player_OnPlayButtonClicked(object sender, EventArgs e)
        {
            if (ctrlPlayer.Player.CurrentPlaylistItem != null)
            {
                // When an item is already loaded, Play restarts it as a manual change instead of
                // rebuilding the playlist from the grid.
                ctrlPlayer.Player.GoToPlaylistItem(ctrlPlayer.Player.CurrentPlaylistItem, null, PlaylistItemChangeReasonType.Manual);
            }
            else
            {
                if (ctrlDataGridPlaylist.SelectedPlaylistItem != null)
                {
                    // The playlist is rebuilt from the grid's current view before it becomes the
                    // active playlist and playback starts. The player then follows the order and
                    // filter the user sees.
                    CreatePlaylistFromDataGridState(ctrlDataGridPlaylist.PCVSource);
                    ActivePlaylist = _selectedTreeItem;

                    // A filtered view records the search text that produced it, so the active
                    // playlist can later be matched to that search. An unfiltered view records an
                    // empty string.
                    if (ctrlDataGridPlaylist.PCVSource.Filter != null)
                    {
                        activeSearchText = ctrlSearchBox.Text.Trim();
                    }
                    else
                    {
                        activeSearchText = string.Empty;
                    }

                    // The sort is reset here because the order is already fixed into the playlist
                    // built above.
                    playlistSortDescription = default(SortDescription);

                    Play(ctrlDataGridPlaylist.SelectedPlaylistItem);
                }
            }
        }

        private void Streaming_RemoveAllTracks(object sender, EventArgs e)
        {
            // The player is cleared only when the playing item belongs to this list. This check
            // has to come before the list is cleared, otherwise Contains can no longer find the
            // item.
            if (ctrlPlayer.Player.CurrentPlaylistItem != null && _activeStreaming.Contains(ctrlPlayer.Player.CurrentPlaylistItem))
            {
                ClearPlayer();
            }
            // The grid is emptied only while the streaming node is the one on screen, so another
            // list on display stays as it is.
            if (_selectedTreeItem == _streamingTreeItem)
            {
                ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(new List<PlaylistItem>());
            }
            _activeStreaming.Clear();
            SetAlbumsinListItems(_activeStreaming);
            AddCountToTitle(_streamingTreeItem, 0);
            _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"];
            grdSaveStreaming.Visibility = Visibility.Collapsed;
        }

        private void Radio_RemoveAllTracks(object sender, EventArgs e)
        {
            if (ctrlPlayer.Player.CurrentPlaylistItem != null && _activeRadio.Contains(ctrlPlayer.Player.CurrentPlaylistItem))
            {
                ClearPlayer();
            }
            if (listBoxAlbumsinRadioList.Items != null)
            {
                listBoxAlbumsinRadioList.Items.Clear();
            }
            // Unlike streaming, the radio handler always empties the grid and the album list.
            ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(new List<PlaylistItem>());
            gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
            _activeRadio.Clear();
            AddCountToTitle(_selectedTreeItem, 0);
            // Clearing a bookmark that is the active playlist also drops ActivePlaylist. A plain
            // radio node only gets its normal icon back and stays active.
            if (_selectedTreeItem.NodeType == TreeItem.Type.RadioBookmark && ActivePlaylist == _selectedTreeItem)
            {
                _selectedTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                ActivePlaylist = null;
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.RadioCurrentPlayingItem && ActivePlaylist == _selectedTreeItem)
            {
                _selectedTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
            }
        }

        private void ClearPlayer()
        {
            if (ctrlPlayer.Player.CurrentPlaylistItem != null)
            {
                // Release the file, then stop, then empty the playlist. Nothing is done when no
                // item is loaded, so calling this on an idle player is harmless.
                ctrlPlayer.Player.ReleaseTrackFile();
                ctrlPlayer.Player.StopTrack();
                ctrlPlayer.Player.Playlist.Clear();
            }
        }

        private void Downloads_RemoveAllTracks(object sender, EventArgs e)
        {
            _activePlaylistDownloads.Clear();
            ctrlDownloader.RemoveAllDownloadFiles(DownloadableContent.DownloadPauseType.Regular);
            _persistedDownloadsService.RemoveAllPersistedDownloads();
            // Removing the regular downloads can leave silent ones behind, so the title is rebuilt
            // from what the downloader still holds. For example, three remaining files give the
            // title suffix " (3) ". No remaining files restore the plain title and icon.
            if (ctrlDownloader.Files.Count > 0)
            {
                _downloadsTreeItem.Title = TreeNodes.LanbeVikDownloads + string.Format(CultureInfo.InvariantCulture, " ({0}) ", ctrlDownloader.Files.Count.ToString(CultureInfo.InvariantCulture));
                _downloadsTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadActiveIcon"];
            }
            else
            {
                _downloadsTreeItem.Title = TreeNodes.LanbeVikDownloads;
                _downloadsTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadIcon"];
            }
            txtTracksCount.Text = _activeDownloads.Count.ToString(CultureInfo.InvariantCulture);
            txtAlbumsCount.Text = string.Empty;

            // Once the regular queue is empty, silent downloads are resumed so they do not stay
            // paused behind it.
            ResumeSilentDownloads(false);
        }

        private void Downloads_RemoveAllSilentTracks(object sender, EventArgs e)
        {
            // Only silent files are removed here. Regular downloads and their persisted state
            // stay.
            ctrlDownloader.RemoveAllDownloadFiles(DownloadableContent.DownloadPauseType.Silent);
            _PersistedSilentDownloadsService.RemoveAllPersistedDownloads();
            if (ctrlDownloader.Files.Count > 0)
            {
                _downloadsTreeItem.Title = TreeNodes.LanbeVikDownloads + string.Format(CultureInfo.InvariantCulture, " ({0}) ", ctrlDownloader.Files.Count.ToString(CultureInfo.InvariantCulture));
                _downloadsTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadActiveIcon"];
            }
            else
            {
                _downloadsTreeItem.Title = TreeNodes.LanbeVikDownloads;
                _downloadsTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadIcon"];
            }
            txtDownloadStatus.Text = string.Empty;
        }

        private void TermsConditionsQuickLink_Click(object sender, RoutedEventArgs e)
        {
            QuickLinkClick("http://portal.example/legal.html", false);
        }

        private void Player_ChaptersChanged(object sender, EventArgs e)
        {
            // Each chapter or item change in the player reselects the playing row in the grid.
            SetSelectedElementInGrid();
        }

        private void SetSelectedElementInGrid()
        {
            try
            {
                if (ctrlPlayer.Player.CurrentPlaylistItem != null)
                {
                    DoLog(new LogInfo("Selecting element in grid", ctrlPlayer.Player.CurrentPlaylistItem.Title, LogInfo.LogType.Debug, ""));
                    // The grid is synchronised only while it is visible. A hidden grid is left as
                    // it is until this runs again.
                    if (PlaylistGridHolder.Visibility == Visibility.Visible)
                    {
                        // The grid may hold a different instance of the playing item. An identity
                        // match is tried first, and the lookup below is the fallback.
                        if (FindItemInCollection(ctrlPlayer.Player.CurrentPlaylistItem, ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>()) != null)
                        {
                            DoLog(new LogInfo("Selected element in grid", ctrlPlayer.Player.CurrentPlaylistItem.Title, LogInfo.LogType.Debug, ""));
                            ctrlDataGridPlaylist.SelectedPlaylistItem = ctrlPlayer.Player.CurrentPlaylistItem;
                            // The layout is updated before scrolling so the selected row exists
                            // and can be brought into view.
                            ctrlDataGridPlaylist.UpdateLayout();
                            ctrlDataGridPlaylist.ScrollSelectedItemintoView(ctrlPlayer.Player.CurrentPlaylistItem);
                            ctrlDataGridPlaylist.SetPlayingItem(ctrlPlayer.Player.CurrentPlaylistItem);
                        }
                        else
                        {
                            PlaylistItem item = null;
                            try
                            {
                                // Offline items are matched by download URL and online items by
                                // track id, because each kind is identified by a different field.
                                if (ctrlPlayer.Player.CurrentPlaylistItem.IsOffline)
                                {
                                    item = ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().FirstOrDefault(p => p.DownloadUrl == ctrlPlayer.Player.CurrentPlaylistItem.DownloadUrl);
                                }
                                else
                                {
                                    item = ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().FirstOrDefault(p => p.TrackId == ctrlPlayer.Player.CurrentPlaylistItem.TrackId);
                                }
                            }
                            catch { }
                            if (item != null)
                            {
                                ctrlDataGridPlaylist.SelectedPlaylistItem = item;
                                ctrlDataGridPlaylist.UpdateLayout();
                                ctrlDataGridPlaylist.ScrollSelectedItemintoView(item);
                                ctrlDataGridPlaylist.SetPlayingItem(item);
                            }
                            else
                            {
                                DoLog(new LogInfo("Unable to find element in grid", ctrlPlayer.Player.CurrentPlaylistItem.Title, LogInfo.LogType.Debug, ""));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "Player_ChaptersChanged", LogInfo.LogType.Error, ""));
            }
        }

        private void ClearSelectedStates()
        {
            // All quick-link toggles are unchecked so that a newly chosen one is the only one
            // shown as selected.
            HomeQuickLink.IsChecked = false;
            WhatsNewQuickLink.IsChecked = false;
            MyLanbevikQuickLink.IsChecked = false;
            ChartsQuickLink.IsChecked = false;
            PlaylistsQuickLink.IsChecked = false;
            SupportQuickLink.IsChecked = false;
            ReportBugQuickLink.IsChecked = false;
        }

        private void Player_OnArtistUrlClick(object sender, Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<string> e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    LoadPage(e.Value);
                    // The browser node is shown after the page load starts, so the user sees the
                    // artist page.
                    SwitchTo(_browserTreeItem);
                }
                else
                    DoLog(new LogInfo("Artist URL is empty.", "Player_OnArtistUrlClick", LogInfo.LogType.Information, ""));
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "Player_OnArtistUrlClick", LogInfo.LogType.Error, ""));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", e.Value), "Player_OnArtistUrlClick", LogInfo.LogType.Information, ""));
            }
        }

        private void Player_OnAlbumUrlClick(object sender, Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<string> e)
        {
            try
            {
                // Album pages open only for an authenticated user. Otherwise the request is logged
                // and ignored.
                if (!string.IsNullOrWhiteSpace(e.Value) && _isAuthenticated)
                {
                    LoadPage(e.Value);
                    SwitchTo(_browserTreeItem);
                }
                else
                {
                    DoLog(new LogInfo("Album URL is empty.", "Player_OnAlbumUrlClick", LogInfo.LogType.Information, ""));
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "Player_OnAlbumUrlClick", LogInfo.LogType.Error, ""));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", e.Value), "Player_OnAlbumUrlClick", LogInfo.LogType.Information, ""));
            }
        }

        private void ButtonFacebook_Click(object sender, RoutedEventArgs e)
        {
            Uri url = null;
            try
            {
                if (ctrlPlayer.Player.CurrentPlaylistItem == null)
                {
                    url = null;
                }
                else
                {
                    // Artist and title are escaped separately and joined with %20, so characters
                    // such as "&" cannot break the query.
                    url = new Uri(string.Format(CultureInfo.InvariantCulture, "http://www.facebook.com/dialog/feed?app_id=YOUR_FACEBOOK_APP_ID&display=popup&message=Checkout%20new%20Lanbevik!%20I%20just%20downloaded%20this%20track%20from%20all%20new%20Lanbevik%20player%20&name={0}%20{1}&link=www.example&redirect_uri=http://www.facebook.com", Uri.EscapeDataString(ctrlPlayer.Player.CurrentPlaylistItem.Artist), Uri.EscapeDataString(ctrlPlayer.Player.CurrentPlaylistItem.Title)));
                }
                // When no track is loaded, NavigateUri is left unchanged.
                if (null == url)
                    return;
                // Setting the target and URI inside the click handler makes the button open the
                // link in a new window.
                ButtonFacebook.TargetName = "_blank";
                ButtonFacebook.NavigateUri = url;
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ButtonFacebook_Click", LogInfo.LogType.Error, ""));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", url), "ButtonFacebook_Click", LogInfo.LogType.Information, ""));
            }
        }

        private void ButtonTwitter_Click(object sender, RoutedEventArgs e)
        {
            Uri url = null;
            try
            {
                if (ctrlPlayer.Player.CurrentPlaylistItem == null)
                {
                    url = null;
                }
                else
                {
                    url = new Uri(string.Format(CultureInfo.InvariantCulture, "http://twitter.com/share?text=Checkout%20new%20Lanbevik!%20I%20just%20downloaded%20this%20track%20from%20all%20new%20Lanbevik%20player%20%20Track%3A%20{0}%20{1}", Uri.EscapeDataString(ctrlPlayer.Player.CurrentPlaylistItem.Artist), Uri.EscapeDataString(ctrlPlayer.Player.CurrentPlaylistItem.Title)));
                }
                if (null == url)
                    return;
                ButtonTwitter.TargetName = "_blank";
                ButtonTwitter.NavigateUri = url;
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ButtonTwitter_Click", LogInfo.LogType.Error, ""));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", url), "ButtonTwitter_Click", LogInfo.LogType.Information, ""));
            }
        }

        private void ButtonAmazon_Click(object sender, RoutedEventArgs e)
        {
            Uri url = null;
            try
            {
                if (ctrlPlayer.Player.CurrentPlaylistItem == null)
                {
                    url = null;
                }
                else
                {
                    // The store search uses the same escaped "artist title" keywords as the share
                    // links.
                    url = new Uri(string.Format(CultureInfo.InvariantCulture, "http://www.amazon.com/gp/search?ie=UTF8&keywords={0}%20{1}&tag=YOUR_AFFILIATE_TAG&index=digital-music&linkCode=ur2&camp=1789&creative=9325", Uri.EscapeDataString(ctrlPlayer.Player.CurrentPlaylistItem.Artist), Uri.EscapeDataString(ctrlPlayer.Player.CurrentPlaylistItem.Title)));
                }
                if (null == url)
                    return;
                ButtonAmazon.TargetName = "_blank";
                ButtonAmazon.NavigateUri = url;
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ButtonAmazon_Click", LogInfo.LogType.Error, ""));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", url), "ButtonAmazon_Click", LogInfo.LogType.Information, ""));
            }
        }
    }
}
