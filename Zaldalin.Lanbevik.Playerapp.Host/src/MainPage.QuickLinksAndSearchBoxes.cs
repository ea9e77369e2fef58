/*
 * Handles the player page's quick-link buttons and its two search boxes, and has two helpers that
 * copy player or grid state into other structures. Two quick links load their portal page
 * themselves and then switch the tree to the browser item, logging any failure with the URL; the
 * others pass their URL to QuickLinkClick. Both search boxes act on key-up: Enter runs a search,
 * and typed text of three or more characters asks for suggestions, either from local items or from
 * a server autocomplete endpoint, depending on searchOption. Library suggestions for playlist-type
 * tree nodes arrive asynchronously through the playlist service completion handler, which shows
 * them the same way as the synchronous path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Collections.Generic;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Windows.Browser;
using System.Net.NetworkInformation;
using System.Collections;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Microsoft.SilverlightMediaFramework.Core;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Quick Links

        /// <summary>
        /// Each quick-link constant is a fixed portal address that the handlers below pass
        /// unchanged to LoadPage or QuickLinkClick.
        /// </summary>
        private const string PlaylistsQuickLinkUrl =
            "http://portal.example/playlist.do?ver=VS.2013.08.07.002&action=playlistHome";
        private const string ChartsQuickLinkUrl =
            "http://portal.example/chartAction.do?ver=VS.2013.08.07.002&action=chart";
        private const string MyLanbevikDefaultLinkUrl =
            "http://portal.example/UserHome.do?ver=VS.2013.08.07.002";
        private const string AllAvailableMusicQuickLinkUrl =
            "http://portal.example/allAvailable.do?ver=VS.2013.08.07.002&action=getAvailableMusic";
        private const string WhatsNewQuickLinkUrl =
            "http://portal.example/loginUserAction.do?ver=VS.2013.08.07.002&action=whatsNewPage";
        private const string HomeQuickLinkUrl =
            "http://portal.example?ver=VS.2013.08.07.002";
        private const string SupportQuickLinkUrl =
            "http://portal.example/faq.jsp";

        /// <summary>
        /// Loads the playlists page itself and only then selects the browser tree item, so the
        /// switch happens after the page has been requested.
        /// </summary>
        private void PlaylistsQuickLink_Click(object sender, RoutedEventArgs e)
        {            
            try
            {                
                if (!String.IsNullOrWhiteSpace(PlaylistsQuickLinkUrl))
                {
                    LoadPage(PlaylistsQuickLinkUrl);
                    SwitchTo(_browserTreeItem);
                }
            }
            catch (Exception ex)
            {
                // Writes two log entries, tagged with the handler name: first the exception, then
                // the URL that was being loaded.
                DoLog(new LogInfo(ex, "PlaylistsQuickLink_Click", LogInfo.LogType.Error));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}",
                    PlaylistsQuickLinkUrl), "PlaylistsQuickLink_Click"));
            }
        }

        private void ChartsQuickLink_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the shared QuickLinkClick helper with false as its second argument. The
            // later links do the same; Playlists and My Lanbevik instead load and switch inline.
            QuickLinkClick(ChartsQuickLinkUrl, false);
        }

        /// <summary>
        /// Uses the same load-then-switch sequence and logging as the playlists link, with the
        /// default user home address.
        /// </summary>
        private void MyLanbevikQuickLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(MyLanbevikDefaultLinkUrl))
                {
                    LoadPage(MyLanbevikDefaultLinkUrl);
                    SwitchTo(_browserTreeItem);
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "MyLanbevikQuickLink_Click", LogInfo.LogType.Error));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}",
                    MyLanbevikDefaultLinkUrl), "MyLanbevikQuickLink_Click"));
            }
        }

        private void AllAvailablemusicQuickLink_Click(object sender, RoutedEventArgs e)
        {
            QuickLinkClick(AllAvailableMusicQuickLinkUrl, false);
        }

        private void WhatsNewQuickLink_Click(object sender, RoutedEventArgs e)
        {
            QuickLinkClick(WhatsNewQuickLinkUrl, false);
        }

        private void HomeQuickLink_Click(object sender, RoutedEventArgs e)
        {
            QuickLinkClick(HomeQuickLinkUrl, false);
        }

        private void SupportQuickLink_Click(object sender, RoutedEventArgs e)
        {
            QuickLinkClick(SupportQuickLinkUrl, false);
        }

        /// <summary>
        /// Opens the bug-report popup, as Help > FAQs does.
        /// </summary>
        private void ReportBugQuickLink_Click(object sender, RoutedEventArgs e)
        {
            ShowReportABugPopup(string.Empty);
        }

        #endregion

        #region SearchBox

        /// <summary>
        /// Key-up handler for the home search box: arrow keys are swallowed, Enter starts a search,
        /// and any other key refreshes suggestions for the current text.
        /// </summary>
        private void ctrlSearchHomeBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Set before any early return, so every key in this box, arrows included, marks the
            // home box as the latest search source; ctrlSearchBox_KeyUp sets it back to false.
            _isFromSearchHome = true;
            // Arrow keys are marked handled and stop here, so moving the caret does not send a new
            // suggestion request.
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Enter)
            {
                // Blank or whitespace-only text shows a one-button notification asking for search
                // criteria and logs the attempt instead of searching.
                if (String.IsNullOrWhiteSpace(ctrlSearchHomeBox.Text))
                {
                    var notification = new Notification(
                        Solsavan.Resource.LanguageResources.ApplicationStrings.EntersearchcriteriaText, 1,
                        Solsavan.Resource.LanguageResources.ApplicationStrings.OkText, "",
                        Visibility.Visible, Visibility.Collapsed);
                    AddNewNotification(notification);
                    DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Searching for Empty Text"),
                                        "ctrlSearchHomeBox_KeyUp"));
                }
                else if (_isAuthenticated)
                {
                    // Only an authenticated user reaches the actual search; when not
                    // authenticated, pressing Enter with text does nothing.
                    DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Searching for {0}",
                                                    ctrlSearchHomeBox.Text), "ctrlSearchHomeBox_KeyUp"));
                    ButtonSearchHomeClick();
                }
            }
            else
            {
                try
                {
                    // Emptying the box clears the search controls through ClearSearchControls and
                    // stops.
                    if (String.IsNullOrWhiteSpace(ctrlSearchHomeBox.Text))
                    {
                        ClearSearchControls();
                        return;
                    }

                    // Suggestions start at the third character: "ab" (length 2) returns here and
                    // "abc" continues. Length counts the untrimmed text, so "  a" also passes.
                    if (ctrlSearchHomeBox.Text.Length <= 2) return;

                    // searchOption picks the source: the library option filters local items, and
                    // any other value queries the server autocomplete endpoint.
                    if ((string)searchOption.SelectedValue ==
                        Solsavan.Resource.LanguageResources.ApplicationStrings.LibraryText)
                    {
                        IEnumerable<PlaylistItem> items = null;
                        // For the playlist-type nodes (MyPlaylists, MyMusic, SmartPlaylist) the
                        // lookup runs against the media library asynchronously; for other nodes it
                        // filters what the playlist grid holds.
                        if (_selectedTreeItem != null &&
                            (_selectedTreeItem.NodeType == TreeItem.Type.MyPlaylists ||
                             _selectedTreeItem.NodeType == TreeItem.Type.MyMusic ||
                             _selectedTreeItem.NodeType == TreeItem.Type.SmartPlaylist))
                        {
                            _playlistService.GetMediaLibrarySuggestionsAsync(ctrlSearchHomeBox.Text);
                        }
                        else
                        {
                            // Filters the grid's underlying source collection, not the paged view.
                            // If that collection is not an IEnumerable<PlaylistItem>, the cast
                            // throws and the outer catch logs it.
                            items =
                                _suggestionsService.GetSuggestionsFromCollection(
                                    (IEnumerable<PlaylistItem>)ctrlDataGridPlaylist.PCVSource.SourceCollection, ctrlSearchHomeBox.Text);
                        }

                        // items stays null in the asynchronous branch, so the method ends here;
                        // the completion handler below shows those results instead.
                        if (items == null)
                        {
                            return;

                        }
                        ShowSuggestionForLocal(items);                        
                    }
                    else
                    {
                        try
                        {
                            // Builds the autocomplete query by putting the trimmed text in place
                            // of the TERM token in the configured search arguments; for example, "
                            // rock " goes into the query as "rock".
                            var replacements = new Dictionary<ReplaceableTokens, string>();
                            string query = ctrlSearchHomeBox.Text.Trim();
                            replacements.Add(ReplaceableTokens.TERM, query);
                            var newSongSearchQuery =
                                InitializationParameters.SearchSettings.Arguments.ToQueryString(replacements);
                            DoLog(new LogInfo(string.Format("Requesting suggestions from {0}, query: {1}",
                                                            InitializationParameters.SearchSettings.
                                                                AutoCompleteScriptUrl, newSongSearchQuery),
                                                            "ctrlSearchBox_KeyDown"));
                            _suggestionsService.GetSuggestionsFromServer(
                                InitializationParameters.SearchSettings.AutoCompleteScriptUrl, newSongSearchQuery);
                        }
                        catch (Exception ex)
                        {
                            // Failures while building or sending the server request are logged
                            // here and never reach the outer catch.
                            DoLog(new LogInfo(ex, "ctrlSearchHomeBox_KeyUp", LogInfo.LogType.Error));
                        }
                       
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from the local branch, such as a failed cast of the grid
                    // source, and logs them with the stack trace.
                    DoLog(new LogInfo(ex, "ctrlSearchHomeBox_KeyDown", LogInfo.LogType.Error, ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Handles keys like the home box, with two differences: Enter calls SearchforText without
        /// the blank-text and authentication checks, and server suggestions go through
        /// ShowSuggestionsForWeb.
        /// </summary>
        private void ctrlSearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Marks this box as the latest search source, undoing the flag the home box sets.
            _isFromSearchHome = false;
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Enter)
            {
                    SearchforText();
            }
            else
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(ctrlSearchBox.Text))
                    {
                        ClearSearchControls();
                        return;
                    }

                    // Uses the same three-character threshold as the home box.
                    if (ctrlSearchBox.Text.Length <= 2) return;

                    if ((string)searchOption.SelectedValue ==
                        Solsavan.Resource.LanguageResources.ApplicationStrings.LibraryText)
                    {
                        IEnumerable<PlaylistItem> items = null;
                        if (_selectedTreeItem != null &&
                            (_selectedTreeItem.NodeType == TreeItem.Type.MyPlaylists ||
                             _selectedTreeItem.NodeType == TreeItem.Type.MyMusic ||
                             _selectedTreeItem.NodeType == TreeItem.Type.SmartPlaylist))
                        {
                            _playlistService.GetMediaLibrarySuggestionsAsync(ctrlSearchBox.Text);
                        }
                        else
                        {
                            items =
                                _suggestionsService.GetSuggestionsFromCollection(
                                    (IEnumerable<PlaylistItem>)ctrlDataGridPlaylist.PCVSource.SourceCollection, ctrlSearchBox.Text);
                        }

                        if (items == null)
                        {
                            return;

                        }
                        ShowSuggestionForLocal(items);
                        
                    }
                    else
                    {
                        ShowSuggestionsForWeb();
                    }
                }
                catch (Exception ex)
                {
                    DoLog(new LogInfo(ex, "ctrlSearchBox_KeyDown", LogInfo.LogType.Error, ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Completes the asynchronous library lookup started by either search box. An error or a
        /// null item list ends here with nothing displayed; otherwise the items go to
        /// ShowSuggestionForLocal, as on the synchronous path.
        /// </summary>
        private void _playlistService_GetMediaLibrarySuggestionsAsyncCompleted(object sender, Lanbevik.Playerapp.Infrastructure.EventArguments.GetMediaLibrarySuggestionsCompleted e)
        {
            if (e.Error != null)
            {
                return;
            }

            if (e.PlaylistItems == null) return;

            ShowSuggestionForLocal(e.PlaylistItems);

        }

        #endregion

        /// <summary>
        /// Refreshes the ad substitution tokens from the playing item: album, artist, genre, and
        /// the title stored under TRACK. With no current item, the dictionary keeps its earlier
        /// contents.
        /// </summary>
        private void FillInSubstitutionsDictionary()
        {
            if (ctrlPlayer.Player.CurrentPlaylistItem != null)
            {
                
                // Clearing first lets the four Add calls run again without meeting keys left from
                // an earlier fill.
                _adArgumentsReplacements.Clear();
                _adArgumentsReplacements.Add(ReplaceableTokens.ALBUM, ctrlPlayer.Player.CurrentPlaylistItem.Album);
                _adArgumentsReplacements.Add(ReplaceableTokens.ARTIST, ctrlPlayer.Player.CurrentPlaylistItem.Artist);
                _adArgumentsReplacements.Add(ReplaceableTokens.GENRE, ctrlPlayer.Player.CurrentPlaylistItem.Genre);
                _adArgumentsReplacements.Add(ReplaceableTokens.TRACK, ctrlPlayer.Player.CurrentPlaylistItem.Title);
            }
        }

        /// <summary>
        /// Copies the items of the given view, in the view's enumeration order, into a new
        /// collection that then becomes the player's playlist.
        /// </summary>
        private void CreatePlaylistFromDataGridState(PagedCollectionView PCVSource)
        {
            try
            {
                var collection = new ObservableCollection<PlaylistItem>();
                // The guard checks the grid's own PCVSource rather than the parameter; when that
                // is null, the player ends up with an empty playlist.
                if (ctrlDataGridPlaylist.PCVSource != null)
                {
                    var items = PCVSource.GetEnumerator();
                    while (items.MoveNext())
                    {
                        // Each element is cast to PlaylistItem; an element of another type throws
                        // before the player's playlist is touched, and the catch logs it.
                        collection.Add((PlaylistItem)items.Current);
                    }
                }

                // Empties the old playlist before the new collection is assigned in its place.
                ctrlPlayer.Player.Playlist.Clear();
                ctrlPlayer.Player.Playlist = collection;


            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "CreatePlaylistFromDataGridState", LogInfo.LogType.Error));
            }
        }
    }
}
