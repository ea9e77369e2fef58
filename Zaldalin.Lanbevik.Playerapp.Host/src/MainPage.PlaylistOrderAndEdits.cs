/*
 * Keeps the playlist tree and the playlist grid in step as tracks are reordered, sorted, added and
 * deleted, and routes drag feedback over tree nodes. Grid events mark the selected tree node as
 * reordered, and when the tree selection changes, the old node's sort and drag order are saved
 * before the new node is shown. Completion handlers from the playlist service then patch the grid
 * view, the player's playlist, the per-type backing lists (_activeRadio, _activeStreaming,
 * PlaylistItems), the node icons and the item counts in node titles. Mouse enter and leave on tree
 * containers set and clear _draggedOverTreeItem, which is the current drop target for a drag.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.Baseplayer.Host.Controls;
using Zaldalin.Solsavan.DataGridPlayList;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Windows.Browser;
using System.Net.NetworkInformation;
using Zaldalin.Solsavan.LinkTextBlock;

using Zaldalin.Solsavan.media.LicenseAcquirer;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Microsoft.SilverlightMediaFramework.Core;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.CustomTreeView.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.Resource;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.media.BasePlayer;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;
using System.Windows.Input;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Generic;

using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// Implements the control of the main window
    /// </summary>
    public partial class MainPage : UserControl, ILogReporter
    {
        #region LanbeVik Part

        /// <summary>
        /// Only marks the selected node as ReorderedNotSaved; the new order is written out later by
        /// SaveOrdering, when the tree selection moves away from this node.
        /// </summary>
        void ctrlDataGridPlaylist_ItemsReordered(object sender, EventArgs e)
        {
            ((TreeItem)ctrlTreeView.SelectedItem).TreeItemReorderState = TreeItem.ReorderState.ReorderedNotSaved;
        }

        /// <summary>
        /// Saves SortDescriptions from DataGrid to TreeViewItem
        /// </summary>
        /// <param name="treeItem">TreeViewItem</param>
        private void SaveSortDescriptions(TreeItem treeItem)
        {
            try
            {
                // Only the first sort description is kept, so any secondary sort columns on the
                // grid are dropped. Clearing the reorder state here means a later SaveOrdering
                // call does nothing, so an explicit sort takes precedence over an unsaved drag
                // order.
                if (ctrlDataGridPlaylist.PCVSource.SortDescriptions.Count > 0)
                {
                    treeItem.SortDescriptionDataGrid = ctrlDataGridPlaylist.PCVSource.SortDescriptions.FirstOrDefault();
                    treeItem.TreeItemReorderState = TreeItem.ReorderState.None;
                }
                else
                {
                    // When the grid has no sort, a stored sort is reset to a default
                    // SortDescription, whose PropertyName is null; a node that had no sort stored
                    // is left as it is.
                    if (treeItem.SortDescriptionDataGrid.PropertyName != null)
                    {
                        treeItem.SortDescriptionDataGrid = new SortDescription();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here is logged and not rethrown, so the selection change that
                // called this still goes on to SaveOrdering.
                DoLog(new LogInfo(ex, "SaveSortDescriptions", LogInfo.LogType.Error, "While setting sort descriptions"));
            }
        }

        /// <summary>
        /// Saves ordering to TreeVIewItem
        /// </summary>
        /// <param name="treeItem">TreeVIewItem</param>
        private void SaveOrdering(TreeItem treeItem)
        {
            // Acts only once the grid has raised ItemsReordered for this node. The order is taken
            // from the view's source collection, and the node type decides where it goes.
            if (treeItem != null)
            {
                if (treeItem.TreeItemReorderState == TreeItem.ReorderState.ReorderedNotSaved)
                {
                    // Summary nodes (Recent, Frequent, TopRate) hold their order only on the tree
                    // node itself, as a fresh collection copied from the grid.
                    if (treeItem.NodeType == TreeItem.Type.Recent || treeItem.NodeType == TreeItem.Type.Frequent || treeItem.NodeType == TreeItem.Type.TopRate)
                    {
                        treeItem.PlaylistItems = new ObservableCollection<PlaylistItem>(ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>());
                    }
                    else if (treeItem.NodeType == TreeItem.Type.MediaLibrary)
                    {
                        // Media library and named playlists are handed to the playlist service; a
                        // playlist is identified by its NodeName.
                        _playlistService.ReorderMediaLibrary(new ObservableCollection<PlaylistItem>(ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>()));
                    }
                    else if (treeItem.NodeType == TreeItem.Type.Playlist)
                    {
                        _playlistService.ReorderPlaylist(treeItem.NodeName, new ObservableCollection<PlaylistItem>(ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>()));
                    }
                    else if(treeItem.NodeType == TreeItem.Type.StoryBox || treeItem.NodeType == TreeItem.Type.GimmeSatellite|| treeItem.NodeType == TreeItem.Type.LanbevikRadio)
                    {
                        // Radio node types and Streaming have no stored list of their own, so the
                        // order replaces the session lists that the delete handler also edits.
                        _activeRadio = ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().ToList();
                    }
                    else if (treeItem.NodeType == TreeItem.Type.Streaming)
                    {
                        _activeStreaming = ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().ToList();
                    }

                    // Set for every node that reached this point, including types with no branch
                    // above, so the same order is not saved twice until the grid is reordered
                    // again.
                    treeItem.TreeItemReorderState = TreeItem.ReorderState.Reordered;
                }
            }
        }

        /// <summary>
        /// Event Handler for fetching treeitem result from server
        /// </summary>
        /// <param name="sender">Object</</param>
        /// <param name="e">LoadPlaylistsCompletedEventArgs</param>
        void _playlistService_PlaylistsLoadingCompleted(object sender, LoadPlaylistsCompletedEventArgs e)
        {
            // On error the tree is left untouched and the user sees a generic loading message.
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_playlistService_PlaylistsLoadingCompleted", LogInfo.LogType.Error, ""));
				ShowError(LanguageResources.ApplicationStrings.LoadingPlaylistErrorText, false);
            }
            else
            {
                // Walks the children backwards so that removing one does not shift the index of
                // any child still to be visited. Only Playlist nodes are removed; fixed nodes
                // under the same parent stay in place.
                int count = _playlistTreeItem.Items.Count;
                TreeItem treeItem;
                for (; count > 0; count--)
                {
                    treeItem = _playlistTreeItem.Items[count - 1];
                    if (treeItem.NodeType == TreeItem.Type.Playlist)
                    {
                        _playlistTreeItem.Items.Remove(treeItem);
                    }
                }

                // The server's nodes are appended after the kept fixed nodes, in the order the
                // server returned them.
                foreach (TreeItem item in e.TreeItems)
                {
                    _playlistTreeItem.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Redirect portal to user login
        /// </summary>
        private void RedirectToLogin()
        {
            try
            {
                LoadPage("http://portal.example/logoutUserAction.do?ver=VS.2013.08.07.002&action=logout");
                // Opens the logout page first, then switches the view to the browser node so that
                // page is shown.
                SwitchTo(_browserTreeItem);
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "RedirectToLogin", LogInfo.LogType.Error, ""));
            }
        }

        /// <summary>
        /// Saves the ordering or sort descriptions of an active playlist when switching to another on the TreeView
        /// </summary>
        /// <param name="sender">TreeViewExtended</param>
        /// <param name="e">RoutedPropertyChangedEventArgs<object></param>
        private void ctrlTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Both saves take the old node and must run before the new node is shown, because
            // showing it replaces the grid contents they read. SaveSortDescriptions runs first, so
            // that a sort clears the reorder state before SaveOrdering checks it.
            if (e.NewValue != null && _isAuthenticated)
            {
                SaveSortDescriptions((TreeItem)e.OldValue); // For items which user changed sort descriptions
                SaveOrdering((TreeItem)e.OldValue);         // For items the user drags and drops
                _oldSelectedTreeItem = (TreeItem)e.OldValue;

                // The substitutions dictionary is refilled on each authenticated selection change,
                // before the new node is shown.
                FillInSubstitutionsDictionary();

                TreeItem treeItem = (TreeItem)e.NewValue;
                // The Perferences node is selectable, but it does not load anything into the view
                // here.
                if (treeItem.NodeType != TreeItem.Type.Perferences)
                {
                    OnTreeSelectionChanged(treeItem);
                }
            }
            else if (e.NewValue != null && ((TreeItem)e.NewValue).NodeType == TreeItem.Type.UserType)
            {
                // Before authentication only a UserType node is deselected; other selections are
                // ignored.
                this.ctrlTreeView.ClearSelection();
            }
        }

        private void _playlistService_DeletePlaylistItemsCompleted(object sender, DeletePlaylistItemsCompleted e)
        {
            try
            {
                // A failed delete only hides the busy indicator; the return also skips the
                // SongRedirect check at the end of the method.
                if (e.Error != null)
                {
                    HidectrlBusyIndicator();
                    return;
                }
                    // Each deleted item is taken out of the player, the grid and the backing list
                    // of the selected node, and the selected node's count is refreshed.
                    foreach (var deletedItem in e.DeletedItems)
                    {
                        if (ctrlPlayer.Player.CurrentPlaylistItem != null)
                        {
                            // Player handling applies only while something is playing and the
                            // selected node feeds the player: streaming, radio and media library
                            // nodes always, and playlist and summary nodes only when they are the
                            // ActivePlaylist.
                            if (_selectedTreeItem.NodeType == TreeItem.Type.Streaming ||
                                _selectedTreeItem.NodeType == TreeItem.Type.GimmeSatellite ||
                                _selectedTreeItem.NodeType == TreeItem.Type.StoryBox ||
                                _selectedTreeItem.NodeType == TreeItem.Type.MediaLibrary ||
                                (_selectedTreeItem.NodeType == TreeItem.Type.Playlist && _selectedTreeItem == ActivePlaylist) ||
                                (_selectedTreeItem.NodeType == TreeItem.Type.Recent && _selectedTreeItem == ActivePlaylist) ||
                                (_selectedTreeItem.NodeType == TreeItem.Type.Frequent && _selectedTreeItem == ActivePlaylist) ||
                                (_selectedTreeItem.NodeType == TreeItem.Type.TopRate && _selectedTreeItem == ActivePlaylist))
                            {
                                ctrlPlayer.Player.AreControlsLocked = false;
                                // An offline track is matched by local file path and an online one
                                // by MediaSource. If the current track is being deleted, any
                                // unsaved reorder is saved first and the player moves to the next
                                // item before the track is removed from its playlist.
                                if (ctrlPlayer.Player.CurrentPlaylistItem.IsOffline && ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath == deletedItem.LocalFilePath)
                                {
                                    if (_selectedTreeItem == ActivePlaylist && _selectedTreeItem.TreeItemReorderState == TreeItem.ReorderState.ReorderedNotSaved)
                                    {
                                        SaveOrdering(_selectedTreeItem);
                                        _selectedTreeItem.TreeItemReorderState = TreeItem.ReorderState.None;
                                    }

                                    ctrlPlayer.Player.GoToNextPlaylistItem();
                                }
                                else if (!ctrlPlayer.Player.CurrentPlaylistItem.IsOffline && ctrlPlayer.Player.CurrentPlaylistItem.MediaSource == deletedItem.MediaSource && ActivePlaylist != null && _selectedTreeItem == ActivePlaylist)
                                {
                                    if (_selectedTreeItem == ActivePlaylist && _selectedTreeItem.TreeItemReorderState == TreeItem.ReorderState.ReorderedNotSaved)
                                    {
                                        SaveOrdering(_selectedTreeItem);
                                        _selectedTreeItem.TreeItemReorderState = TreeItem.ReorderState.None;
                                    }
                                    ctrlPlayer.Player.GoToNextPlaylistItem();
                                }

                                // Removal from the player's playlist needs the selected node to be
                                // the ActivePlaylist, so deleting from a node that is not playing
                                // leaves the player's queue unchanged.
                                PlaylistItem item = FindItemInCollection(deletedItem, ctrlPlayer.Player.Playlist);

                                if (item != null && ActivePlaylist != null && _selectedTreeItem == ActivePlaylist)
                                    ctrlPlayer.Player.Playlist.Remove(item);
                            }
                        }
                        else
                        {
                            // When nothing is playing, a matching item is removed from the
                            // player's playlist whatever node is selected.
                            PlaylistItem item = FindItemInCollection(deletedItem, ctrlPlayer.Player.Playlist);

                            if (item != null)
                                ctrlPlayer.Player.Playlist.Remove(item);
                        }

                        // The grid's view is edited directly, so the grid updates without being
                        // reloaded.
                        if (ctrlDataGridPlaylist.PCVSource.Contains(deletedItem))
                            ctrlDataGridPlaylist.PCVSource.Remove(deletedItem);


                        if (_selectedTreeItem != null)
                        {
                            if (_selectedTreeItem.NodeType == TreeItem.Type.Streaming)
                            {
                                _activeStreaming.Remove(deletedItem);
                                // An empty streaming list turns the Streaming node's icon back to
                                // its normal state.
                                if (_activeStreaming.Count == 0)
                                {
                                    _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconNormal"];
                                }
                            }
                            else if (_selectedTreeItem.NodeType == TreeItem.Type.LanbevikRadio ||
                                     _selectedTreeItem.NodeType == TreeItem.Type.StoryBox ||
                                     _selectedTreeItem.NodeType == TreeItem.Type.GimmeSatellite)
                            {
                                _activeRadio.Remove(deletedItem);
                                // When the radio list becomes empty, the active playlist is
                                // cleared if it is this same node, matched by name and type. Every
                                // radio bookmark or station icon that still shows as active is
                                // then turned back to normal.
                                if (_activeRadio.Count == 0)
                                {
                                    if (ActivePlaylist != null && ActivePlaylist.NodeName == _selectedTreeItem.NodeName && ActivePlaylist.NodeType == _selectedTreeItem.NodeType)
                                    {
                                        ActivePlaylist = null;
                                    }

                                    if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
                                    {
                                        foreach (TreeItem item in _radioTreeItem.Items)
                                        {
                                            // Icons are compared by reference to the shared
                                            // resource templates, so only nodes given exactly
                                            // these active templates are reset.
                                            if (item.NodeType == TreeItem.Type.GimmeSatellite && item.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"])
                                                item.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                                            else if (item.NodeType == TreeItem.Type.StoryBox && item.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"])
                                                item.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                                        }
                                    }
                                }
                            }
                            else if (_selectedTreeItem.NodeType == TreeItem.Type.Recent ||
                                     _selectedTreeItem.NodeType == TreeItem.Type.Frequent ||
                                     _selectedTreeItem.NodeType == TreeItem.Type.TopRate)
                            {
                                if (_selectedTreeItem.PlaylistItems.Contains(deletedItem))
                                {
                                    _selectedTreeItem.PlaylistItems.Remove(deletedItem);
                                }
                            }
                            else if (_selectedTreeItem.NodeType == TreeItem.Type.MediaLibrary)
                            {
                                // For the media library the playlists are reloaded from the system
                                // path once for every deleted item, not once per batch.
                                _playlistService.LoadPlaylistsAsync(InitializationParameters.SystemPlaylistPath);
                            }

                            // Summary nodes show their totals in the summary header; all other
                            // nodes get the remaining grid source count in their title, for
                            // example 12 tracks minus 1 deleted gives 11.
                            if ((_selectedTreeItem.NodeType != TreeItem.Type.Recent &&
                                 _selectedTreeItem.NodeType != TreeItem.Type.Frequent &&
                                 _selectedTreeItem.NodeType != TreeItem.Type.TopRate))
                                AddCountToTitle(_selectedTreeItem,
                                                    ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().Count());
                            else
                            {
                                SetSummaryHeaderInfo(_selectedTreeItem);
                            }
                        }
                    }

                // After the loop the media library's track ids are sent again, and the streaming
                // save panel is shown only while streaming items remain.
                if (_selectedTreeItem.NodeType == TreeItem.Type.MediaLibrary)
                {
                    SendMediaLibraryTrackIds();
                }
                else if (_selectedTreeItem.NodeType == TreeItem.Type.Streaming)
                {
                    if (_activeStreaming.Count > 0)
                    {
                        grdSaveStreaming.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grdSaveStreaming.Visibility = Visibility.Collapsed;
                    }
                }

                // Albums are recomputed from the full source collection of the grid, not only from
                // the rows the filter shows.
                SetAlbumsinListItems(ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().ToList());

                HidectrlBusyIndicator();

            }
            catch (Exception ex)
            {
                // On an unexpected failure the indicator is hidden first, so the UI is not left
                // blocked behind the error message.
                HidectrlBusyIndicator();
                DoLog(new LogInfo(ex, "_playlistService_DeletePlaylistItemsCompleted", LogInfo.LogType.Error, ""));
                ShowError(LanguageResources.ApplicationStrings.CantdeletetrackText, false);
            }

            // Runs after both a successful delete and a caught exception; if the player has
            // nothing current, the song redirect link is cleared.
            if (ctrlPlayer.Player.CurrentPlaylistItem == null)
            {
                SongRedirect.Source = null;
            }
        }

        /// <summary>
        /// Event Handler for adding playlist items 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">AddPlaylistItemsCompletedEventArgs</param>
        private void _playlistService_AddPlaylistItemsCompleted(object sender, AddPlaylistItemsCompletedEventArgs e)
        {

            // The error text names the playlist when the service reports one; otherwise the user
            // is told to restart or reinstall.
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_playlistService_AddPlaylistItemsCompleted", LogInfo.LogType.Error, ""));
                if (!string.IsNullOrEmpty(e.PlaylistName))
                {
                    ShowError(string.Format(CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.AddingPlaylistItemErrorText, (e.PlaylistName)), false);
                }
                else
                {
                    ShowError(LanguageResources.ApplicationStrings.RestartReinstallMessageText, false);
                }
            }
            else
            {
                TreeItem treeItem;
                PagedCollectionView pagCollView;
                List<PlaylistItem> PlaylistItemsList;
                
                //check if the added item was added in the media library
                if (e.PlaylistName == "Media Library")
                {
                    // The media library is recognized by the literal name "Media Library". Its
                    // title count comes from the service's total after the add, not from the grid.
                    AddCountToTitle(_mediaLibraryTreeItem, e.TotalItemsAfterAdd);
                    SendMediaLibraryTrackIds();
                }
                else
                {
                    // With no tree node of this name (removed meanwhile) there is no count to update.
                    TreeViewItem container = ctrlTreeView.FindContainer(tv => ((TreeItem)tv.Header).NodeName == e.PlaylistName);
                    // No container is found if the node was removed in the meantime, and then no
                    // count is updated.
                    if (container != null)
                    {
                        treeItem = container.Header as TreeItem;
                        AddCountToTitle(treeItem, e.TotalItemsAfterAdd);
                    }
                }

                // The grid is rebuilt only when the media library is what is on screen. A new view
                // is built from the old source plus the added items, and the old view's first sort
                // description and its filter are carried over. For example, 10 tracks plus 3 added
                // gives a 13-item view in the same sort order.
                if (e.PlaylistName == "Media Library" && _selectedTreeItem == _mediaLibraryTreeItem)
                {
                    pagCollView = ctrlDataGridPlaylist.PCVSource;

                    PlaylistItemsList = ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().ToList();
                    PlaylistItemsList.AddRange(e.AddedItems);
                    ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(PlaylistItemsList);
					SetAlbumsinListItems(PlaylistItemsList);

                    if (pagCollView.SortDescriptions != null && pagCollView.SortDescriptions.Count > 0)
                        ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(pagCollView.SortDescriptions[0]);
                    if (pagCollView.Filter != null)
                        ctrlDataGridPlaylist.PCVSource.Filter = pagCollView.Filter;

                    SetSummaryHeaderInfo(_mediaLibraryTreeItem);
                    // The check uses the filtered count of the new view, so if the filter hides
                    // all 13 items the empty-list text is shown instead of the grid.
                    if (ctrlDataGridPlaylist.PCVSource.Count > 0)
                    {
                        ctrlDataGridPlaylist.Visibility = Visibility.Visible;
                        txtNoSharelistTracks.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ctrlDataGridPlaylist.Visibility = Visibility.Collapsed;
                        txtNoSharelistTracks.Visibility = Visibility.Visible;
                    }
                }
                else if (_selectedTreeItem == null
                    || (_selectedTreeItem.NodeType != TreeItem.Type.MediaLibrary
                        || _selectedTreeItem.NodeType != TreeItem.Type.Playlist)
                    && _selectedTreeItem.NodeName != e.PlaylistName)
                {
                    return;
                }
                else
                {
                    // Same rebuild as for the media library, applied to the playlist on screen,
                    // with its summary header refreshed.
                    pagCollView = ctrlDataGridPlaylist.PCVSource;

                    PlaylistItemsList = ctrlDataGridPlaylist.PCVSource.SourceCollection.Cast<PlaylistItem>().ToList();
                    PlaylistItemsList.AddRange(e.AddedItems);
                    ctrlDataGridPlaylist.PCVSource = new PagedCollectionView(PlaylistItemsList);
					SetAlbumsinListItems(PlaylistItemsList);

                    if (pagCollView.SortDescriptions != null && pagCollView.SortDescriptions.Count > 0)
                        ctrlDataGridPlaylist.PCVSource.SortDescriptions.Add(pagCollView.SortDescriptions[0]);
                    if (pagCollView.Filter != null)
                        ctrlDataGridPlaylist.PCVSource.Filter = pagCollView.Filter;

                    SetSummaryHeaderInfo(_selectedTreeItem);
                    if (ctrlDataGridPlaylist.PCVSource.Count > 0)
                    {
                        ctrlDataGridPlaylist.Visibility = Visibility.Visible;
                        txtNoSharelistTracks.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ctrlDataGridPlaylist.Visibility = Visibility.Collapsed;
                        txtNoSharelistTracks.Visibility = Visibility.Visible;
                    }
                }

            }
        }

        void ctrlTreeView_ContainerMouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            // Leaving any container ends the drop target, so the next container entered can become
            // one.
            _customcursor.HideCursorImage();
            _draggedOverTreeItem = null;
        }

        void ctrlTreeView_ContainerMouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            TreeViewItemExtended currentElement = (TreeViewItemExtended)sender;
            TreeItem currentItem = (TreeItem)currentElement.Header;

            // While dragging from the portal, the media library and streaming nodes only show the
            // custom cursor, and they return without becoming the drop target.
            if (isDraggingfromPortal && (currentItem.NodeType == TreeItem.Type.MediaLibrary
                || currentItem.NodeType == TreeItem.Type.Streaming))
            {
                _customcursor.ShowCursorImage();
                return;
            }

            // The first container entered stays the drop target until a mouse leave clears it, so
            // nested containers entered meanwhile do not replace it.
            if (_draggedOverTreeItem != null)
                return;

            // Only playlist, media library and StoryBox nodes can be drop targets; entering any
            // other node clears the target.
            if (currentItem.NodeType == TreeItem.Type.Playlist || currentItem.NodeType == TreeItem.Type.MediaLibrary ||currentItem.NodeType == TreeItem.Type.StoryBox )
                _draggedOverTreeItem = currentItem;
            else
                _draggedOverTreeItem = null;

        }

        #endregion LanbeVik Part
    }
}
