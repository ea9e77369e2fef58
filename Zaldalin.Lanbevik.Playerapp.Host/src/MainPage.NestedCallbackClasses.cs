/*
 * Holds small per-call state objects whose methods serve as event handlers and as LINQ predicates
 * or actions for MainPage. Each keeps a back-reference to the page plus the values one handler or
 * predicate needs, and the caller fills these public fields before subscribing or filtering. In
 * the delete flow, DeleteConfirmation handles the first dialog, may stop playback, and then either
 * deletes at once or opens PhysicalDeleteConfirmation. The two share one DeleteContext, so the
 * physical-file choice reaches the delete call. Each account request pairs a DispatcherTimer
 * timeout with a response handler, and two flags decide whether the timeout or the response wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using Zaldalin.Solsavan.AdvertisementRegion.Controls;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.PopupWindow.Views;
using Zaldalin.Solsavan.Resource;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Popup Close Events

        /// <summary>
        /// Closes a popup through a callback. The tree selection is restored first, using the
        /// captured flag, and only then is the popup closed with a None result.
        /// </summary>
        private sealed class PopupCloseHandler
        {
            public MainPage Page;
            public bool isSelectOldTreeItemOnClose;

            public void popupWindow_WindowClosedByCallback(object sender, EventArgs e)
            {
                Page.SelectOldTreeItemOnCreatePlaylist(isSelectOldTreeItemOnClose);
                Page.ctrlPopupWindow.Close(PopupWindowResultType.None);
            }
        }

        #endregion

        #region Download Monitor

        /// <summary>
        /// Carries the create-playlist event args so IsSamePlaylistPath can filter active
        /// downloads. It matches by exact, case-sensitive string equality between PlaylistPath and
        /// the new item's FilePath.
        /// </summary>
        private sealed class DownloadMonitorContext
        {
            public MainPage Page;
            public CreatePlaylistEventArgs e;

            public bool IsSamePlaylistPath(ActiveDownload i)
            {
                return i.PlaylistPath == e.NewItem.FilePath;
            }
        }

        /// <summary>
        /// Per-item state that hangs off a DownloadMonitorContext. IsSameLocalFile matches a
        /// download whose target file name equals the item's LocalFilePath.
        /// IsSilentDownloadOfSameUrl needs both the same download URL and the silent flag, so a
        /// visible download of the same URL does not match.
        /// </summary>
        private sealed class DownloadItemContext
        {
            public DownloadMonitorContext Monitor;
            public PlaylistItem item;
            public ActiveDownload activeDownload;

            public bool IsSameLocalFile(ActiveDownload i)
            {
                return i.DownloadableContent.FullFileName == item.LocalFilePath;
            }

            public bool IsSilentDownloadOfSameUrl(ActiveDownload i)
            {
                return i.Item.DownloadUrl == activeDownload.Item.DownloadUrl && i.DownloadableContent.IsSilentDownload;
            }
        }

        #endregion

        #region DataGrid Events

        /// <summary>
        /// Shared by DeleteConfirmation and its nested PhysicalDeleteConfirmation. The second
        /// dialog's answer is stored here before the delete request reads it. doDeletePhysicalFile
        /// starts false unless the creator sets it.
        /// </summary>
        private sealed class DeleteContext
        {
            public bool doDeletePhysicalFile;
            public MainPage Page;
        }

        private sealed class DeleteConfirmation
        {
            public DeleteContext Context;
            public PopupMessageBox _popupMessageBoxDeleteConfirm;

            /// <summary>
            /// On Cancel it only closes the popup. On OK it closes the popup, stops playback if a
            /// selected row is the current track, and then picks a delete path by node type.
            /// ConnectedDrive opens a second dialog. InternetMusic, VideoTracklist, MyFreeRadio and
            /// FreeRadio delete with the context flag as it stands. Every other type, and no
            /// selection, deletes with the flag forced to false.
            /// </summary>
            public void DeleteConfirm_OkCancelClicked(object s, EventArgs args)
            {
                MainPage page = Context.Page;

                if (_popupMessageBoxDeleteConfirm.DialogResult)
                {
                    page.ctrlPopupWindow.Close(PopupWindowResultType.None);

                    bool isFilePlaying = false;
                    PlaylistItem item;
                    // The playing check runs only for the four streaming or radio types and
                    // ConnectedDrive, and for MyTracks only when the selected node is the active
                    // playlist. For any other node isFilePlaying stays false and playback is left
                    // running.
                    if ((page._selectedTreeItem != null) && ((page._selectedTreeItem.NodeType == TreeItem.Type.InternetMusic) || (page._selectedTreeItem.NodeType == TreeItem.Type.VideoTracklist) || (page._selectedTreeItem.NodeType == TreeItem.Type.MyFreeRadio) || (page._selectedTreeItem.NodeType == TreeItem.Type.FreeRadio) || (page._selectedTreeItem.NodeType == TreeItem.Type.ConnectedDrive) || ((page._selectedTreeItem.NodeType == TreeItem.Type.MyTracks) && (page.ActivePlaylist != null) && (page._selectedTreeItem == page.ActivePlaylist))))
                    {
                        // If there is no selection or nothing is loaded in the player, the loop is
                        // skipped and nothing counts as playing.
                        if ((page.ctrlDataGridPlaylist.SelectedItems != null) && (page.ctrlPlayer.Player.CurrentPlaylistItem != null))
                        {
                            foreach (object dataItem in page.ctrlDataGridPlaylist.SelectedItems)
                            {
                                item = (PlaylistItem)dataItem;
                                // An offline current track is matched by local file path, whatever
                                // playlist is selected. An online track is matched by MediaSource,
                                // and only when the selected node is the active playlist. The
                                // first match ends the scan.
                                if (page.ctrlPlayer.Player.CurrentPlaylistItem.IsOffline)
                                {
                                    if (page.ctrlPlayer.Player.CurrentPlaylistItem.LocalFilePath == item.LocalFilePath)
                                    {
                                        isFilePlaying = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if ((page.ctrlPlayer.Player.CurrentPlaylistItem.MediaSource == item.MediaSource) && (page.ActivePlaylist != null) && (page._selectedTreeItem == page.ActivePlaylist))
                                    {
                                        isFilePlaying = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The track file is released and playback stopped before any delete request
                    // below is issued.
                    if (isFilePlaying)
                    {
                        page.ctrlPlayer.Player.ReleaseTrackFile();
                        page.ctrlPlayer.Player.StopTrack();
                    }

                    // This branch takes a null selection and every node type outside
                    // InternetMusic, VideoTracklist, MyFreeRadio and FreeRadio. Within it,
                    // ConnectedDrive alone asks about physical files.
                    if ((page._selectedTreeItem == null) || (page._selectedTreeItem.NodeType != TreeItem.Type.InternetMusic && page._selectedTreeItem.NodeType != TreeItem.Type.VideoTracklist
                        && page._selectedTreeItem.NodeType != TreeItem.Type.MyFreeRadio && page._selectedTreeItem.NodeType != TreeItem.Type.FreeRadio))
                    {
                        if ((page._selectedTreeItem != null) && (page._selectedTreeItem.NodeType == TreeItem.Type.ConnectedDrive))
                        {
                            // The second dialog gets the same Context, so its OK or Cancel lands
                            // in the flag that its own delete call reads.
                            PhysicalDeleteConfirmation physicalDeleteConfirmation = new PhysicalDeleteConfirmation();
                            physicalDeleteConfirmation.Confirmation = this;
                            physicalDeleteConfirmation.Context = Context;
                            physicalDeleteConfirmation._popupMessageBox = new PopupMessageBox(LanguageResources.ApplicationStrings.DeletephysicalfilesConfirmText, PopupMessageBoxButton.PopupMessageBoxButtons.OkCancel);
                            physicalDeleteConfirmation._popupMessageBox.OnOkCancelClicked += new EventHandler(physicalDeleteConfirmation.PhysicalDelete_OkCancelClicked);
                            page.ctrlPopupWindow.Show(physicalDeleteConfirmation._popupMessageBox, LanguageResources.ApplicationStrings.DeleteconfirmText, 300, 150, false);
                        }
                        else
                        {
                            // The flag is forced to false here, so outside ConnectedDrive this
                            // branch never asks the service to remove physical files.
                            Context.doDeletePhysicalFile = false;
                            // The busy text is filled with the number of selected rows; for
                            // example, three selected rows put 3 into the placeholder. The delete
                            // call also receives the player's current item.
                            page.ShowctrlBusyIndicator(string.Format(CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.DeletingFilesConfirmationText, page.ctrlDataGridPlaylist.SelectedItems.Count));
                            page._playlistService.DeletePlaylistItemsAsync(page.ctrlDataGridPlaylist.PlaylistName, page.ctrlDataGridPlaylist.SelectedItems, Context.doDeletePhysicalFile, page.ctrlPlayer.Player.CurrentPlaylistItem);
                        }
                    }
                    else
                    {
                        // Streaming and radio nodes delete straight away. They pass whatever
                        // doDeletePhysicalFile the context already holds, which is false unless
                        // the creator set it.
                        page.ShowctrlBusyIndicator(string.Format(CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.DeletingFilesConfirmationText, page.ctrlDataGridPlaylist.SelectedItems.Count));
                        page._playlistService.DeletePlaylistItemsAsync(page.ctrlDataGridPlaylist.PlaylistName, page.ctrlDataGridPlaylist.SelectedItems, Context.doDeletePhysicalFile, page.ctrlPlayer.Player.CurrentPlaylistItem);
                    }
                }
                else
                {
                    page.ctrlPopupWindow.Close(PopupWindowResultType.None);
                }
            }

            /// <summary>
            /// Handles the second, physical-file question for connected drives.
            /// </summary>
            internal sealed class PhysicalDeleteConfirmation
            {
                public DeleteConfirmation Confirmation;
                public DeleteContext Context;
                public PopupMessageBox _popupMessageBox;

                /// <summary>
                /// OK sets the flag to true and Cancel sets it to false. Either way the selected
                /// entries are deleted; Cancel only keeps the files. The choice is logged only when
                /// it is true, and the popup is closed after the async delete has been started.
                /// </summary>
                public void PhysicalDelete_OkCancelClicked(object s1, EventArgs args1)
                {
                    Context.doDeletePhysicalFile = _popupMessageBox.DialogResult;
                    if (Context.doDeletePhysicalFile)
                    {
                        Context.Page.DoLog(new LogInfo("User chose to remove physical files as well.", "ctrlDataGridPlaylist_DeleteClicked", LogInfo.LogType.Info, ""));
                    }
                    Context.Page.ShowctrlBusyIndicator(string.Format(LanguageResources.ApplicationStrings.DeletingFilesConfirmationText, Context.Page.ctrlDataGridPlaylist.SelectedItems.Count));
                    Context.Page._playlistService.DeletePlaylistItemsAsync(Context.Page.ctrlDataGridPlaylist.PlaylistName, Context.Page.ctrlDataGridPlaylist.SelectedItems, Context.doDeletePhysicalFile, Context.Page.ctrlPlayer.Player.CurrentPlaylistItem);
                    Context.Page.ctrlPopupWindow.Close(PopupWindowResultType.None);
                }
            }
        }

        #endregion

        #region Tree Item Matching

        /// <summary>
        /// Predicate over tree view items that matches a node whose header's NodeName equals the
        /// playlist name in the completed event. The header is cast to TreeItem, so a header of any
        /// other type throws InvalidCastException.
        /// </summary>
        private sealed class PlaylistTreeMatch
        {
            public AddPlaylistItemsCompletedEventArgs e;

            public bool IsPlaylistNode(TreeViewItem t)
            {
                return ((TreeItem)t.Header).NodeName == e.PlaylistName;
            }
        }

        /// <summary>
        /// Both methods apply the same test: an exact, case-sensitive artist name and at least one
        /// track. An artist with an empty Tracks list never matches.
        /// </summary>
        private sealed class RadioArtistNameMatch
        {
            public string RadioArtistName;

            public bool MatchesArtistWithTracks(RadioArtist radio)
            {
                return radio.ArtistName == RadioArtistName && radio.Tracks.Count > 0;
            }

            public bool MatchesArtistWithTracksInList(RadioArtist radio)
            {
                return radio.ArtistName == RadioArtistName && radio.Tracks.Count > 0;
            }
        }

        /// <summary>
        /// Matches FreeRadio nodes that show the normal radio icon and whose name does not contain
        /// the child node's name. The icon check compares references against the template taken
        /// from Page._iconsTree. Contains is case-sensitive, so for a child named "Jazz", both
        /// "Jazz" and "Smooth Jazz" are excluded but "jazz" is not.
        /// </summary>
        private sealed class RadioChildMatch
        {
            public TreeItem radioChildTreeItem;
            public MainPage Page;

            public bool IsOtherNormalRadio(TreeItem s)
            {
                return s.NodeType == TreeItem.Type.FreeRadio && (object)s.XamlIcon == (object)(DataTemplate)Page._iconsTree.Resources["RadioIconNormal"] && !s.NodeName.Contains(radioChildTreeItem.NodeName);
            }

            public bool IsOtherNormalRadioInList(TreeItem s)
            {
                return s.NodeType == TreeItem.Type.FreeRadio && (object)s.XamlIcon == (object)(DataTemplate)Page._iconsTree.Resources["RadioIconNormal"] && !s.NodeName.Contains(radioChildTreeItem.NodeName);
            }
        }

        /// <summary>
        /// Both methods match on artist name alone, with no check on the track count.
        /// </summary>
        private sealed class RadioArtistMatch
        {
            public RadioArtist objRadioArtist;

            public bool IsSameArtist(RadioArtist radio)
            {
                return radio.ArtistName == objRadioArtist.ArtistName;
            }

            public bool IsSameArtistInList(RadioArtist radio)
            {
                return radio.ArtistName == objRadioArtist.ArtistName;
            }
        }

        /// <summary>
        /// Compares type names case-insensitively by lower-casing both sides with the invariant
        /// culture, so "Audio" matches "AUDIO".
        /// </summary>
        private sealed class TypeNameMatch
        {
            public string strType;

            public bool IsSameType(string s)
            {
                return s.ToLower(CultureInfo.InvariantCulture) == strType.ToLower(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Goes through ToString, so a null element throws NullReferenceException.
            /// </summary>
            public bool IsSameTypeObject(object s)
            {
                return s.ToString().ToLower(CultureInfo.InvariantCulture) == strType.ToLower(CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Advertisement

        /// <summary>
        /// Both methods apply the captured visibility to each advertisement region they are given,
        /// one control per call.
        /// </summary>
        private sealed class AdvertisementVisibility
        {
            public Visibility visibility;

            public void ApplyVisibility(AdvertisementRegionControl i)
            {
                i.Visibility = visibility;
            }

            public void ApplyVisibilityToRegion(AdvertisementRegionControl i)
            {
                i.Visibility = visibility;
            }
        }

        #endregion

        #region Sharelist

        private sealed class SharelistCreation
        {
            public MainPage Page;
            public List<PlaylistItem> tracks;

            /// <summary>
            /// The name is trimmed and checked against existing Sharelist nodes. A duplicate shows
            /// a notification and leaves the popup open. Otherwise the busy indicator is shown, a
            /// track id is derived from each track's download URL in list order, and the streaming
            /// tracklist is built, URL-encoded and posted. Then the popup is closed.
            /// </summary>
            public void CreateSharelist(string name)
            {
                Notification notification;
                try
                {
                    SharelistNameCheck nameCheck = new SharelistNameCheck();
                    nameCheck.Creation = this;
                    nameCheck.newName = name.Trim();
                    // For example, "  Road Trip " is trimmed to "Road Trip" and matches an
                    // existing sharelist named "road trip".
                    if (Page._sharelistTreeItem.Items.Where(new Func<TreeItem, bool>(nameCheck.IsExistingSharelist)).Any())
                    {
                        notification = new Notification(string.Format(CultureInfo.InvariantCulture, LanguageResources.ApplicationStrings.SharelistAlreadyExistsText, nameCheck.newName), 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                    }
                    else
                    {
                        Page.ShowctrlBusyIndicator(LanguageResources.ApplicationStrings.CreatingSharelistText);
                        List<string> trackIds = new List<string>();
                        // When tracks is null, the id list stays empty and a sharelist with only
                        // the name is still built and posted.
                        if (tracks != null)
                        {
                            foreach (PlaylistItem track in tracks)
                            {
                                trackIds.Add(Page._playlistService.GetTrackIdfromDownloadUrl(track));
                            }
                        }
                        string streamingSharelist = Page._dynamicPlaylistService.CreateStreamingtracklist(trackIds, nameCheck.newName);
                        // The text is URL-encoded because it travels as the value of the
                        // "streamingsharelist" form field.
                        streamingSharelist = HttpUtility.UrlEncode(streamingSharelist);
                        Page.DoLog(new LogInfo(streamingSharelist, "_requestsService_PostResponseCompleted", LogInfo.LogType.Info, ""));
                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("streamingsharelist", streamingSharelist);
                        RequestsService requestsService = new RequestsService();
                        requestsService.Post("http://portal.musicservice.example/playlist.do?ver=VS.2013.08.07.002&action=addPlaylistAndTracks", postData);
                        // The response goes to the page's own completion handler, not to this
                        // class.
                        requestsService.PostResponseCompleted += new EventHandler<PostGetRequestCompletedEventArgs>(Page._requestsService_PostResponseCompleted);
                        Page.ctrlPopupWindow.Close(PopupWindowResultType.None);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception from the steps above lands here, including one from the name
                    // lookup. The busy indicator is hidden even if it was never shown.
                    Page.HidectrlBusyIndicator();
                    Page.DoLog(new LogInfo(exc, "_requestsService_PostResponseCompleted", LogInfo.LogType.Info, ""));
                    notification = new Notification(LanguageResources.ApplicationStrings.UnabletocreateSharelistText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                    Page.AddNewNotification(notification);
                }
            }

            /// <summary>
            /// Only Sharelist nodes count as duplicates, so a playlist with the same name does not
            /// block creation. Lower-casing here uses the current culture, not the invariant one.
            /// </summary>
            internal sealed class SharelistNameCheck
            {
                public SharelistCreation Creation;
                public string newName;

                public bool IsExistingSharelist(TreeItem i)
                {
                    return i.NodeType == TreeItem.Type.Sharelist && i.NodeName.ToLower() == newName.ToLower();
                }
            }
        }

        #endregion

        #region Browser

        /// <summary>
        /// Forwards the timer tick to the page's three-argument overload, along with the URI
        /// captured when the timer was set up.
        /// </summary>
        private sealed class PageLoadNavigation
        {
            public Uri uriToNavigate;
            public MainPage Page;

            public void loadPageTimer_Tick(object s, EventArgs e)
            {
                Page.loadPageTimer_Tick(s, e, uriToNavigate);
            }
        }

        /// <summary>
        /// Changes the browser margin in two ticks. The first tick sets a tiny fractional margin
        /// and sets refreshbrowser. The second tick restores the saved margin and stops the timer.
        /// If refreshbrowser starts true, the first tick restores the margin and stops at once.
        /// </summary>
        private sealed class BrowserResize
        {
            public bool refreshbrowser;
            public Thickness _browserMargin;
            public DispatcherTimer increaseSizeTimer;
            public MainPage Page;

            public void increaseSizeTimer_Tick(object ox, EventArgs sx)
            {
                if (refreshbrowser)
                {
                    Page.ctrlWebBrowser.Margin = _browserMargin;
                    increaseSizeTimer.Stop();
                }
                else
                {
                    Page.ctrlWebBrowser.Margin = new Thickness(0.1, 0.2, 0.2, 0.1);
                    refreshbrowser = true;
                }
            }
        }

        private sealed class BrowserPageLoad
        {
            public DispatcherTimer loadPageTimer;
            public MainPage Page;

            /// <summary>
            /// Stops the timer if it is still running, so the tick acts once. The switch to the
            /// browser tree item happens even if the timer was already stopped.
            /// </summary>
            public void loadPageTimer_Tick(object s, EventArgs e)
            {
                if (loadPageTimer.IsEnabled)
                {
                    loadPageTimer.Stop();
                }
                Page.SwitchTo(Page._browserTreeItem);
            }
        }

        #endregion

        #region Account Requests

        /// <summary>
        /// The timer is the timeout for a sign-in post. If a response arrives first,
        /// _isResponseReceived is set and the response is processed. If the timer fires first with
        /// no response, a notification is shown and _isProcessResponse is cleared, so a late
        /// response is ignored. Both paths need _isProcessResponse to start true.
        /// </summary>
        private sealed class SigninRequest
        {
            public bool _isResponseReceived;
            public bool _isProcessResponse;
            public DispatcherTimer _dispatcherTimer;
            public MainPage Page;

            /// <summary>
            /// The first tick stops the timer and hides the busy indicator whether or not a
            /// response came. A tick that finds the timer disabled only writes a log entry.
            /// </summary>
            public void _dispatcherTimer_Tick(object o, EventArgs s)
            {
                if (_dispatcherTimer.IsEnabled)
                {
                    _dispatcherTimer.Stop();
                    Page.HideSigninBusyIndicator();
                    if (!_isResponseReceived)
                    {
                        Page.DoLog(new LogInfo("Unable to connect to server", "btnSignin_Click", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                        _isProcessResponse = false;
                    }
                }
                else
                {
                    Page.DoLog(new LogInfo("Testing Tick", "btnSignin_Click", LogInfo.LogType.Info, ""));
                }
            }

            /// <summary>
            /// A null response shows a notification but does not hide the busy indicator here. The
            /// response does not stop the timer either, so the pending tick still hides the
            /// indicator later.
            /// </summary>
            public void _requestsService_PostResponseCompleted(object requestsender, PostGetRequestCompletedEventArgs requeste)
            {
                if (_isProcessResponse)
                {
                    _isResponseReceived = true;
                    if (requeste.Response != null)
                    {
                        Page.DoLog(new LogInfo("Response recieved", "btnSignin_Click", LogInfo.LogType.Info, ""));
                        Page.ProcessSignInResponse(requeste.Response);
                        Page.HideSigninBusyIndicator();
                    }
                    else
                    {
                        Page.DoLog(new LogInfo("Null response recieved", "btnSignin_Click", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                    }
                }
            }
        }

        /// <summary>
        /// Same timeout-and-response protocol as sign-in, except that a response goes to
        /// ProcessSignUpResponse. It uses the same sign-in busy indicator.
        /// </summary>
        private sealed class SignupRequest
        {
            public bool _isResponseReceived;
            public bool _isProcessResponse;
            public DispatcherTimer _dispatcherTimer;
            public MainPage Page;

            public void _dispatcherTimer_Tick(object o, EventArgs s)
            {
                if (_dispatcherTimer.IsEnabled)
                {
                    _dispatcherTimer.Stop();
                    Page.HideSigninBusyIndicator();
                    if (!_isResponseReceived)
                    {
                        Page.DoLog(new LogInfo("Unable to connect to server", "btnSignup_Click", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                        _isProcessResponse = false;
                    }
                }
                else
                {
                    Page.DoLog(new LogInfo("Testing Tick", "btnSignin_Click", LogInfo.LogType.Info, ""));
                }
            }

            public void _requestsService_PostResponseCompleted(object requestsender, PostGetRequestCompletedEventArgs requeste)
            {
                if (_isProcessResponse)
                {
                    _isResponseReceived = true;
                    if (requeste.Response != null)
                    {
                        Page.DoLog(new LogInfo("Response recieved", "btnSignup_Click", LogInfo.LogType.Info, ""));
                        Page.ProcessSignUpResponse(requeste.Response);
                        Page.HideSigninBusyIndicator();
                    }
                    else
                    {
                        Page.DoLog(new LogInfo("Null response recieved", "btnSignup_Click", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                    }
                }
            }
        }

        /// <summary>
        /// Same protocol, but the raw response text is logged and the timer is shortened after
        /// handling.
        /// </summary>
        private sealed class ForgetPasswordRequest
        {
            public bool _isResponseReceived;
            public bool _isProcessResponse;
            public DispatcherTimer _dispatcherTimer;
            public MainPage Page;

            public void _dispatcherTimer_Tick(object o, EventArgs s)
            {
                if (_dispatcherTimer.IsEnabled)
                {
                    _dispatcherTimer.Stop();
                    Page.HideSigninBusyIndicator();
                    if (!_isResponseReceived)
                    {
                        Page.DoLog(new LogInfo(LanguageResources.ApplicationStrings.UnabletoConnectServerText, "btnForgetPassword_Click", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                        _isProcessResponse = false;
                    }
                }
                else
                {
                    Page.DoLog(new LogInfo("Testing Tick", "btnForgetPassword_Click", LogInfo.LogType.Info, ""));
                }
            }

            public void _requestsService_PostResponseCompleted(object requestsender, PostGetRequestCompletedEventArgs requeste)
            {
                if (_isProcessResponse)
                {
                    _isResponseReceived = true;
                    if (requeste.Response != null)
                    {
                        Page.DoLog(new LogInfo(requeste.Response, "btnForgetPassword_Click", LogInfo.LogType.Info, ""));
                        Page.ProcessForgetPasswordResponse(requeste.Response);
                        Page.HideSigninBusyIndicator();
                    }
                    else
                    {
                        Page.DoLog(new LogInfo("Null response recieved", "btnForgetPassword_Click", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                    }
                    // An interval of one tick, which is 100 nanoseconds, makes the pending tick
                    // fire almost at once. That tick stops the timer and hides the indicator, and
                    // since _isResponseReceived is already true, no timeout notification is shown.
                    _dispatcherTimer.Interval = new TimeSpan(1L);
                }
            }
        }

        /// <summary>
        /// Has no received flag. The tick only stops the timer and hides the indicator, with no
        /// notification. _isProcessResponse is never cleared here, so a response that comes after
        /// the timeout is still processed.
        /// </summary>
        private sealed class InitialSessionRequest
        {
            public bool _isProcessResponse;
            public DispatcherTimer _dispatcherTimer;
            public MainPage Page;

            public void _dispatcherTimer_Tick(object o, EventArgs s)
            {
                if (_dispatcherTimer.IsEnabled)
                {
                    _dispatcherTimer.Stop();
                    Page.HideSigninBusyIndicator();
                }
            }

            /// <summary>
            /// Both a null and a non-null response hide the busy indicator. Only a non-null
            /// response is passed to ProcessInitialSessionResponse.
            /// </summary>
            public void _requestsService_PostResponseCompleted(object requestsender, PostGetRequestCompletedEventArgs requeste)
            {
                if (_isProcessResponse)
                {
                    if (requeste.Response != null)
                    {
                        Page.DoLog(new LogInfo("Response recieved", "CheckInitialSession", LogInfo.LogType.Info, ""));
                        Page.ProcessInitialSessionResponse(requeste.Response);
                        Page.HideSigninBusyIndicator();
                    }
                    else
                    {
                        Page.DoLog(new LogInfo("Null response recieved", "CheckInitialSession", LogInfo.LogType.Info, ""));
                        Page.HideSigninBusyIndicator();
                    }
                }
            }
        }

        private sealed partial class InvitationCodeRequest
        {
            /// <summary>
            /// Timeout half for an invitation-code post, using the same two flags as sign-in.
            /// </summary>
            public bool _isResponseReceived;
            public bool _isProcessResponse;
            public DispatcherTimer _dispatcherTimer;
            public MainPage Page;

            /// <summary>
            /// The first tick with no response shows the connection notification and clears
            /// _isProcessResponse, so a late response is ignored.
            /// </summary>
            public void _dispatcherTimer_Tick(object o, EventArgs s)
            {
                if (_dispatcherTimer.IsEnabled)
                {
                    _dispatcherTimer.Stop();
                    Page.HideSigninBusyIndicator();
                    if (!_isResponseReceived)
                    {
                        Page.DoLog(new LogInfo("Unable to connect to server", "ProcessInvitationCode", LogInfo.LogType.Info, ""));
                        Notification notification = new Notification(LanguageResources.ApplicationStrings.UnabletoConnectServerText, 1, LanguageResources.ApplicationStrings.OkText, "", Visibility.Visible, Visibility.Collapsed);
                        Page.AddNewNotification(notification);
                        _isProcessResponse = false;
                    }
                }
                else
                {
                    Page.DoLog(new LogInfo("Testing Tick", "ProcessInvitationCode", LogInfo.LogType.Info, ""));
                }
            }
        }

        #endregion
    }
}
