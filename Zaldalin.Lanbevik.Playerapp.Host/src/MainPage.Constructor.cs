/*
 * Sets up the main page, keeps the player to a single running instance, and turns numbered files
 * in a commands folder into player commands. The constructor builds the shared collections and
 * controls, then claims a named local message receiver; if another instance already holds that
 * name, the window closes. MainPage_Loaded attaches the input, window and popup handlers and calls
 * Init. Outside macOS it then starts a 2-second timer. Each tick reads the newest command file,
 * deletes the whole batch and passes the command text to the parsing service. On application exit
 * the page saves the grid state and signs out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Messaging;
using System.Windows.Threading;
using Zaldalin.Solsavan.ListBoxWithDropDown;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.PopupWindow.Views;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class MainPage : UserControl, ILogReporter
    {
        
        #region "Private Members"

        /// <summary>
        /// Stays empty on macOS, where the constructor never sets it and the command timer is never
        /// started. Elsewhere it holds the commands folder path built in the constructor.
        /// </summary>
        private string commandFolderPath = string.Empty;
        private Uri PreviousPageUrl = null;
        /// <summary>
        /// The application settings store. Init reads and writes the ShowUserGuidePopup value
        /// through it.
        /// </summary>
        private IsolatedStorageSettings Settings = IsolatedStorageSettings.ApplicationSettings;
        private string HomeUrl = string.Empty;
        private bool _playRadioFromTop = false;
        private bool _webBrowserLoaded = false;
        private Zaldalin.Solsavan.Resource.Icons _iconsTree = new Zaldalin.Solsavan.Resource.Icons();
        private bool _radioLoadedFirstTime = true;
        private bool _isFromSearchHome = false;
        private bool isVisibleMyLanbevik = false;
        private List<RadioArtist> _radioArtists = new List<RadioArtist>();
        private bool isBrowserItem = false;
        private bool _radioLoading = false;
        private bool _requestinProgress = false;
        private bool _addToRecentlyVisited = true;
        private bool _switchToWebBrowser = true;
        private RequestsService _requestsService = new RequestsService();
        private ObservableCollection<PortalLinkVisitedItem> portalLinks = new ObservableCollection<PortalLinkVisitedItem>();
        private ObservableCollection<LinkVisited> linksVisited = new ObservableCollection<LinkVisited>();
        private List<LinkVisited> ListSiteMap = new List<LinkVisited>();
        private List<string> UserDropDownOptionList = new List<string>();
        private bool isCommandTimerStarted = false;
        /// <summary>
        /// Polls the commands folder. MainPage_Loaded sets it to 2000 ms and starts it only outside
        /// macOS.
        /// </summary>
        private DispatcherTimer _commandReadTimer = new DispatcherTimer();
        private DispatcherTimer _notificationTimer = new DispatcherTimer();
        /// <summary>
        /// Init gives this timer a 3-second interval and the HideMessageNotification tick handler,
        /// but does not start it.
        /// </summary>
        private DispatcherTimer _messageTimer = new DispatcherTimer();
        private List<Notification> _notifications = new List<Notification>();
        private List<string> _preserveLinkVisited = new List<string>();
        private List<LinkVisited> _preserveSiteInfo = new List<LinkVisited>();
        private bool _isLogEnabled = false;
        private SortDescription playlistSortDescription = default(SortDescription);
        private string activeSearchText = string.Empty;
        private PopupAddToLibrary _AddToLibrary = new PopupAddToLibrary();
        private PopupOptions _OptionsPopup = new PopupOptions();
        private bool IsAddtolibrary = false;
        private string _radioArtistName = string.Empty;
        private bool _isInvitationCodeChecked = false;
        private bool _isInvitationCodeRequired = false;
        private string _featuredRadioUrl = string.Empty;
        private int iSizeChangeCounter = 0;

        #endregion

        #region "Constructor"
        bool _fireSelectionChange = true;
        bool _loadMediaLibrary = true;
        private bool _currentFileDownloadingCompleted = false;
        /// <summary>
        /// Null when the page is built. Every command parse in the timer tick receives its current
        /// value.
        /// </summary>
        public TrialPeriodResponse trialPeriodResponse = null;
        public MainPage() {
            // These lists and the lock object are created before InitializeComponent and Init run,
            // so nothing wired during startup finds them null.
            _lockDownloads = new object();
            _suggestions = new List<string>();
            _adArgumentsReplacements = new Dictionary<ReplaceableTokens, string>();
            _activeDownloads = new List<ActiveDownload>();
            _activePlaylistDownloads = new List<ActiveDownload>();
            _activePersistedDownloads = new List<ActiveDownload>();
            _activeStreaming = new List<PlaylistItem>();
            _activeRadio = new List<PlaylistItem>();

            // The browser is built in code and starts fully transparent.
            ctrlWebBrowser = new WebBrowser();
            ctrlWebBrowser.Opacity = 0;
           
            _customcursor = new CustomCursor();
            InitializeComponent();
            // Named elements such as RootLayout are only assigned inside InitializeComponent, so
            // the custom cursor can be added to it only after that call.
            RootLayout.Children.Add(_customcursor);
            InitializeMainPage();
            // Listen throws ListenFailedException when another receiver already uses this name,
            // and that is how a second running copy is detected. That copy closes its window and
            // returns at once. It never attaches the Loaded and Exit handlers and never sets the
            // command folder. On macOS no receiver is created, so nothing stops a second copy
            // there.
            try {
                if (System.Environment.OSVersion.Platform != PlatformID.MacOSX) {
                    LocalMessageReceiver messageReceiver = new LocalMessageReceiver("singleinstanceqtrax");
                    messageReceiver.Listen();
                }
            } catch (ListenFailedException) {
                Application.Current.MainWindow.Close();
                return;
            }
            // Most of the wiring waits for Loaded. Exit runs the save and sign-out steps in
            // MainPage_Unloaded.
            Loaded += MainPage_Loaded;
            Application.Current.Exit += MainPage_Unloaded;

            
            if (System.Environment.OSVersion.Platform != PlatformID.MacOSX)
            {
                string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.DoNotVerify);
                root = Path.GetDirectoryName(root) ?? string.Empty;
                commandFolderPath = Path.Combine(root, "Lanbevik", "Player", "Commands");
            }
        }
        #endregion

        #region "Methods (private)"

        /// <summary>
        /// Shows a 300 by 100 busy popup. A null message falls back to the localized busy text, and
        /// the close button appears only when asked for.
        /// </summary>
        private void ShowBusyIndicator(string msg = null, bool doShowCloseButton = false)
        {
            var busyIndicator = new PopupBusyIndicator();
            busyIndicator.Message = msg ?? Zaldalin.Solsavan.Resource.LanguageResources.ApplicationStrings.ApplicationBusyText;
            ctrlPopupWindow.Show(busyIndicator, "", 300, 100, doShowCloseButton);
        }

        /// <summary>
        /// Each prefix in the client list is served by the client HTTP stack, and each prefix in
        /// the browser list by the browser stack. RegisterPrefix returns false for a prefix that is
        /// already registered, and that result is not checked. So a prefix in both lists keeps the
        /// client stack.
        /// </summary>
        private void WebRequestRegisterPrefix()
        {
            foreach (var prefix in Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters.ClientHttpWebRequests)
            {
                WebRequest.RegisterPrefix(prefix, System.Net.Browser.WebRequestCreator.ClientHttp);
            }

            foreach (var prefix in Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters.BrowserHttpWebRequests)
            {
                WebRequest.RegisterPrefix(prefix, System.Net.Browser.WebRequestCreator.BrowserHttp);
                
            }
        }

        /// <summary>
        /// Both branches redraw the brush before changing visibility. _isWebBrushView always ends
        /// as the opposite of isBrowserVisible.
        /// </summary>
        private void ToggleBrowserForSuggestions(bool isBrowserVisible) {
            if (isBrowserVisible)
            {
                ctrlWebBrowserBrush.Redraw();
                ctrlWebBrowser.Visibility = Visibility.Visible;
                ctrlRightAdRegion.ToggleBrowserVisibility(true);
                _isWebBrushView = false;
            }
            else
            {
                ctrlWebBrowserBrush.Redraw();
                ctrlWebBrowser.Visibility = Visibility.Collapsed;
                ctrlRightAdRegion.ToggleBrowserVisibility(false);
                _isWebBrushView = true;
            }
        }

        /// <summary>
        /// Offline items match on the string form of MediaSource and online items on DownloadUrl;
        /// the first match is returned. For example, an online item whose DownloadUrl equals that
        /// of the third entry returns the third entry, even if its MediaSource differs. A null item
        /// or no match gives null. Each branch scans the source twice, once to count and once to
        /// fetch.
        /// </summary>
        private PlaylistItem FindItemInCollection(PlaylistItem playlistItem, IEnumerable<PlaylistItem> PlaylistItemsSource)
        {
            if (playlistItem != null && playlistItem.IsOffline && PlaylistItemsSource.Where(i => i.MediaSource.ToString().Equals(playlistItem.MediaSource.ToString())).Count() > 0)
                return PlaylistItemsSource.Where(i => i.MediaSource.ToString().Equals(playlistItem.MediaSource.ToString())).FirstOrDefault();

            else if (playlistItem != null && !playlistItem.IsOffline && PlaylistItemsSource.Where(i => i.DownloadUrl.Equals(playlistItem.DownloadUrl)).Count() > 0)
                return PlaylistItemsSource.Where(i => i.DownloadUrl.Equals(playlistItem.DownloadUrl)).FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Shows msg in a 300 by 200 error popup. OK passes isSelectOldTreeItemOnClose to the close
        /// handler. What Report Bug does depends on the popup title at the moment it is pressed.
        /// </summary>
        private void ShowError(string msg, bool isSelectOldTreeItemOnClose = false)
        {
            PopupError popupErrorUI = new PopupError();
            popupErrorUI.ErrorMessage = msg;
            popupErrorUI.OnOkButtonClicked += (o, e) =>
                {
                    _popupError_ClosePopupWindow(isSelectOldTreeItemOnClose);
                };
            popupErrorUI.OnReportBugButtonClicked += (o, e) =>
                {
                    // From the "Report Bug" view the report, with the message as edited, goes out.
                    if (ctrlPopupWindow.PopupWindowTitle == "Report Bug")
                    {
                        _popupError_OnReportBugButtonClicked(popupErrorUI);
                        return;
                    }
                    // The first press blocks the tab and shows a placeholder message box under the
                    // Report Bug title. It then shows the same error view again at 400 by 500
                    // under that title, so the next press takes the sending branch above.
                    ctrlPopupWindow.ToggleBlockTab();
                    PopupMessageBox popUpDummy = new PopupMessageBox();
                    popUpDummy.AddButtonOption(string.Empty, default(MessageBoxOptions));
                    ctrlPopupWindow.Show(popUpDummy, "Report Bug", 400, 500, false);
                    ctrlPopupWindow.Show(popupErrorUI, "Report Bug", 400, 500, true);
                };
            ctrlPopupWindow.Show(popupErrorUI, "Error/Notice", 300, 200, true);
        }
        #region Events

        #region Form Events

        /// <summary>
        /// Runs on application exit. The sort and ordering of the selected tree item are saved
        /// before the sign-out page loads and the view switches to the browser node. Any failure is
        /// logged together with the sign-out address, and exit goes on.
        /// </summary>
        void MainPage_Unloaded(object sender, EventArgs e) {
            try
            {
                SaveSortDescriptions(_selectedTreeItem);
                SaveOrdering(_selectedTreeItem);
                LoadPage("http://portal.example/logoutUserAction.do?ver=VS.2013.08.07.002&action=logout");
                SwitchTo(_browserTreeItem);
                isVisibleMyLanbevik = false;
                SwitchAuthenticationStates(false);
            }
            catch (Exception ex)
            {
                DoLog(new LogInfo(ex, "SignOutButton_Click", LogInfo.LogType.Error));
                DoLog(new LogInfo(string.Format(CultureInfo.InvariantCulture, "url: {0}", "http://portal.example/logoutUserAction.do?ver=VS.2013.08.07.002&action=logout"), "SignOutButton_Click"));
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e) {
            try
            {
                // A failure while sending the usage report is ignored, so loading goes on with the
                // handlers below.
                CheckNotification();
            }
            catch
            {

            }

            // These handlers are attached on load rather than in the constructor. So they exist
            // only in an instance that passed the single-instance check.
            KeyDown += MainPage_KeyDown;
            OnLogReady += new EventHandler<LoggerEventArgs>(_OnLogReady);

            MouseLeftButtonUp += new MouseButtonEventHandler(MainPage_MouseLeftButtonUp);

            DoLog(new LogInfo("Initializing move/resize elements...", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Initialization));

            MenuHeader.MouseLeftButtonDown += Appheader_MouseLeftButtonDown;
            Appheader.MouseLeftButtonDown += Appheader_MouseLeftButtonDown;
            
            rectResizeRight.MouseLeftButtonDown += rectResizeRight_MouseLeftButtonDown;
            rectResizeLeft.MouseLeftButtonDown += rectResizeLeft_MouseLeftButtonDown;
            rectResizeTop.MouseLeftButtonDown += rectResizeTop_MouseLeftButtonDown;
            rectResizeBottom.MouseLeftButtonDown += rectResizeBottom_MouseLeftButtonDown;
            topLeftCorner.MouseLeftButtonDown += topLeftCorner_MouseLeftButtonDown;
            topRightCorner.MouseLeftButtonDown += topRightCorner_MouseLeftButtonDown;
            bottomLeftCorner.MouseLeftButtonDown += bottomLeftCorner_MouseLeftButtonDown;
            bottomRightCorner.MouseLeftButtonDown += bottomRightCorner_MouseLeftButtonDown;
            DoLog(new LogInfo("Move/resize elements initialized.", "_initParamsService_ParseInitParamsCompleted", LogInfo.LogType.Initialization));

            ctrlPopupWindow.PopupWindowOpened += ctrlPopupWindow_PopupWindowOpened;
            ctrlPopupWindow.PopupWindowClosed += ctrlPopupWindow_PopupWindowClosed;
            //Force Check Online status
            IsOnline = false;
            SetupNetworkChange();

            carouselControl.OpenWhatsNewPage += new EventHandler(carouselControl_OpenWhatsNewPage);
            
            // Init runs after the popup and network handlers are attached, and the command timer
            // starts only after Init. So the parsing service and its handlers are in place before
            // the first tick. If Init returns early on a folder error, _cmdParsingService is never
            // created, and a command tick's exception falls to the outer catch.
            Init();
            if (System.Environment.OSVersion.Platform != PlatformID.MacOSX)
            {
                // 2000 ms between reads. On macOS no timer runs, which matches the empty
                // commandFolderPath there.
                _commandReadTimer.Interval = new TimeSpan(0, 0, 0, 0, 2000);
                _commandReadTimer.Tick += _commandReadTimer_Tick;
                _commandReadTimer.Start();
            }
        }

        private void carouselControl_OpenWhatsNewPage(object sender, EventArgs e) {
        }

        /// <summary>
        /// Reads only the newest numbered command file in the folder. A missing folder, or any
        /// error other than an authentication one, is swallowed, and the next tick tries again.
        /// </summary>
        private void _commandReadTimer_Tick(object sender, EventArgs e) {

            try
            {
                var lastCommand = string.Empty;
                var commandFileIds = new List<long>();
                IEnumerable<string> Files = Directory.EnumerateFiles(commandFolderPath);
                foreach (var file in Files)
                {
                    long fileid = 0;
                    // Only names that are a whole Int64 number count. A file named 17 is a
                    // command; 17.txt is ignored and never deleted.
                    if (Int64.TryParse(Path.GetFileName(file), out fileid))
                    {
                        commandFileIds.Add(fileid);
                    }
                }

                if (commandFileIds.Count > 0)
                {
                    try
                    {
                        // The highest id is taken as the newest command; files 5, 12 and 9 give
                        // 12.
                        lastCommand = commandFileIds.OrderByDescending(e1 => e1).ElementAt(0).ToString();
                    }
                    catch
                    {
                    }
                }

                if (string.IsNullOrEmpty(lastCommand)) return;

                IEnumerable<string> commands = File.ReadLines(Path.Combine(commandFolderPath, lastCommand));
                string strCommand = string.Empty;
                bool IsValidCommand = false;
                // Every line that is not the opening or closing tag overwrites strCommand, so only
                // the last such line is kept. The closing tag marks the file as complete: lines
                // open-tag, a, b, close-tag give command b. A file without the closing tag is left
                // in place and read again on later ticks.
                foreach (string commandLine in commands)
                {
                    if (commandLine != "<LanbeVikCommand>" && commandLine != "</LanbeVikCommand>")
                    {
                        strCommand = commandLine;
                    }
                    IsValidCommand = commandLine == "</LanbeVikCommand>" ? true : IsValidCommand;
                }

                if (IsValidCommand)
                {
                    try
                    {
                        // The files go before the command runs, so a command that throws is not
                        // read again at the next tick.
                        foreach (long file in commandFileIds)
                        {
                            // Every numbered file is removed, not only the newest, so older unread
                            // commands are dropped.
                            var path = Path.Combine(commandFolderPath, file.ToString());
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                        }
                        // Parse receives the command text, the current visibility flag and the
                        // trial response. A false result puts the page back on the sign-in page in
                        // the signed-out state.
                        bool IsLoggedIn = _cmdParsingService.Parse(strCommand, isVisibleMyLanbevik, trialPeriodResponse);
                        if (!IsLoggedIn)
                        {
                            ShowSigninPage(true);
                            SwitchAuthenticationStates(false);
                        }

                    }
                    catch (AuthenticationException ex)
                    {
                        // Only authentication failures are shown to the user. Other exceptions
                        // fall to the outer catch.
                        ShowError(ex.Message);
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Sends a one-way usage report tagged with the machine id and whether a notification is
        /// installed. The response is not read, and no completion handler is attached.
        /// </summary>
        private void CheckNotification()
        {
            bool isNotificationPresent = Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters.IsNotificationExists();
            WebClient usageClient = new WebClient();
            usageClient.DownloadStringAsync(new Uri("http://usage.example/AppUsageDataServlet?type=installer&source=playerlaunch" + Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters.MachineId + "&version=VS.2013.08.07.002&isnotificationinstalled=" + (isNotificationPresent == true ? "true" : "false")));
        }
        #endregion

        void MainPage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag that began in the portal page. The drag state is cleared, the drag
            // cursor hidden, and the page's onDrag script is told none.
            if (isDraggingfromPortal)
            {
                isDraggingfromPortal = false;
                DragItemTitle = string.Empty;
                _customcursor.HideCursor();
                ctrlWebBrowser.InvokeScript("onDrag", new string[] { "none" });
            }
        }

        void MainPage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the page clears the drag state, but does not hide the cursor or notify the
            // page.
            isDraggingfromPortal = false;
            DragItemTitle = string.Empty;
        }

        void MainPage_MouseEnter(object sender, MouseEventArgs e)
        {
            // The page is asked for the title of an item being dragged, through its checkdraging
            // script, only when both the browser and its holder are visible. A non-empty title
            // starts a drag with the custom cursor at the pointer; otherwise the drag state is
            // cleared. Script failures are logged, not rethrown.
            if (ctrlWebBrowser.Visibility == Visibility.Visible && WebBrowserHolder.Visibility == Visibility.Visible)
            {
                try
                {
                    var title = ctrlWebBrowser.InvokeScript("checkdraging");
                    if (title != null && !string.IsNullOrEmpty(title.ToString()))
                    {
                        isDraggingfromPortal = true;
                        DragItemTitle = title.ToString();
                        _customcursor.MoveTo(e.GetPosition(null),title.ToString());
                    }
                    else
                    {
                        isDraggingfromPortal = false;
                        DragItemTitle = string.Empty;
                        _customcursor.HideCursor();
                    }
                }
                catch (Exception ex)
                {
                    DoLog(new LogInfo(ex, "MainPage_MouseMove", LogInfo.LogType.Initialization));
                }
            }
        }
        void MainPage_MouseMove(object sender, MouseEventArgs e)
        {
            // While a drag is under way, the custom cursor follows the pointer and shows the
            // dragged title.
            if (isDraggingfromPortal)
            {
                _customcursor.MoveTo(e.GetPosition(null), DragItemTitle);
            }
        }

        #endregion

       #endregion

    }
}
