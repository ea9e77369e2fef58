/*
 * Switches the central area of the main page between its views (track grid, radio pages, embedded
 * web browser, downloader, account sign-up) when a tree item is chosen, and also formats durations
 * and finishes sign-up work. SwitchTo is the entry point: it resets shared panels, keeps the tree
 * selection and the search filter in step, then runs one branch per node type that shows or hides
 * each panel and usually sets _isWebbrowserView. LoadingCenterGrid and
 * SetVisibilityForExplanationViewItems are helpers it calls to toggle the spinner and the playlist
 * summary header. SignUpCompleted fetches persisted downloads while _loadMediaLibrary is set,
 * pushes the media library track ids into the browser page through SendMediaLibraryTrackIds and
 * restarts downloads. Errors in formatting and in the script call are logged through DoLog rather
 * than thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.Logger;
using System.Globalization;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Brush = System.Windows.Media.Brush;
using System.Security.Cryptography;
using System.Security;
using Microsoft.SilverlightMediaFramework.Plugins;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.Windows.Browser;
using Zaldalin.Solsavan.RecentVisitedRadio;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : ILogReporter
    {
        /// <summary>
        /// Turns a duration string into a short readable phrase with singular or plural units,
        /// keeping only the two largest units. Dots and colons both count as separators, so a
        /// day-prefixed value such as "1.02:05:00" splits into four parts and gives "1 day, 2 hrs",
        /// while a three-part value such as "00:03:01" gives "3 mins, 1 sec". Each number goes
        /// through Convert.ToInt32 and back to text, which drops leading zeros.
        /// </summary>
        private string FormatTimeSpan(string strTotalTime)
        {
            // Stays empty, or keeps only the part already built, when parsing fails, so a string
            // is returned in every case.
            string strTimeMessage = string.Empty;

            try
            {
                // Replacing dots first lets one Split handle both the day separator and the time
                // separators.
                var parts = strTotalTime.Replace('.', ':').Split(new char[] { ':' });

                if (parts != null && parts.Count() > 0)
                {
                    //Check if this is a 4- part string, this is because the format now changed
                    //to support days also
                    if (parts.Count() == 4)
                    {
                        //Since day count is not expected to be 0 generally, hence as of now
                        //considering it to be 1 or greater
                        if (parts[0] == "1")
                            strTimeMessage = Convert.ToInt32(parts[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " day, ";
                        else
                            strTimeMessage = Convert.ToInt32(parts[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " days, ";

                        // Singular checks compare the raw text, so a day needs "1" while the other
                        // units need the two-digit "01"; a part of "02" becomes "2 hrs" after the
                        // integer round-trip.
                        if (parts[1] == "01")
                            strTimeMessage = strTimeMessage + Convert.ToInt32(parts[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " hr";
                        else
                            strTimeMessage = strTimeMessage + Convert.ToInt32(parts[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " hrs";
                    }
                    else
                    {
                        // With a nonzero hour the seconds are dropped, for example "01:01:30"
                        // gives "1 hr, 1 min"; with zero hours the minutes and seconds are shown
                        // instead.
                        if (parts[0] != "00")
                        {
                            //Check the hour part and write the corresponding (singular or plural) message
                            if (parts[0] == "01")
                                strTimeMessage = Convert.ToInt32(parts[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " hr, ";
                            else
                                strTimeMessage = Convert.ToInt32(parts[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " hrs, ";

                            //Check the minutes part and write the corresponding (singular or plural) message
                            if (parts[1] == "01")
                                strTimeMessage = strTimeMessage + Convert.ToInt32(parts[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " min";
                            else
                                strTimeMessage = strTimeMessage + Convert.ToInt32(parts[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " mins";

                        }
                        else
                        {
                            //Check the minutes part and write the corresponding (singular or plural) message
                            if (parts[1] == "01")
                                strTimeMessage = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " min, ";
                            else
                                strTimeMessage = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " mins, ";

                            //Check the seconds part and write the corresponding (singular or plural) message
                            if (parts[2] == "01")
                                strTimeMessage = strTimeMessage + Convert.ToInt32(parts[2], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " sec";
                            else
                                strTimeMessage = strTimeMessage + Convert.ToInt32(parts[2], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + " secs";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null input, a non-numeric part or too few parts (a single part makes parts[1]
                // throw) ends here; the error is logged and not rethrown.
                DoLog(new LogInfo(ex, "FormatTimeSpan"));
            }

            return strTimeMessage;
        }

        /// <summary>
        /// Brings the central area in line with the chosen tree item. The steps run in a fixed
        /// order: reset the shared panels, record and sync the selection, swap a still-loading
        /// browser item for its placeholder, clear the search filter where it applies, then apply
        /// the layout branch for the node type. Node types with no branch below, such as AboutUs or
        /// PrivacyPolicy, leave the panels as the earlier steps left them.
        /// </summary>
        private void SwitchTo(TreeItem _treeItem)
        {
            // Compared by reference against the single browser tree item, before any type
            // substitution below.
            isBrowserItem = _treeItem == _browserTreeItem;
            TreeItem.Type nodeType = _treeItem.NodeType;

            switch (nodeType)
            {
                // These four types skip the reset, so the current central view stays in place for
                // them.
                case TreeItem.Type.LogoutSignIn:
                case TreeItem.Type.AboutUs:
                case TreeItem.Type.ProfessionalPlaylists:
                case TreeItem.Type.PrivacyPolicy:
                    break;
                default:
                    // Every other type starts from the data-grid layout: search home, no-result
                    // text, streaming save grid, radio start screen and empty-sharelist text are
                    // hidden, and later branches turn on only what they need.
                    SearchHome.Visibility = Visibility.Collapsed;
                    ctrlDataGridPlaylist.Visibility = Visibility.Visible;
                    txtNoResult.Visibility = Visibility.Collapsed;
                    grdSaveStreaming.Visibility = Visibility.Collapsed;
                    DataGridHolder.Visibility = Visibility.Visible;
                    RadioInitialScreen.Visibility = Visibility.Collapsed;
                    txtNoSharelistTracks.Visibility = Visibility.Collapsed;
                    break;
            }

            // The loading placeholder is never stored as the selection, so _selectedTreeItem keeps
            // pointing at a real tree entry.
            if (_treeItem.NodeType != TreeItem.Type.BrowserLoadingHolder)
            {
                _selectedTreeItem = _treeItem;
                // SelectItem is called only when the tree shows a different item, so a switch that
                // came from the tree does not select the same item again.
                if (ctrlTreeView.SelectedItem != _selectedTreeItem)
                {
                    ctrlTreeView.SelectItem(_selectedTreeItem);
                }
            }

            // This changes only the local nodeType, after the selection has been recorded, so the
            // tree keeps the browser item selected while the loading panel is shown.
            if (nodeType == TreeItem.Type.BrowserTree && _isWebbrowserLoading)
            {
                nodeType = TreeItem.Type.BrowserLoadingHolder;
            }

            // Sign-in, choose-playlist, professional playlists and privacy policy views keep the
            // current grid filter and search text.
            if ((ctrlDataGridPlaylist != null) && (nodeType != TreeItem.Type.LogoutSignIn) && (nodeType != TreeItem.Type.ChoosePresentPlaylist) &&
                (nodeType != TreeItem.Type.ProfessionalPlaylists) && (nodeType != TreeItem.Type.PrivacyPolicy))
            {
                ctrlDataGridPlaylist.RemoveFilter();

                // Browser views, including the loading placeholder, lose the grid filter but keep
                // the search box text.
                if (nodeType != TreeItem.Type.BrowserLoadingHolder && nodeType != TreeItem.Type.BrowserTree)
                {
                    // The search text is kept when the media library is opened while a search
                    // runs, when the item is the active playlist, or while a bookmark is being
                    // added or deleted; in every other case it is cleared.
                    if ((nodeType != TreeItem.Type.YourMediaLibrary || !searchInProgress) && ActivePlaylist != _selectedTreeItem && !_isAddDeleteBookmark)
                    {
                        DoLog(new LogInfo("Filter Cleared", "SwitchTo"));
                        ctrlSearchBox.Text = string.Empty;
                    }
                }
            }

            // Playlist-like views share one track-grid layout with the web browser, downloader,
            // radio and sign-up panels hidden.
            if (nodeType == TreeItem.Type.YourMediaLibrary ||
                nodeType == TreeItem.Type.SearchedTracks || nodeType == TreeItem.Type.Playlist || nodeType == TreeItem.Type.DynamicPlaylist || nodeType == TreeItem.Type.Sharelist || nodeType == TreeItem.Type.SusbcribedSharelist)
            {
                // The spinner is shown only when the media library still has to be loaded; this
                // branch does not hide it otherwise.
                if (nodeType == TreeItem.Type.YourMediaLibrary && !_playlistService.IsMediaLibraryInMemory())
                {
                    LoadingCenterGrid(true);
                }

                ArtistImage.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Visible;
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                DataGridHolder.Margin = new Thickness(0);
                CentralRegion.Margin = new Thickness(1);
                DownloaderHolder.Visibility = Visibility.Collapsed;
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                WebBrowserLoading.Visibility = Visibility.Collapsed;
                PlaylistGridHolder.Visibility = Visibility.Visible;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                GridSigninSignup.Visibility = Visibility.Collapsed;
                // Tracks whether the web browser is the current central view: the browser and
                // placeholder branches set it true, and most other layout branches set it false.
                _isWebbrowserView = false;
            }
            else if (nodeType == TreeItem.Type.SearchHome)
            {
                // The search home layout is left entirely to SearchHomeClick; none of the panels
                // set in the other branches are touched here.
                SearchHomeClick();
            }
            else if (nodeType == TreeItem.Type.ShareList)
            {
                // ShareList is a different enum member from Sharelist in the branch above; it uses
                // the playlist grid layout with the spinner hidden.
                LoadingCenterGrid(false);
                ArtistImage.Visibility = Visibility.Collapsed;
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Visible;
                DownloaderHolder.Visibility = Visibility.Collapsed;
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                WebBrowserLoading.Visibility = Visibility.Collapsed;
                DataGridHolder.Margin = new Thickness(0);
                CentralRegion.Margin = new Thickness(1);
                PlaylistGridHolder.Visibility = Visibility.Visible;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                GridSigninSignup.Visibility = Visibility.Collapsed;
                _isWebbrowserView = false;
                // grdSaveStreaming was collapsed by the reset at the top, so the save bar appears
                // only when _activeStreaming holds items, and the list is then filled from that
                // collection.
                if (_activeStreaming.Count > 0)
                {
                    grdSaveStreaming.Visibility = Visibility.Visible;
                    SetAlbumsinListItems(_activeStreaming);
                }
            }
            else if (nodeType == TreeItem.Type.Radio || nodeType == TreeItem.Type.RadioStation || nodeType == TreeItem.Type.RadioArtist)
            {
                // The playlist summary pieces (duration, counts, separators) are hidden on every
                // radio page.
                SetVisibilityForExplanationViewItems(Visibility.Collapsed);

                // Station and artist nodes show the artist's radio page unless the radio flag for
                // the first load is set. In that case neither branch runs: the tree selection
                // handler clears the flag, reloads the radio and comes back here. The plain Radio
                // node shows the start screen.
                if ((nodeType == TreeItem.Type.RadioStation || nodeType == TreeItem.Type.RadioArtist) && !_radioLoadedFirstTime)
                {
                    // The header is the artist name, a space and the shared radio suffix; the
                    // plain Radio node below uses the suffix alone.
                    txtPlaylistHeader.Text = _radioArtistName + " " + PlaylistSummary.RadioHeaderSuffix;
                    RadioInitialScreen.Visibility = Visibility.Collapsed;
                    GridRadioVisited.Visibility = Visibility.Visible;
                    // An empty biography collapses its panel rather than leaving a blank area.
                    if (string.IsNullOrEmpty(txtArtistBiography.Text))
                    {
                        ArtistBiography.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ArtistBiography.Visibility = Visibility.Visible;
                    }
                    scrollViewerRadioWidgets.Visibility = Visibility.Visible;
                    grdRadioHeaderButtons.Visibility = Visibility.Visible;

                    // The spinner mirrors _radioLoading, so coming back to a radio page while it
                    // still loads shows progress.
                    if (_radioLoading)
                    {
                        LoadingCenterGrid(true);
                    }
                    else
                    {
                        LoadingCenterGrid(false);
                    }

                    DownloaderHolder.Visibility = Visibility.Collapsed;
                    txtDownloadStatus.Visibility = Visibility.Collapsed;
                    WebBrowserHolder.Visibility = Visibility.Collapsed;
                    scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                    WebBrowserLoading.Visibility = Visibility.Collapsed;
                    PlaylistGridHolder.Visibility = Visibility.Visible;

                    // The artist image panel is turned on only once an image source exists.
                    if (imgArtistImage.Source != null)
                        ArtistImage.Visibility = Visibility.Visible;

                    GridPlaylistViewHeader.Visibility = Visibility.Visible;
                    _isWebbrowserView = false;
                    DataGridHolder.Margin = new Thickness(0);
                    CentralRegion.Margin = new Thickness(1);
                    // The album strip and the play button each depend on data already loaded:
                    // items in the album list box and a non-null, non-empty _activeRadio.
                    if (listBoxAlbumsinRadioList.Items.Count > 0)
                    {
                        gridAlbumsinRadioList.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                    }
                    if (_activeRadio != null && _activeRadio.Count > 0)
                    {
                        grdRadioPlayButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grdRadioPlayButton.Visibility = Visibility.Collapsed;
                    }
                    GridSigninSignup.Visibility = Visibility.Collapsed;
                }
                else if (nodeType == TreeItem.Type.Radio)
                {
                    // The start screen refreshes the recently played and bookmarked radio lists
                    // before it is shown.
                    UpdateRecentlyPlayedRadios();
                    UpdateBookMarks();
                    txtPlaylistHeader.Text = PlaylistSummary.RadioHeaderSuffix;
                    RadioInitialScreen.Visibility = Visibility.Visible;
                    scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                    grdRadioHeaderButtons.Visibility = Visibility.Collapsed;

                    // The start screen replaces the data grid, so its holder is collapsed here
                    // even though the reset above made it visible.
                    DataGridHolder.Visibility = Visibility.Collapsed;
                    _isWebbrowserView = false;
                    DownloaderHolder.Visibility = Visibility.Collapsed;
                    CentralRegion.Margin = new Thickness(1);
                    txtDownloadStatus.Visibility = Visibility.Collapsed;
                    WebBrowserHolder.Visibility = Visibility.Collapsed;
                    scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                    WebBrowserLoading.Visibility = Visibility.Collapsed;
                    PlaylistGridHolder.Visibility = Visibility.Visible;
                    GridPlaylistViewHeader.Visibility = Visibility.Visible;
                    gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                    GridSigninSignup.Visibility = Visibility.Collapsed;
                }
            }
            else if (nodeType == TreeItem.Type.BrowserTree || nodeType == TreeItem.Type.BrowserSSL)
            {
                // Browser views use zero margins on both the grid holder and the central region,
                // unlike the one-pixel central margin of the grid views.
                DataGridHolder.Margin = new Thickness(0);
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                LoadingCenterGrid(false);
                ArtistImage.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Collapsed;
                DownloaderHolder.Visibility = Visibility.Collapsed;
                CentralRegion.Margin = new Thickness(0);
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                WebBrowserHolder.Visibility = Visibility.Visible;
                scrollViewerBreadcrumb.Visibility = Visibility.Visible;
                WebBrowserLoading.Visibility = Visibility.Collapsed;
                PlaylistGridHolder.Visibility = Visibility.Collapsed;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                // The browser control itself is made visible if it was collapsed, before
                // BrowserRefresh is called.
                if (ctrlWebBrowser.Visibility == Visibility.Collapsed)
                {
                    ctrlWebBrowser.Visibility = Visibility.Visible;
                }
                BrowserRefresh();
                GridSigninSignup.Visibility = Visibility.Collapsed;
                _isWebbrowserView = true;
            }
            else if (nodeType == TreeItem.Type.BrowserLoadingHolder)
            {
                // The placeholder mirrors the browser layout but shows WebBrowserLoading instead
                // of the browser holder and breadcrumb, and does not refresh the page;
                // _isWebbrowserView is still set true.
                DataGridHolder.Margin = new Thickness(0);
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                LoadingCenterGrid(false);
                ArtistImage.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Collapsed;
                DownloaderHolder.Visibility = Visibility.Collapsed;
                CentralRegion.Margin = new Thickness(0);
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                WebBrowserLoading.Visibility = Visibility.Visible;
                PlaylistGridHolder.Visibility = Visibility.Collapsed;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                GridSigninSignup.Visibility = Visibility.Collapsed;
                _isWebbrowserView = true;
            }
            else if (nodeType == TreeItem.Type.Downloader)
            {
                // The downloader view shows the download list and its status text in place of the
                // playlist grid.
                DataGridHolder.Margin = new Thickness(0);
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                LoadingCenterGrid(false);
                ArtistImage.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Visible;
                DownloaderHolder.Visibility = Visibility.Visible;
                CentralRegion.Margin = new Thickness(1);
                txtDownloadStatus.Visibility = Visibility.Visible;
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                WebBrowserLoading.Visibility = Visibility.Collapsed;
                PlaylistGridHolder.Visibility = Visibility.Collapsed;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                GridSigninSignup.Visibility = Visibility.Collapsed;
                _isWebbrowserView = false;
                // The remove options appear only with active downloads, and each remove-all button
                // only when its kind exists: the plain button follows GetManualDownloadsCount and
                // the streaming button follows GetSilentDownloadsCount.
                if (_activeDownloads.Count > 0)
                {
                    grdDownloadRemoveOptions.Visibility = Visibility.Visible;
                    if (GetManualDownloadsCount() > 0)
                    {
                        btnDownloadRemoveAll.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnDownloadRemoveAll.Visibility = Visibility.Collapsed;
                    }
                    if (GetSilentDownloadsCount() > 0)
                    {
                        btnDownloadRemoveAllStreaming.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnDownloadRemoveAllStreaming.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    grdDownloadRemoveOptions.Visibility = Visibility.Collapsed;
                }
            }
            else if (nodeType == TreeItem.Type.BookMarkRadios || nodeType == TreeItem.Type.RecentlyPlayedRadios ||
                nodeType == TreeItem.Type.DeleteBookmarkedRadios)
            {
                // Bookmarked, recently played and delete-bookmark views start with the spinner on
                // over the playlist grid; this branch does not hide it.
                LoadingCenterGrid(true);
                ArtistImage.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Visible;
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                DataGridHolder.Margin = new Thickness(0);
                CentralRegion.Margin = new Thickness(1);
                DownloaderHolder.Visibility = Visibility.Collapsed;
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                WebBrowserLoading.Visibility = Visibility.Collapsed;
                PlaylistGridHolder.Visibility = Visibility.Visible;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                GridSigninSignup.Visibility = Visibility.Collapsed;
                _isWebbrowserView = false;
            }
            else if (nodeType == TreeItem.Type.ManageAccount)
            {
                // Account management shows only the sign-in and sign-up grid, and also collapses
                // rectHeaderBottom, which otherwise only the radio branch changes here.
                ArtistImage.Visibility = Visibility.Collapsed;
                GridPlaylistViewHeader.Visibility = Visibility.Collapsed;
                GridRadioVisited.Visibility = Visibility.Collapsed;
                ArtistBiography.Visibility = Visibility.Collapsed;
                scrollViewerRadioWidgets.Visibility = Visibility.Collapsed;
                grdRadioHeaderButtons.Visibility = Visibility.Collapsed;
                DataGridHolder.Margin = new Thickness(0);
                CentralRegion.Margin = new Thickness(1);
                DownloaderHolder.Visibility = Visibility.Collapsed;
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
                WebBrowserLoading.Visibility = Visibility.Collapsed;
                PlaylistGridHolder.Visibility = Visibility.Collapsed;
                gridAlbumsinRadioList.Visibility = Visibility.Collapsed;
                GridSigninSignup.Visibility = Visibility.Visible;
                rectHeaderBottom.Visibility = Visibility.Collapsed;
                _isWebbrowserView = false;
            }
        }

        /// <summary>
        /// Shows the central loading spinner for true and collapses it for false.
        /// </summary>
        private void LoadingCenterGrid(bool isLoading)
        {
            //call grdLoading control to show /hide loading spinner
            if (isLoading)
            {
                grdLoading.Visibility = Visibility.Visible;
            }
            else
            {
                grdLoading.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Applies one visibility to every part of the playlist summary header at once, so the
        /// parts never show partially.
        /// </summary>
        private void SetVisibilityForExplanationViewItems(Visibility visibility)
        {
            imgPlaylistDescription.Visibility = visibility;
            txtTotalDuration.Visibility = visibility;
            txtTracksCount.Visibility = visibility;
            txtTracksText.Visibility = visibility;
            txtAlbumsCount.Visibility = visibility;
            txtAlbumsText.Visibility = visibility;
            rectHeaderBottom.Visibility = visibility;
            txtTrackAlbumSeperator.Visibility = visibility;
            txtAlbumDurationSeperator.Visibility = visibility;
        }

        /// <summary>
        /// Has an empty body, so a completed signup command parse causes no work here.
        /// </summary>
        private void _cmdParsingService_ParseSignupCommandCompleted(object sender, ParseSignupCommandCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Finishes work after a user signs up: persisted downloads are requested for both download
        /// services only while _loadMediaLibrary is set, then the track ids are sent to the browser
        /// page and downloads resume.
        /// </summary>
        private void SignUpCompleted()
        {
            if (_loadMediaLibrary)
            {
                //User User signup completed, thefore get the persisted downloads of the new user
                _persistedDownloadsService.GetPersistedDownloadsAsync();

                //Get persisited silent downloads
                _PersistedSilentDownloadsService.GetPersistedDownloadsAsync();
                // Cleared after both requests start, so later calls do not request the persisted
                // downloads again.
                _loadMediaLibrary = false;
            }

            // These steps run on every call, whether or not the persisted downloads were
            // requested.
            SendMediaLibraryTrackIds();
            ResumeSilentDownloads(false);
            // Files paused with the UserSignIn pause type are resumed before DownloadFiles is
            // called, so they are no longer paused when downloading starts.
            ctrlDownloader.ResumeAllDownloadFiles(Solsavan.DownloadManager.DownloadableContent.DownloadPauseType.UserSignIn);
            ctrlDownloader.DownloadFiles();
        }

        /// <summary>
        /// Sends the media library track ids to browser.
        /// </summary>
        private void SendMediaLibraryTrackIds()
        {
            // All ids come back from the playlist service as one string, which is logged and
            // passed as the single argument of the page script function setTrackIds.
            try
            {
                string mediaLibraryTrackIds = _playlistService.GetAllTrackIdsforMediaLibrary();
                DoLog(new LogInfo(mediaLibraryTrackIds, "SendMediaLibraryTrackIds"));
                ctrlWebBrowser.InvokeScript("setTrackIds", new[] { mediaLibraryTrackIds });
            }
            catch (Exception ex)
            {
                // Errors from reading the ids or calling the script are logged and swallowed, so
                // the caller carries on.
                DoLog(new LogInfo(ex, "SendMediaLibraryTrackIds"));
            }
        }

        /// <summary>
        /// Has an empty body, so a completed signin command parse causes no work here.
        /// </summary>
        private void _cmdParsingService_ParseSigninCommandCompleted(object sender, ParseSigninCommandCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Has an empty body, so a completed browser refresh command parse causes no work here.
        /// </summary>
        private void _cmdParsingService_ParseBrowserRefreshCommandCompleted(object sender, EventArgs e)
        {
        }
    }
}
