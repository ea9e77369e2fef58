using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Xml.Linq;
using Zaldalin.Solsavan.Baseplayer.Host.Controls;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.PopupWindow;
using Zaldalin.Solsavan.Resource;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.DownloadManager.Controls;
using Zaldalin.Solsavan.EventBus;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.RadioImageListBox;
using Zaldalin.Solsavan.RecentVisitedRadio;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.ListBoxWithDropDown.Controls;   
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Extensions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        #region Public

        /// <summary>
        /// The page's own wiring, run once by the constructor (MainPage.3) after InitializeComponent.
        /// </summary>
        private void InitializeMainPage()
        {
            // The resource manager is set up first, because later UI setup reads image resources
            // and positions through it.
            ResourceManager = Instance.ResourceManager;
            LogService.RaiseErrorLogEvent = true;
            LogService.RaiseDebugLogEvent = true;
            UiHelper.ApplicationInkPresenter = appInkPresenter;
            EventAggregator = new EventAggregator();

            //Lamda expression
            OnLogEvent += delegate(object sender, LoggerEventArgs e)
                        {
                            EventBusManager.Publish(EventMessages.UiControlLogMessage,
                                new KeyValuePair<ILogReporter, LoggerEventArgs>(
                                this,
                                new LoggerEventArgs(e.TimeStamp, e.LogMessage, null, true)));
                        };

            //Events

            Instance.NavigationUri = Instance.ApplicationUri = new Uri("http://www.music-portal.example/");
            ctrlPlayer.OnUdrmNoKeyFound += player_OnUdrmNoKeyFound;
            ctrlPlayer.OnUdrmLicenseExpired += player_OnUdrmLicenseExpired;
            ctrlPlayer.IsPlayingChanged += player_OnIsPlayingChanged;

            //DataGrid Events
            var headerBgPath = FindFrameworkElementByName<System.Windows.Shapes.Rectangle>
                (ctrlDataGridPlaylist, "m_sHeaderBackgroundRectangle");

            // The header rectangle exists only when the grid template defines it; when it is
            // missing, the click-to-clear behaviour is not attached.
            if (null != headerBgPath)
            {
                headerBgPath.MouseLeftButtonDown += (s, e) => ClearStackControl();
            }


            //SearchHome/RightSideSearch
            ctrlSearchHomeBox.GotFocus += ctrlSearchBox_GotFocus;
            ctrlSearchHomeBox.IsTextCompletionEnabled = true;
            ctrlSearchBox.GotFocus += ctrlSearchBox_GotFocus;
            ctrlSearchBox.IsTextCompletionEnabled = true;
            ctrlSearchBox.LostFocus += ctrlSearchBox_LostFocus;

            // AutoPlay is turned off so playback starts only when the page asks for it.
            ctrlPlayer.PlayOptions.AutoPlay = false;
           


            searchOption.SelectedIndex = 0;

            _suggestions = new List<string>();
            _suggestionsService = new SuggestionsService
            {
                AccessToken = ApplicationCore.AccessToken
            };
            _suggestionsService.Cleared += SuggestionsService_OnCleared;
            _suggestionsService.Found += SuggestionsService_OnFound;

            ctrlWebBrowser.KeyDown += ctrlWebBrowser_KeyDown;

            //Downloader events
            ctrlDownloader.OnDownloadCompleted +=
                ctrlDownloader_DownloadCompleted;
            ctrlDownloader.OnDownloadDeleted += ctrlDownloader_DownloadDeleted;
            ctrlDownloader.ItemSelected += DownloaderSelectionChanged;
          
            // Subscribed with retain, so log messages published before this subscription are still
            // delivered to CaptureLogMessage.
            EventBusManager.SubscribeAndRetainOnGlobalEventBus(this, EventMessages.UiControlLogMessage, CaptureLogMessage);
            EventBusManager.Subscribe(this, EventMessages.SingleStreamPlayMessage, SingleStreamPlayAction);

            EventBusManager.Subscribe(this, EventMessages.SigninClickMessage, SigninSuccess);

            logControl = new LogControl(ref ctrlLog, ref LogScrollViewer);
            SynchronizeWebBrowser();

            ctrlTreeView.ItemUnselected += tvi_UnSelected;
            scrollViewerBreadcrumb.MouseEnter += tvi_MouseEnter;
            scrollViewerBreadcrumb.MouseLeave += tvi_MouseLeave;

            //Right Region and Ad Footer
            ArtistImage.MouseEnter += artistImage_OnMouseEnter;
            ArtistImage.MouseLeave += artistImage_OnMouseLeave;

            //Radio listeners
            ctrlRadioVisited.PlayAllClicked += ctrlRadioVisited_OnPlayAllClicked;
            ctrlRadioSuggested.PlayAllClicked += ctrlRadioSuggested_OnPlayAllClicked;

            //Setup a callback when item is removed from either datagrid
            ctrlDataGridPlaylist.DataGridItemRemovedCallback += dataGrid_OnItemRemoved;

            //Add a callback for playlist dragging ending, to complete
            //any actions on or external to the DataGrid
            ctrlDataGridPlaylist.OnMouseLeftButtonUpCallback += dataGrid_OnMouseLeftButtonUpPlaylist;

            ctrlBreadcrumbPortalLinks.SelectedIndex = 0;
            // Set during construction, so the popup-menu state already counts as open before the
            // page has loaded.
            ApplicationCore.IsPopupMenuOpen = true;

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // The stored lyrics URL is read only when the key exists and its value is not null,
            // which avoids a null cast on first run.
            if (settings.Contains("UserSuppliedLyricsUrl") && settings["UserSuppliedLyricsUrl"] != null)
            {
                ApplicationCore.ManualLinkTerm = (string)settings["UserSuppliedLyricsUrl"];
            }
        }
        #endregion

        #region Private, Protected, Internal

        #region Private Variables

        private bool _isAuthenticated;
        private LinkVisited PreviousLink;
        private bool _checkAuthentication;
        private string _authId;

        //Tree nodes
        private TreeItem _mediaLibraryTreeItem;

        private TreeItem _browserTreeItem;
        private TreeItem _downloadsTreeItem;
        private TreeItem _streamingTreeItem;
        private TreeItem _playlistlTreeItem;
        private TreeItem _sharelistTreeItem;
        private TreeItem _radioTreeItem;

        //Actions to perform on logon or signup
        private AuthenticationService _authService;
        private PlaylistService _playlistService;
        private LinkVisitedService _linkVistedService;
        private DynamicPlaylistService _dynamicPlaylistService;
       
        private CommandParsingService _cmdParsingService;
        private PersistedDownloadsService _persistedDownloadsService;
        private PersistedSilentDownloadsService _PersistedSilentDownloadsService;

        //Datagrid Playlist info
        private TreeItem _selectedTreeItem; // Currently selected tree item

        private TreeItem _oldSelectedTreeItem;
        //Tree node under drag operation
        private TreeItem _draggedOverTreeItem;
        //Active downloads
        private List<ActiveDownload> _activeDownloads;
        private List<ActiveDownload> _activePlaylistDownloads;
        private List<ActiveDownload> _activePersistedDownloads;

        //Active Streaming and radio queue to be played
        private List<PlaylistItem> _activeStreaming;

        private List<PlaylistItem> _activeRadio;

        //Space bar actions to toggle play/pause
        private PlaylistItem _onePlayItem;

        //Individual Streaming
        private PlaylistItem _playItemAfterTrialCheck;

        private PlaylistItem _streamSong;

        //Notifications
        private Notification _lastNotification;
        private object _lockDownloads;
       


        //Play all

        private bool _playAllInitiated;

        //Ad region
        Dictionary<ReplaceableTokens, string> _adArgumentsReplacements;


        //Suggestions
        private List<string> _suggestions;
        private SuggestionsService _suggestionsService;


        //WebBrowser  loading
        private bool _isWebbrowserView;
        private bool _isWebbrowserLoading;
        private CustomCursor _customcursor;
        private bool _isWebBrushView;

        //More robust playlist rename
        private bool _wasPlaylistRenamed;

        //For playlist/sharelist
        private bool searchInProgress;


        //For adding/deleting bookmark
        //At portal page with right mouse button down it shows DOWN icon
        //On releasing right mouse button.. If adding DOWN by default doesnt work..
        //that thing will be added to bookmark....So to avoid that boolean flag
        private bool _isAddDeleteBookmark;

        //This flag is set when we are directly calling Media Player URL from MAIN PAGE XAML
        //Not doing find links, etc
        private bool _isNotLoadBrowserPageOnSelection;
        public LogControl logControl { get; set; }


        //October release:Playlist/Sharelist with no results 
        private bool isDraggingfromPortal;

        private string DragItemTitle;

      
        #endregion

       
        #region Private Methods


        private void DataGridPlaylist_SortingCompleted(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        private void DataGridPlaylist_SortingStarting(object sender, RoutedEventArgs e)
        {
        }

        private void AppBar_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        internal event EventHandler<LoggerEventArgs> OnLogEvent;

        //Adding controls to X,Y for various nested levels
        private static void AddControl(Panel parentControl, UIElement control, int Xpos, int Ypos)
        {
            //don'repeat adding to same parent
            if (control.GetParent<Panel>() != parentControl)
            {
                parentControl.Children.Add(control);

                UiHelper.SetLocation(control, Xpos, Ypos);
                control.SetValue(Canvas.ZIndexProperty, 999999);
            }
        }

        private void ShowEmptyListMessage()
        {
            //No sharelist selected
            if (!((_selectedTreeItem.NodeType == TreeItem.Type.UserCreatedSharelist) ||
                (_selectedTreeItem.NodeType == TreeItem.Type.Sharelist) ||
                (_selectedTreeItem.NodeType == TreeItem.Type.ShareLists)
                ))
                return;

            // Hidden first, then shown only when the grid holds no tracks, so a message from a
            // previous empty sharelist does not linger.
            txtNoSharelistTracks.Visibility = Visibility.Collapsed;
            //No Sharelist tracks to be displayed
            if (ctrlDataGridPlaylist.PlaylistCount == 0)
            {
                txtNoSharelistTracks.Visibility = Visibility.Visible;
            }
        }

        #endregion
        #endregion

        #region EventHandlers

        private void ctrlDownloader_DownloadCompleted(object sender, DownloaderEventArgs eventArgs)
        {
            //Campaign Action
            EventBusManager.PublishAndRetainOnGlobalEventBus
            (EventMessages.UiControlLogMessage,
                new KeyValuePair<ILogReporter, LoggerEventArgs>
                (
                    this,
                    new LoggerEventArgs
                    (
                        String.Format("Completed Downloading: {0}", eventArgs.ValidActiveDownload)
                    )
                ));

            // A download is stored and added to the in-memory list only once, even if the
            // completion event fires more than once for it; saving the completed download to the
            // playlist service still runs every time.
            if (!_activePersistedDownloads.Contains(eventArgs.ValidActiveDownload))
            {
                // The persisted-downloads service may not be created yet, in which case only the
                // in-memory list is updated.
                if (_persistedDownloadsService != null)
                    _persistedDownloadsService.Add(eventArgs.ValidActiveDownload);

                _activePersistedDownloads.Add(eventArgs.ValidActiveDownload);

            }

            _playlistService.SaveCompletedDownload(eventArgs.ValidActiveDownload);
        }

        private void ctrlDownloader_DownloadDeleted(object sender, DownloaderEventArgs eventArgs)
        {
            AlbumArtPathChecker(ctrlPlayer.MediaPlayer.Source);

            var validActiveDownload = eventArgs.ValidActiveDownload;

            _playlistService.RemoveCompletedDownload(validActiveDownload);
            _activePersistedDownloads.Remove(validActiveDownload);

            //If this is the current download URL..
            if (Instance.AudioWithCurrentDownloadDetails.AudioWithCurrentDownloadUrl == validActiveDownload.DownloadURI)
            {
                Instance.AudioWithCurrentDownloadDetails.CurrentDownloadDetails = null;
                Instance.AudioWithCurrentDownloadDetails.AudioWithCurrentDownloadUrl = null;
            }

            if ((null != _persistedDownloadsService) &&
                (_persistedDownloadsService.IsPresent(validActiveDownload)))
                _persistedDownloadsService.Remove(validActiveDownload);

            //Update the searchresultsDownloadState. Once its downloading it starts from Zero
            //Images will not come
            int count = _persistedDownloadsService.GetActiveDownloads().Count;
            // With no downloads left, the portal download state goes back to zero so results do
            // not show download images.
            if (count == 0) //No downloads are there to be shown on portal. so resetting it
            { SearchResult.SearchResultsDownloadState = 0; }
        }

        //User logged out successfully
        private void LogoutSuccess(IEventMessage<bool> e)
        {
            //Application Service Callback111
            Dispatcher.BeginInvoke(() =>
            {

                UiHelper.SignoutToLoginScreen();
                LibraryInformation.HomeTreeViewItem._isRadioNode = true;
                LibraryInformation.HomeTreeViewItem.IsExpanded = false;
                Playlist.PlaylistNodeType = new PlaylistDetails();
                RadioParameters.RadioInitialScreenDetails = new RadioInitialScreenBasedOnRadioID();
                PlaylistService.ClearPlaylistRelatedInfo();
                ApplicationCore.RadioLoadedInLeftTree = false;

                //Clear Playlist
                ctrlDataGridPlaylist.ReplacePlaylistWith(null);

                //Change visual state, to make controls appear
                //parent canvas to base player
                AddControl(LayoutContainerGrid, ctrlPlayer,
                        Convert.ToInt32(ResourceManager.GetKeyValue(BPXPOSITION)),
                        Convert.ToInt32(ResourceManager.GetKeyValue(BPYPOSITION)));

                GridListBox.Visibility = Visibility.Visible;
                ctrlListBox.Visibility = Visibility.Visible;
                ctrlListBox.ListType = LinkViewTypes.Recent;
                ctrlListBox.ItemContainerStyle = this.Resources[
                    "LinkListContainer"] as Style;
                ctrlListBox.Task = ListItemModes.Actionable;
                LibraryInformation.SelectedTreeItemCategory = TreeItemType.None;
                LibraryInformation.DownloadAndShareEnable = false;
                if (ctrlTreeView.SelectedItem != null)
                {
                    // Playlist nodes that stay selected after logout are marked logged-out, which
                    // tells the node it is not clickable any more.
                    TreeItem prevItem = ctrlTreeView.SelectedItem as TreeItem;
                    //Inform TreeItem that this node is not clickable because we have logged out
                    if (prevItem.NodeType == TreeItem.Type.Playlist)
                        ((TreeItem)ctrlTreeView.SelectedItem)._isLoggedOut = true;
                }

                _cmdParsingService.ClearCommandHandlers();
                DisableAuthenticatedUIElements();
                DisableRadioButtonClicks();
                GridSigninSignup.Visibility = Visibility.Visible;
                Pagination.NextPageNode = null;
                Pagination.PreviousPageNode = null;
                PlaylistDescriptionTooltip.ToolTip.Visibility = Visibility.Collapsed;
                PlaylistDescriptionTooltip.ToolTip.Disable2ndLevel = false;

                //for the logout case, update the ad-arguments to the null fields
                UpdateAdArgumentReplacements(new List<string>());


                DataGridHolder.Margin = new Thickness(0, 0, 18, 10);
                DataGridShadowRectangle.Margin = new Thickness(0, 0, -20, 0);
                DownButton.Visibility = Visibility.Collapsed;

                //reset search option on signout
                ctrlSearchBox.Text = string.Empty;
                ctrlSearchHomeBox.Text = string.Empty;
                searchOption.SelectedIndex = 0;
                GridAvailable.Visibility = Visibility.Visible;
                Playlist.m_lastActivePlaylist = 0;

                //Clear the Breadcrumb and Flag
                ClearBreadcrumbAndFlag();
            });

        }

        private void ClearBreadcrumbAndFlag()
        {
            // The breadcrumb, flag and portal links are reset only when the breadcrumb has
            // entries; an empty breadcrumb is left as it is.
            if (ctrlBreadcrumbPortalLinks.ListItems.Count() > 0)
            {
                ClearBreadcrumb();
                SetFlagImage(true);
                SetPortalLinksListBoxItems();
            }
        }

        private void ClearBreadcrumb()
        {
            // A new dictionary replaces the ad token map, so replacement values from the previous
            // breadcrumb are dropped along with it.
            _adArgumentsReplacements = new Dictionary<ReplaceableTokens, string>();
            ctrlBreadcrumbPortalLinks.ListItems.Clear();
        }

        private void ClearLinksVisited()
        {
            ctrlLinksVisited.Items.Clear();
        }

        //Display login screen
        private void ClickLogin(IEventMessage<MouseButtonEventArgs> e)
        {
            Playlist.m_lastActivePlaylist = 0;
            ctrlDataGridPlaylist.EmptyTextBox();
            UiHelper.PlayerLayoutControls.GridSigninSignup.Visibility = Visibility.Visible;
            DownButton.Visibility = Visibility.Collapsed;
            DataGridHolder.Margin = new Thickness(0, 0, 18, 10);
            DataGridShadowRectangle.Margin = new Thickness(0, 0, -20, 0);
            GridAvailable.Visibility = Visibility.Visible;

            if (ctrlTreeView.SelectedItem != null)
            {
                TreeItem prevItem = ctrlTreeView.SelectedItem as TreeItem;
                //Inform TreeItem that this node is not clickable because we have logged out
                if (prevItem.NodeType == TreeItem.Type.Playlist)
                    ((TreeItem)ctrlTreeView.SelectedItem)._isLoggedOut = true;
            }

            //Do some cleanup just to be sure
            ctrlDataGridPlaylist.ReplacePlaylistWith(null);
        }

        //Feature:2012: 05/07/2013 : SignUp Process
        private void ClickSignup(IEventMessage<MouseButtonEventArgs> e)
        {
            //Signup General
        }

        private void DownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Image _btn = (Image)sender;
            _btn.Source = (BitmapImage)ResourceManager.GetKeyValue(DOWNBUTTON_PNG_HOVER);
        }

        private void DownButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Image _btn = (Image)sender;
            _btn.Source = (BitmapImage)ResourceManager.GetKeyValue(DOWNBUTTON_PNG);
        }



        /// <summary>
        /// Depth-first search by exact Name, returning the first match or null; T is not used to
        /// filter the result. Returns null for a null root or when nothing matches.
        /// </summary>
        private static FrameworkElement FindFrameworkElementByName<T>(FrameworkElement ctrlTest, string name)
        {
            if (ctrlTest == null) return null;

            if (name.Equals(ctrlTest.Name))
                return ctrlTest;

            FrameworkElement ctrlFound = null;
            int iChildCount = VisualTreeHelper.GetChildrenCount(ctrlTest);
            // For this one header name the children are searched from last to first, so when
            // several descendants share the name the last one in visual order wins; every other
            // name returns the first one found.
            if (name == "FirstMidSizeButtonColumnHeader")
            {
                for (int i = iChildCount - 1; i >= 0; i--)
                {
                    var ctrlChild = (FrameworkElement)VisualTreeHelper.GetChild(ctrlTest, i);
                    ctrlFound = FindFrameworkElementByName<T>(ctrlChild, name);
                    if (null != ctrlFound)
                        return ctrlFound;
                }
            }
            else
            {
                for (int i = 0; i < iChildCount; i++)
                {
                    var ctrlChild = (FrameworkElement)VisualTreeHelper.GetChild(ctrlTest, i);
                    ctrlFound = FindFrameworkElementByName<T>(ctrlChild, name);
                    if (null != ctrlFound)
                        return ctrlFound;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every logical descendant assignable to T, at any depth, in pre-order. Returns
        /// null (not an empty list) for a null container, so callers that chain LINQ on the result
        /// must pass a non-null element.
        /// </summary>
        private static List<T> DescendantsOfType<T>(DependencyObject container) where T : DependencyObject
        {
            if (container == null)
                return null;
            var list = new List<T>();
            foreach (var child in LogicalTreeExtensions.Children(container))
            {
                if (child is T)
                    list.Add(child as T);
                list.AddRange(child.DescendantsOfType<T>());
            }
            return list;
        }

        private void FileRename_OnClick(object sender, RoutedEventArgs e)
        {
            if (playlistContextMenu.SelectedItem == null) return;
            // SelectedValue is read after checking SelectedItem only; a selected item whose value
            // is null would throw here.
            string selectedValue = playlistContextMenu.SelectedValue.ToString();
            switch (selectedValue)
            {
                case FILERENAME_CONTEXTMENU:
                    //To make the selected tree item editable
                    var ctrlSelectedTreeItem = ctrlTreeView.SelectedItemContainer as TreeViewItem;
                    if (null == ctrlSelectedTreeItem) return;

                    IEnumerable<TextBox> textboxes = DescendantsOfType<TextBox>(ctrlSelectedTreeItem);
                    // First() throws if the tree item template holds no TextBox, so the editable
                    // template must always contain at least one.
                    var tb = textboxes.First();
                    TreeItem ti = (_selectedTreeItem as TreeItem);
                    // Only playlist and sharelist nodes can be renamed; other node types leave the
                    // TextBox read-only.
                    if (ti.NodeType != TreeItem.Type.Playlist && ti.NodeType != TreeItem.Type.Sharelist)
                        return;
                    tb.IsReadOnly = false;
                    // The Tag keeps the name before editing; the key-down and lost-focus handlers
                    // compare the Text against it to tell whether a rename is needed.
                    tb.Tag = tb.Text;
                    // The original text is stored as the current playlist id, and it is the value
                    // passed to Rename as the item to rename.
                    _playlistService.CurrentPlaylistId = tb.Tag.ToString();
                    //Campaign
                    tb.PreviewKeyDown += tbPlaylist_PreviewKeyDown;
                    tb.Focus();
                    break;
            }

        }

        //Use Preview key down to catch pressing enter first
        private static bool isRenameOk = false;
        private TreeItem _pendingTreeItem;

        private void tbPlaylist_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (null == tb) return;
            if (e.Key == Key.Enter)
            {   //Playlist not being saved when we highlight the text and rename it.//Intentionally calling same method for both focusout and keydown.
                // Rename is sent only when the text differs from the name saved in Tag; an
                // unchanged name just leaves edit mode.
                if ((String)(sender as TextBox).Tag != tb.Text)
                {
                    isRenameOk = true;

                    //Prevent multiple renames
                    tb.PreviewKeyDown -= tbPlaylist_PreviewKeyDown;
                    _playlistService.Staging_Tag = tb.Text;
                    _playlistService.Rename(_playlistService.CurrentPlaylistId,
                        tb.Text, sender, UiHelper.PlaylistRenameTemplate);

                }
                else //Playlist not updating when text is not modified.
                {
                    tb.IsTabStop = false;
                    tb.IsReadOnly = true;
                    // Moving focus to the grid takes the caret out of the text box, which ends
                    // editing visually.
                    ctrlDataGridPlaylist.Focus();
                    isRenameOk = true;
                    UiHelper.renameSuccess = true;

                }
            }
        }

        //Save rename if user moves away from it
        private void tbPlaylist_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (null == tb) return;

            // Runs only when the text changed and isRenameOk was set by an earlier Enter; clearing
            // the flag first stops a second lost-focus from renaming again.
            if (((String)(sender as TextBox).Tag != tb.Text) && isRenameOk)
            {
                isRenameOk = false;
                tb.PreviewKeyDown -= tbPlaylist_PreviewKeyDown;
                _wasPlaylistRenamed = true;
                _playlistService.Staging_Tag = tb.Text;
                _playlistService.Rename(_playlistService.CurrentPlaylistId, tb.Text, sender, UiHelper.PlaylistRenameTemplate);
            }
        }

        private void SinglePoint_MouseEnter(object sender, MouseEventArgs e)
        {
            DynamicTextBlock _text = (DynamicTextBlock)sender;
            _text.TextDecorations = TextDecorations.Underline;
        }

        private void SinglePoint_MouseLeave(object sender, MouseEventArgs e)
        {
            DynamicTextBlock _text = (DynamicTextBlock)sender;
            _text.TextDecorations = TextDecorations.None;
        }

        #endregion

        private void SignInButton_OnClick(object sender, RoutedEventArgs e)
        {
            GridSigninSignup.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
