/*
 * Reacts, inside the main page, to commands decoded by _cmdParsingService (open a URL,
 * trial-period result, sign-in required, data-form cancel or submit, and sharelist delete, update
 * or rename) and to events from the playlist grid, the tree view and the popups. The handlers
 * share page state: the tree nodes _browserTreeItem, _sharelistTreeItem, _playlistTreeItem and
 * _radioTreeItem, the ActivePlaylist and _selectedTreeItem nodes, the popup window and the player.
 * Creating a radio may first need a trial check. When isVisibleMyLanbevik is false and no
 * trialPeriodResponse is held, CheckTrialPeriod asks the server and feeds the answer to the
 * parser. It then replays the pending action, which reads the trialPeriodResponse stored by the
 * TrialPeriodResultFound handler. Deleting grid items stops the player when the playing track is
 * among them, then starts an asynchronous delete.
 */
#pragma warning disable 0168
#pragma warning disable 0219

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Windows.Browser;
using System.Linq;

using Zaldalin.Solsavan.Baseplayer.Host;

using Zaldalin.Solsavan.Logger;

using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.DataGridPlayList.Controls;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.Resource;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.CustomTreeView.Controls;
using Zaldalin.Solsavan.ListBoxWithDropDown.Controls;
using Zaldalin.Solsavan.RadioImageListBox.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region "Cmd parsing service event handlers"

        /// <summary>
        /// Shows a URL from a command in the page's own web browser, not in a new window. Any
        /// exception from switching views or loading is caught here and ends the handler.
        /// </summary>
        private void _cmdParsingService_OnOpenUrl(object sender, OpenUrlEventArgs e)
        {
            try
            {
                // The switch happens only when the browser item is not already the current view,
                // so it runs before the page load and never twice.
                if (!isBrowserItem)
                    SwitchToBrowser();

                // An open popup is closed first so that it does not stay over the newly loaded
                // page.
                if (ctrlPopupWindow.IsPopupOpen)
                    ctrlPopupWindow.Close(PopupWindowResultType.Close);

                LoadPage(e.UrlToOpen.AbsoluteUri);
            }

            catch
            {
            }
        }

        /// <summary>
        /// Keeps the parsed trial answer in trialPeriodResponse, the field read later by
        /// ShowTrialMessage, the create-radio handler and the callback in CheckTrialPeriod, and
        /// then shows the reminder if the trial is active.
        /// </summary>
        private void _cmdParsingService_TrialPeriodResultFound(object sender, TrialPeriodResultFoundEventArgs e)
        {
            trialPeriodResponse = e.TrialPeriodResponse;
            ShowTrialMessage();
        }


        /// <summary>
        /// Handles the SignUpButtonClick event of the popupErrorUI control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void popupErrorUI_SignUpButtonClick(object sender, EventArgs e)
        {
            // The error popup closes first. The sign-in page and the signed-out authentication
            // state follow, and playback stops last.
            ctrlPopupWindow.Close(PopupWindowResultType.Close);
            ShowSigninPage(true);
            SwitchAuthenticationStates(false, "", "");
            ctrlPlayer.Player.Stop();
        }

        /// <summary>
        /// Event-handler form of ShowTrialMessage, so the reminder check can be wired directly to
        /// an event.
        /// </summary>
        private void ShowTrialMessage(object sender, EventArgs e)
        {
            ShowTrialMessage();
        }

        private void ShowTrialMessage()
        {
            // The reminder is only ever made visible here. A null response or any status other
            // than Tiral_Active leaves its visibility unchanged rather than hiding it.
            if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Tiral_Active)
                SignUpReminder.Visibility = Visibility.Visible;
        }



        /// <summary>
        /// The browser's current Source is stored in PreviousPageUrl before the sign-in page
        /// replaces it. The featured radio selection is then cleared.
        /// </summary>
        private void _cmdParsingService_SignInRequired(object sender, EventArgs e)
        {
            PreviousPageUrl = ctrlWebBrowser.Source;
            ShowSigninPage(true);
            SwitchAuthenticationStates(false, "", "");
            ctrlFeaturedRadio.SelectedLink = null;
        }
        #endregion


        #region "Private helper methods"


        /// <summary>
        /// Adds the share list item.
        /// </summary>
        private void AddShareListItem()
        {
            // Appends one SubscribedShareList node under the browser root. No existing node is
            // checked for, so two calls add two nodes, while RemoveShareListItem removes only the
            // first one it finds.
            ObservableCollection<TreeItem> treeItems = _browserTreeItem.Items;

            // The node cannot take drops or be deleted, keeps its help text hidden, takes its
            // title and node name from the TreeNodes resource, and carries a fixed absolute URI
            // for the playlist home.
            TreeItem newSubProgramTreeItem = new TreeItem
            {
                NodeType = TreeItem.Type.SubscribedShareList,
                Image = new Uri("Icons/playlists.png", UriKind.Relative),
                Title = TreeNodes.LanbeVikSharelists,
                AllowDrop = false,
                HelpTextVisibility = System.Windows.Visibility.Collapsed,
                NodeName = TreeNodes.LanbeVikSharelists,
                IsDeleteAllowed = false,
                GetPlaylistUrl = new Uri("http://portal.example/playlist.do?ver=VS.2013.08.07.002&action=playlistHome")
            };
            treeItems.Add(newSubProgramTreeItem);
        }

        /// <summary>
        /// Removes the share list item.
        /// </summary>
        private void RemoveShareListItem()
        {
            ObservableCollection<TreeItem> treeItems = _browserTreeItem.Items;
            // FirstOrDefault yields null when no SubscribedShareList node exists, so calling this
            // without a prior add changes nothing.
            TreeItem singleTreeItemToRemove =
                treeItems.Where(treeItem => treeItem.NodeType == TreeItem.Type.SubscribedShareList).FirstOrDefault();


            if (singleTreeItemToRemove != null)
            {
                _browserTreeItem.Items.Remove(singleTreeItemToRemove);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the ctrlDataGridPlaylist control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ctrlDataGridPlaylist_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PCVSource")
            {
            }

        }

        /// <summary>
        /// Handles the ClosePopup event of the popupUserGuide control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void popupUserGuide_ClosePopup(object sender, EventArgs e)
        {
            // Closing the user guide goes through the shared popup window with the Close result.
            ctrlPopupWindow.Close(PopupWindowResultType.Close);
        }




        /// <summary>
        /// Handles the ContainerExpanded event of the ctrlTreeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ctrlTreeView_ContainerExpanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender must be a TreeViewItemExtended whose Header is a TreeItem. Any other
                // sender throws an InvalidCastException, which the catch below logs at INFO level.
                TreeViewItemExtended expandingTreeViewItemExtended = (TreeViewItemExtended)sender;
                TreeItem expandingItem = (TreeItem)expandingTreeViewItemExtended.Header;
                if (expandingItem != null)
                {
                    // When the expanding node's type is SharelistListRoot, _sharelistTreeItem is
                    // collapsed if it is expanded. When it is SubscribedPlayList,
                    // _playlistTreeItem is collapsed instead. Every other node type changes
                    // nothing.
                    if (expandingItem.NodeType == TreeItem.Type.SharelistListRoot)
                    {
                        if (_sharelistTreeItem.IsExpanded == true)
                        {
                            _sharelistTreeItem.IsExpanded = false;
                        }
                    }
                    else if (expandingItem.NodeType == TreeItem.Type.SubscribedPlayList)
                    {
                        if (_playlistTreeItem.IsExpanded == true)
                        {
                            _playlistTreeItem.IsExpanded = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ctrlTreeView_ContainerExpanded", LogInfo.LogType.INFO,
                                  ""));
            }
        }



        /// <summary>
        /// Handles the AlbumSelectionChanged event of the listBoxAlbumsinRadioList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CustomEventArgs&lt;PlaylistItem&gt;"/> instance containing the event data.</param>
        private void listBoxAlbumsinRadioList_AlbumSelectionChanged(object sender, CustomEventArgs<PlaylistItem> e)
        {
            PlaylistItem playListItem = e.Value;

            // Only items with an AlbumUrl react. The browser root is selected before the album
            // page loads, so the page appears in the browser view. Items without an album URL are
            // ignored.
            if (playListItem.AlbumUrl != null)
            {
                SwitchTo(_browserTreeItem);
                LoadPage(playListItem.AlbumUrl.ToString());
            }
        }



        /// <summary>
        /// Handles the CreateRadioClick event of the ctrlDataGridPlaylist control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CustomEventArgs&lt;String&gt;"/> instance containing the event data.</param>
        private void ctrlDataGridPlaylist_DataGridCreateRadioClick(object sender, CustomEventArgs<String> e)
        {

            // Decision example: if isVisibleMyLanbevik is true, the radio is created at once. If
            // it is false and no trial answer is held, CheckTrialPeriod is called. If an answer is
            // held but its status is not Tiral_Active, the sign-in page is shown instead. The
            // argument e is never read, so the trial callback can re-enter with null.
            if (isVisibleMyLanbevik || (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Tiral_Active))
            {
                CreateRadioClicked();

                // During an active trial the sign-up reminder is shown again after each radio
                // creation.
                if (trialPeriodResponse != null && trialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Tiral_Active)
                {
                    ShowTrialMessage();
                }
            }
            else if (trialPeriodResponse == null)
            {
                // No loop can form here. The callback shows sign-in and returns while
                // trialPeriodResponse is still null, so it re-enters this handler only with a
                // non-null answer, and this branch is not reached again.
                CheckTrialPeriod(ProcessingType.CreateRadio);
            }
            else
            {
                ShowSigninPage(true);
                SwitchAuthenticationStates(false, "", "");
            }
        }

        /// <summary>
        /// Asks the trial server whether the free trial runs. Its answer is a TrialPeriodResponse
        /// command, handed to the command parser, whose TrialPeriodResultFound keeps it in
        /// trialPeriodResponse; the action that asked then runs again under that answer (played,
        /// or sent to sign in). With no answer, the sign-in page is shown.
        /// </summary>
        private void CheckTrialPeriod(ProcessingType processingType)
        {
            // A fresh RequestsService is used rather than the shared _requestsService, so its
            // completion reaches only the lambda below.
            var request = new RequestsService();
            request.GetResponseCompleted += (s, e) =>
            {
                // Parse runs only for an error-free, non-empty response. A failed request leaves
                // trialPeriodResponse as it was, so when it was null the sign-in branch below
                // follows.
                if (e.Error == null && !string.IsNullOrEmpty(e.Response))
                    _cmdParsingService.Parse(e.Response, isVisibleMyLanbevik, trialPeriodResponse);
                // The check comes after Parse, so the replay below happens only if parsing stored
                // an answer through the TrialPeriodResultFound handler by this point.
                if (trialPeriodResponse == null)
                {
                    ShowSigninPage(true);
                    SwitchAuthenticationStates(false, "", "");
                    return;
                }
                // Replays the action that asked for the check. Play reads _playItemAfterTrialCheck
                // and the radio cases read _featuredRadioUrl at the moment the response arrives,
                // so those fields must still hold the pending request then. A ProcessingType with
                // no case here does nothing.
                switch (processingType)
                {
                    case ProcessingType.CreateRadio:
                        // Re-entering with null args is safe because the create-radio handler
                        // never reads e.
                        ctrlDataGridPlaylist_DataGridCreateRadioClick(this, null);
                        break;
                    case ProcessingType.Play:
                        Play(_playItemAfterTrialCheck);
                        break;
                    case ProcessingType.FeaturedRadio:
                        FeaturedRadio_Click(this, new CustomEventArgs<string>(_featuredRadioUrl));
                        break;
                    case ProcessingType.RadioVisited:
                        RadioVisited_Click(this, new CustomEventArgs<string>(_featuredRadioUrl));
                        break;
                    case ProcessingType.RecentlyVisitedRadio:
                        RadioRecentlyVisitedImageListBox_Click(this, new CustomEventArgs<string>(_featuredRadioUrl));
                        break;
                    case ProcessingType.RadioBookmark:
                        RadioBookmarkImageListBox_Click(this, new CustomEventArgs<string>(_featuredRadioUrl));
                        break;
                    case ProcessingType.RadioSuggested:
                        RadioSuggested_Click(this, new CustomEventArgs<string>(_featuredRadioUrl));
                        break;
                }
            };
            // The request URI is TrialUrl, Source and MachineId joined with no separator added,
            // sent with an empty second argument.
            request.Get(CommandParsingService.TrialUrl + InitializationParameters.Source + InitializationParameters.MachineId, string.Empty);
        }

        /// <summary>
        /// Marks a radio as asked for, before its request goes out: its node under the radio root
        /// (a new one for a station the tree does not hold yet) shows the preparing icon, which
        /// AddRadioTracks sets back once the tracks have come.
        /// </summary>
        private void RadioRequested(RadioVisited radio)
        {
            // Stations are matched by title, so a request for a title already in the tree reuses
            // that node, whatever its type, instead of adding a second one.
            TreeItem station = FindRadioChildItem(radio.Title);
            if (station == null)
            {
                station = new TreeItem
                {
                    NodeType = TreeItem.Type.RadioCurrentPlayingItem,
                    Title = radio.Title,
                    NodeName = radio.Title,
                    AllowDrop = false,
                    HelpTextVisibility = Visibility.Visible,
                    HelpText = TreeNodes.LanbeVikRadioItemHelpText + radio.Title + "\"",
                    RadioBookmarkURL = radio.Url
                };
                // A new node is a RadioCurrentPlayingItem whose help text joins the resource
                // prefix, the title and a closing quote character, and whose RadioBookmarkURL
                // holds the request URL.
                _radioTreeItem.Items.Add(station);
            }
            // The icon template comes from _iconsTree's resources by key. A reused RadioBookmark
            // node gets the bookmark variant, and every other node, including any new one, gets
            // the plain preparing icon.
            station.XamlIcon = (DataTemplate)_iconsTree.Resources[station.NodeType == TreeItem.Type.RadioBookmark ? "RadioBookmarkIconPreparing" : "RadioIconPreparing"];
        }

        /// <summary>
        /// Creates the radio clicked.
        /// </summary>
        private void CreateRadioClicked()
        {
            // With nothing selected, an error is shown and no tree node, loading state or request
            // is created.
            if (ctrlDataGridPlaylist.SelectedItems.Count <= 0)
            {
                ShowError(ApplicationStrings.NoItemSelectedToCreateRadio, false);
                return;
            }

            try
            {

                // Only SelectedPlaylistItem is used, even when several rows are selected. The
                // radio takes its artist as the title.
                string name = ctrlDataGridPlaylist.SelectedPlaylistItem.Artist;
                // The track id is everything after the first '=' in the download URL's query. For
                // example, a query of "?id=42&x=1" has '=' at index 3, so Substring(4) gives
                // "42&x=1". A query with no '=' gives IndexOf -1, plus 1 is 0, so the whole query
                // is used.
                string trackId = ctrlDataGridPlaylist.SelectedPlaylistItem.DownloadUrl.Query.Substring(ctrlDataGridPlaylist.SelectedPlaylistItem.DownloadUrl.Query.IndexOf('=') + 1);
                RadioVisited radio = new RadioVisited()
                {
                    Title = name,
                    Url = string.Format("http://portal.example/albumDetail.do?action=getRadioForTrack&trackId={0}", trackId),
                    ImageUrl = ""

                };
                // Order matters: the node is marked as preparing and the loading flag and grid are
                // set before the request goes out. The response is handled wherever the shared
                // _requestsService reports completion.
                RadioRequested(radio);
                _radioLoading = true;
                LoadingCenterGrid(true);
                // The requested address is built the same way as radio.Url, so the tree node's
                // RadioBookmarkURL and the request always match.
                _requestsService.Get(string.Format("http://portal.example/albumDetail.do?action=getRadioForTrack&trackId={0}", trackId), string.Empty);

            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex.ToString(), "Error in creating Radio", LogInfo.LogType.ERROR, ""));
            }
        }


        /// <summary>
        /// Handles the DataGridDeleteClick event of the ctrlDataGridPlaylist control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CustomEventArgs&lt;String&gt;"/> instance containing the event data.</param>
        private void ctrlDataGridPlaylist_DataGridDeleteClick(object sender, CustomEventArgs<String> e)
        {
            DeleteItemClicked();
        }

        private void DeleteItemClicked()
        {
            try
            {
                // Returning here leaves the player untouched when nothing is selected.
                if (ctrlDataGridPlaylist.SelectedItems.Count <= 0)
                {
                    ShowError(ApplicationStrings.NoitemselectedttodeleteText, false);
                    return;
                }

                var matched = false;
                // The playing track is looked for among the selection only when the grid shows the
                // active playlist, meaning _selectedTreeItem is ActivePlaylist. Deleting from any
                // other list never stops playback.
                if (ActivePlaylist != null && _selectedTreeItem == ActivePlaylist)
                {

                    if (ctrlDataGridPlaylist.SelectedItems != null && ctrlPlayer.Player.CurrentPlaylistItem != null)
                    {
                        PlaylistItem item;
                        foreach (var t in ctrlDataGridPlaylist.SelectedItems)
                        {
                            item = (PlaylistItem)t;
                            // The kind of match depends on the current item. An offline track is
                            // matched by LocalFilePath and a streamed one by MediaSource. The loop
                            // stops at the first hit.
                            if (ctrlPlayer.Player.CurrentPlaylistItem.IsOffline)
                            {
                                if (ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath == item.LocalFilePath)
                                {
                                    matched = true;
                                    break;
                                }
                            }
                            else
                            {

                                // The ActivePlaylist test repeats what the outer condition already
                                // guarantees, so only the MediaSource equality decides here.
                                if (ctrlPlayer.Player.CurrentPlaylistItem.MediaSource == item.MediaSource
                                    && ActivePlaylist != null && _selectedTreeItem == ActivePlaylist)
                                {
                                    matched = true;
                                    break;
                                }
                            }
                        }


                    }

                }


                if (matched)
                {
                    // The player releases its track file and stops before the delete is started,
                    // so the playing track is no longer in use when DeletePlaylistItemsAsync runs.
                    ctrlPlayer.Player.ReleaseTrackFile();
                    ctrlPlayer.Player.StopTrack();
                }
                // The delete is started whether or not playback stopped, and it receives the
                // grid's playlist name, all selected rows and the current player item. It
                // completes asynchronously, so failures after it starts are not caught by this
                // try.
                _playlistService.DeletePlaylistItemsAsync(ctrlDataGridPlaylist.PlaylistName, ctrlDataGridPlaylist.SelectedItems, false, ctrlPlayer.Player.CurrentPlaylistItem);
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "ctrlDataGridPlaylist_DeleteClicked", LogInfo.LogType.ERROR, ""));
            }

        }


        /// <summary>
        /// Handles the ItemDroppedStarted event of the ctrlDataGridPlaylist control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CustomEventArgs&lt;List&lt;PlaylistItem&gt;&gt;"/> instance containing the event data.</param>
        private void ctrlDataGridPlaylist_ItemDroppedStarted(object sender, CustomEventArgs<List<PlaylistItem>> e)
        {
            // When a drag starts, this sets AllowDrop on every UserCreatedPlaylist under the
            // playlist root according to the type of the selected source node. Dragging from a
            // HistoryPlaylist, UserCreatedSharelist, SubscribedSpecificSharelist,
            // UserCreatedPlaylist, OfflinePlaylist, SubscribedSpecificPlaylist or Radio node turns
            // dropping off. Only AutoGenratedPlaylist and PlaylistListRoot turn it on.
            if (_selectedTreeItem.NodeType == TreeItem.Type.HistoryPlaylist
                || _selectedTreeItem.NodeType == TreeItem.Type.UserCreatedSharelist
                || _selectedTreeItem.NodeType == TreeItem.Type.SubscribedSpecificSharelist
                )
            {
                foreach (TreeItem item in _playlistTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.UserCreatedPlaylist)
                    {
                        item.AllowDrop = false;
                    }
                }
            }

            else if (_selectedTreeItem.NodeType == TreeItem.Type.AutoGenratedPlaylist)
            {
                foreach (TreeItem item in _playlistTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.UserCreatedPlaylist)
                    {
                        item.AllowDrop = true;
                    }
                }
            }

            else if (_selectedTreeItem.NodeType == TreeItem.Type.UserCreatedPlaylist)
            {
                // A drag from a user-created playlist turns off drops on all user-created
                // playlists, its own included.
                foreach (TreeItem item in _playlistTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.UserCreatedPlaylist)
                    {
                        item.AllowDrop = false;
                    }
                }
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.OfflinePlaylist
                    || _selectedTreeItem.NodeType == TreeItem.Type.SubscribedSpecificPlaylist)
            {
                foreach (TreeItem item in _playlistTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.UserCreatedPlaylist)
                    {
                        item.AllowDrop = false;
                    }
                }
            }

            else if (_selectedTreeItem.NodeType == TreeItem.Type.PlaylistListRoot)
            {
                // A drag from the playlist root also opens every user-created playlist to drops.
                foreach (TreeItem item in _playlistTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.UserCreatedPlaylist)
                    {
                        item.AllowDrop = true;
                    }
                }
            }
            else if (_selectedTreeItem.NodeType == TreeItem.Type.Radio)
            {
                // For any source type not listed in these branches, the flags stay as the previous
                // drag left them.
                foreach (TreeItem item in _playlistTreeItem.Items)
                {
                    if (item.NodeType == TreeItem.Type.UserCreatedPlaylist)
                    {
                        item.AllowDrop = false;
                    }
                }
            }
        }

        #endregion

        #region "Cmd Parse data form event handlers"

        /// <summary>
        /// Handles the ParseDataFormCanceledCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void _cmdParsingService_ParseDataFormCanceledCommandCompleted(object sender, EventArgs e)
        {
            // A cancelled data form closes the popup with the Cancel result, and a submitted one,
            // below, with Ok. When no popup is open, neither handler logs or does anything.
            if (ctrlPopupWindow.IsPopupOpen)
            {
                DoLog(new LogInfo("Closing Pop up for data form",
                                 "_cmdParsingService_ParseDataFormCanceledCommandCompleted", LogInfo.LogType.INFO,
                                 ""));
                ctrlPopupWindow.Close(PopupWindowResultType.Cancel);
            }
        }

        /// <summary>
        /// Handles the ParseDataFormSubmittedCommandCompleted event of the _cmdParsingService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void _cmdParsingService_ParseDataFormSubmittedCommandCompleted(object sender, EventArgs e)
        {
            if (ctrlPopupWindow.IsPopupOpen)
            {
                DoLog(new LogInfo("Data submitted successfully",
                                 "_cmdParsingService_ParseDataFormSubmittedCommandCompleted", LogInfo.LogType.INFO,
                                 ""));
                ctrlPopupWindow.Close(PopupWindowResultType.Ok);
            }
        }

        #endregion

        #region "Update,Delete and Rename of Sharelists or Playlists"


        /// <summary>
        /// Removes a deleted sharelist from the tree. An empty id is ignored. The command's
        /// Nodetype decides where to look: a user-created sharelist sits directly under
        /// _sharelistTreeItem, a subscribed one under that node's SubscribedShareList child.
        /// </summary>
        private void _cmdParsingService_ParseDeleteSharelistCommandCompleted(object sender, ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            try
            {
                DoLog(new LogInfo("delete sharelist command recieved.  " + e.SharelistId,
                         "_cmdParsingService_ParseDeleteSharelistCommandCompleted", LogInfo.LogType.INFO,
                         ""));

                if (e.SharelistId.Length > 0)
                {
                    if (e.Nodetype == TreeItem.Type.UserCreatedSharelist)
                    {
                        // If the deleted sharelist is the one playing, the player is cleared and
                        // the grid selection dropped before its node goes away. CompareTo
                        // returning 0 means the ids are equal under a culture-aware comparison.
                        if (ActivePlaylist != null && ActivePlaylist.NodeType == TreeItem.Type.UserCreatedSharelist
                            && ActivePlaylist.SharelistId.CompareTo(e.SharelistId) == 0)
                        {
                            ClearPlayer();
                            ctrlDataGridPlaylist.SelectedPlaylistItem = null;
                        }

                        // The user-created entry with the command's id is removed from under the
                        // sharelist root.
                        if (_sharelistTreeItem.Items.Where(o => IsDeletedSharelistItem(o, e)).Any())
                        {
                            DoLog(new LogInfo("Sharelist root found",
                       "_cmdParsingService_ParseDeleteSharelistCommandCompleted", LogInfo.LogType.INFO,
                       ""));


                            // FirstOrDefault removes only the first node with that id, so a
                            // duplicate entry with the same id would stay in the tree.
                            _sharelistTreeItem.Items.Remove(_sharelistTreeItem.Items.Where(o => o.NodeType == TreeItem.Type.UserCreatedSharelist
                                && o.SharelistId.CompareTo(e.SharelistId) == 0).FirstOrDefault());
                        }
                    }
                    else if (e.Nodetype == TreeItem.Type.SubscribedSpecificSharelist)
                    {
                        if (ActivePlaylist != null && ActivePlaylist.NodeType == TreeItem.Type.SubscribedSpecificSharelist
                            && ActivePlaylist.SharelistId.CompareTo(e.SharelistId) == 0)
                        {
                            ClearPlayer();
                            ctrlDataGridPlaylist.SelectedPlaylistItem = null;
                        }

                        // The subscribed sharelist with the command's id is removed from under
                        // the subscribed node.
                        if (_sharelistTreeItem.Items.Where(o => o.NodeType == TreeItem.Type.SubscribedShareList).Any())
                        {

                            // This lookup cannot return null, because the Any check above has just
                            // found such a node.
                            TreeItem shareListTreeItem = _sharelistTreeItem.Items.Where(o => o.NodeType == TreeItem.Type.SubscribedShareList).FirstOrDefault();
                            TreeItem subscribedplaylistdetailitem = shareListTreeItem.Items.Where(o =>
                            IsDeletedSharelistChild(o, e)).FirstOrDefault();

                            if (subscribedplaylistdetailitem != null)
                            {
                                DoLog(new LogInfo("Subscribed Sharelist root found",
                           "_cmdParsingService_ParseDeleteSharelistCommandCompleted", LogInfo.LogType.INFO,
                           ""));

                                shareListTreeItem.Items.Remove(subscribedplaylistdetailitem);
                            }

                            // An emptied subscribed node is removed as well. For example, deleting
                            // the last of its sharelists leaves zero children, so the
                            // SubscribedShareList node itself leaves the tree. A node that was
                            // already empty is removed even when nothing matched.
                            if (shareListTreeItem.Items.Count == 0)
                            {
                                _sharelistTreeItem.Items.Remove(shareListTreeItem);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "_cmdParsingService_ParseDeleteSharelistCommandCompleted", LogInfo.LogType.ERROR,
                                  "Exception occurred while removing tree item"));
            }
        }

        /// <summary>
        /// An update names a sharelist id, but the id serves only for the empty check and the log.
        /// The flag is set on the first SubscribedShareList node, not on the sharelist with that
        /// id.
        /// </summary>
        private void _cmdParsingService_ParseUpdateSharelistCommandCompleted(object sender, ParseUpdateDeleteSharelistCommandCompletedEventArgs e)
        {
            try
            {
                DoLog(new LogInfo("update sharelist command recieved.  " + e.SharelistId,
                         "_cmdParsingService_ParseUpdateSharelistCommandCompleted", LogInfo.LogType.INFO,
                         ""));

                if (e.SharelistId.Length > 0)
                {
                    if (_sharelistTreeItem.Items.Where(o => o.NodeType == TreeItem.Type.SubscribedShareList).Any())
                    {
                        DoLog(new LogInfo("Sharelist root found",
                   "_cmdParsingService_ParseUpdateSharelistCommandCompleted", LogInfo.LogType.INFO,
                   ""));

                        // Updates mark the subscribed node as old; the dynamic playlist service
                        // then loads its lists again.
                        _sharelistTreeItem.Items.Where(o => o.NodeType == TreeItem.Type.SubscribedShareList).FirstOrDefault().IsItemOld = true;

                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "_cmdParsingService_ParseUpdateSharelistCommandCompleted", LogInfo.LogType.ERROR,
                                  "Exception occurred while removing tree item"));
            }
        }

        private void _cmdParsingService_ParseRenameSharelistCommandCompleted(object sender, ParseRenameSharelistCommandCompletedEventArgs e)
        {
            try
            {
                DoLog(new LogInfo("rename sharelist command recieved.  new name:" + e.NewSharelistTitle + " old name:" + e.OldSharelistTitle,
                        "_cmdParsingService_ParseRenameSharelistCommandCompleted", LogInfo.LogType.INFO,
                        ""));

                // All three strings must be non-empty before anything is renamed. A null one
                // throws here, and the catch below logs it.
                if (e.SharelistId.Length > 0 && e.NewSharelistTitle.Length > 0 && e.OldSharelistTitle.Length > 0)
                {
                    // The rename is applied to the sharelist with the command's id, the user's own
                    // under the sharelist root or a subscribed one under its node.
                    TreeItem renamedSharelist = _sharelistTreeItem.Items.Where(o => IsRenamedSharelistItem(o, e)).FirstOrDefault()
                        ?? _sharelistTreeItem.Items.SelectMany(o => o.Items).Where(o => IsRenamedSharelistChild(o, e)).FirstOrDefault();
                    // Because of ??, a direct child of the sharelist root wins. Otherwise
                    // SelectMany searches one level below every root child, not only below the
                    // subscribed node.
                    if (renamedSharelist != null)
                    {
                        DoLog(new LogInfo("Sharelist root found",
                    "_cmdParsingService_ParseUpdateSharelistCommandCompleted", LogInfo.LogType.INFO,
                    ""));

                        // NodeName, Title and HelpText all take the new title, so any earlier help
                        // text is replaced by the name.
                        renamedSharelist.NodeName = e.NewSharelistTitle;
                        renamedSharelist.Title = e.NewSharelistTitle;
                        renamedSharelist.HelpText = e.NewSharelistTitle;

                        // Reference equality: only when the renamed node is the playing list does
                        // the grid's playing-from label change to the new name.
                        if (renamedSharelist == ActivePlaylist)
                        {
                            ctrlDataGridPlaylist.PlayingFromTreeSelectionName = renamedSharelist.NodeName;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "_cmdParsingService_ParseRenameSharelistCommandCompleted", LogInfo.LogType.ERROR,
                                  "Exception occurred while removing tree item"));
            }
        }

        #endregion
    }
}
