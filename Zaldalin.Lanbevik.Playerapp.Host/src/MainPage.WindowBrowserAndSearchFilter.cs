/*
 * Runs part of the main page: filtering the shown playlist from the search box and building
 * suggestions, the window buttons, dragging and resize cursors, loading pages in the embedded web
 * browser, tracking network availability, and the popups that save the current streaming list as a
 * share list or playlist. A search either switches to the media library node or filters the grid
 * in place, and activeSearchText is updated only while the selected node is the active playlist.
 * Pages load in two steps: a local loading page is shown at once, then a dispatcher timer
 * navigates to the real address, and LoadCompleted switches the view to a browser node when no
 * popup is open. The flags _switchToWebBrowser, _webBrowserLoaded and IsOnline carry state between
 * these handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.PopupWindow.Views;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Collections;

using Zaldalin.Solsavan.Logger;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Input;


namespace Zaldalin.Lanbevik.Playerapp.Host {
    public partial class MainPage : UserControl, ILogReporter {

        /// <summary>
        /// Routes a search by the kind of node that is selected: browser, link, library, share
        /// playlist and user favorite nodes send the search to the media library, and any other
        /// node, or no selection, filters the grid in place.
        /// </summary>
        private void ApplySearchFilterOnMediaLibrary()
        {
            // A library node is in this list too, so searching while it is selected also runs
            // MediaLibraryQuickLinkClick and reloads its tracks before the switch.
            if (_selectedTreeItem != null && (_selectedTreeItem.NodeType == TreeItem.Type.Browser
                || _selectedTreeItem.NodeType == TreeItem.Type.Link
                || _selectedTreeItem.NodeType == TreeItem.Type.Library
                || _selectedTreeItem.NodeType == TreeItem.Type.SharePlayList
                || _selectedTreeItem.NodeType == TreeItem.Type.UserFavorite))
            {
                // The flag is set before the switch, so it is already true while the library node
                // is being shown.
                searchInProgress = true;
                MediaLibraryQuickLinkClick();
            }
            else
            {
                // With no selected node the first condition fails, so the in-place filter runs
                // against whatever the grid holds.
                SearchMediaLibrary();
            }
        }

        private void SearchMediaLibrary()
        {
            // Filtering is skipped when the list has no items, whatever the filter shows; the
            // filtered TotalItemCount decides whether the grid or the no-result text is shown.
            if (ctrlDataGridPlaylist != null && ctrlDataGridPlaylist.PlaylistCount > 0)
            {
                // The text is remembered only for the node that is currently playing, so filtering
                // another list leaves the playing list's search text unchanged.
                if (ActivePlaylist == _selectedTreeItem)
                {
                    activeSearchText = ctrlSearchBox.Text.Trim();
                }


                // The same trimmed text is passed to the grid, so leading or trailing spaces never
                // change the result.
                ctrlDataGridPlaylist.ApplyFilter(ctrlSearchBox.Text.Trim());
                // The summary header is refreshed after the filter, so any counts it shows come
                // from the filtered view.
                SetSummaryHeaderInfo(_selectedTreeItem);

                // Example: a 20-track list filtered down to 0 matches collapses the grid and shows
                // the no-result text; a filter that leaves 1 match shows the grid again.
                if (ctrlDataGridPlaylist.PCVSource.TotalItemCount == 0)
                {
                    ctrlDataGridPlaylist.Visibility = Visibility.Collapsed;
                    txtNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    ctrlDataGridPlaylist.Visibility = Visibility.Visible;
                    txtNoResult.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The browser holder and breadcrumb are changed only while the web browser view is active;
        /// in other views only the ad regions follow the given visibility.
        /// </summary>
        private void ToggleBrowsersVisibility(Visibility visibility)
        {
            if (_isWebbrowserView && visibility == Visibility.Collapsed)
            {
                WebBrowserHolder.Visibility = Visibility.Collapsed;
                scrollViewerBreadcrumb.Visibility = Visibility.Collapsed;
            }
            else if (_isWebbrowserView && visibility == Visibility.Visible)
            {
                WebBrowserHolder.Visibility = Visibility.Visible;
                scrollViewerBreadcrumb.Visibility = Visibility.Visible;
            }
			
			// Both ad regions take the given value in every view mode, and the call is made
			// through IfNotNull rather than assigned directly.
			ctrlBottomAdRegion.IfNotNull(a => a.Visibility = visibility);
            ctrlRightAdRegion.IfNotNull(a => a.Visibility = visibility);
        }

        private void WindowMinimize_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between maximized and normal, and keeps the resize cursors in step with whether
        /// the window can be resized.
        /// </summary>
        private void WindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                // Restoring to normal size turns the edge and corner resize cursors back on.
                SetResizeCursors(true);
            }
            else
            {
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
                
                // On Mac OS X the resize cursors are left unchanged after maximizing; on other
                // systems they become plain arrows.
                if (Environment.OSVersion.Platform != PlatformID.MacOSX)
                {
                    SetResizeCursors(false);
                }
            }
        }

        /// <summary>
        /// true gives each of the four edges and four corners its directional resize cursor; false
        /// sets all eight to the arrow cursor.
        /// </summary>
        private void SetResizeCursors(bool isResize)
        {
            if (isResize)
            {
                rectResizeLeft.Cursor = System.Windows.Input.Cursors.SizeWE;
                rectResizeTop.Cursor = System.Windows.Input.Cursors.SizeNS;
                rectResizeRight.Cursor = System.Windows.Input.Cursors.SizeWE;
                rectResizeBottom.Cursor = System.Windows.Input.Cursors.SizeNS;
                topLeftCorner.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                topRightCorner.Cursor = System.Windows.Input.Cursors.SizeNESW;
                bottomLeftCorner.Cursor = System.Windows.Input.Cursors.SizeNESW;
                bottomRightCorner.Cursor = System.Windows.Input.Cursors.SizeNWSE;
            }
            else
            {
                rectResizeLeft.Cursor = System.Windows.Input.Cursors.Arrow;
                rectResizeTop.Cursor = System.Windows.Input.Cursors.Arrow;
                rectResizeRight.Cursor = System.Windows.Input.Cursors.Arrow;
                rectResizeBottom.Cursor = System.Windows.Input.Cursors.Arrow;
                topLeftCorner.Cursor = System.Windows.Input.Cursors.Arrow;
                topRightCorner.Cursor = System.Windows.Input.Cursors.Arrow;
                bottomLeftCorner.Cursor = System.Windows.Input.Cursors.Arrow;
                bottomRightCorner.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void WindowClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void Appheader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left button on the header starts a drag that moves the whole window.
            Application.Current.MainWindow.DragMove();
        }

        /// <summary>
        /// Opens a web address in the embedded browser and selects the browser node; a blank
        /// address does nothing.
        /// </summary>
        private void QuickLinkClick(string url, bool isCheckAuthentication = false)
        {
            try
            {
                // When isCheckAuthentication is true the page loads only if _isAuthenticated is
                // true; with the default false, authentication is not checked. Example: a valid
                // address, check requested and _isAuthenticated false loads nothing.
                if (!string.IsNullOrWhiteSpace(url) && !(isCheckAuthentication && _isAuthenticated == false))
                {
                    LoadPage(url);                    
                    SwitchTo(_browserTreeItem);
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading or switching is logged as an error, followed by a
                // second entry that records the address.
                DoLog(new LogInfo(ex, "FaqQuickLink_Click", LogInfo.LogType.Error));
                DoLog(new LogInfo(
                    string.Format(CultureInfo.InvariantCulture, "url: {0}", url),
                    "FaqQuickLink_Click", LogInfo.LogType.Info));
            }
        }

        /// <summary>
        /// Selects the media library node and, unless a play-all is in progress, refills it with
        /// every track from the playlist service and loads it into the grid.
        /// </summary>
        private void MediaLibraryQuickLinkClick()
        {
            SwitchTo(_mediaLibraryTreeItem);
            // While _playAllInitiated is true, the node is selected but its items and the grid are
            // left as they are.
            if (_playAllInitiated)
            {
            }
            else
            {
                // The library's tracks are kept by the playlist service; the node gets a copy to show.
                _mediaLibraryTreeItem.PlaylistItems = new System.Collections.ObjectModel.ObservableCollection<PlaylistItem>(_playlistService.GetAllTracks());
                ctrlDataGridPlaylist.LoadPlaylistItems(_mediaLibraryTreeItem);
            }
        }

        /// <summary>
        /// Shows the busy overlay with the given text; HidectrlBusyIndicator undoes both settings.
        /// </summary>
        private void ShowctrlBusyIndicator(String message)
        {
            ctrlBusyIndicator.IsBusy = true;
            ctrlBusyIndicator.BusyContent = message;
        }

        private void HidectrlBusyIndicator()
        {
            ctrlBusyIndicator.IsBusy = false;
            ctrlBusyIndicator.BusyContent = string.Empty;
        }

        /// <summary>
        /// Acts only on a change of state: going from offline to online sets IsOnline and restarts
        /// any queued downloads, going from online to offline only clears IsOnline, and an event
        /// that does not change availability does nothing.
        /// </summary>
        private void OnNetworkChange(object sender, EventArgs e)
        {

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                if (IsOnline == false)
                {
                    IsOnline = true;
                    // Example: three files left in the downloader while offline are handed to
                    // DownloadFiles as soon as the network comes back; an empty queue starts
                    // nothing.
                    if (ctrlDownloader.Files.Count > 0)
                    {
                        ctrlDownloader.DownloadFiles();
                    }

                }
            }
            else
            {

                if (IsOnline == true)
                {

                    IsOnline = false;
                }
            }
        }

        /// <summary>
        /// IsOnline is set from the current availability before the handler is attached, so the
        /// first change event compares against the real state.
        /// </summary>
        private void SetupNetworkChange()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                IsOnline = true;
            }
            else
            {
                IsOnline = false;
            }
            // Each call adds another handler to this static event, so calling this more than once
            // makes OnNetworkChange run once per call on every change.
            NetworkChange.NetworkAddressChanged +=new NetworkAddressChangedEventHandler(OnNetworkChange);
        }

        /// <summary>
        /// Left and right clicks on the rectangle both call ToggleBrowserForSuggestions with true.
        /// </summary>
        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleBrowserForSuggestions(true);
        }

        private void Rectangle_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleBrowserForSuggestions(true);
        }

        #region Events fired ikn response to playlist service events
        /// <summary>
        /// _requests the service_ post response completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PostGetRequestCompletedEventArgs"/> instance containing the event data.</param>
        private void _requestsService_PostResponseCompleted(object sender, PostGetRequestCompletedEventArgs e)
        {
            // Receives the server reply to a share list upload and either adds the new share list
            // to the tree or shows the server's error.
            String errorMessage;
            try
            {
                // The busy indicator is hidden first, so it goes away even when the response is
                // null or parsing throws.
                HidectrlBusyIndicator();
                if (e.Response != null)
                {
                    DoLog(new LogInfo(e.Response.ToString(), "_requestsService_PostResponseCompleted", LogInfo.LogType.Verbose));
                    // Parsing returns the new node and an error text through the out parameter; an
                    // empty or null error text means success.
                    TreeItem sharelistItem = _dynamicPlaylistService.ParseSaveStreamingResponse(e.Response, out errorMessage);

                    if (String.IsNullOrEmpty(errorMessage))
                    {
                        // A successful reply with no node changes nothing; otherwise the new share
                        // list is inserted at index 0, so the newest one is listed first.
                        if (sharelistItem != null)
                            _sharelistTreeItem.Items.Insert(0, sharelistItem);
                    }
                    else
                    {
                        // A server error is shown as a notification with a single OK button.
                        Notification noticeObj = new Notification(errorMessage, 1, LanguageResources.ApplicationStrings.OkText, "", System.Windows.Visibility.Visible, Visibility.Collapsed);
                        AddNewNotification(noticeObj);
                    }
                }

            }
            catch (Exception exception)
            {
                // Exceptions here are written to the log at Verbose level and are not shown to the
                // user.
                DoLog(new LogInfo(exception, "_requestsService_PostResponseCompleted", LogInfo.LogType.Verbose));
            }


        }

        #endregion Events fired in response to playlist service events

        /// <summary>
        /// Creates the sharelist.
        /// </summary>
        /// <param name="tracks">The tracks.</param>
        private void CreateSharelist(List<PlaylistItem> tracks)
        {

            // Shows a naming popup; the upload starts only when Create is clicked and is sent to
            // the dynamic playlist upload address with the trimmed name.
            PopupSharelistCreate popupContentCtrl = new PopupSharelistCreate();
            // The handler captures the tracks list reference passed in, so the upload uses that
            // list's contents at the moment Create is clicked.
            popupContentCtrl.OnCreateClicked += delegate(string data)
            {
                // The upload is asynchronous; the popup is closed right after the request is
                // started, before any reply arrives.
                _requestsService.CreateSharelistPostAsync(InitializationParameters.DynamciPlaylistUploadUrl, data.Trim(), tracks);
                ctrlPopupWindow.Close(PopupWindowResultType.Cross);

            };

            // Errors reported by the popup are shown as notifications, and the popup stays open.
            popupContentCtrl.OnErrorReported += (o, s) =>
            {
                Notification noticeObj = new Notification(s.Value, 1, LanguageResources.ApplicationStrings.OkText, "", System.Windows.Visibility.Visible, Visibility.Collapsed);
                AddNewNotification(noticeObj);
            };

            popupContentCtrl.OnCancelClicked += delegate(object o, EventArgs s)
            {
                ctrlPopupWindow.Close(PopupWindowResultType.Cross);
            };

            ctrlPopupWindow.Show(popupContentCtrl, LanguageResources.ApplicationStrings.CreateSharelistText, 300, 150, isCloseable: true);
            // On Mac OS X the name box is not focused after the popup opens; on other systems it
            // is.
            if (Environment.OSVersion.Platform != PlatformID.MacOSX)
            {
                popupContentCtrl.SetFocus();
            }
        }

        /// <summary>
        /// Loads the page.
        /// </summary>
        /// <param name="pageUrl">The page URL.</param>
        private void LoadPage(string pageUrl)
        {
            

            // Setting this flag lets ctrlWebBrowser_LoadCompleted switch the view to the browser
            // once a page finishes loading.
            _switchToWebBrowser = true;
            
            // A local page with the localized loading text is built so the browser shows something
            // while the real address is fetched.
            string loadingString = "<html><head><style type=\"text/css\"> body{margin: 0px auto;font: normal 12px Arial, Helvetica, sans-serif;background: #D3D3D3;color: #958b79;} .wrapper {/*width:600px;*/margin: 150px auto 0 auto;} h1.intro_head {font-size:32px;font-weight: bold;margin-bottom: 30px;text-align: center;} .color_orange{color: #f14f04;}</style></head><body><div class=\"wrapper\"><h1 class=\"intro_head\"><span class=\"color_orange\">Lanbevik </span>" + LanguageResources.ApplicationStrings.LoadingText + "</h1></div></body></html>";
            // The address is parsed here, outside any try block, so a null or malformed address
            // throws to the caller before anything is shown; QuickLinkClick catches and logs that
            // case.
            Uri uriToNavigate = new Uri(pageUrl);
            
            // The loading page is shown first; the real navigation happens in the timer callback.
            this.ctrlWebBrowser.NavigateToString(loadingString);
           
            DispatcherTimer loadPageTimer = new DispatcherTimer();
            // TimeSpan(1) is one tick, so the timer fires on the first dispatcher pass after the
            // loading page has been shown.
            loadPageTimer.Interval = new TimeSpan(1);
            // The lambda carries the parsed address into the tick handler, because
            // DispatcherTimer.Tick itself passes no data.
            loadPageTimer.Tick += delegate(object s, EventArgs args) { this.loadPageTimer_Tick(s, args, uriToNavigate); };
            loadPageTimer.Start();            
        }

        /// <summary>
        /// Handles the Tick event of the loadPageTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void loadPageTimer_Tick(object sender, EventArgs e, Uri uriToNavigate)
        {
            // Navigates the browser to the address captured by LoadPage and stops the timer; on
            // failure it falls back to a fixed portal address.
            try
            {
                if (uriToNavigate != null)
                {
                    DoLog(new LogInfo("Loading Web browser: \nNewUri.AbsolutePath " + uriToNavigate.AbsolutePath +
                        "\n uriToNavigate.AbsoluteUri:" + uriToNavigate.AbsoluteUri +
                        "\n uriToNavigate.Query:" + uriToNavigate.Query +
                        "\n uriToNavigate.DnsSafeHost:" + uriToNavigate.DnsSafeHost +
                        "\n uriToNavigate.Fragment:" + uriToNavigate.Fragment +
                        "\n uriToNavigate.Host:" + uriToNavigate.Host +
                        "\n uriToNavigate.IsUnc:" + uriToNavigate.IsUnc.ToString() +
                        "\n uriToNavigate.LocalPath:" + uriToNavigate.LocalPath +
                        "\n uriToNavigate.Scheme:" + uriToNavigate.Scheme +
                        "\n uriToNavigate.UserInfo:" + uriToNavigate.UserInfo,
                            "loadPageTimer_Tick", LogInfo.LogType.Info, uriToNavigate.ToString()));
                    if (uriToNavigate != null)
                    {
                        // _webBrowserLoaded is set right after Navigate is called, not when
                        // loading finishes.
                        this.ctrlWebBrowser.Navigate(uriToNavigate);
                       _webBrowserLoaded = true;
                        DoLog(new LogInfo("Web browser navigated: \nNewUri.AbsolutePath " + uriToNavigate.AbsolutePath +
                            ", uriToNavigate.AbsoluteUri:" + uriToNavigate.AbsoluteUri +
                            ", uriToNavigate.Query:" + uriToNavigate.Query,
                                "loadPageTimer_Tick", LogInfo.LogType.Info, uriToNavigate.ToString()));
                        // The timer is stopped only after navigation was started, so the tick runs
                        // just once when it succeeds.
                        if (sender != null) ((DispatcherTimer)sender).Stop();

                    }
                }                
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "loadPageTimer_Tick", LogInfo.LogType.Error));
                DoLog(new LogInfo(
                    string.Format(CultureInfo.InvariantCulture, "url: {0}", uriToNavigate), "loadPageTimer_Tick", LogInfo.LogType.Info));

                // The failing timer is stopped before the fallback, because LoadPage starts a new
                // timer of its own.
                if (sender != null) ((DispatcherTimer)sender).Stop();
                try
                {
                    // The fallback is used only when the failed address was not the fallback
                    // itself, so a failing fallback ends here instead of loading itself again and
                    // again.
                    if (uriToNavigate.ToString() != "http://portal.example?ver=VS.2013.08.07.002")
                    {
                        LoadPage("http://portal.example?ver=VS.2013.08.07.002");
                    }
                }
                catch (Exception ex2) {
                    DoLog(new LogInfo(ex2, "loadPageTimer_Tick", LogInfo.LogType.Error, "inner exception"));

                }
            }            
        }
                
        /// <summary>
        /// Handles the LoadCompleted event of the ctrlWebBrowser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>
        private void ctrlWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                // Load events for the configured script file are ignored; the two addresses are
                // compared trimmed and lower-cased, so differences in letter case or surrounding
                // spaces still match.
                if (InitializationParameters.ScriptFileURL.Trim().ToLower() != e.Uri.AbsoluteUri.ToLower().Trim()) 
                {
                    if (_switchToWebBrowser)
                    {
                        DoLog(new LogInfo("load completed called", "ctrlWebBrowser_LoadCompleted", LogInfo.LogType.Verbose));
                        _isWebbrowserLoading = false;
                        // The view switches only when nothing is selected or the selected node is
                        // a browser or link node; a page that finishes while a playlist is shown
                        // leaves that playlist on screen.
                        if (_selectedTreeItem == null || _selectedTreeItem.NodeType == TreeItem.Type.Browser
                            || _selectedTreeItem.NodeType == TreeItem.Type.Link)
                        {
                            // While a popup is open the view is not switched, so the browser does
                            // not take over the screen during a dialog.
                            if (ctrlPopupWindow != null && !ctrlPopupWindow.IsPopupOpen)
                            {
                                ctrlWebBrowserBrush.Redraw();
                                // With no selection the general browser node is chosen; otherwise
                                // the selected browser or link node is kept.
                                if (_selectedTreeItem == null)
                                {
                                    SwitchTo(_browserTreeItem);
                                }
                                else
                                {
                                    SwitchTo(_selectedTreeItem);

                                    _webBrowserLoaded = true;

                                }

                                // When the brush view was in use for the suggestions list, it is
                                // turned off now that the page is ready.
                                if (_isWebBrushView)
                                {
                                    ToggleBrowserForSuggestions(false);
                                }
                            }
                        }
                    }
                    
                    // The flag is set to true after every non-script load, whether or not the view
                    // was switched.
                    _switchToWebBrowser = true;
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ctrlWebBrowser_LoadCompleted", LogInfo.LogType.Error, "Exception while switching to browser"));
            }
        }

        private void BrowserRefresh()
        {
            // Only runs on Mac OS X. It starts a timer that sets the browser's bottom margin 5 px
            // larger for 100 ms and then back, which forces the browser to redraw.
            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                DoLog(new LogInfo("Browser refresh called", "BrowserRefresh", LogInfo.LogType.Verbose));
                bool refreshbrowser = false;
                // The original margin is saved before the timer starts, so the restore puts back
                // the exact value even though the margin changed in between.
                Thickness _browserMargin = ctrlWebBrowser.Margin;
                DispatcherTimer increaseSizeTimer;
                increaseSizeTimer = new DispatcherTimer();
                increaseSizeTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                increaseSizeTimer.Tick += delegate
                {
                    // The closure flips refreshbrowser on each tick: the first tick at 100 ms adds
                    // 5 px to the bottom margin, and the second at 200 ms restores the saved
                    // margin and stops the timer, so it fires twice in all.
                    if (!refreshbrowser)
                    {                        
                        ctrlWebBrowser.Margin = new Thickness
                        {
                            Left = _browserMargin.Left,
                            Right = _browserMargin.Right,
                            Top = _browserMargin.Top,
                            Bottom = _browserMargin.Bottom + 5
                        };
                        refreshbrowser = true;
                    }
                    else
                    {
                        ctrlWebBrowser.Margin = _browserMargin;
                        refreshbrowser = false;
                        increaseSizeTimer.Stop();
                    }
                };
                increaseSizeTimer.Start();
            }
        }

        #region Related to Search panel in the playlist view involing filters
        /// <summary>
        /// Clears the search controls.
        /// </summary>
        private void ClearSearchControls()
        {
            // Undoes a search: clears the grid filter, shows the grid again if the full list has
            // items, and empties the suggestion list; the suggestions are cleared even when the
            // grid is null.
            if (ctrlDataGridPlaylist != null)
            {
                // As in SearchMediaLibrary, the remembered search text is cleared only when the
                // selected node is the active playlist.
                if (ActivePlaylist == _selectedTreeItem)
                {
                    activeSearchText = String.Empty;
                }

                ctrlDataGridPlaylist.RemoveFilter();
                SetSummaryHeaderInfo(_selectedTreeItem);
                // The grid is shown again only if it was hidden and the unfiltered list has at
                // least one item; an empty list keeps the grid hidden.
                if (ctrlDataGridPlaylist.Visibility == System.Windows.Visibility.Collapsed && ctrlDataGridPlaylist.PCVSource.TotalItemCount > 0)
                {
                    ctrlDataGridPlaylist.Visibility = Visibility.Visible;
                    txtNoResult.Visibility = Visibility.Collapsed;
                }
            }
            // _suggestions is cleared and ItemsSource set to null, so the search box's drop-down
            // no longer has entries.
            _suggestions.Clear();
            ctrlSearchBox.ItemsSource = null;
        }

        /// <summary>
        /// Shows the suggestions for web.
        /// </summary>
        private void ShowSuggestionsForWeb()
        {
            try
            {
                // Fills the search-term token with the trimmed search box text, turns the
                // configured search arguments into a query string, and asks the suggestions
                // service for matches.
                Dictionary<ReplaceableTokens, string> tokenList = new Dictionary<ReplaceableTokens, string>();
                var suggestionText = ctrlSearchBox.Text.Trim();

                tokenList.Add(ReplaceableTokens.TOKEN_SEARCHTERM, suggestionText);
                // ToQueryString builds the query from the configured arguments, using the token
                // list to fill in the search term.
                String postquery = InitializationParameters.SearchSettings.Arguments.ToQueryString(tokenList);

                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Requesting suggestions from {0}, query: {1}", InitializationParameters.SearchSettings.AutoCompleteScriptUrl, postquery),
                    "ctrlSearchBox_KeyDown", LogInfo.LogType.Info));
                // The request is sent to the configured auto-complete address; any exception in
                // this method is caught and dropped, so a failure shows no suggestions and logs
                // nothing.
                _suggestionsService.GetSuggestionsFromServer(InitializationParameters.SearchSettings.AutoCompleteScriptUrl, postquery);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Shows the suggestion for local.
        /// </summary>
        /// <param name="suggestedItems">The suggested items.</param>
        private void ShowSuggestionForLocal(IEnumerable<PlaylistItem> suggestedItems)
        {
            // Runs only when the search option selects the library; otherwise the current
            // suggestions and drop-down are left as they are.
            if ((string)searchOption.SelectedValue == LanguageResources.ApplicationStrings.LibraryText)
            {
                // A new list is built each time, so the search box receives a fresh collection
                // rather than a changed one.
                _suggestions = new List<string>();

                foreach (var item in suggestedItems)
                {
                    // Each item adds its title, album and artist, each only once. Example: two
                    // tracks by the same artist on one album give two titles, one album and one
                    // artist, in the order first seen.
                    if (!_suggestions.Contains(item.Title)) _suggestions.Add(item.Title);
                    if (!_suggestions.Contains(item.Album)) _suggestions.Add(item.Album);
                    if (!_suggestions.Contains(item.Artist)) _suggestions.Add(item.Artist);
                }

                // The drop-down opens only when at least one suggestion exists; with none it is
                // cleared and closed.
                if (_suggestions.Count > 0)
                {
                    ctrlSearchBox.ItemsSource = _suggestions;
                    ctrlSearchBox.IsDropDownOpen = true;
                }
                else
                {
                    ctrlSearchBox.ItemsSource = null;
                    ctrlSearchBox.IsDropDownOpen = false;
                }

            }
        }
        #endregion Related to Search panel in the playlist view involing filters

        #region UIEventHandlers

        /// <summary>
        /// Opening the suggestion drop-down calls ToggleBrowserForSuggestions(false) and closing it
        /// calls it with true; on Mac OS X both calls are skipped.
        /// </summary>
        private void ctrlSearchBox_DropDownOpened(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (Environment.OSVersion.Platform != PlatformID.MacOSX)
            {
                ToggleBrowserForSuggestions(false);
            }
        }

        private void ctrlSearchBox_DropDownClosed(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (Environment.OSVersion.Platform != PlatformID.MacOSX)
            {
                ToggleBrowserForSuggestions(true);
            }
        }

        private void btnSaveAsSharelist_Click(object sender, RoutedEventArgs e)
        {
            // A share list is created only from a non-empty streaming list; with no tracks a
            // notification is shown instead.
            if (_activeStreaming.Count > 0)
            {
                CreateSharelist(_activeStreaming);
            }
            else
            {
                Notification noticeObj = new Notification(LanguageResources.ApplicationStrings.CannotcreateemptysharelistText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                AddNewNotification(noticeObj);
            }

        }

        /// <summary>
        /// Two popups in sequence: first a confirmation that counts how many streaming tracks
        /// already exist locally, then, after OK, a naming popup that creates the playlist.
        /// </summary>
        private void btnSaveAsPlaylist_Click(object sender, RoutedEventArgs e)
        {
            if (_activeStreaming.Count > 0)
            {
                PopupStreamingPlaylistCreate tempPopUp = new PopupStreamingPlaylistCreate();

                List<PlaylistItem> allVisibleTracks = _activeStreaming;
                if (allVisibleTracks != null && allVisibleTracks.Count > 0)
                {
                    // Counts the tracks whose media library match has a local file path, which is
                    // the number already downloaded.
                    int countDownloads = 0;
                    foreach (PlaylistItem item in allVisibleTracks)
                    {
                        PlaylistItem tempItem = _playlistService.CheckIfItemExistsInMediaLibraryByDownloadUrl(item);

                        if (!String.IsNullOrEmpty(tempItem.LocalFilePath))
                        {
                            countDownloads++;
                        }

                    }
                    // The text gets the total, the downloaded count (or the localized No text when
                    // it is zero) and the rest. Example: 10 tracks with 3 local give 10, 3 and 7;
                    // with none local, 10, No and 10.
                    tempPopUp.TotalDownloads = string.Format(CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.CreateStreamingPlaylistConfirmationText,
                        allVisibleTracks.Count.ToString(CultureInfo.InvariantCulture), countDownloads == 0 ? LanguageResources.ApplicationStrings.NoText : countDownloads.ToString(CultureInfo.InvariantCulture),
                        (allVisibleTracks.Count - countDownloads).ToString(CultureInfo.InvariantCulture));
                }
                // The naming popup is built only after OK, so its handlers use the playlist
                // service state at that moment.
                tempPopUp.OnOkClicked += delegate(object a, EventArgs b)
                {

                    //save to library here
                    PopupPlaylistCreate popupContentCtrl = new PopupPlaylistCreate();
                    popupContentCtrl.OnCreateClicked += delegate(string data)
                    {
                        // The trimmed name is used both for the duplicate check and for creating
                        // the playlist.
                        string playlistName = data.Trim();
                        //download,save, add to playlist-all in one stroke
                        if (!(_playlistService.PlaylistExists(playlistName)))
                        {

                            // The playlist is created under the media library root folder with the
                            // streaming-data source, and the popup closes at once without waiting
                            // for the asynchronous call.
                            _playlistService.CreatePlaylistAsync(InitializationParameters.MLRootFolderPath, playlistName, PlaylistService.PlaylistType.Playlist, PlaylistService.PlaylistSource.StreamingData);
                            ctrlPopupWindow.Close(PopupWindowResultType.Cross);
                        }
                        else
                        {
                            // A duplicate name shows a notification and leaves the naming popup
                            // open so another name can be entered.
                            Notification noticeObj = new Notification(string.Format(CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.PlaylistAlreadyExistsText, playlistName), 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                            AddNewNotification(noticeObj);
                        }
                    };
                    popupContentCtrl.OnCancelClicked += delegate(object o, EventArgs s)
                    {
                        ctrlPopupWindow.Close(PopupWindowResultType.Cross);
                    };

                    popupContentCtrl.OnErrorReported += (o, s) =>
                    {
                        Notification noticeObj = new Notification(s.Value, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        AddNewNotification(noticeObj);
                    };
                    ctrlPopupWindow.Show(popupContentCtrl, LanguageResources.ApplicationStrings.CreatePlaylistText, 300, 150, isCloseable: true);
                    popupContentCtrl.SetFocus();
                };

                tempPopUp.OnCancelClicked += delegate(object a, EventArgs s)
                {
                    ctrlPopupWindow.Close(PopupWindowResultType.Cross);
                };




                // The confirmation popup is larger than the naming popup, at 350 by 200 against
                // 300 by 150.
                ctrlPopupWindow.Show(tempPopUp, LanguageResources.ApplicationStrings.CreatePlaylistText, 350, 200, isCloseable: true);



            }
            else
            {
                Notification noticeObj = new Notification(LanguageResources.ApplicationStrings.CannotcreateemptyplaylistText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                AddNewNotification(noticeObj);
            }

        }

        private void SingleStream_Click(object sender, RoutedEventArgs e)
        {
            // Shows the streaming node.
            SwitchTo(_streamingTreeItem);
        }
        #endregion
    }
}
