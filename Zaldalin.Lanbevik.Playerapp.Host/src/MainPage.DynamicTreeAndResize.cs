/*
 * Folds the results of the sharelist command parser, the dynamic playlist service and the
 * suggestions service into the sharelist and playlist tree nodes, the playlist grid and the search
 * boxes. It also holds the window-chrome mouse handlers that start edge and corner drag-resizes. A
 * grid load is shown only when the loaded tree item is still _selectedTreeItem, and the search
 * filter is restored only when that item is also ActivePlaylist, so _selectedTreeItem,
 * ActivePlaylist and activeSearchText link the tree, the grid and the player. Shrinking the window
 * below InitializationParameters.MinMainWindowSize is debounced through iSizeChangeCounter and
 * one-shot 500 ms timers, so only the last pending timer snaps the window back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Solsavan.Baseplayer.Host.Controls;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Linq;
using Microsoft.SilverlightMediaFramework.Core;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.Logger;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Windows.Threading;
using Zaldalin.Solsavan.Baseplayer.Host;
using System.IO.IsolatedStorage;
using Zaldalin.Solsavan.CustomTreeView.Controls;
using System.Net.NetworkInformation;
using System.Windows.Interop;
using Zaldalin.Solsavan.media.LicenseAcquirer;
using System.Globalization;
using Zaldalin.Solsavan.Resource;
using Microsoft.SilverlightMediaFramework;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// Represents the main Window containing the Lanbevik Application.
    /// </summary>
    public partial class MainPage : UserControl, Zaldalin.Solsavan.Logger.ILogReporter
    {
        #region Private Methods

        /// <summary>
        /// Places a sharelist received from the command parser into the sharelist branch of the
        /// tree. An owned sharelist goes directly under _sharelistTreeItem. A subscribed sharelist
        /// goes under a header node whose PlaylistID equals the item's ParentTreeNodeID. Other node
        /// types are ignored, and any exception is logged instead of being rethrown.
        /// </summary>
        private void _cmdParsingService_ParseAddSharelistCommandCompleted(object sender, ParseAddSharelistCommandCompletedEventArgs e)
        {
            try
            {
                DoLog(new LogInfo("Add sharelist recieved", "_cmdParsingService_ParseAddSharelistCommandCompleted", LogInfo.LogType.Web, ""));
                if (e.TreeItemSharelist != null)
                {
                    // If nodetype is Sharelist
                    if (e.TreeItemSharelist.NodeType == TreeItem.Type.Sharelist)
                    {
                        // Inserting at index 0 puts the newest sharelist at the top of the branch,
                        // ahead of every earlier sharelist and header node.
                        _sharelistTreeItem.Items.Insert(0, e.TreeItemSharelist);
                    }
                    // If nodetype is Subscribed Sharelist
                    else if (e.TreeItemSharelist.NodeType == TreeItem.Type.SusbcribedSharelist)
                    {
                        // Get all the Subscribed sharelist node that match with the parenttreenodeid of Selected sharelist item
                        if (_sharelistTreeItem.Items.Where(f => f.PlaylistID == e.TreeItemSharelist.ParentTreeNodeID).Any())
                        {
                            // Select the element with PlaylistId and below node Add subscribed Item
                            _sharelistTreeItem.Items.Where(f => f.PlaylistID == e.TreeItemSharelist.ParentTreeNodeID).FirstOrDefault().Items.Insert(0, e.TreeItemSharelist);
                        }
                        else
                        {
                            // No header matches ParentTreeNodeID yet, so one is created and given
                            // that ParentTreeNodeID as its PlaylistID. Later subscribed sharelists
                            // with the same parent then match the lookup above and are inserted
                            // under this header instead of creating a second one.
                            TreeItem NewTreeItemSubscribedNode = new TreeItem();
                            // The header can't be a drop target or be deleted, and it starts
                            // expanded so the new subscription is visible at once.
                            NewTreeItemSubscribedNode.AllowDrop = false;
                            NewTreeItemSubscribedNode.Title = "Subscribed Sharelists";
                            NewTreeItemSubscribedNode.NodeName = "Subscribed Sharelists";
                            NewTreeItemSubscribedNode.NodeType = TreeItem.Type.SubscribedSharelistDefaultHeader;
                            NewTreeItemSubscribedNode.PlaylistID = e.TreeItemSharelist.ParentTreeNodeID;
                            NewTreeItemSubscribedNode.HelpText = "Susbcribed sharelists";
                            NewTreeItemSubscribedNode.HelpTextVisibility = System.Windows.Visibility.Visible;
                            NewTreeItemSubscribedNode.IsDeleteAllowed = false;
                            NewTreeItemSubscribedNode.IsExpanded = true;
                            NewTreeItemSubscribedNode.XamlIcon = (DataTemplate)_iconsTree.Resources["SharelistIcon"];
                            NewTreeItemSubscribedNode.Items.Add(e.TreeItemSharelist);
                            // Unlike owned sharelists, the new header is appended to the end of
                            // the branch rather than inserted at the top.
                            _sharelistTreeItem.Items.Add(NewTreeItemSubscribedNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "_cmdParsingService_ParseAddSharelistCommandCompleted", LogInfo.LogType.Error, "Exception occurred while adding sharelist tree item"));
            }

        }

        /// <summary>
        /// Handles the result of loading a tree item's tracks. When the load failed, it clears the
        /// loading state, logs the error and shows the load-error message. When it succeeded, it
        /// rebuilds the grid, the empty-list text, the sort, the filter, the summary header and the
        /// summary image, but only if the loaded item is still the selected one. A result for an
        /// item the user has already left only runs the selection sync and the loading reset at the
        /// end.
        /// </summary>
        private void _DynamicPlaylistService_LoadPlaylistItemsCompleted(object sender, LoadDynamicTreePlaylistItemsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LoadingCenterGrid(false);
                DoLog(new LogInfo(e.Error, "ctrlDataGridPlaylist_LoadingPlaylistItemsCompleted", LogInfo.LogType.Error, ""));
                ShowError(LanguageResources.ApplicationStrings.DynamicPlaylistLoadErrorText, false);
            }
            else
            {
                // The comparison is by reference, so a stale completion for a previously selected
                // item leaves the current grid untouched.
                if (e.PlaylistTreeitem == _selectedTreeItem)
                {
                    // Set album in listitem for radio only 
                    if (e.PlaylistTreeitem.PlaylistItems != null && e.PlaylistTreeitem.PlaylistItems.Count > 0)
                    {
                        // Each successful load creates a fresh PagedCollectionView, so sort
                        // descriptions and filters from the previous item don't carry over.
                        SetAlbumsinListItems(e.PlaylistTreeitem.PlaylistItems.ToList());
                        ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(e.PlaylistTreeitem.PlaylistItems);
                        ctrlDataGridPlaylist.Visibility = System.Windows.Visibility.Visible;
                        txtNoSharelistTracks.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        // When the list is null or empty, the album strip and grid are hidden and
                        // a message chosen by node type is shown. For node types other than the
                        // three checked below, the message text is left as it was.
                        gridAlbumsinRadioList.Visibility = System.Windows.Visibility.Collapsed;
                        // An empty view is still assigned rather than null, because the sort step
                        // below adds to PCVSource.SortDescriptions unconditionally once a
                        // PropertyName is set.
                        ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(new List<PlaylistItem>());
                        ctrlDataGridPlaylist.Visibility = System.Windows.Visibility.Collapsed;
                        txtNoSharelistTracks.Visibility = System.Windows.Visibility.Visible;
                        if (e.PlaylistTreeitem.NodeType == TreeItem.Type.Sharelist)
                        {
                            txtNoSharelistTracks.Text = LanguageResources.ApplicationStrings.NoTrackInSharelistText;
                        }
                        else if (e.PlaylistTreeitem.NodeType == TreeItem.Type.SusbcribedSharelist)
                        {
                            txtNoSharelistTracks.Text = LanguageResources.ApplicationStrings.NoTrackInSubscribedSharelistAvailableText;
                        }
                        else if (e.PlaylistTreeitem.NodeType == TreeItem.Type.Playlist)
                        {
                            txtNoSharelistTracks.Text = LanguageResources.ApplicationStrings.NoTrackInPlaylistText;
                        }
                    }

                    // Setting the sorting for the datagrid.
                    if (e.PlaylistTreeitem.SortDescriptionDataGrid.PropertyName != null)
                    {
                        // The stored sort is applied only when it names a property. It is added to
                        // the view created above, so only one sort description is in effect per
                        // load.
                        ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(e.PlaylistTreeitem.SortDescriptionDataGrid);
                    }

                    // The saved search text is put back into the search box and the grid only when
                    // the item just shown is the one the player is playing from. Other items are
                    // shown unfiltered.
                    if (ActivePlaylist == _selectedTreeItem)
                    {
                        ctrlSearchBox.Text = activeSearchText;
                        // Checking the filter search (In case it was required to restore the filter when returning 
                        // to a Playlist or any other tree item).
                        ctrlDataGridPlaylist.ApplyFilter(activeSearchText);
                    }

                    SetSummaryHeaderInfo(e.PlaylistTreeitem);


                    // Checking if Playlist is downloaded and getting the Album art uri from downloaded playlist
                    if (e.PlaylistTreeitem.PlaylistItems != null && e.PlaylistTreeitem.PlaylistItems.Where(f => f.IsOffline == true).Any())
                    {

                        // Set Album Art 
                        var albumArtItem = e.PlaylistTreeitem.PlaylistItems.Where(f => f.IsOffline == true).GroupBy(h => h.AlbumArtUrl).OrderByDescending(q => q.Count()).FirstOrDefault().FirstOrDefault();

                        imgPlaylistSummary.Source = new BitmapImage(albumArtItem.AlbumArtUrl);
                        // Album art is stretched to fill the summary image, while the fallback
                        // icon below keeps its natural size with Stretch.None.
                        imgPlaylistSummary.Stretch = Stretch.Fill;
                        imgPlaylistSummary.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(imgPlaylistSummary_ImageFailed);
                    }
                    else
                    {
                        imgPlaylistSummary.Source = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/playlist36.png", UriKind.Relative));
                        imgPlaylistSummary.Stretch = Stretch.None;
                    }
                }
                // These two calls run for both current and stale results, so the grid selection is
                // re-synced and the loading overlay is cleared either way.
                SetSelectedElementInGrid();
                LoadingCenterGrid(false);
            }
        }
        /// <summary>
        /// Merges the dynamic tree from the server into the local tree. For the dynamic playlist
        /// root, it gives localized names and help texts to the children with PlaylistID 3, 4 and
        /// 5. It then replaces every non-Playlist child of _playlistTreeItem with the server's
        /// children. For the sharelist root, it localizes the child with PlaylistID 16 and swaps in
        /// the whole child collection. Any exception is logged.
        /// </summary>
        void _DynamicPlaylistService_GetDynamicTreeCompleted(object sender, GetDynamicTreeCompletedEventArgs e)
        {
            try
            {
                foreach (var item in e.Treeitems)
                {
                    if (item.NodeType == TreeItem.Type.DynamicPlaylistDefaultNode)
                    {
                        TreeItem node = null;
                        //recentlyplayed
                        node = item.Items.Where(m => m.PlaylistID == 3).FirstOrDefault();
                        if (node != null)
                        {
                            node.NodeName = LanguageResources.ApplicationStrings.RecentlyPlayedText;
                            node.Title = LanguageResources.ApplicationStrings.RecentlyPlayedText;
                            node.HelpText = LanguageResources.ApplicationStrings.RecentlyPlayedHelpText;
                            node.PlaylistSummary = LanguageResources.ApplicationStrings.RecentlyPlayedHelpText;
                        }
                        //recentlydownloaded
                        node = item.Items.Where(m => m.PlaylistID == 4).FirstOrDefault();
                        if (node != null)
                        {
                            node.NodeName = LanguageResources.ApplicationStrings.RecentlyDownloadedText;
                            node.Title = LanguageResources.ApplicationStrings.RecentlyDownloadedText;
                            node.HelpText = LanguageResources.ApplicationStrings.RecentlyDownloadedHelpText;
                            node.PlaylistSummary = LanguageResources.ApplicationStrings.RecentlyDownloadedHelpText;
                        }
                        //topplayed
                        node = item.Items.Where(m => m.PlaylistID == 5).FirstOrDefault();
                        if (node != null)
                        {
                            node.NodeName = LanguageResources.ApplicationStrings.TopPlayedText;
                            node.Title = LanguageResources.ApplicationStrings.TopPlayedText;
                            node.HelpText = LanguageResources.ApplicationStrings.TopPlayedHelpText;
                            node.PlaylistSummary = LanguageResources.ApplicationStrings.TopPlayedHelpText;
                        }
                        int itemIndex = 0;
                        // The server's nodes are replaced and put first in server order, so repeated
                        // tree loads do not duplicate nodes; the local playlists stay after them.
                        foreach (var oldItem in _playlistTreeItem.Items.Where(child => child.NodeType != TreeItem.Type.Playlist).ToList())
                        {
                            _playlistTreeItem.Items.Remove(oldItem);
                        }
                        foreach (var treeItem in item.Items)
                        {
                            // itemIndex grows by one for each insert, so server children A, B and
                            // C land at indexes 0, 1 and 2 in that order, ahead of the remaining
                            // Playlist children.
                            _playlistTreeItem.Items.Insert(itemIndex, treeItem);
                            itemIndex = itemIndex + 1;
                        }
                    }
                    else if (item.NodeType == TreeItem.Type.SharelistDefaultNode)
                    {
                        TreeItem node = null;
                        node = item.Items.Where(m => m.PlaylistID == 16).FirstOrDefault();
                        node.NodeName = LanguageResources.ApplicationStrings.SusbcribedSharelistsText;
                        node.Title = LanguageResources.ApplicationStrings.SusbcribedSharelistsText;
                        node.HelpText = LanguageResources.ApplicationStrings.SusbcribedSharelistsText;
                        node.PlaylistSummary = LanguageResources.ApplicationStrings.SusbcribedSharelistsText;
                        // The sharelist branch is replaced as a whole collection rather than
                        // merged, so sharelists earlier inserted into _sharelistTreeItem.Items by
                        // the add-sharelist handler are replaced along with the rest.
                        _sharelistTreeItem.Items = item.Items;

                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "_DynamicPlaylistService_GetDynamicTreeCompleted", LogInfo.LogType.Error, ""));
            }
        }

        /// <summary>
        /// Raised by the playlist service when it renews a playlist. It queues a notification
        /// carrying the corrupted-library text and an OK button through AddNewNotification.
        /// </summary>
        private void _playlistService_RenewingPlaylist(object sender, EventArgs e)
        {
            Notification notifyBar = new Notification(LanguageResources.ApplicationStrings.MediaLibraryCorruptedText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
            AddNewNotification(notifyBar);
        }

        /// <summary>
        /// Shows server search suggestions in whichever search box asked for them, but only while
        /// the search option is set to the localized site text. Results that arrive while another
        /// option is selected are dropped without changing the cache or the boxes.
        /// </summary>
        void _suggestionsService_GetSuggestionsFromServerCompleted(object sender, GetSuggestionsFromServerCompletedEventArgs e)
        {
            if ((string)searchOption.SelectedValue == LanguageResources.ApplicationStrings.SiteText)
            {
                if (e.Error != null)
                {
                    DoLog(new LogInfo(e.Error, "_suggestionsService_GetSuggestionsFromServerCompleted", LogInfo.LogType.Error, ""));
                    return;
                }
                // The received suggestion count is logged at debug level before any UI work, so
                // empty results are logged too.
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "Suggestions returned. Count: {0}", e.Suggestions.Count()), "_suggestionsService_GetSuggestionsFromServerCompleted", LogInfo.LogType.Debug, ""));
                if (e.Suggestions.Count > 0)
                {
                    // Non-empty results are applied through Dispatcher.BeginInvoke.
                    // _isFromSearchHome is read when the queued action runs, not when the result
                    // arrives.
                    Dispatcher.BeginInvoke(() =>
                    {
                        // Cache suggestions.
                        _suggestions = e.Suggestions.ToList();

                        if (_isFromSearchHome)
                        {
                            ctrlSearchHomeBox.ItemsSource = e.Suggestions;
                            ctrlSearchHomeBox.PopulateComplete();
                            //to avoid system exception with this property is always true
                            ctrlSearchHomeBox.IsDropDownOpen = true;
                        }
                        else
                        {
                            // Populate metadata suggestions.
                            ctrlSearchBox.ItemsSource = e.Suggestions;
                            // PopulateComplete tells the AutoCompleteBox that the asynchronous
                            // population started by its Populating event is finished, so it can
                            // show the new items.
                            ctrlSearchBox.PopulateComplete();
                            //to avoid system exception with this property is always true
                            ctrlSearchBox.IsDropDownOpen = true;
                        }
                    });
                }
                else
                {
                    // On an empty result the cache is cleared and the target box's items are
                    // removed and its dropdown closed. Unlike the non-empty path, this runs
                    // directly rather than through the dispatcher.
                    _suggestions.Clear();
                    if (_isFromSearchHome)
                    {
                        ctrlSearchHomeBox.ItemsSource = null;
                        ctrlSearchHomeBox.IsDropDownOpen = false;
                    }
                    else
                    {
                        ctrlSearchBox.ItemsSource = null;
                        ctrlSearchBox.IsDropDownOpen = false;
                    }
                }
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Handles a click on the song shown in the player. When the playing playlist isn't the
        /// selected tree item, the tree is moved to the playing playlist. Otherwise, when the
        /// current item's Title equals the clicked value, the grid scrolls to that item. A null
        /// ActivePlaylist falls through to the title check.
        /// </summary>
        private void ctrlPlayer_SongClick(object sender, Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<string> e)
        {
            try
            {
                if (ActivePlaylist != null && ActivePlaylist != _selectedTreeItem)
                {
                    ctrlTreeView.SelectItem(ActivePlaylist);
                }
                else if (ctrlPlayer.Player.CurrentPlaylistItem != null && ctrlPlayer.Player.CurrentPlaylistItem.Title == e.Value)
                {
                    ctrlDataGridPlaylist.ScrollSelectedItemintoView(ctrlPlayer.Player.CurrentPlaylistItem);
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ctrlPlayer_SongClick", LogInfo.LogType.Error, ""));
            }
        }

        private void bottomLeftCorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each of the eight edge and corner handlers starts a drag-resize of the main window
            // from its own edge, using the WindowResizeEdge value named after it.
            App.Current.MainWindow.DragResize(WindowResizeEdge.BottomLeft);
        }

        private void topLeftCorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.TopLeft);
        }

        private void topRightCorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.TopRight);
        }

        private void bottomRightCorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.BottomRight);
        }

        private void rectResizeBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.Bottom);
        }

        private void rectResizeTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.Top);
        }
        private void rectResizeLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.Left);
        }

        private void rectResizeRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Current.MainWindow.DragResize(WindowResizeEdge.Right);
        }

        /// <summary>
        /// Fires on every size change while the user drags. When the window is smaller than the
        /// minimum in either dimension, it bumps iSizeChangeCounter and starts a separate 500 ms
        /// timer. Only the timer started by the last change gets to correct the size.
        /// </summary>
        private void MainPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {

                if (App.Current.MainWindow.Width < InitializationParameters.MinMainWindowSize.Width || App.Current.MainWindow.Height < InitializationParameters.MinMainWindowSize.Height)
                {
                    // Three quick undersized changes leave the counter at 3 with three timers
                    // pending. Their ticks bring it to 2, then 1, then 0, and only the tick that
                    // reaches 0 enforces the minimum, about 500 ms after the last change.
                    iSizeChangeCounter++;
                    DispatcherTimer ResizeDispatcherTimer = new DispatcherTimer();
                    ResizeDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    ResizeDispatcherTimer.Tick += new EventHandler(ResizeDispatcherTimer_Tick);
                    ResizeDispatcherTimer.Start();
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "MainPage_SizeChanged", LogInfo.LogType.Error, ""));
            }
        }
        /// <summary>
        /// Method to handle the resize timer tick, enforcing the minimum window size and stopping the timer
        /// </summary>
        /// <param name="sender">the object which sent the Event</param>
        /// <param name="e">the event arguments</param>
        private void ResizeDispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The else branch resets the counter to 0 whenever it is already 0 or below, so
                // the counter doesn't go negative here.
                if (iSizeChangeCounter > 0)
                {
                    iSizeChangeCounter--;
                    if (iSizeChangeCounter == 0)
                    {
                        // Width and height are checked and corrected separately, so a window that
                        // is too narrow but tall enough only has its width raised to
                        // MinMainWindowSize.Width.
                        if (App.Current.MainWindow.Width < InitializationParameters.MinMainWindowSize.Width)
                        {
                            App.Current.MainWindow.Width = InitializationParameters.MinMainWindowSize.Width;
                        }
                        if (App.Current.MainWindow.Height < InitializationParameters.MinMainWindowSize.Height)
                        {
                            App.Current.MainWindow.Height = InitializationParameters.MinMainWindowSize.Height;
                        }
                    }
                }
                else
                {
                    iSizeChangeCounter = 0;
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "MainPage_MouseLeftButtonUp", LogInfo.LogType.Error, ""));
            }
            finally
            {
                ((DispatcherTimer)sender).Stop();
            }
        }
        #region DataGridControl
        /// <summary>
        /// Saves a grid header setting sent by the playlist grid. e.Value is read as a key at index
        /// 0 and a value at index 1. The old entry for the key is removed before the new one is
        /// written through CommonMethod.AddKeyInIsolatedMemory, so the new value replaces the
        /// stored one. Any failure is logged as a failed save.
        /// </summary>
        private void ctrlDataGridPlaylist_DataGridHeaderSetting(object sender, Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<List<string>> e)
        {
            try
            {
                if (e.Value.Count > 0 && e.Value != null)
                {
                    string strKey = e.Value[0];
                    string strValue = e.Value[1];
                    Settings.Remove(strKey);
                    CommonMethod.AddKeyInIsolatedMemory(Settings, strKey, strValue);
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ctrlDataGridPlaylist_DataGridHeaderSetting", LogInfo.LogType.Error, "Can't save  DataGrid Header Setting."));
            }
        }         
        #endregion
                
        /// <summary>
        /// Method to handle the click on the different categories of the Tree
        /// </summary>
        /// <param name="sender">The Object that send the Event Treeview</param>
        /// <param name="e">The mouse args with the information about the Event</param>
        private void ctrlTreeView_ContainerMouseLeftButtonUpEventHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The sender is the tree's container, and its Header holds the bound TreeItem. The
            // casts assume the handler is only attached to TreeViewItemExtended containers.
            TreeViewItemExtended treeViewItemExtended = (TreeViewItemExtended)sender;
            TreeItem item = (TreeItem)treeViewItemExtended.Header;
            // A mouse-up while something is being dragged in from the web portal ends that drag
            // here. The custom cursor is hidden, and the page script onDrag is told "play" for a
            // portal sharelist, "download" for a portal playlist, or "none" for any other target.
            // The event is then marked handled so no selection logic runs.
            if (isDraggingfromPortal == true)
            {
                isDraggingfromPortal = false;
                _customcursor.HideCursor();
                if (item.NodeType == TreeItem.Type.PortalSharelist)
                {
                    ctrlWebBrowser.InvokeScript("onDrag", new string[] { "play" });
                }
                else if (item.NodeType == TreeItem.Type.PortalPlaylist)
                {
                    ctrlWebBrowser.InvokeScript("onDrag", new string[] { "download" });
                }
                else
                {
                    ctrlWebBrowser.InvokeScript("onDrag", new string[] { "none" });
                }
                e.Handled = true;
            }
            else if (!InitializationParameters.IsCheckAuthentication || (_isAuthenticated))
            {
                if ((item != null && item.NodeType == TreeItem.Type.PlaylistCreateNew))
                {
                    // The create-new node opens playlist creation instead of selecting anything.
                    CreatePlaylist(true);
                }
                else if ((item != null && _selectedTreeItem != null && item == _selectedTreeItem)
                    && (ctrlDataGridPlaylist.PCVSource.Filter != null || item.NodeType == TreeItem.Type.DynamicPlaylist))
                {
                    // Clicking the item that is already selected doesn't change the tree
                    // selection. This path re-runs OnTreeSelectionChanged for it when the grid has
                    // a filter applied or the item is a dynamic playlist.
                    OnTreeSelectionChanged(item);
                }
            }
        }

        /// <summary>
        /// One-shot timer handler: it shows the add-to-library popup and then stops its own timer,
        /// so each started timer shows the popup at most once.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            ShowAddtoLibraryPopup();
            ((DispatcherTimer)sender).Stop();
        }

        /// <summary>
        /// Opens the artist biography whose URL is stored in the hyperlink's Tag. The page is
        /// loaded in the embedded browser and the view switches to the browser tree item. A blank
        /// URL is only logged at debug level, and exceptions are logged.
        /// </summary>
        private void hlbArtistBiographyUrl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {

                if (!string.IsNullOrWhiteSpace(hlbArtistBiographyUrl.Tag.ToString()))
                {
                    LoadPage(hlbArtistBiographyUrl.Tag.ToString());
                    SwitchTo(_browserTreeItem);
                }
                else
                {
                    DoLog(new LogInfo("Biography Url is empty.", "hlbArtistBiographyUrl_Click", LogInfo.LogType.Debug, ""));
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "hlbArtistBiographyUrl_Click", LogInfo.LogType.Error, ""));
            }
        }
    }
}
