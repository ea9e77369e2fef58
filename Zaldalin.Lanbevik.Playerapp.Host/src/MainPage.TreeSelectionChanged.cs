/*
 * Reacts to a selection in the player's navigation tree by reconfiguring the central playlist
 * grid, the summary header and its icon for the chosen node type, and by requesting data such as
 * the playlist tree, featured radios or radio artists when it is not already held. The grid
 * branches set the grid's TreeSelectionName before calling GridHeaderStateRestore, because that
 * name, or the playlist name, is the isolated-storage key for the saved column order. A
 * double-click in the grid records the selected node as ActivePlaylist together with any active
 * filter text, and reselecting that streaming or radio node later reapplies the filter. The
 * selected node is kept in _selectedTreeItem, which the header texts and SearchHomeClick read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Utilities;

using Microsoft.SilverlightMediaFramework.Plugins;
#region Custom control and library references
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.AdvertisementRegion;
using Zaldalin.Solsavan.LinkTextBlock;
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Solsavan.PopupWindow;
using Zaldalin.Solsavan.LinksListBoxControl;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.media.LicenseAcquirer;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.Baseplayer.Host;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.Windows.Resources;
using System.ComponentModel.DataAnnotations;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
#endregion

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// class implements the player logic
    /// </summary>
    public partial class MainPage : UserControl, ILogReporter
    {
        #region GridState methods

        /// <summary>
        /// method to retore the playlist grid column state
        /// </summary>
        private void GridHeaderStateRestore()
        {
            try
            {
                // The storage key is the playlist's own name for user playlists and the tree
                // selection name otherwise, so each user playlist keeps its own column order
                // while, for example, streaming shares one key.
                string playListState = string.Empty;
                if (ctrlDataGridPlaylist.TreeSelectionName == TreeNodes.LanbeVikPlaylists)
                {
                    playListState = ctrlDataGridPlaylist.PlaylistName;
                }
                else
                    playListState = ctrlDataGridPlaylist.TreeSelectionName;

                string gridState = CommonMethod.GetValueFromIsolatedMemory(Settings, playListState);

                // A missing or empty saved state falls through to the default order, where each
                // column's display index equals its GridHeader value.
                if (gridState != null && !string.IsNullOrEmpty(gridState))
                {
                    // The saved state is a semicolon-separated list of display indices whose
                    // position is the column's GridHeader value; for example "2;0;1" moves column
                    // 0 to display position 2, column 1 to position 0 and column 2 to position 1.
                    var gridHeaders = gridState.Split(';');
                    if (gridHeaders != null && gridHeaders.Count() > 0)
                    {
                        foreach (InitializationParameters.GridHeader item in EnumExtensions.GetValues(typeof(InitializationParameters.GridHeader)))
                        {
                            // If the saved string has fewer entries than GridHeader has values, or
                            // an entry is not an integer, this line throws and the catch below
                            // logs it and resets the default order.
                            ctrlDataGridPlaylist.PlaylistDataGrid.Columns[(int)item].DisplayIndex = Convert.ToInt32(gridHeaders[(int)item], CultureInfo.InvariantCulture);
                        }
                    }
                }
                else
                {
                    foreach (InitializationParameters.GridHeader item in EnumExtensions.GetValues(typeof(InitializationParameters.GridHeader)))
                    {

                        ctrlDataGridPlaylist.PlaylistDataGrid.Columns[(int)item].DisplayIndex = (int)item;
                    }

                }
            }
            catch (Exception ex)
            {
                // After logging, the catch puts every column back at the index of its GridHeader
                // value, so a bad saved state never leaves the grid half reordered.
                DoLog(new LogInfo(ex, "GridHeaderStateRestore", LogInfo.LogType.ErrorLink, string.Empty));
                foreach (InitializationParameters.GridHeader item in EnumExtensions.GetValues(typeof(InitializationParameters.GridHeader)))
                {

                    ctrlDataGridPlaylist.PlaylistDataGrid.Columns[(int)item].DisplayIndex = (int)item;
                }

            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// method to handle the tree selection changed event
        /// </summary>
        private void OnTreeSelectionChanged(TreeItem item)
        {
            // Ads are refreshed on every call, before the null check, so even a null selection
            // triggers it.
            RefreshAds(null);
            if (item != null)
            {
                // SwitchTo runs while _selectedTreeItem still holds the previous selection; the
                // field is updated only afterwards.
                SwitchTo(item);
                _selectedTreeItem = item;
                ctrlDataGridPlaylist.IsDeleteAllowed = _selectedTreeItem.IsDeleteAllowed;
                // Selecting the playlists root fetches the playlist tree only while it has no
                // children but the local playlists, so repeat selections don't request it again.
                if (item.NodeType == TreeItem.Type.PlaylistsRoot)
                    if (_playlistTreeItem.Items == null || _playlistTreeItem.Items.All(child => child.NodeType == TreeItem.Type.Playlist))
                    {
                        _dynamicPlaylistService.GetDynamicPlaylistTree("http://portal.musicservice.example/playlist.do?ver=VS.2013.08.07.002&action=getPlaylistTreeStructure");
                    }
                // Nodes other than the playlist roots, trees and the promoted or intelligence
                // nodes listed here get a 280 wide header and an unstretched summary image; the
                // listed nodes keep whatever width and stretch they already had.
                if (item.NodeType != TreeItem.Type.PlaylistsRoot
                    && item.NodeType != TreeItem.Type.PlaylistsTree
                    && item.NodeType != TreeItem.Type.DynamicPlaylistTree && item.NodeType != TreeItem.Type.PromotedPlaylistTree && item.NodeType != TreeItem.Type.PromotedPlaylistWithInfo && item.NodeType != TreeItem.Type.IntelligencePlaylistTree && item.NodeType != TreeItem.Type.IntelligencePlaylistWithInfo)
                {
                    txtPlaylistHeader.MaxWidth = 280;
                    imgPlaylistSummary.Stretch = Stretch.None;
                }
                // These image settings are reapplied on every selection; the radio branch below
                // then changes the top margin to -7.
                imgPlaylistSummary.MaxWidth = 45;
                imgPlaylistSummary.Margin = new Thickness(0, -2, 10, 0);


                // User playlists: the grid key becomes LanbeVikPlaylists, which makes
                // GridHeaderStateRestore key the column order by PlaylistName.
                if (item.NodeType == TreeItem.Type.PlaylistsTree)
                {
                    ctrlDataGridPlaylist.DeleteVisibility(false);
                    txtPlaylistHeader.MaxWidth = 280;
                    txtTotalDuration.Visibility = Visibility.Visible;
                    ctrlDataGridPlaylist.TreeSelectionName = TreeNodes.LanbeVikPlaylists;
                    // The playlist's tracks are kept in its file by the playlist service.
                    item.PlaylistItems = _playlistService.GetPlaylistbyName(item.NodeName);
                    ctrlDataGridPlaylist.LoadPlaylistItems(item, false);
                    ctrlDataGridPlaylist.IsDragAllowed = true;
                    // In user playlists only an offline current item is marked as playing, while
                    // the streaming and radio branches mark only items that are not offline.
                    if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsOffline)
                    {
                        ctrlDataGridPlaylist.SetPlayingItem(ctrlPlayer.Player.CurrentPlaylistItem);
                    }
                    txtPlaylistHeader.Text = _selectedTreeItem.NodeName;
                    txtPlaylistDescription.Text = PlaylistSummary.PlaylistDescriptionText;
                    greenTooltip.Tag = PlaylistSummary.PlaylistDescriptionText;
                    txtTracksText.Text = PlaylistSummary.TracksText;
                    txtAlbumsText.Text = PlaylistSummary.AlbumsText;
                    imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/playlist36.png", UriKind.Relative));
                    SetVisibilityForExplanationViewItems(Visibility.Visible);
                    // Restoring runs after TreeSelectionName is set to LanbeVikPlaylists above, so
                    // the lookup uses this playlist's name.
                    GridHeaderStateRestore();
                }

                else if (item.NodeType == TreeItem.Type.MediaLibrary)
                {
                    ctrlDataGridPlaylist.DeleteVisibility(false);
                    txtTotalDuration.Visibility = Visibility.Visible;
                    // While searchInProgress is true the grid key and the library reload are
                    // skipped, so the grid keeps what it already shows.
                    if (searchInProgress == false)
                    {
                        ctrlDataGridPlaylist.TreeSelectionName = TreeNodes.LanbeVikMediaLibrary;
                        MediaLibraryQuickLinkClick();
                    }

                    ctrlDataGridPlaylist.IsDragAllowed = true;

                    if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsOffline)
                    {
                        ctrlDataGridPlaylist.SetPlayingItem(ctrlPlayer.Player.CurrentPlaylistItem);
                    }
                    txtPlaylistHeader.Text = PlaylistSummary.MediaLibraryHeader;
                    txtPlaylistDescription.Text = PlaylistSummary.MediaLibraryDescriptionText;
                    greenTooltip.Tag = PlaylistSummary.MediaLibraryDescriptionText;
                    txtTracksText.Text = PlaylistSummary.TracksText;
                    txtAlbumsText.Text = PlaylistSummary.AlbumsText;
                    imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/media_library36.png", UriKind.Relative));
                    SetVisibilityForExplanationViewItems(Visibility.Visible);
                    GridHeaderStateRestore();

                }
                else if (item.NodeType == TreeItem.Type.Streaming)
                {
                    ctrlDataGridPlaylist.DeleteVisibility(false);
                    txtTotalDuration.Visibility = Visibility.Visible;
                    ctrlDataGridPlaylist.TreeSelectionName = TreeNodes.LanbeVikStreaming;
                    ctrlDataGridPlaylist.PlaylistName = string.Empty;
                    // A new view over _activeStreaming is built on each selection, so the sort the
                    // streaming node remembered has to be added again.
                    ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(_activeStreaming);
                    SortDescription sortDesc = _streamingTreeItem.SortDescriptionDataGrid;
                    // A default SortDescription has a null PropertyName, which marks that no sort
                    // was stored; adding it would put an empty sort on the view.
                    if(sortDesc.PropertyName != null)
                    {
                        ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(_streamingTreeItem.SortDescriptionDataGrid);
                    }

                    // When streaming is the list that was last started by double-click, the search
                    // text and filter stored at that moment are restored, together with the grid
                    // selection and the header counts.
                    if (ActivePlaylist == _streamingTreeItem)
                    {
                        ctrlSearchBox.Text = activeSearchText;
                        ctrlDataGridPlaylist.ApplyFilter(activeSearchText);
                        SetSelectedElementInGrid();
                        SetSummaryHeaderInfo(_selectedTreeItem);
                    }
                    if (_activeStreaming != null)
                    {
                        if (_activeStreaming.Count > 0)
                        {
                            if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsOffline == false)
                            {
                                ctrlDataGridPlaylist.SetPlayingItem(ctrlPlayer.Player.CurrentPlaylistItem);
                            }
                        }
                    }
                    ctrlDataGridPlaylist.IsDragAllowed = true;
                    txtPlaylistHeader.Text = PlaylistSummary.StreamingHeader;
                    txtPlaylistDescription.Text = PlaylistSummary.StreamingDescriptionText;
                    greenTooltip.Tag = PlaylistSummary.StreamingDescriptionText;
                    txtTracksText.Text = PlaylistSummary.TracksText;
                    txtAlbumsText.Text = PlaylistSummary.AlbumsText;
                    imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/stream36.png", UriKind.Relative));
                    SetVisibilityForExplanationViewItems(Visibility.Visible);
                    // This reads _activeStreaming.Count directly, while the check above handles a
                    // null collection.
                    AddCountToTitle(item, _activeStreaming.Count);
                    GridHeaderStateRestore();
                }
                else if (item.NodeType == TreeItem.Type.ActiveRadio || item.NodeType == TreeItem.Type.RadioBookMark || item.NodeType == TreeItem.Type.ActiveRadioArtist)
                {
                    if (item.NodeType == TreeItem.Type.ActiveRadio)
                    {
                        // Featured radios are requested only while the featured list is null or
                        // empty, so later selections of the radio node reuse the list already
                        // loaded.
                        if (ctrlFeaturedRadio.LinkItemsSource == null || ctrlFeaturedRadio.LinkItemsSource.Count == 0)
                        {
                            _requestsService.Get("http://portal.musicservice.example/albumDetail.do?ver=VS.2013.08.07.002&action=getFeaturedRadiosRequested&NoOfFeaturedRadiosRequested=" + 21.ToString(CultureInfo.InvariantCulture), string.Empty);
                        }
                    }

                    ctrlDataGridPlaylist.DeleteVisibility(true);
                    txtTotalDuration.Visibility = Visibility.Visible;
                    // Each radio node uses its own name as the grid key, so column order and sort
                    // are kept per node, while all three radio types share the _activeRadio
                    // collection.
                    ctrlDataGridPlaylist.TreeSelectionName = item.NodeName;
                    ctrlDataGridPlaylist.PlaylistName = string.Empty;
                    ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(_activeRadio);
                    SortDescription sortDesc = item.SortDescriptionDataGrid;

                    if (sortDesc.PropertyName != null)
                    {
                        ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(item.SortDescriptionDataGrid);
                    }

                    // Same restoring of search filter and selection as the streaming branch,
                    // compared against this radio node.
                    if (ActivePlaylist == item)
                    {
                        ctrlSearchBox.Text = activeSearchText;
                        ctrlDataGridPlaylist.ApplyFilter(activeSearchText);
                        SetSelectedElementInGrid();
                        SetSummaryHeaderInfo(_selectedTreeItem);
                    }

                    if (_activeRadio != null)
                    {
                        if (_activeRadio.Count > 0)
                        {
                            if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.IsOffline == false)
                            {
                                ctrlDataGridPlaylist.SetPlayingItem(ctrlPlayer.Player.CurrentPlaylistItem);
                            }
                        }
                    }
                    ctrlDataGridPlaylist.IsDragAllowed = true;
                    imgPlaylistSummary.Margin = new Thickness(0, -7, 10, 0);
                    // The plain radio node shows the suffix alone; bookmarks and artist radios put
                    // _radioArtistName in front of it.
                    if (item.NodeType == TreeItem.Type.ActiveRadio)
                        txtPlaylistHeader.Text = PlaylistSummary.RadioHeaderSuffix;
                    else
                        txtPlaylistHeader.Text = _radioArtistName + " " + PlaylistSummary.RadioHeaderSuffix;
                    txtPlaylistDescription.Text = PlaylistSummary.RadioDescriptionText;
                    greenTooltip.Tag = PlaylistSummary.RadioDescriptionText;
                    imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/radio_lanbevik.png", UriKind.Relative));
                    txtPlaylistHeader.MaxWidth = 450;
                    txtTracksText.Text = PlaylistSummary.TracksText;
                    txtAlbumsText.Text = PlaylistSummary.AlbumsText;
                    // Radio views hide the explanation items even though the tracks and albums
                    // texts are set just above.
                    SetVisibilityForExplanationViewItems(Visibility.Collapsed);
                    GridHeaderStateRestore();
                    rectHeaderBottom.Visibility = Visibility.Visible;
                    if (item.NodeType == TreeItem.Type.RadioBookMark || item.NodeType == TreeItem.Type.ActiveRadioArtist)
                    {
                        // Reloads when the first visited radio link's URL differs from the
                        // bookmark URL, when _radioLoadedFirstTime is set, or when _activeRadio is
                        // empty; otherwise the radio already showing is left as it is.
                        if (ctrlRadioVisited.LinkItemsSource.Count > 0 && item.RadioBookmarkURL != ctrlRadioVisited.LinkItemsSource[0].Url || _radioLoadedFirstTime==true || _activeRadio.Count<=0)//only if it is diff reload the radio
                        {
                            RadioArtist _radioArtistObj = null;
                            _radioLoadedFirstTime = false;
                            // The loading indicator is shown, the browser view flag cleared and
                            // the node icon switched to its preparing template before data is
                            // looked up or requested.
                            LoadingCenterGrid(true);
                            _isWebbrowserView = false;
                            if (item.NodeType == TreeItem.Type.RadioBookMark)
                                item.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIconPreparing"];
                            else if (item.NodeType == TreeItem.Type.ActiveRadioArtist)
                                item.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconPreparing"];
                            _requestinProgress = true;
                            // Any text from the first '(' onward is dropped, so a title such as
                            // "Artist (12)" is looked up as "Artist".
                            string radioArtistName = item.Title;
                            if (radioArtistName.Contains('('))
                            {
                                radioArtistName = radioArtistName.Substring(0, radioArtistName.IndexOf('(')).Trim();
                            }


                            //checking radio data already exist in locally, so no need to ping


                            if (_radioArtists.Where(radioArtistItem => radioArtistItem.RadioArtistNameColumn.Equals(radioArtistName, StringComparison.InvariantCultureIgnoreCase)).Any())
                            {
                                _radioArtistObj = new RadioArtist();
                                _radioArtistObj = _radioArtists.Where(radioArtistItem => radioArtistItem.RadioArtistNameColumn.Equals(radioArtistName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                LoadRadioArtist(_radioArtistObj);
                            }
                            else
                            {
                                // An unknown artist is requested by the node's bookmark URL, and
                                // the response is handled by the requests service's completion
                                // path.
                                _requestsService.Get(item.RadioBookmarkURL, string.Empty);
                            }
                        }
                        // Focus moves to the player for bookmark and artist radio nodes whether or
                        // not a reload happened.
                        ctrlPlayer.Focus();
                    }
                }
                else if ((item.NodeType == TreeItem.Type.DownloadTree))
                {
                    ctrlDataGridPlaylist.DeleteVisibility(false);

                    txtPlaylistHeader.Text = PlaylistSummary.DownloadsHeaderPrefix;
                    txtPlaylistDescription.Text = PlaylistSummary.DownloadDescriptionText;
                    greenTooltip.Tag = PlaylistSummary.DownloadDescriptionText;
                    imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/downloads36.png", UriKind.Relative));
                    txtPlaylistHeader.MaxWidth = 450;
                    SetVisibilityForExplanationViewItems(Visibility.Visible);
                    // The downloads view shows only a track count, so the duration text and both
                    // separators are collapsed and the album texts emptied.
                    txtTotalDuration.Visibility = Visibility.Collapsed;
                    txtTrackAlbumSeperator.Visibility = Visibility.Collapsed;
                    txtAlbumDurationSeperator.Visibility = Visibility.Collapsed;
                    txtTracksText.Text = PlaylistSummary.DownloadingTracksText;
                    txtAlbumsText.Text = string.Empty;
                    // The count is taken once at selection time from _activeDownloads and is not
                    // kept in step by this code.
                    txtTracksCount.Text = _activeDownloads.Count.ToString(CultureInfo.InvariantCulture);
                    txtAlbumsCount.Text = string.Empty;
                    ctrlDataGridPlaylist.SelectedPlaylistItem = null;
                }
                else if (item.NodeType == TreeItem.Type.DynamicPlaylistTree || item.NodeType == TreeItem.Type.PromotedPlaylistTree || item.NodeType == TreeItem.Type.IntelligencePlaylistTree)
                {
                    ctrlDataGridPlaylist.SelectedPlaylistItem = null;
                    // Unlike the playlists root check above, the tree is fetched here only when
                    // the playlists node has no children at all, so local playlists alone prevent
                    // a fetch.
                    if (_playlistTreeItem.Items == null || _playlistTreeItem.Items.Count == 0)
                    {
                        _dynamicPlaylistService.GetDynamicPlaylistTree("http://portal.musicservice.example/playlist.do?ver=VS.2013.08.07.002&action=getPlaylistTreeStructure");
                    }
                }
                else if (item.NodeType == TreeItem.Type.DynamicPlaylistWithInfo || item.NodeType == TreeItem.Type.PromotedPlaylistWithInfo || item.NodeType == TreeItem.Type.IntelligencePlaylistWithInfo
                    || item.NodeType == TreeItem.Type.Sharelist || item.NodeType == TreeItem.Type.SusbcribedSharelist)
                {
                    ctrlDataGridPlaylist.DeleteVisibility(false);
                    txtTotalDuration.Visibility = Visibility.Visible;
                    // Each such playlist uses its node name as grid key, so GridHeaderStateRestore
                    // below looks up column order per playlist.
                    ctrlDataGridPlaylist.TreeSelectionName = item.NodeName;
                    ctrlDataGridPlaylist.IsDragAllowed = true;
                    txtPlaylistHeader.Text = _selectedTreeItem.NodeName;
                    // The description comes from the node's own PlaylistSummary text rather than a
                    // shared summary string.
                    txtPlaylistDescription.Text = item.PlaylistSummary;
                    greenTooltip.Tag = item.PlaylistSummary;
                    txtTracksText.Text = PlaylistSummary.TracksText;
                    txtAlbumsText.Text = PlaylistSummary.AlbumsText;
                    imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/playlist36.png", UriKind.Relative));
                    SetVisibilityForExplanationViewItems(Visibility.Visible);
                    GridHeaderStateRestore();

                    // The playing item is marked only when this node is the playlist that playback
                    // was started from.
                    if (ctrlPlayer.Player.CurrentPlaylistItem != null && item == ActivePlaylist)
                    {
                        ctrlDataGridPlaylist.SetPlayingItem(ctrlPlayer.Player.CurrentPlaylistItem);
                    }
                    // Nodes whose refresh events include SmartPlaylist are not loaded here; they
                    // are only flagged with IsItemOld.
                    if (!item.RefreshEvents.Contains(TreeItem.RefreshEventType.SmartPlaylist))
                    {
                        _dynamicPlaylistService.LoadPlaylistItems(item);
                    }
                    else
                    {
                        item.IsItemOld = true;

                    }
                }
                else if (item.NodeType == TreeItem.Type.ServiceUrl)
                {
                    SetVisibilityForExplanationViewItems(Visibility.Collapsed);
                    ctrlDataGridPlaylist.SelectedPlaylistItem = null;
                    // _isNotLoadBrowserPageOnSelection suppresses the page load for one selection
                    // only, since it is cleared right after, whatever its value was.
                    if (!_isNotLoadBrowserPageOnSelection)
                    {
                        LoadPage(item.GetPlaylistUrl.AbsoluteUri);
                    }
                    _isNotLoadBrowserPageOnSelection = false;
                }
                else if (item.NodeType == TreeItem.Type.SearchTree)
                {
                    SetVisibilityForExplanationViewItems(Visibility.Collapsed);
                    ctrlDataGridPlaylist.SelectedPlaylistItem = null;
                    // The preserved site info and visited links are replayed through their
                    // completion handlers, so the side panels show them again without a new
                    // request.
                    SiteInfoCommandCompleted(_preserveSiteInfo);
                    LinkVisitedCommandCompleted(_preserveLinkVisited);

                    // Until the web browser has loaded, selecting the search node shows the search
                    // home view instead.
                    if (_webBrowserLoaded == false)
                    {
                        SearchHomeClick();
                    }
                }
                // The header is a link for promoted and intelligence playlists with info, and also
                // when going from one of those to a promoted or intelligence tree node, because
                // those tree nodes leave the header text of the previous playlist in place.
                if (item.NodeType != TreeItem.Type.PromotedPlaylistWithInfo && item.NodeType != TreeItem.Type.IntelligencePlaylistWithInfo
                    && !(_oldSelectedTreeItem != null && (_oldSelectedTreeItem.NodeType == TreeItem.Type.PromotedPlaylistWithInfo || _oldSelectedTreeItem.NodeType == TreeItem.Type.IntelligencePlaylistWithInfo)
                    && (item.NodeType == TreeItem.Type.PromotedPlaylistTree || item.NodeType == TreeItem.Type.IntelligencePlaylistTree)))
                {
                    txtPlaylistHeader.Cursor = Cursors.Arrow;
                    // The handler is removed first in both cases; removing before adding keeps at
                    // most one subscription however many times these nodes are selected.
                    txtPlaylistHeader.MouseLeftButtonUp -= new MouseButtonEventHandler(txtPlaylistHeader_MouseLeftButtonUp);
                    txtPlaylistHeader.TextDecorations = null;
                }
                else
                {
                    txtPlaylistHeader.Cursor = Cursors.Hand;
                    txtPlaylistHeader.MouseLeftButtonUp -= new MouseButtonEventHandler(txtPlaylistHeader_MouseLeftButtonUp);
                    txtPlaylistHeader.MouseLeftButtonUp += new MouseButtonEventHandler(txtPlaylistHeader_MouseLeftButtonUp);
                    txtPlaylistHeader.TextDecorations = TextDecorations.Underline;
                }
            }
        }

        /// <summary>
        /// The underlined header of a promoted or intelligence playlist opens the portal's
        /// playlists page.
        /// </summary>
        private void txtPlaylistHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender and event arguments are passed through unchanged to the quick link
            // handler.
            PlaylistsQuickLink_Click(sender, e);
        }

        /// <summary>
        /// Shows a radio artist already held in _radioArtists without a request: its picture,
        /// biography and suggested artists, then its tracks.
        /// </summary>
        private void LoadRadioArtist(RadioArtist radioArtist)
        {
            FillRadioArtistInfo(radioArtist);
            // An artist with no track list gets an empty list, so AddRadioTracks is never passed
            // null.
            AddRadioTracks(radioArtist.Tracks ?? new System.Collections.Generic.List<PlaylistItem>());
        }

        /// <summary>
        /// Shows the search home view, the Search node under the browser node, with its search box
        /// alone in the central region. Another selection is switched to that node first, and
        /// SwitchTo comes back here for it.
        /// </summary>
        private void SearchHomeClick()
        {
            // When the browser node has no SearchHome child, the method goes straight to showing
            // the search home view.
            TreeItem searchHomeItem = _browserTreeItem.Items.FirstOrDefault(child => child.NodeType == TreeItem.Type.SearchHome);
            if (searchHomeItem != null && _selectedTreeItem != searchHomeItem)
            {
                // Returning here avoids showing the view twice, since the view is shown on the
                // pass where the search home node is already selected.
                SwitchTo(searchHomeItem);
                return;
            }
            // Every other central view (browser, its loading indicator, breadcrumb, playlist grid
            // and sign-in) is collapsed so the search home is the only visible content.
            LoadingCenterGrid(false);
            WebBrowserHolder.Visibility = Visibility.Collapsed;
            WebBrowserLoading.Visibility = Visibility.Collapsed;
            scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
            PlaylistGridHolder.Visibility = Visibility.Collapsed;
            GridSigninSignup.Visibility = Visibility.Collapsed;
            CentralRegion.Margin = new Thickness(1);
            SearchHome.Visibility = Visibility.Visible;
            _isWebbrowserView = false;
        }

        /// <summary>
        /// Handles the ItemDoubleClicked event of the CtrlDataGridPlaylist control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs{PlaylistItem}"/> instance containing the event data.</param>
        private void ctrlDataGridPlaylist_ItemDoubleClicked(object sender, CustomEventArgs<PlaylistItem> e)
        {
            // Playback stops before the grid's current view is turned into the new playlist, so
            // the old playlist is never playing while it is replaced.
            ctrlPlayer.Player.Stop();
            CreatePlaylistFromDataGridState(ctrlDataGridPlaylist.PCVSource);
            // Recording the selected node as ActivePlaylist is what lets a later reselection of a
            // streaming or radio node restore its filter and playing item.
            ActivePlaylist = _selectedTreeItem;
            // The search text is saved only when the grid view actually has a filter, so text
            // typed without a filter applied is not restored later.
            if (ctrlDataGridPlaylist.PCVSource.Filter != null)
            {
                activeSearchText = ctrlSearchBox.Text.Trim();
            }
            else
            {
                activeSearchText = string.Empty;
            }
           
                // The stored sort is reset to a default SortDescription, whose null PropertyName
                // means no sort, after the playlist was built from the grid's view.
                playlistSortDescription = new SortDescription();
            

            // The clicked item is played only after the new playlist and active-playlist state are
            // in place.
            Play(e.Value);
        }

        #endregion
    }
}
