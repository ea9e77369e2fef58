/*
 * Handles the main page's top-menu commands, the popup lifecycle and a few control events. Menu
 * handlers build a popup view, wire its callbacks and show it through the one ctrlPopupWindow
 * host. The host's opened and closed events hide and restore the embedded browsers, and the closed
 * event runs follow-up work chosen by the type of content that closed. Playlist rename and delete
 * are split in two steps: the menu handler checks the selected tree node and starts the service
 * call, and the matching completion handler updates settings, the tree and the grid, so
 * _selectedTreeItem must still be that playlist when the completion arrives. The download-count
 * handler keeps silent downloads paused while any manual download is running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.PopupWindow.Views;
using Microsoft.SilverlightMediaFramework.Core;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Zaldalin.Solsavan.DownloadManager;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions;
using System.Linq;
using Zaldalin.Solsavan.Logger;
using System.Windows.Threading;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using Zaldalin.Solsavan.Baseplayer.Host;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        /// <summary>
        /// Confirms the pending stream song held in _streamSong. It starts that song only if the
        /// grid has no recorded error for it. In every case it then makes the streaming tree node
        /// the active playlist with its active icon, turns radio icons back to normal, clears the
        /// pending song and closes the prompt.
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DoLog(new LogInfo("To play the song", _streamSong.Title, LogInfo.LogType.Info));

            //Circulating through those playlist item with no errors is required
            //to avoid to have a null reference that will crash the app
            IEnumerable<PlaylistItem> errorFilteredPlaylist = _activeStreaming.Where(item => ErrorFilter(item));
            // Entries that fail ErrorFilter are skipped. If the pending song does not pass, the
            // player is left alone, but the streaming node still becomes active below.
            if (errorFilteredPlaylist.Contains(_streamSong))
            {
                //Handle which song to play first
                if (ctrlPlayer.Player.CurrentPlaylistItem != null)
                {
                    // Runs only when an item is loaded: the current track's file is released and
                    // playback stopped before the player moves to the new item.
                    ctrlPlayer.Player.ReleaseTrackFile();
                    ctrlPlayer.Player.StopTrack();
                }
                // The song is looked up again in _activeStreaming by Equals, so the player is
                // handed the playlist's own instance. The change is reported as a double click.
                ctrlPlayer.Player.GoToPlaylistItem((from p in _activeStreaming where p.Equals(_streamSong) select p).FirstOrDefault(), null, PlaylistItemChangeReasonType.DoubleClicked);
                ctrlDataGridPlaylist.SetPlayingItem(_streamSong);
            }

            // Making the streaming node active drops the search text and sort left from the
            // previous playlist. A new SortDescription is the empty default with no property name.
            ctrlDataGridPlaylist.PlayingFromTreeSelectionName = TreeNodes.LanbeVikStreaming;
            ActivePlaylist = _streamingTreeItem;
            activeSearchText = string.Empty;
            playlistSortDescription = new SortDescription();
            _streamingTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["StreamingIconActive"];
            // Radio nodes that still show an active icon are set back to normal, so only the
            // streaming node looks active. Bookmark sites and the current radio item each have
            // their own pair of icons, and each icon is compared by reference to the resource
            // template.
            if (_radioTreeItem.Items != null && _radioTreeItem.Items.Count > 0)
            {
                foreach (var item in _radioTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.Site && item.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioBookmarkIconActive"])
                        item.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioBookmarkIcon"];
                    else if (item.NodeType == TreeItem.Type.RadioCurrentPlayingItem && item.XamlIcon == (DataTemplate)_iconsTree.Resources["RadioIconActive"])
                        item.XamlIcon = (DataTemplate)_iconsTree.Resources["RadioIconNormal"];
                }
            }
            // Cleared only after its last use above.
            _streamSong = null;

            // Starts the exit storyboard and stops _notificationTimer, the same closing steps that
            // btnNo_Click takes.
            myStoryboardExit.Begin();
            _notificationTimer.Stop();
        }

        /// <summary>
        /// Declines the pending stream song by closing the prompt only. _streamSong is not cleared
        /// here.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            myStoryboardExit.Begin();
            _notificationTimer.Stop();
        }

        /// <summary>
        /// True when the grid holds no recorded error for the item, so it can be played.
        /// </summary>
        private bool ErrorFilter(PlaylistItem item)
        {
            // Uses a dictionary key lookup, so an item counts as failed only if it matches a key
            // the grid stored, under that dictionary's equality.
            return !ctrlDataGridPlaylist.ErrorsPlaylistItems.ContainsKey(item);
        }

        #region Ctrl Event Handlers

        /// <summary>
        /// Manual downloads take priority: any manual download pauses silent ones, and a count of
        /// zero resumes them. The handler then updates the downloads tree node's title and icon.
        /// When the downloads node is selected, it also updates the remove buttons and the count
        /// fields.
        /// </summary>
        private void ctrlDownloader_ActiveDownloadCountChanged(object sender, ActiveDownloadCountChangedEventArgs e)
        {
            if (e.ManualDownloadCount > 0) 
            {
                PauseSilentDownloads();
            }
            else
            {
                // Passes true here, while both options-closing paths pass false.
                ResumeSilentDownloads(true);
            }

            // The status text is cleared only when no silent downloads remain. Otherwise it keeps
            // its last value.
            if (e.SilentDownloadCount == 0)
            {
                txtDownloadStatus.Text = string.Empty;
            }

            if (ctrlDownloader.Files.Count > 0)
            {
                // Example: with 3 files in the downloader, the title becomes the downloads label
                // followed by " (3) ". Invariant formatting keeps the digits independent of the
                // user's culture.
                _downloadsTreeItem.Title = TreeNodes.LanbeVikDownloads + string.Format(CultureInfo.InvariantCulture, " ({0}) ", ctrlDownloader.Files.Count.ToString(CultureInfo.InvariantCulture));
                _downloadsTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadActiveIcon"];
            }
            else
            {
                _downloadsTreeItem.Title = TreeNodes.LanbeVikDownloads;
                _downloadsTreeItem.XamlIcon = (DataTemplate)_iconsTree.Resources["DownloadIcon"];
            }

            // The remove panel and the track and album counts are changed only while the downloads
            // container is the selected node.
            if (_selectedTreeItem != null && _selectedTreeItem.NodeType == TreeItem.Type.DownloadContainer)
            {
                if (ctrlDownloader.Files.Count > 0)
                {
                    grdDownloadRemoveOptions.Visibility = Visibility.Visible;
                    // Remove-all is shown only while manual downloads exist, and
                    // remove-all-streaming only while silent downloads exist. The whole panel
                    // collapses when the file list is empty.
                    if (e.ManualDownloadCount > 0)
                    {
                        btnDownloadRemoveAll.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnDownloadRemoveAll.Visibility = Visibility.Collapsed;
                    }

                    if (e.SilentDownloadCount > 0)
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
                // The track count shows the number of downloader files, and the album count is
                // left blank for this node.
                txtTracksCount.Text = ctrlDownloader.Files.Count.ToString(CultureInfo.InvariantCulture);
                txtAlbumsCount.Text = string.Empty;
            }
        }

        /// <summary>
        /// Also attached to the report-bug popup's OnScriptNotify, so both browsers send their
        /// script messages here. An AuthenticationException shows its message. Any other exception
        /// is not caught here.
        /// </summary>
        private void ctrlWebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            try
            {
                // The raw script value is parsed together with the current My-Lanbevik visibility
                // and trial response. A false result is handled as a signed-out state.
                Boolean result = _cmdParsingService.Parse(e.Value, isVisibleMyLanbevik,trialPeriodResponse);
                if (!result)
                { 
                    // The current browser source is stored in PreviousPageUrl before the sign-in
                    // page is shown, and the authentication state is then reset with empty values.
                    PreviousPageUrl = ctrlWebBrowser.Source;
                    ShowSigninPage(true);
                    SwitchAuthenticationStates(false, String.Empty, string.Empty);
                }
            }
            catch (AuthenticationException ex)
            {
                ShowError(ex.Message);
            }
        }

        #endregion
        #region Ctrl Event Handlers

        
        /// <summary>
        /// Refuses when no tree node is selected, or when any active download's Source equals the
        /// node name, ignoring case. Otherwise it opens the rename popup. The outcome arrives later
        /// in _playlistService_RenamePlaylistCompleted. Any exception raised while the popup is
        /// built or shown is logged and not rethrown.
        /// </summary>
        private void Playlist_TopMenu_RenamePlaylistClicked(object sender, EventArgs e)
        {
            try
            {
                if (_selectedTreeItem == null)
                {
                    ShowError(ApplicationStrings.RenamePlaylistNoItemSelectedText);
                }
                else if (_activeDownloads.Where(a => string.Equals(a.Source, _selectedTreeItem.NodeName, StringComparison.OrdinalIgnoreCase)).Count() > 0)
                {
                    ShowError(ApplicationStrings.UnabletoRenamePlaylistText);
                }
                else
                {
                    var popupPlaylistRename = new PopupPlaylistRename();
                    popupPlaylistRename.CurrentName = _selectedTreeItem.NodeName;
                    popupPlaylistRename.OnRenameClicked += newName =>
                    {
                        ctrlPopupWindow.Close(PopupWindowResultType.Cancel);

                        // The popup closes before the rename finishes. The old name comes from the
                        // grid's PlaylistName rather than the tree node, and the completion
                        // handler reads the same property as the old settings key.
                        _playlistService.RenamePlaylistAsync(ctrlDataGridPlaylist.PlaylistName, newName);
                    };

                    popupPlaylistRename.OnCancelClicked += (s, args) =>
                                                           ctrlPopupWindow.Close(PopupWindowResultType.Cancel);

                    popupPlaylistRename.OnErrorReported += (o, en) =>
                    {
                        // Errors reported by the popup are shown as a notification with only its
                        // first button visible, labelled OK.
                        Notification notification = new Notification(en.Value, 1, ApplicationStrings.OkText, string.Empty, Visibility.Visible, Visibility.Collapsed);

                        AddNewNotification(notification);
                    };
                    // Focus is set after Show, once the popup has been placed in the host window.
                    ctrlPopupWindow.Show(popupPlaylistRename, ApplicationStrings.RenamePlaylistText, 300, 150, true);

                    popupPlaylistRename.SetFocus();
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "Playlist_TopMenu_RenamePlaylistClicked", LogInfo.LogType.Exception));
            }
        }

        /// <summary>
        /// Runs after any popup closes. It restores the browsers, reloads the media library if Add
        /// to Library was open, and then takes follow-up steps based on the content type.
        /// </summary>
        private void ctrlPopupWindow_PopupWindowClosed(object sender, PopupWindowEventArgs e)
        {
            // Show buggrowsers if there're any active
            ToggleBrowsersVisibility(Visibility.Visible);

            // The flag is set by ShowAddtoLibraryPopup and cleared here, so the reload runs once
            // per Add to Library session, however the popup was closed. If the library node is
            // selected, the full quick-link load runs. Otherwise the node's items are refilled
            // from the service without selecting it.
            if (IsAddtolibrary)
            {
                IsAddtolibrary = false;
                LoadingCenterGrid(true);

                // Load Media Library if it's the current playlst loaded
                if (_selectedTreeItem == _mediaLibraryTreeItem)
                {
                    MediaLibraryQuickLinkClick();
                }
                else
                {
                    _mediaLibraryTreeItem.PlaylistItems = new System.Collections.ObjectModel.ObservableCollection<PlaylistItem>(_playlistService.GetAllTracks());
                    ctrlDataGridPlaylist.LoadPlaylistItems(_mediaLibraryTreeItem, true);
                }
            }
            // The sender is cast to PopupWindow, so this handler expects to be attached only to a
            // popup host.
            if (((PopupWindow)sender).PopupWindowContent is PopupWithBrowser)
            {
                if (e.PopupWindowTitle == Zaldalin.Solsavan.PopupWindow.Controls.PopupWindowTitles.ReportABug && e.PopupWindowResult == PopupWindowResultType.Done)
                {
                    // The success notification waits 250 ms on a timer that stops itself on its
                    // first tick. It runs only when Report a Bug closed with Done.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 0, 250); //250 msecs
                    timer.Tick += PopupCloseAction_Tick;
                    timer.Start();
                }
            }
            else if (((PopupWindow)sender).PopupWindowContent is PopupOptions)
            {
                // Closing options re-applies the silent-download permission. Options_ClosePopup
                // also performs this check after it closes the host.
                bool silentDownloadingPermission = GetSilentDownloadingPermission();
                if (silentDownloadingPermission)
                {
                    ResumeSilentDownloads(false);
                }
                else
                {
                    PauseSilentDownloads();
                }
            }
            else if (((PopupWindow)sender).PopupWindowContent is PopupPlaylistCreate)
            {
                // When the create popup was opened from the home page's new-playlist node, the
                // selection goes back to the previous node, or to the media library if there is
                // none. This mirrors SelectOldTreeItemOnCreatePlaylist.
                if (_selectedTreeItem.NodeType == TreeItem.Type.HomePageNewPlaylist)
                {
                    if (_oldSelectedTreeItem != null)
                    {
                        // A previous playlist container sets _isNotLoadBrowserPageOnSelection
                        // before it is reselected.
                        if (_oldSelectedTreeItem.NodeType == TreeItem.Type.PlaylistContainer)
                        {
                            _isNotLoadBrowserPageOnSelection = true;
                        }
                        ctrlTreeView.SelectItem(_oldSelectedTreeItem);
                    }
                    else
                    {
                        ctrlTreeView.SelectItem(_mediaLibraryTreeItem);
                    }
                }
            }
        }

        //Execute after _ctrlPopupWindow.PopupWindowClosed event
        private void PopupCloseAction_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            // The timer is stopped first, so this notification is added only once per timer.
            Notification notification = new Notification(ApplicationStrings.BugreportedsuccessfullyText, 1, ApplicationStrings.OkText, string.Empty, Visibility.Visible, Visibility.Collapsed);

            AddNewNotification(notification);
        }
        /// <summary>
        /// Opening any popup hides the embedded browsers. PopupWindowClosed shows them again.
        /// </summary>
        private void ctrlPopupWindow_PopupWindowOpened(object sender, EventArgs e)
        {
            // Hide buggrowsers if there're any active
            ToggleBrowsersVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// On error, the service message is appended to a fixed text. On success, the settings
        /// entry moves to the new name, the popup closes, and the node is renamed, moved within the
        /// playlist branch, selected and scrolled into view. The grid and header then reload from
        /// the renamed node.
        /// </summary>
        private void _playlistService_RenamePlaylistCompleted(object sender, RenamePlaylistCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ShowError(ApplicationStrings.CantrenameplaylistText + e.Error.Message);
            }
            else
            {
                //add a key based on the new name using the value based on the old name. then remove the old name
                string currentPlayingItem = CommonMethod.GetValueFromIsolatedMemory(Settings, ctrlDataGridPlaylist.PlaylistName); //use the current value w/ old name
                // Reading must come before Remove. Example: renaming "Road" to "Drive" leaves a
                // single entry, "Drive", holding the value that "Road" had.
                Settings.Remove(ctrlDataGridPlaylist.PlaylistName); //remove the old name
                CommonMethod.AddKeyInIsolatedMemory(Settings, e.NewFilename, currentPlayingItem); //insert the value of the old name using the new name

                ctrlPopupWindow.Close(PopupWindowResultType.Close);

                _selectedTreeItem.Title = e.NewFilename;
                _selectedTreeItem.NodeName = e.NewFilename;
                _selectedTreeItem.FilePath = e.NewFilePath;

                // The reference is saved and put back around Remove, so the insert below uses the
                // renamed node even if removing it changes the selection field.
                TreeItem savedItem = _selectedTreeItem;
                _playlistTreeItem.Items.Remove(_selectedTreeItem);
                _selectedTreeItem = savedItem;

                // The index from CalculateNextTreeIndex is used both for the insert and for the
                // scroll position.
                int index = CalculateNextTreeIndex(_selectedTreeItem);
                _playlistTreeItem.Items.Insert(index, _selectedTreeItem); //copy the playlist under the playlist parent in the treeview
                ctrlTreeView.SelectItem(_selectedTreeItem); //select the copied item in the treeview
                SetScrollingOnTreeView(index);
                _wasPlaylistRenamed = true;

                // The grid reloads from the renamed node with false as its second argument, and
                // the header shows the new name.
                ctrlDataGridPlaylist.LoadPlaylistItems(_selectedTreeItem, false);

                txtPlaylistHeader.Text = _selectedTreeItem.NodeName;

            }
        }

        /// <summary>
        /// Closes the application's main window.
        /// </summary>
        private void Lanbevik_TopMenu_ExitClicked(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Uses the same refusals as rename: no selection, or an active download whose source
        /// matches the node name, ignoring case. Otherwise a Yes/Cancel confirmation is shown. Yes
        /// passes the message box to _popupMessageBoxDeleteConfirm_ClosePopup, and the outcome
        /// arrives in _playlistService_DeletePlaylistCompleted.
        /// </summary>
        private void Playlist_TopMenu_DeletePlaylistClicked(object sender, EventArgs e)
        {
            //If there is a playlist selected                      
            if (_selectedTreeItem == null)
            {
                ShowError(ApplicationStrings.DeletePlaylistNoItemSelectedText);
            }
            else if (_activeDownloads.Where(a => string.Equals(a.Source, _selectedTreeItem.NodeName, StringComparison.OrdinalIgnoreCase)).Count() > 0)
            {
                ShowError(ApplicationStrings.UnabletoDeletePlaylistText);
            }
            else
            {
                var popupMessageBoxDeleteConfirm = new PopupMessageBox(String.Format(CultureInfo.InvariantCulture,ApplicationStrings.DeletePlaylistConfirmationText, _selectedTreeItem.NodeName), PopupMessageBoxButton.PopupMessageBoxButtons.YesCancel);

                popupMessageBoxDeleteConfirm.OnOkCancelClicked += (popupWindow, args) =>
                {
                    PopupMessageBoxButton.PopupMessageBoxResult result = args as PopupMessageBoxButton.PopupMessageBoxResult;

                    // Only Yes and No have cases, and No closes the host with Cancel. Any other
                    // result leaves the popup open.
                    switch (result)
                    {
                        case PopupMessageBoxButton.PopupMessageBoxResult.Yes:
                            _popupMessageBoxDeleteConfirm_ClosePopup((PopupMessageBox)popupWindow);
                            break;
                        case PopupMessageBoxButton.PopupMessageBoxResult.No:
                            ctrlPopupWindow.Close(PopupWindowResultType.Cancel);
                            break;
                    }
                };

                ctrlPopupWindow.Show(popupMessageBoxDeleteConfirm, ApplicationStrings.DeletePlaylistText, 300, 150, false);
            }
        }

        /// <summary>
        /// Every error is logged first. On success, the settings entry keyed by the grid's
        /// PlaylistName is removed, the selected node is taken out of the playlist branch and the
        /// media library is selected. This relies on _selectedTreeItem still being the deleted
        /// playlist.
        /// </summary>
        private void _playlistService_DeletePlaylistCompleted(object sender, BaseEventArgs e)
        {
            if (e.Error != null)
            {
                DoLog(new LogInfo(e.Error, "_playlistService_DeletePlaylistCompleted", LogInfo.LogType.Exception));
                // The full type name is compared, so only an exact System.Exception gets the
                // generic text. Derived exceptions show their own message.
                if (e.Error.GetType().FullName == "System.Exception")
                {
                    ShowError(ApplicationStrings.DeletePlaylistErrorText);
                }
                else
                {
                    ShowError(e.Error.Message);
                }
            }
            else
            {
                Settings.Remove(ctrlDataGridPlaylist.PlaylistName);
                _playlistTreeItem.Items.Remove(_selectedTreeItem);
                ctrlTreeView.SelectItem(_mediaLibraryTreeItem);
            }
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it clears _playAllInitiated and reloads the
        /// grid from the selected node.
        /// </summary>
        private void Playlist_TopMenu_RefreshPlaylistClicked(object sender, EventArgs e)
        {
            if (_selectedTreeItem == null)
            {

            }
            else
            {
                _playAllInitiated = false;
                ctrlDataGridPlaylist.LoadPlaylistItems(_selectedTreeItem, false);
            }
            
        }

        private void Playlist_TopMenu_NewPlaylistClicked(object sender, EventArgs e)
        {
            CreatePlaylist();
        }




        private void Playlist_TopMenu_NewSharelistClicked(object sender, EventArgs e)
        {
            // Starts a sharelist with a null argument.
            CreateSharelist(null);
        }

        /// <summary>
        /// The default of false means cancelling leaves the selection unchanged. Creating does not
        /// close the popup here.
        /// </summary>
        private void CreatePlaylist(bool isSelectOldTreeItemOnClose = false)
        {
            //Gets the user's input for the playlist filename
            var popupPlaylistCreate = new PopupPlaylistCreate();
            popupPlaylistCreate.OnCreateClicked += playlistName =>
            {
                // Example: "  Mix " becomes "Mix", which is both the name checked for existence
                // and the name of the local user playlist created under MLRootFolderPath. A
                // duplicate name shows an error with true as its second argument.
                string trimPlaylistName = playlistName.Trim();
                if (!_playlistService.PlaylistExists(trimPlaylistName))
                {
                    _playlistService.CreatePlaylistAsync(InitializationParameters.MLRootFolderPath, trimPlaylistName, PlaylistService.PlaylistType.UserPlaylist, PlaylistService.PlaylistSource.Local);
                }
                else
                {
                    ShowError(string.Format(CultureInfo.InvariantCulture, ApplicationStrings.PlaylistAlreadyExistsText, trimPlaylistName)
                              , true);
                }
            };

            popupPlaylistCreate.OnCancelClicked += (sender1, e1) =>
            {
                SelectOldTreeItemOnCreatePlaylist(isSelectOldTreeItemOnClose);
            };

            popupPlaylistCreate.OnErrorReported += (o, en) =>
            {
                Notification notification = new Notification(en.Value, 1, ApplicationStrings.OkText, string.Empty,
                  Visibility.Visible, Visibility.Collapsed);
                AddNewNotification(notification);
            };

            ctrlPopupWindow.Show(popupPlaylistCreate, ApplicationStrings.CreatePlaylistText, 300, 150, true);

            popupPlaylistCreate.SetFocus();
        }

        /// <summary>
        /// Does nothing unless the flag is true. Otherwise it returns to the previous node, first
        /// setting _isNotLoadBrowserPageOnSelection for a playlist container, or falls back to the
        /// media library.
        /// </summary>
        private void SelectOldTreeItemOnCreatePlaylist(bool isSelectOldTreeItemOnClose)
        {
            if (isSelectOldTreeItemOnClose)
            {
                if (_oldSelectedTreeItem != null)
                {
                    if (_oldSelectedTreeItem.NodeType == TreeItem.Type.PlaylistContainer)
                    {
                        _isNotLoadBrowserPageOnSelection = true;
                    }
                    ctrlTreeView.SelectItem(_oldSelectedTreeItem);
                }
                else
                {
                    ctrlTreeView.SelectItem(_mediaLibraryTreeItem);
                }
            }
        }

        private void Tools_TopMenu_AddToLibraryClicked(object sender, EventArgs e)
        {
            ShowAddtoLibraryPopup();
        }
        /// <summary>
        /// IsAddtolibrary is set before showing, so the closed handler reloads the library
        /// afterwards. Each call creates a new popup, stores it in _AddToLibrary and attaches its
        /// log, close and error handlers.
        /// </summary>
        private void ShowAddtoLibraryPopup()
        {
            IsAddtolibrary = true;
            _AddToLibrary = new PopupAddToLibrary();
            _AddToLibrary.OnLogReady += _OnLogReady;
            _AddToLibrary.ClosePopup += AddToLibrary_ClosePopup;
            _AddToLibrary.OnErrorReported += _AddToLibrary_OnErrorReported;
            ctrlPopupWindow.Show(_AddToLibrary, ApplicationStrings.AddtoLibraryText, 500, 550, false);
        }
        private void _AddToLibrary_OnErrorReported(object sender, CustomEventArgs<string> e)
        {
            Notification notification = new Notification(e.Value, 1, ApplicationStrings.OkText, string.Empty,
                                                        Visibility.Visible, Visibility.Collapsed);

            AddNewNotification(notification);
        }

        private void Tools_TopMenu_OptionsClicked(object sender, EventArgs e)
        {
            ShowOptionsPopup();
        }

        /// <summary>
        /// Each call stores a new options popup in _OptionsPopup. Its ClosePopup event leads to
        /// Options_ClosePopup.
        /// </summary>
        private void ShowOptionsPopup()
        {
            _OptionsPopup = new PopupOptions();            
            _OptionsPopup.ClosePopup += Options_ClosePopup;
            ctrlPopupWindow.Show(_OptionsPopup, TopPopupMenu.FileMenu.Titles.Settings, 565, 420, true);
        }

        /// <summary>
        /// Closes the host and then applies the current permission: if allowed, silent downloads
        /// resume with false; if not, they pause.
        /// </summary>
        private void Options_ClosePopup(object sender, EventArgs e)
        {
            ctrlPopupWindow.Close(PopupWindowResultType.Close);
            bool silentDownloadingPermission = GetSilentDownloadingPermission();
            if (silentDownloadingPermission)
            {
                ResumeSilentDownloads(false);
            }
            else
            {
                PauseSilentDownloads();
            }
        }

        private void AddToLibrary_ClosePopup(object sender, EventArgs e)
        {
            ctrlPopupWindow.Close(PopupWindowResultType.Close);
        }

        private void _playlistService_AddToMediaCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks SupportQuickLink and loads its page through QuickLinkClick with false as the
        /// second argument, where the other quick-link menu items pass true.
        /// </summary>
        private void Help_TopMenu_ContactClicked(object sender, EventArgs e)
        {
            SupportQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example/faq.jsp", false);
        }

        private void Help_TopMenu_FaqClicked(object sender, EventArgs e)
        {
            // Opens the report-bug popup with an empty description.
            ShowReportABugPopup(string.Empty);
        }
        private void ShowReportABugPopup(string description)
        {
            // The description is appended to the query string as given.
            var popupReportBug = new PopupWithBrowser(new Uri("http://www.music-store.example/reportIssue.do?ver=VS.2013.08.07.002&action=reportBugNew&description=" + description));

            popupReportBug.OnScriptNotify += ctrlWebBrowser_ScriptNotify;
            // The ReportABug title is what the closed handler checks for a Done result.
            ctrlPopupWindow.Show(popupReportBug, PopupWindowTitles.ReportABug, 600, 450, true);
        }

        /// <summary>
        /// Each of the following menu handlers checks its matching quick-link toggle and then loads
        /// that link's page through QuickLinkClick with true.
        /// </summary>
        private void Lanbevik_TopMenu_SearchClicked(object sender, EventArgs e)
        {
            HomeQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example?ver=VS.2013.08.07.002", true);
        }

        private void Lanbevik_TopMenu_WhatsNewClicked(object sender, EventArgs e)
        {
            WhatsNewQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example/loginUserAction.do?ver=VS.2013.08.07.002&action=whatsNewPage", true);
        }

        private void Lanbevik_TopMenu_ChartsClicked(object sender, EventArgs e)
        {
            ChartsQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example/chartAction.do?ver=VS.2013.08.07.002&action=chart", true);
        }

        private void Lanbevik_TopMenu_AllAvailableMusicClicked(object sender, EventArgs e)
        {
            AllAvailablemusicQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example/allAvailable.do?ver=VS.2013.08.07.002&action=getAvailableMusic", true);
        }

        /// <summary>
        /// Same pattern, for the My Lanbevik quick link.
        /// </summary>
        private void Lanbevik_TopMenu_MyLanbevikClicked(object sender, EventArgs e)
        {
            MyLanbevikQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example/UserHome.do?ver=VS.2013.08.07.002", true);
        }

        private void Lanbevik_TopMenu_SharelistsClicked(object sender, EventArgs e)
        {
            PlaylistsQuickLink.IsChecked = true;
            QuickLinkClick("http://www.music-store.example/playlist.do?ver=VS.2013.08.07.002&action=playlistHome", true);
        }

        private void Tools_TopMenu_HelpAboutClicked(object sender, EventArgs e)
        {
            ShowAboutLanbevikPopup();
        }

        private void Tools_TopMenu_UserGuideClicked(object sender, EventArgs e)
        {
            // The browser inside the user guide is turned on before the popup is shown. Its
            // ClosePopup event goes to popupUserGuide_ClosePopup.
            var popupUserGuide = new PopupUserGuide();
            popupUserGuide.ClosePopup += popupUserGuide_ClosePopup;
            popupUserGuide.ShowBrowser(true);
            ctrlPopupWindow.Show(popupUserGuide, ApplicationStrings.UserGuideText, 900, 545, true);
        }

        private void ShowAboutLanbevikPopup()
        {
            // The About popup receives the same build string that the store requests carry.
            var popupAboutLanbevik = new PopupAboutLanbevik("VS.2013.08.07.002");
            ctrlPopupWindow.Show(popupAboutLanbevik, TopPopupMenu.FileMenu.Titles.AboutLanbevik, 500, 320, true);
        }

        private void ShowCountryPopup(object sender, MouseButtonEventArgs e)
        {
            // The sender must be an Image whose Tag holds a SignInResponse. The country display
            // name and user IP from it are passed to the popup.
            var signInResponse = (SignInResponse)(sender as Image).Tag;
            var popupCountry = new PopupCountry("VS.2013.08.07.002", signInResponse.CountryDisplayName, signInResponse.UserIP);
            ctrlPopupWindow.Show(popupCountry, ApplicationStrings.CountryDetailsText, 500, 200, true);
        }

        #endregion


    }
}
