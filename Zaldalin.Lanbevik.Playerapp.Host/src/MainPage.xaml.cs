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
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.DataGridPlayList;
using Zaldalin.Solsavan.LinksListBoxControl.Controls;
using Zaldalin.Solsavan.RecentVisitedRadio.Controls;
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
        /// The page's own wiring, run once by the constructor (MainPage.Constructor.cs) after InitializeComponent.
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
            _suggestionsService.Found += (s, e) => ShowSuggestions(e);

            ctrlWebBrowser.KeyDown += MainPage_KeyDown;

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
            scrollViewerBreadcrumb.MouseEnter += scrollViewerBreadcrumb_MouseEnter;
            scrollViewerBreadcrumb.MouseLeave += scrollViewerBreadcrumb_MouseLeave;

            //Right Region and Ad Footer
            ArtistImage.MouseEnter += artistImage_OnMouseEnter;
            ArtistImage.MouseLeave += artistImage_OnMouseLeave;

            //Radio listeners
            ctrlRadioVisited.PlayAllClicked += ctrlRadioVisited_OnPlayAllClicked;
            ctrlRadioSuggested.PlayAllClicked += ctrlRadioSuggested_OnPlayAllClicked;

            //Setup a callback when item is removed from either datagrid
            ctrlDataGridPlaylist.DataGridItemRemovedCallback += ctrlDataGridPlaylist_ItemDeleted;

            //Add a callback for playlist dragging ending, to complete
            //any actions on or external to the DataGrid
            ctrlDataGridPlaylist.OnMouseLeftButtonUpCallback += MainPage_MouseLeftButtonUp;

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
        private TreeItem _playlistTreeItem;
        private TreeItem _sharelistTreeItem;
        private TreeItem _radioTreeItem;

        //Actions to perform on logon or signup
        private AuthenticationService _authService;
        private PlaylistService _playlistService;
        private LinkVisitedService _linkVisitedService;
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

        //Keys of the values the page reads through ResourceManager
        private const string BPXPOSITION = "BasePlayerXPosition";
        private const string BPYPOSITION = "BasePlayerYPosition";
        private const string DOWNBUTTON_PNG = "DownButtonPng";
        private const string DOWNBUTTON_PNG_HOVER = "DownButtonPngHover";
        //The playlist context menu's entry that renames the selected playlist
        private const string FILERENAME_CONTEXTMENU = "Rename";

        private ApplicationResources _resourceManager;

        /// <summary>
        /// The application's images and layout values; the page's own (the down button's images,
        /// the player's place on the sign-out layout) are added to it when it is set.
        /// </summary>
        private ApplicationResources ResourceManager
        {
            get { return _resourceManager; }
            set
            {
                _resourceManager = value;
                _resourceManager[DOWNBUTTON_PNG] = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/Down.png", UriKind.Relative));
                _resourceManager[DOWNBUTTON_PNG_HOVER] = new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/DownHover.png", UriKind.Relative));
                _resourceManager[BPXPOSITION] = 0;
                _resourceManager[BPYPOSITION] = 0;
            }
        }

        private EventAggregator EventAggregator { get; set; }

      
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
            if (control.FindAncestor<Panel>() != parentControl)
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

            // The downloader reports its content; the download it belongs to is looked up, and a
            // download no longer held (the finished-download handler has already dropped it) is left.
            var validActiveDownload = ActiveDownloadOf(eventArgs.ValidActiveDownload);
            if (validActiveDownload == null) return;

            // A download is stored and added to the in-memory list only once, even if the
            // completion event fires more than once for it; saving the completed download to the
            // playlist service still runs every time.
            if (!_activePersistedDownloads.Contains(validActiveDownload))
            {
                // The persisted-downloads service may not be created yet, in which case only the
                // in-memory list is updated.
                if (_persistedDownloadsService != null)
                    _persistedDownloadsService.Add(validActiveDownload);

                _activePersistedDownloads.Add(validActiveDownload);

            }

            _playlistService.SaveCompletedDownload(validActiveDownload);
        }

        private void ctrlDownloader_DownloadDeleted(object sender, DownloaderEventArgs eventArgs)
        {
            AlbumArtPathChecker(ctrlPlayer.Player.CurrentPlaylistItem);

            var validActiveDownload = ActiveDownloadOf(eventArgs.ValidActiveDownload);
            if (validActiveDownload == null) return;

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
                LibraryInformation.SelectedTreeItemCategory = TreeItem.Type.Root;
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
                SwitchAuthenticationStates(false);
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
            if (ctrlBreadcrumbPortalLinks.PortalLinks.Count() > 0)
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
            ctrlBreadcrumbPortalLinks.PortalLinks.Clear();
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
            foreach (var child in Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(container)).Select(i => VisualTreeHelper.GetChild(container, i)))
            {
                if (child is T)
                    list.Add(child as T);
                list.AddRange(DescendantsOfType<T>(child));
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
                    TreeItem ti = _selectedTreeItem;
                    // Only playlist and sharelist nodes can be renamed; other node types leave the
                    // TextBox read-only.
                    if (ti.NodeType != TreeItem.Type.Playlist && ti.NodeType != TreeItem.Type.Sharelist)
                        return;
                    tb.IsReadOnly = false;
                    // The Tag keeps the name before editing; the key-down and lost-focus handlers
                    // compare the Text against it to tell whether a rename is needed.
                    tb.Tag = tb.Text;
                    isRenameOk = false;
                    // The original text is stored as the current playlist id, and it is the value
                    // passed to Rename as the item to rename.
                    _playlistService.CurrentPlaylistId = tb.Tag.ToString();
                    //Campaign
                    tb.KeyDown += tbPlaylist_PreviewKeyDown;
                    tb.Focus();
                    break;
            }

        }

        //Key down catches pressing enter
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
                    tb.KeyDown -= tbPlaylist_PreviewKeyDown;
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

            // Runs only when the text changed and no Enter has renamed it yet; setting the flag
            // first stops a second lost-focus from renaming again.
            if (((String)(sender as TextBox).Tag != tb.Text) && !isRenameOk)
            {
                isRenameOk = true;
                tb.KeyDown -= tbPlaylist_PreviewKeyDown;
                _wasPlaylistRenamed = true;
                _playlistService.Staging_Tag = tb.Text;
                _playlistService.Rename(_playlistService.CurrentPlaylistId, tb.Text, sender, UiHelper.PlaylistRenameTemplate);
            }
        }

        private void SinglePoint_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBlock _text = (TextBlock)sender;
            _text.TextDecorations = TextDecorations.Underline;
        }

        private void SinglePoint_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock _text = (TextBlock)sender;
            _text.TextDecorations = null;
        }

        /// <summary>
        /// The download whose content the downloader reports, among the downloads in progress and
        /// those kept back for later; null when none holds it.
        /// </summary>
        private ActiveDownload ActiveDownloadOf(DownloadableContent content)
        {
            return _activeDownloads.Concat(_activePersistedDownloads).FirstOrDefault(d => d.DownloadableContent != null && d.DownloadableContent.Guid == content.Guid);
        }

        /// <summary>
        /// Once a download is deleted, the playing item's album art is checked: art that was a file
        /// of this computer and is gone is dropped.
        /// </summary>
        private void AlbumArtPathChecker(PlaylistItem current)
        {
            if (current != null && current.AlbumArtUrl != null && current.AlbumArtUrl.IsAbsoluteUri && current.AlbumArtUrl.IsFile && !System.IO.File.Exists(current.AlbumArtUrl.LocalPath))
                current.AlbumArtUrl = null;
        }

        /// <summary>
        /// No licence key came for a protected track: logged; Player_LicenseAcquisitionFailed tells
        /// the listener and moves on.
        /// </summary>
        private void player_OnUdrmNoKeyFound(object sender, CustomEventArgs<Exception> e)
        {
            DoLog(new LogInfo(e.Value, "player_OnUdrmNoKeyFound", LogInfo.LogType.Error, "No licence key for the protected track."));
        }

        private void player_OnUdrmLicenseExpired(object sender, CustomEventArgs<Exception> e)
        {
            DoLog(new LogInfo(e.Value, "player_OnUdrmLicenseExpired", LogInfo.LogType.Error, "The protected track's licence has expired."));
        }

        private void player_OnIsPlayingChanged(object sender, CustomEventArgs<bool> e)
        {
            DoLog(new LogInfo(e.Value ? "Playing" : "Not playing", "player_OnIsPlayingChanged", LogInfo.LogType.Debug));
        }

        /// <summary>
        /// A click on the grid's header background drops the stacked column sorts.
        /// </summary>
        private void ClearStackControl()
        {
            if (ctrlDataGridPlaylist.PCVSource != null)
                ctrlDataGridPlaylist.PCVSource.SortDescriptions.Clear();
        }

        /// <summary>
        /// The search box that has the focus is the one the suggestions go to.
        /// </summary>
        private void ctrlSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _isFromSearchHome = sender == ctrlSearchHomeBox;
        }

        private void ctrlSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ctrlSearchBox.IsDropDownOpen = false;
        }

        /// <summary>
        /// No suggestion came back: the box that asked shows none.
        /// </summary>
        private void SuggestionsService_OnCleared(object sender, EventArgs e)
        {
            _suggestions.Clear();
            if (_isFromSearchHome)
                ctrlSearchHomeBox.ItemsSource = null;
            else
                ctrlSearchBox.ItemsSource = null;
        }

        /// <summary>
        /// A download chosen in the download list; the list shows it selected, nothing else follows.
        /// </summary>
        private void DownloaderSelectionChanged(object sender, DownloadableContentInfoEventArgs e)
        {
        }

        /// <summary>
        /// A log entry published on the bus goes to the log console.
        /// </summary>
        private void CaptureLogMessage(IEventMessage<KeyValuePair<ILogReporter, LoggerEventArgs>> e)
        {
            _OnLogReady(e.Payload.Key, e.Payload.Value);
        }

        /// <summary>
        /// A single track to stream now is played.
        /// </summary>
        private void SingleStreamPlayAction(IEventMessage<PlaylistItem> e)
        {
            Play(e.Payload);
        }

        /// <summary>
        /// A sign-in that succeeded closes the sign-in screen.
        /// </summary>
        private void SigninSuccess(IEventMessage<bool> e)
        {
            if (e.Payload)
                GridSigninSignup.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The brush over the browser paints the page's browser.
        /// </summary>
        private void SynchronizeWebBrowser()
        {
            ctrlWebBrowserBrush.SetSource(ctrlWebBrowser);
        }

        /// <summary>
        /// A tree node that loses the selection leaves rename: its text boxes turn read-only.
        /// </summary>
        private void tvi_UnSelected(object sender, RoutedEventArgs e)
        {
            var container = sender as DependencyObject;
            if (container == null) return;
            foreach (TextBox tb in DescendantsOfType<TextBox>(container))
                tb.IsReadOnly = true;
        }

        /// <summary>
        /// The breadcrumb shows its scroll bar while the mouse is over it.
        /// </summary>
        private void scrollViewerBreadcrumb_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewerBreadcrumb.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void scrollViewerBreadcrumb_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewerBreadcrumb.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void artistImage_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ArtistImage.Cursor = Cursors.Hand;
        }

        private void artistImage_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ArtistImage.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// "Play all" of a radio list plays its first radio, as a click on it would.
        /// </summary>
        private void ctrlRadioVisited_OnPlayAllClicked(object sender, EventArgs e)
        {
            PlayFirstRadioOf(ctrlRadioVisited, RadioVisited_Click);
        }

        private void ctrlRadioSuggested_OnPlayAllClicked(object sender, EventArgs e)
        {
            PlayFirstRadioOf(ctrlRadioSuggested, RadioSuggested_Click);
        }

        private void PlayFirstRadioOf(RecentVisitedRadioControl list, EventHandler<CustomEventArgs<string>> click)
        {
            if (list.LinkItemsSource == null || list.LinkItemsSource.Count == 0) return;
            list.SelectedLink = list.LinkItemsSource[0];
            click(list, new CustomEventArgs<string>(list.SelectedLink.Url));
        }

        /// <summary>
        /// The ad arguments take the values in token order (album, artist, genre, track); a value
        /// not given is null.
        /// </summary>
        private void UpdateAdArgumentReplacements(List<string> values)
        {
            var tokens = new[] { ReplaceableTokens.ALBUM, ReplaceableTokens.ARTIST, ReplaceableTokens.GENRE, ReplaceableTokens.TRACK };
            for (int i = 0; i < tokens.Length; i++)
                _adArgumentsReplacements[tokens[i]] = i < values.Count ? values[i] : null;
        }

        /// <summary>
        /// The radio lists lose their selection, so a radio can be chosen again after signing in.
        /// </summary>
        private void DisableRadioButtonClicks()
        {
            ctrlRadioVisited.SelectedLink = null;
            ctrlRadioSuggested.SelectedLink = null;
            ctrlFeaturedRadio.SelectedLink = null;
            ctrlRadioRecentlyVisitedImageListBox.SelectedLink = null;
            ctrlRadioBookmarkImageListBox.SelectedLink = null;
        }

        /// <summary>
        /// The country flag is cleared (true) or shown (false).
        /// </summary>
        private void SetFlagImage(bool clear)
        {
            if (clear)
                Flag.Source = null;
            Flag.Visibility = clear ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The breadcrumb shows the page's portal links again.
        /// </summary>
        private void SetPortalLinksListBoxItems()
        {
            ctrlBreadcrumbPortalLinks.PortalLinks = portalLinks;
        }

        #endregion

        private void SignInButton_OnClick(object sender, RoutedEventArgs e)
        {
            GridSigninSignup.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
