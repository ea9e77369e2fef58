/*
 * Extends the media framework's SMFPlayer into a templated Silverlight player that adds license
 * acquisition, an emulated stop, repeat and shuffle, auto-hiding controls and playlist, an error
 * panel and out-of-browser window handling. InitPlayer turns startup XML into player,
 * authentication and playlist settings through a replaceable parser, then copies those settings
 * onto the base player. OnApplyTemplate looks up named template parts and wires their clicks and
 * mouse events, along with base events such as play-state and playlist-item changes, to private
 * handlers that mostly switch visual states. On every media load, OnMediaPluginLoaded opens local
 * file streams when needed, sizes the video and builds a fresh license acquirer. That acquirer's
 * events are re-raised as this class's public events and passed to overridable On methods.
 * AreControlsLocked and the _isStopEmulated flag are shared by Play, the stop paths and the
 * play-state handler, and they decide which actions and texts take effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Messaging;
using System.ComponentModel;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Xml.Linq;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.messaging;
using Zaldalin.Solsavan.media.LicenseAcquirer;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
using Zaldalin.Solsavan.media.BasePlayer.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Microsoft.SilverlightMediaFramework.Plugins;

namespace Zaldalin.Solsavan.media.BasePlayer
{
    using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
    
    /// <summary>
    /// This class provides abstraction of the Microsoft Smooth Streaming Media Player
    /// </summary>
    #region TemplateParts

    [TemplatePart(Name = SLPlayerTemplateParts.PlayerControlsHotSpotElement, Type = typeof(Grid))]
    [TemplatePart(Name = SLPlayerTemplateParts.ErrorHolderElement, Type = typeof(Grid))]
    [TemplatePart(Name = SLPlayerTemplateParts.ErrorTextElement, Type = typeof(TextBlock))]
    [TemplatePart(Name = SLPlayerTemplateParts.LAStatusViewerElement, Type = typeof(LAStatusViewer))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlayerControlsPinElement, Type = typeof(ToggleButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlayerInstallElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.MediaStopElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlayerRootElement, Type = typeof(Grid))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlaylistOpenElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlaylistCloseElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlaylistHotSpotElement, Type = typeof(Grid))]
    [TemplatePart(Name = SLPlayerTemplateParts.LocalFileOpenElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.BufferingElement, Type = typeof(BufferingElement))]
    [TemplatePart(Name = SLPlayerTemplateParts.AuthenticationWindowElement, Type = typeof(AuthenticationWindow))]
    [TemplatePart(Name = SLPlayerTemplateParts.FullScreenDoubleClickMonitor, Type = typeof(Grid))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlayerCloseElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.StatesToggleElement, Type = typeof(ToggleButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.SettingsToggleElement, Type = typeof(ToggleButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlayerResizeElement, Type = typeof(Grid))]
    [TemplatePart(Name = SLPlayerTemplateParts.SeekToLiveElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.CentralPlayElement, Type = typeof(ButtonBase))]
    [TemplatePart(Name = SLPlayerTemplateParts.CaptionsStreamSelectionElement, Type = typeof(Selector))]
    [TemplatePart(Name = SLPlayerTemplateParts.RetryMonitorElement, Type = typeof(RetryMonitorElement))]
    [TemplatePart(Name = SLPlayerTemplateParts.NoticeWindowElement, Type = typeof(NoticeWindow))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlaylistItemRepeatElement, Type = typeof(ToggleButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.PlaylistItemShuffleElement, Type = typeof(ToggleButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.ArtistUrlHyperlink, Type = typeof(HyperlinkButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.Song, Type = typeof(HyperlinkButton))]
    [TemplatePart(Name = SLPlayerTemplateParts.AlbumUrlHyperlink, Type = typeof(HyperlinkButton))]
    #endregion

    #region TemplateVisualStates

    [TemplateVisualState(Name = SLPlayerVisualStates.ControlsElementVisibility.Visible, GroupName = SLPlayerVisualStates.GroupNames.PlayerControlsElementVisibility)]
    [TemplateVisualState(Name=SLPlayerVisualStates.ControlsElementVisibility.Hidden, GroupName=SLPlayerVisualStates.GroupNames.PlayerControlsElementVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Started, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Failed, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Acquired, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Pending, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Ended, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Hidden, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.LicenseAcquisitionStates.Unencrypted, GroupName = SLPlayerVisualStates.GroupNames.LicenseAcquisitionStates)]
    [TemplateVisualState(Name = SLPlayerVisualStates.InstallElementVisibility.Visible, GroupName = SLPlayerVisualStates.GroupNames.PlayerInstallElementVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.InstallElementVisibility.Hidden, GroupName = SLPlayerVisualStates.GroupNames.PlayerInstallElementVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.OfflineStatus.Online, GroupName = SLPlayerVisualStates.GroupNames.PlayerOfflineStatus)]
    [TemplateVisualState(Name = SLPlayerVisualStates.OfflineStatus.Offline, GroupName = SLPlayerVisualStates.GroupNames.PlayerOfflineStatus), TemplateVisualState(Name = SLPlayerVisualStates.ErrorElementVisibility.Hidden, GroupName = SLPlayerVisualStates.GroupNames.ErrorElementVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.AuthenticationWindowHolderVisibility.AuthWindowVisible, GroupName = SLPlayerVisualStates.GroupNames.AuthenticationWindowHolderVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.AuthenticationWindowHolderVisibility.AuthWindowHidden, GroupName = SLPlayerVisualStates.GroupNames.AuthenticationWindowHolderVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.StatesVisibility.StatesHidden, GroupName = SLPlayerVisualStates.GroupNames.StatesVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.StatesVisibility.StatesVisible, GroupName = SLPlayerVisualStates.GroupNames.StatesVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.SettingsVisibility.SettingsVisible, GroupName = SLPlayerVisualStates.GroupNames.SettingsVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.SettingsVisibility.SettingsHidden, GroupName = SLPlayerVisualStates.GroupNames.SettingsVisibility)]
    [TemplateVisualState(Name = SLPlayerVisualStates.ErrorElementVisibility.Visible, GroupName = SLPlayerVisualStates.GroupNames.ErrorElementVisibility)]


    #endregion

    public class SLPlayer : SMFPlayer
    {
        #region Event handlers
        /// <summary>
        /// Represents the method that will handle the event raised when the user clicks on the ArtistUrlLink TextBlock.
        /// </summary>
        public event EventHandler<CustomEventArgs<string>> OnArtistUrlClick;
       /// <summary>
        /// Represents the method that will handle the event raised when the user clicks on the AlbumUrlLink TextBlock.
        /// </summary>
        public event EventHandler<CustomEventArgs<string>> OnAlbumUrlClick;
        /// <summary>
        /// Represents the method that will handle the event raised when the user clicks on the SongLink TextBlock.
        /// </summary>
        public event EventHandler<CustomEventArgs<string>> OnSongClick;
        /// <summary>
        /// Represents the method that will handle the event raised when the user is choosing file.
        /// </summary>
        public event EventHandler<CustomEventArgs<List<FileInfo>>> OnOpenFileDialogUsedToOpenFiles;

        /// <summary>
        /// Represents the method that will handle the event raised when the player control is ready.
        /// </summary>
        public event EventHandler ControlReady;
            /// <summary>
        /// Represents the method that will handle the event raised when a license acquisition is started.
        /// </summary>
        public event EventHandler LicenseAcquisitionStarted;
        /// <summary>
        /// Represents the method that will handle the event raised when a license acquisition is completed.
        /// </summary>
        public event EventHandler LicenseAcquisitionCompleted;
        /// <summary>
        /// Represents the method that will handle the event raised when a license acquisition state is changed.
        /// </summary>
        public event EventHandler<CustomEventArgs<LicenseAcquisitionStates>> LicenseAcquisitionStateChanged;
        /// <summary>
        /// Represents the method that will handle the event raised when license acquisition failed.
        /// </summary>
        public event EventHandler<CustomEventArgs<Exception>> LicenseAcquisitionFailed;
        /// <summary>
        /// Represents the method that will handle the event raised when nonsilent license acquisition request started.
        /// </summary>
        public event EventHandler NonsilentAuthenticationRequestStarted;
        /// <summary>
        /// Represents the method that will handle the event raised when nonsilent license acquisition request completed.
        /// </summary>
        public event EventHandler NonsilentAuthenticationRequestCompleted;
        /// <summary>
        /// Represents the method that will handle the event raised when nonsilent license acquisition request failed.
        /// </summary>
        public event EventHandler<CustomEventArgs<Exception>> NonsilentAuthenticationRequestFailed;
        /// <summary>
        /// Represents the method that will handle the event raised when silent license acquisition request started.
        /// </summary>
        public event EventHandler SilentAuthenticationRequestStarted;
        /// <summary>
        /// Represents the method that will handle the event raised when silent license acquisition request completed.
        /// </summary>
        public event EventHandler SilentAuthenticationRequestCompleted;
        /// <summary>
        /// Represents the method that will handle the event raised when silent license acquisition request failed.
        /// </summary>
        public event EventHandler<CustomEventArgs<Exception>> SilentAuthenticationRequestFailed;
        /// <summary>
        /// Represents the method that will handle the event raised when user clicked on the "stop" button.
        /// </summary>
        public event EventHandler OnStopButtonClicked;
        /// <summary>
        /// Fires when IMediaPlugin progress on downloading media (from 0.0 to 100.0)
        /// </summary>
        public event Action<IMediaPlugin, double> OnDownloadProgress;
        #endregion
        
        #region Properties
        /// <summary>
        /// Indicates whether player controls are locked.
        /// </summary>
        public bool AreControlsLocked
        {
            // Reads and writes the base player's value, so a lock set by OnPlayStateChanged
            // through either name blocks Play, StopTrack and EmulateStop alike.
            get { return base.AreControlsLocked; }
            set { base.AreControlsLocked = value; } 
        }
        
        /// <summary>
        /// Gets visual element of the active media plugin.
        /// </summary>
        public FrameworkElement VisualElement {
            get
            {
                // Precondition: a media plugin must be active, because ActiveMediaPlugin is
                // dereferenced without a null check.
                return base.ActiveMediaPlugin.VisualElement;
            }
        }
        
        /// <summary>
        /// Gets and sets player settings object. See PlayerSettings class for at attributes list.
        /// </summary>
        public PlayerSettings SLPlayer_PlayerSettings {get; set;}
        
        /// <summary>
        /// Gets and sets authentication settings object. See AuthenticationSettings class for at attributes list.
        /// </summary>
        public AuthenticationSettings SLPlayer_AuthenticationSettings {get; set;}

        /// <summary>
        /// Gets and sets custom parameters parser object.
        /// </summary>
        public IStartupParamsParser SLPlayer_StartupParamsParser { get; set; }

        // Filled by GetTemplateChildren each time the template is applied. Any of these is null
        // when the template lacks the part or the part has another type, which is why every use
        // goes through IfNotNull or a null check.
        protected NoticeWindow NoticeWindow { get; private set; }
        protected Grid PlayerRootElement { get; private set; }
        protected Grid ErrorHolderElement { get; private set; }
        protected LAStatusViewer LAStatusViewer { get; private set; }
        protected BufferingElement BufferingElement { get; private set; }
        protected ToggleButton PlayerControlsPinElement { get; private set; }
        protected ButtonBase PlayerInstallElement { get; private set; }
        protected ButtonBase MediaStopElement { get; private set; }
        protected ButtonBase PlaylistOpenElement { get; private set; }
        protected ButtonBase PlaylistCloseElement { get; private set; }
        protected ButtonBase LocalFileOpenElement { get; private set; }
        protected ToggleButton PlaylistToggleElement { get; private set; }
        protected Grid PlaylistHotSpotElement { get; private set; }
        protected AuthenticationWindow AuthenticationWindowElement { get; private set; }
        protected ToggleButton StatesToggleElement { get; private set; }
        protected ButtonBase PlayerCloseElement { get; private set; }
        protected Grid PlayerResizeElement { get; private set; }
        protected ToggleButton SettingsToggleElement { get; private set; }
        protected Selector CaptionsStreamSelectionElement { get; private set; }
        protected ButtonBase CentralPlayElement { get; private set; }
        protected ContentControl MediaPresenterElement { get; private set; }
        protected RetryMonitorElement RetryMonitorElement { get; private set; }
        protected ToggleButton PlaylistItemRepeatElement { get; private set; }
        protected ToggleButton PlaylistItemShuffleElement { get; private set; }
        #endregion
        #region Fields
        // Link parts for artist, album and title. Their clicks raise OnArtistUrlClick,
        // OnAlbumUrlClick and OnSongClick with a string taken from the current playlist item.
        private HyperlinkButton _artistUrlHyperlink;
        private HyperlinkButton _albumUrlHyperlink;
        private HyperlinkButton _song;
        // Created once in the constructor. _messageReceiver_MessageReceived uses it to parse each
        // incoming pre-delivery message and to build the reply.
        private MessagingHelper _messagingHelper;
        // Created in InitPlayer only when pre-delivery listening is on and the player runs in the
        // browser. It is disposed after the first message is handled.
        private LocalMessageReceiver _messageReceiver;
        // A new acquirer is built on every media load. The current one is disposed on playlist
        // item change, on plugin unload and when the authentication window is closed.
        protected SolsavanLicenseAcquirer _licenseAcquirer;
        // Cached presenter size for ConfigureVideoSize. Once both values are above zero they are
        // reused, and the presenter is not measured again outside full screen.
        private double _availableWidth;
        private double _availableHeight;
        // Copied into the read-only PlayerVersion dependency property at the end of
        // OnApplyTemplate.
        private string _playerVersion = "v04.05.11 1729";
        // True from EmulateStop until the next Play, central play click or media load. While it is
        // true, OnPlayStateChanged leaves PlayStateText alone.
        private bool _isStopEmulated = false;
        // Debounce flag for PlayerRootElement_MouseMove. The first move that shows the controls
        // sets it, and the hide timer's tick or a pin click clears it. Later moves therefore do
        // not restart the countdown on every event.
        private bool _isMouseMoving = false;
        // ControlsHidingTimerStart and PlaylistHidingTimerStart replace these timers rather than
        // reuse them. Each stops the old timer first, so an earlier countdown cannot fire after a
        // restart.
        private DispatcherTimer _playerControlVisibilityTimer = new DispatcherTimer();
        private DispatcherTimer _playlistVisibilityTimer = new DispatcherTimer();
        // Set by the playlist hot spot's enter and leave handlers. The playlist timer tick hides
        // the playlist only while this is false.
        private bool _playlistIsMouseOver = false;
        // A single instance, so successive shuffle picks come from one random sequence instead of
        // new generators seeded close together.
        private Random _random = new Random();
        #endregion

        #region Constructors

        
        /// <summary>
        /// Instanciates new SLPlayer object.
        /// </summary>
        public SLPlayer()
        {
            // ApplyTemplate on Loaded makes sure OnApplyTemplate has run, so the parts and
            // handlers are wired once the control is in the visual tree.
            Loaded += new RoutedEventHandler(BasePlayer_Loaded);
            _messagingHelper = new MessagingHelper();
        }
        #endregion

        #region Type helpers

        // Names passed to GetTemplateChild and used in the TemplatePart attributes. Each must
        // match an x:Name in the control template exactly, and several differ from their constant
        // names; for example, MediaStopElement looks up "StopElement" and PlayerRootElement looks
        // up "PlayerRoot".
        private static class SLPlayerTemplateParts
        {
            internal const string MediaPresenterElement = "MediaPresenterElement";  
            internal const string PlayerControlsHotSpotElement = "PlayerControlsHotSpotElement";
            internal const string ErrorHolderElement = "ErrorHolderElement";
            internal const string ErrorTextElement = "ErrorTextElement";
            internal const string PlayStatesTextElement = "PlayStateTextElement";
            internal const string LAStatusViewerElement = "LAStatusViewerElement";
            internal const string PlayerControlsPinElement = "PlayerControlsPinElement";
            internal const string PlayerInstallElement = "PlayerInstallElement";
            internal const string MediaStopElement = "StopElement";
            internal const string PlayerRootElement = "PlayerRoot";
            internal const string PlaylistOpenElement = "PlaylistOpenElement";
            internal const string PlaylistCloseElement = "PlaylistCloseElement";
            internal const string PlaylistToggleElement = "PlaylistToggleElement";
            internal const string PlaylistHotSpotElement = "PlaylistHotSpotElement";
            internal const string LocalFileOpenElement = "LocalFileOpenElement";
            internal const string BufferingElement = "BufferingElement";
            internal const string AuthenticationWindowElement = "AuthenticationWindowElement";
            internal const string GraphToggleElement = "GraphToggleElement";
            internal const string FullScreenDoubleClickMonitor = "FullScreenDoubleClickMonitor";
            internal const string TimelineElement = "TimelineElement";
            internal const string StatesToggleElement = "StatesToggleElement";
            internal const string PlayerCloseElement = "PlayerCloseElement";
            internal const string PlayerResizeElement = "PlayerResizeElement";
            internal const string SeekToLiveElement = "SeekToLiveElement";
            internal const string SettingsToggleElement = "SettingsToggleElement";
            internal const string CaptionsStreamSelectionElement = "CaptionsStreamSelectionElement";
            internal const string CentralPlayElement = "CentralPlayElement";
            internal const string RetryMonitorElement = "RetryMonitorElement";
            internal const string NoticeWindowElement = "NoticeWindowElement";
            internal const string PlaylistItemRepeatElement = "RepeateElement";
            internal const string PlaylistItemShuffleElement = "ShuffleElement";
            internal const string ArtistUrlHyperlink = "ArtistUrlHyperlink";
            internal const string AlbumUrlHyperlink ="AlbumUrlHyperlink";
            internal const string Song = "Song";
        }

        // State and group names passed to GoToVisualState. Each must match a state, and each group
        // name a VisualStateGroup, in the template exactly. An unmatched name changes nothing on
        // screen.
        private static class SLPlayerVisualStates
        {
            internal static class AuthenticationWindowHolderVisibility
            {
                internal const string AuthWindowVisible = "AuthWindowVisible";
                internal const string AuthWindowHidden = "AuthWindowHidden";
            }
            internal static class ControlsElementVisibility
            {
                internal const string Visible = "PlayerControlsVisible";
                internal const string Hidden = "PlayerControlsHidden";
            }
            internal static class ErrorElementVisibility
            {
                internal const string Visible = "ErrorVisible";
                internal const string Hidden = "ErrorHidden";
            }
            internal static class GroupNames
            {
                internal const string PlayerControlsElementVisibility = "PlayerControlsStates";
                internal const string ErrorElementVisibility = "ErrorStates";
                internal const string LicenseAcquisitionStates = "LicenseAcqusitionStates";
                internal const string PlayerInstallElementVisibility = "PlayerInstallElementVisibility";
                internal const string PlayerOfflineStatus = "PlayerOfflineStatus";
                internal const string AuthenticationWindowHolderVisibility = "AuthenticationWindowHolderVisibility";
                internal const string StatesVisibility = "StatesVisibility";
                internal const string SettingsVisibility = "SettingsVisibility";
                internal const string NoticeWindowVisibility = "NoticeWindowVisibility";
            }
            /// <summary>
            /// String state names used for the player's license group. They are separate from the
            /// LicenseAcquisitionStates enum that the acquirer raises, which
            /// OnLicenseAcquisitionStateChanged maps to the texts below.
            /// </summary>
            internal static class LicenseAcquisitionStates
            {
                internal const string Started = "Started";
                internal const string Failed = "Failed";
                internal const string Acquired = "Acquired";
                internal const string Pending = "Pending";
                internal const string Ended = "Ended";
                internal const string Hidden = "Hidden";
                internal const string Unencrypted = "Unencrypted";
            }
            /// <summary>
            /// Texts written to LAStatusViewer.LicenseAcquisitionStatus. Several are a single
            /// space, which shows as blank while still replacing the previous text.
            /// </summary>
            internal static class LicenseAcquisitionStateTexts
            {
                internal const string Individualizing = "Initializing...";
                internal const string Started = " ";
                internal const string Failed = "Failed Playing";
                internal const string Acquired = " ";
                internal const string Pending = "Contacting Lanbevik...";
                internal const string AcquiringLicence = "Contacting Lanbevik...";
                internal const string Ended = " ";
                internal const string Hidden = " ";
                internal const string Unencrypted = " ";
                internal const string PleaseWait = " ";
                internal const string Unknown = " ";
                internal const string Paused = " ";
                internal const string Buffering = "Buffering...";
            }
            internal static class InstallElementVisibility
            {
                internal const string Visible = "InstallElementVisible";
                internal const string Hidden = "InstallElementHidden";
            }
            /// <summary>
            /// Chosen by OnIsOfflinePropertyChanged. GoToDefaultStates sets IsOffline to true when
            /// running out of browser.
            /// </summary>
            internal static class OfflineStatus
            {
                internal const string Online = "IsOnline";
                internal const string Offline = "IsOffline";
            }
            /// <summary>
            /// PlaylistHidden is entered by the playlist timer tick when the pointer is not over
            /// the playlist hot spot.
            /// </summary>
            internal static class PlaylistVisibility
            {
                internal const string PlaylistVisible = "PlaylistVisible";
                internal const string PlaylistHidden = "PlaylistHidden";
                internal const string PlaylistDisabled = "PlaylistDisabled";
            }
            internal static class SettingsVisibility
            {
                internal const string SettingsVisible = "SettingsVisible";
                internal const string SettingsHidden = "SettingsHidden";
            }
            internal static class StatesVisibility
            {
                internal const string StatesVisible = "StatesVisible";
                internal const string StatesHidden = "StatesHidden";
            }
        }

        #endregion
        /// <summary>
        /// Shows simple message box.
        /// </summary>
        /// <param name="message">The message that this method shows.</param>
        public void ShowMessageBox(string message)
        {
            // Out of browser the Silverlight MessageBox is used. In the browser the host page's
            // alert dialog is used instead.
            if (Application.Current.IsRunningOutOfBrowser)
                MessageBox.Show(message);
            else
                HtmlPage.Window.Alert(message);
        }
        private void BasePlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // ApplyTemplate runs OnApplyTemplate only when the template has not been applied yet,
            // so a later Loaded does not re-wire the parts.
            ApplyTemplate();
        }

        #region Player functions
        
        /// <summary>
        /// Shows specified string as an error message.
        /// </summary>
        /// <param name="msg">Error message.</param>
        public void ShowErrorMessage(string msg)
        {
            // The text is set before the state change, so the panel shows the new message when it
            // appears. The panel hides again when clicked, or when the play state changes while
            // the plugin is not Closed.
            ErrorText = msg;
            this.GoToVisualState(SLPlayerVisualStates.ErrorElementVisibility.Visible);
        }

        /// <summary>
        /// Hides error message.
        /// </summary>
        public void HideErrorMessage()
        {
            // Clears the text as well as hiding the panel. The click handler and the play-state
            // handler only change the visual state.
            ErrorText = string.Empty;
            this.GoToVisualState(SLPlayerVisualStates.ErrorElementVisibility.Hidden);
        }
        
        // Prepends a timestamped line so the newest entry sits at the top of the inherited logging
        // text element. Nothing happens when that element is absent, and a null message adds just
        // the timestamp.
        private void SendLogEntry(string message = null)
        {
            if (LoggingDisplayElement != null)
            {
                LoggingDisplayElement.Text = "[" + DateTime.Now + "] " + message + System.Environment.NewLine + LoggingDisplayElement.Text; 
            }
        }
        
        // Gives MediaPresenterElement an explicit size that keeps the video's display aspect
        // ratio. Fill drops any fixed size and lets the plugin stretch. Other modes compute a
        // square-pixel size from the item's pixel size and aspect ratio, scale it to fit the
        // available area, set it on the presenter and stretch the plugin to fill it. Called after
        // each media load and on every full-screen change.
        private void ConfigureVideoSize()
        {
            // Without a current playlist item the presenter and plugin are left unchanged.
            if (CurrentPlaylistItem != null)
            {
                Stretch stretchMode = CurrentPlaylistItem.VideoStretchMode;
                if (!IsInDesignMode)
                    SendLogEntry("Current stretch Mode: " + stretchMode);   

                if (IsFullScreen)
                {
                    if (!IsInDesignMode)
                        SendLogEntry("IsFullScreen: true");
                    // In full screen the item's own stretch mode is replaced, so a video smaller
                    // than the screen is enlarged by the fit factor below.
                    stretchMode = Stretch.UniformToFill;
                }

                if (stretchMode == Stretch.Fill)
                {
                    // NaN restores automatic sizing, so the presenter takes its layout size and
                    // the plugin fills it.
                    MediaPresenterElement.Height = double.NaN;
                    MediaPresenterElement.Width = double.NaN;
                    ActiveMediaPlugin.IfNotNull(aplugin => aplugin.Stretch = Stretch.Fill);
                }
                else
                {
                    // NaN is kept when no branch below picks a size. For example, Stretch.Uniform
                    // with a factor of 1 or more sets neither value, and the presenter returns to
                    // automatic size. The 320x240 values are replaced before use inside the size
                    // check.
                    double widthToSet = double.NaN;
                    double heightToSet = double.NaN;
                    double squarePixelVideoWidth = 320.0;
                    double squarePixelVideoHeight = 240.0;

                    double pixelWidth = CurrentPlaylistItem.VideoWidth;
                    double pixelHeight = CurrentPlaylistItem.VideoHeight;

                    if (!IsInDesignMode)
                        SendLogEntry("pixelWidth: " + pixelWidth + " x pixelHeight: " + pixelHeight);
                    

                    double aspectRatioWidth = CurrentPlaylistItem.AspectRatioWidth;
                    double aspectRatioHeight = CurrentPlaylistItem.AspectRatioHeight;

                    if (!IsInDesignMode)
                        SendLogEntry("aspectRatioWidth: " + aspectRatioWidth + " x aspectRatioHeight: " + aspectRatioHeight);

                    // Sizing runs only for a positive width and height with the height below
                    // Int16.MaxValue. Otherwise the presenter keeps whatever size it had.
                    if ((CurrentPlaylistItem.VideoWidth > 0) && (CurrentPlaylistItem.VideoHeight > 0) && (CurrentPlaylistItem.VideoHeight < Int16.MaxValue) && (CurrentPlaylistItem.VideoHeight < Int16.MaxValue))
                    {
                        // When the item gives no aspect ratio, the pixel shape picks one: wider
                        // than tall becomes 16:9, and square or tall becomes 4:3. For 1280x720,
                        // 1280/720 ≈ 1.78 > 1, so 16:9 is used.
                        if (double.IsNaN(aspectRatioWidth) || double.IsNaN(aspectRatioHeight))
                        {
                            double aspectRatio = 1.0;
                            if (pixelHeight > 0)
                            {
                                aspectRatio = pixelWidth / pixelHeight;
                            }

                            if (aspectRatio > 1.0)
                            {
                                aspectRatioWidth = 16.0;
                                aspectRatioHeight = 9.0;
                            }
                            else
                            {
                                aspectRatioWidth = 4.0;
                                aspectRatioHeight = 3.0;
                            }
                        }

                        // Wide ratios keep the pixel height and derive the width. For example,
                        // 720x576 pixels with 16:9 gives 576*16/9 = 1024 by 576.
                        if (aspectRatioWidth > aspectRatioHeight)
                        {
                            if (!IsInDesignMode)
                                SendLogEntry("aspectRatioWidth > aspectRatioHeight: true");
                            squarePixelVideoWidth = pixelHeight * aspectRatioWidth / aspectRatioHeight;
                            squarePixelVideoHeight = pixelHeight;
                            if (!IsInDesignMode)
                                SendLogEntry("squarePixelVideoWidth: " + squarePixelVideoWidth + " x squarePixelVideoHeight: " + squarePixelVideoHeight);
                          
                        }
                        else
                        {
                            if (!IsInDesignMode)
                                SendLogEntry("aspectRatioWidth < aspectRatioHeight: true");
                            // Ratios that are square or taller keep the pixel width and derive the
                            // height. For example, 480x640 with 3:4 gives 480 by 480*4/3 = 640.
                            squarePixelVideoWidth = pixelWidth;
                            squarePixelVideoHeight = pixelWidth * aspectRatioHeight / aspectRatioWidth;
                            if (!IsInDesignMode)
                                SendLogEntry("squarePixelVideoWidth: " + squarePixelVideoWidth + " x squarePixelVideoHeight: " + squarePixelVideoHeight);
                        }

                        // Stays 1.0 when there is no presenter to measure.
                        double scalingFactor = 1.0;
                        if (MediaPresenterElement != null)
                        {
                            if (!IsInDesignMode)
                                SendLogEntry("MediaPresenterElement != null: true");
                            double availableWidth = double.NaN;
                            double availableHeight = double.NaN;

                            // Once a positive pair is cached, it is used rather than the
                            // presenter's current ActualWidth and ActualHeight.
                            if (_availableWidth > 0.0 && _availableHeight > 0.0)
                            {
                                availableWidth = _availableWidth;
                                availableHeight = _availableHeight;
                                if (!IsInDesignMode)
                                    SendLogEntry("Get values: availibleWidth: " + availableWidth + " x availibleHeight: " + availableHeight); 
                            }
                            else
                            {
                                // A zero measurement taken before layout is stored too. The next
                                // call measures again, because the cache is used only when both
                                // values are above zero.
                                availableWidth = MediaPresenterElement.ActualWidth;
                                availableHeight = MediaPresenterElement.ActualHeight;
                                _availableWidth = availableWidth;
                                _availableHeight = availableHeight;
                                if (!IsInDesignMode)
                                    SendLogEntry("Setting for the first time: availibleWidth: " + availableWidth + " x availibleHeight: " + availableHeight);
                            }

                            // Full screen measures the whole host content instead. The cache is
                            // not changed, so leaving full screen returns to the cached windowed
                            // size.
                            if(IsFullScreen)
                            {
                                availableWidth = Application.Current.Host.Content.ActualWidth;
                                availableHeight = Application.Current.Host.Content.ActualHeight;
                            }

                            if (!IsInDesignMode)
                                SendLogEntry("availibleWidth: " + availableWidth + " x availibleHeight: " + availableHeight);

                            double scalingFactorX = availableWidth / squarePixelVideoWidth;
                            double scalingFactorY = availableHeight / squarePixelVideoHeight;

                            // The smaller factor makes both dimensions fit. For example, 1024x576
                            // video in an 800x600 area gives 800/1024 = 0.78 and 600/576 = 1.04,
                            // so 0.78 is used and the presenter becomes 800x450.
                            scalingFactor = Math.Min(scalingFactorX, scalingFactorY);
                            if (!IsInDesignMode)
                                SendLogEntry("scalingFactorX: " + scalingFactorX + " x scalingFactorY: " + scalingFactorY + " = scalingFactor: " + scalingFactor);
                        }

                        
                        // A video larger than the area is always shrunk, whatever the stretch
                        // mode. Enlarging happens only for UniformToFill, and None keeps the
                        // native square-pixel size.
                        if (scalingFactor < 1.0)
                        {
                            if (!IsInDesignMode)
                                SendLogEntry("scalingFactor < 1.0: true");
                            widthToSet = squarePixelVideoWidth * scalingFactor;
                            heightToSet = squarePixelVideoHeight * scalingFactor;
                        }
                        else if (stretchMode == Stretch.UniformToFill)
                        {
                            if (!IsInDesignMode)
                                SendLogEntry("CurrentPlaylistItem.VideoStretchMode == Stretch.UniformToFill: true");
                            widthToSet = squarePixelVideoWidth * scalingFactor;
                            heightToSet = squarePixelVideoHeight * scalingFactor;
                        }
                        else if (stretchMode == Stretch.None)
                        {
                            if (!IsInDesignMode)
                                SendLogEntry("CurrentPlaylistItem.VideoStretchMode == Stretch.None: true");
                            widthToSet = squarePixelVideoWidth;
                            heightToSet = squarePixelVideoHeight;
                        }

                        if (!IsInDesignMode)
                            SendLogEntry("widthToSet: " + widthToSet + " x heightToSet: " + heightToSet);
                            
                        MediaPresenterElement.Width = widthToSet;
                        MediaPresenterElement.Height = heightToSet;

                        // The presenter already carries the aspect ratio, so the plugin fills it
                        // exactly.
                        ActiveMediaPlugin.Stretch = Stretch.Fill;
                    }
                }
            }
        }
        
        #endregion
        #region Initialization methods
        
        // Copies the parsed PlayerSettings onto the base player's properties.
        // SLPlayer_PlayerSettings must already be set. A null settings object or a failing setter
        // is reported in a message box and not rethrown, which leaves any later settings
        // unapplied.
        private void SetPlayerSettings()
        {
            try
            { 
                // Init player settings
                LogLevel = SLPlayer_PlayerSettings.LogLevel;
                // Anything other than an explicit true maps to Hidden.
                LoggingConsoleVisibility = SLPlayer_PlayerSettings.LogConsoleVisibility == true ? FeatureVisibility.Visible : FeatureVisibility.Hidden;
                AutoPlay = SLPlayer_PlayerSettings.AutoPlay;
                AutoLoad = SLPlayer_PlayerSettings.AutoLoad;
                StartMuted = SLPlayer_PlayerSettings.StartMuted;
                IsInstallElementVisible = SLPlayer_PlayerSettings.IsInstallElementVisible;
                ContinuousPlay = SLPlayer_PlayerSettings.ContinuousPlay;
                RetryDuration = SLPlayer_PlayerSettings.RetryDuration;
                RetryInterval = SLPlayer_PlayerSettings.RetryInterval;
                DoesRetryChangePlaylistItems = SLPlayer_PlayerSettings.RetryChangePlaylistItem;
                ScriptableName = SLPlayer_PlayerSettings.ScriptableName;
                // In design mode PlayerControlsAutoHide stays at its default of false, so no hide
                // timer starts there.
                if (!IsInDesignMode)
                    PlayerControlsAutoHide = SLPlayer_PlayerSettings.ControlsAutohide;
            }
            catch (Exception ex)
            {
                ShowMessageBox("Unable to set player settings. Error: " + ex.Message);   
            }
        }
        
        // Called just before InitializeEventHandlers in OnApplyTemplate, so a re-applied template
        // does not subscribe these handlers twice. Removing a handler that was never attached does
        // nothing.
        private void UninitializeEventHandlers()
        {
            FullScreenChanged -= SLPlayer_FullScreenChanged;
            PlayStateChanged -= SLPlayer_PlayStateChanged;
            PlaylistItemChanged -= SLPlayer_PlaylistItemChanged;
            BeforeMediaEnded -= SLPlayer_BeforeMediaEnded;
            RetryStarted -= SLPlayer_RetryStarted;
            RetryFailed -= SLPlayer_RetryFailed;
            RetrySuccessful -= SLPlayer_RetrySuccessful;
            OnNextPlaylistItemButtonClicked -= SLPlayer_OnNextPlaylistItemButtonClicked;
            OnPreviousPlaylistItemButtonClicked -= SLPlayer_OnPreviousPlaylistItemButtonClicked;
        }
        
        // Routes base player events to handlers here. Next and previous clicks gain shuffle, media
        // end gains repeat, shuffle and the emulated stop, and full-screen changes resize the
        // video.
        private void InitializeEventHandlers()
        {
            FullScreenChanged += SLPlayer_FullScreenChanged;
            PlayStateChanged += SLPlayer_PlayStateChanged;
            PlaylistItemChanged += SLPlayer_PlaylistItemChanged;
            BeforeMediaEnded += SLPlayer_BeforeMediaEnded;
            RetryStarted += SLPlayer_RetryStarted;
            RetryFailed += SLPlayer_RetryFailed;
            RetrySuccessful += SLPlayer_RetrySuccessful;
            OnNextPlaylistItemButtonClicked += SLPlayer_OnNextPlaylistItemButtonClicked;
            OnPreviousPlaylistItemButtonClicked += SLPlayer_OnPreviousPlaylistItemButtonClicked;
               
        }

        // Controls start visible and the error panel hidden. IsOffline's callback runs only when
        // the value changes, so in the browser, where it stays at its default of false, the
        // offline group is not entered here.
        private void GoToDefaultStates()
        {
            this.GoToVisualState(SLPlayerVisualStates.ControlsElementVisibility.Visible);
            this.GoToVisualState(SLPlayerVisualStates.ErrorElementVisibility.Hidden);
            IsOffline = Application.Current.IsRunningOutOfBrowser; 
        }
        
        // Each lookup uses an as cast, so a missing part or one of the wrong type leaves the
        // property null instead of throwing. This must run after base.OnApplyTemplate and before
        // InitializeTemplateChildren, which subscribes to whatever it finds.
        private void GetTemplateChildren()
        {
            ErrorHolderElement = GetTemplateChild(SLPlayerTemplateParts.ErrorHolderElement) as Grid;
            LAStatusViewer = GetTemplateChild(SLPlayerTemplateParts.LAStatusViewerElement) as LAStatusViewer;
            PlayerControlsPinElement = GetTemplateChild(SLPlayerTemplateParts.PlayerControlsPinElement) as ToggleButton;
            PlayerInstallElement = GetTemplateChild(SLPlayerTemplateParts.PlayerInstallElement) as ButtonBase;
            PlayerRootElement = GetTemplateChild(SLPlayerTemplateParts.PlayerRootElement) as Grid;
            PlaylistOpenElement = GetTemplateChild(SLPlayerTemplateParts.PlaylistOpenElement) as ButtonBase;
            PlaylistCloseElement = GetTemplateChild(SLPlayerTemplateParts.PlaylistCloseElement) as ButtonBase;
            PlaylistToggleElement = GetTemplateChild(SLPlayerTemplateParts.PlaylistToggleElement) as ToggleButton;
            MediaStopElement = GetTemplateChild(SLPlayerTemplateParts.MediaStopElement) as ButtonBase;
            LocalFileOpenElement = GetTemplateChild(SLPlayerTemplateParts.LocalFileOpenElement) as ButtonBase;
            PlaylistHotSpotElement = GetTemplateChild(SLPlayerTemplateParts.PlaylistHotSpotElement) as Grid;
            BufferingElement = GetTemplateChild(SLPlayerTemplateParts.BufferingElement) as BufferingElement;
            AuthenticationWindowElement = GetTemplateChild(SLPlayerTemplateParts.AuthenticationWindowElement) as AuthenticationWindow;
            StatesToggleElement = GetTemplateChild(SLPlayerTemplateParts.StatesToggleElement) as ToggleButton;
            PlayerCloseElement = GetTemplateChild(SLPlayerTemplateParts.PlayerCloseElement) as ButtonBase;
            CentralPlayElement = GetTemplateChild(SLPlayerTemplateParts.CentralPlayElement) as ButtonBase;
            PlayerResizeElement = GetTemplateChild(SLPlayerTemplateParts.PlayerResizeElement) as Grid;
            SettingsToggleElement = GetTemplateChild(SLPlayerTemplateParts.SettingsToggleElement) as ToggleButton;
            CaptionsStreamSelectionElement = GetTemplateChild(SLPlayerTemplateParts.CaptionsStreamSelectionElement) as Selector;
            MediaPresenterElement = GetTemplateChild(SLPlayerTemplateParts.MediaPresenterElement) as ContentControl;
            RetryMonitorElement = GetTemplateChild(SLPlayerTemplateParts.RetryMonitorElement) as RetryMonitorElement;
            NoticeWindow = GetTemplateChild(SLPlayerTemplateParts.NoticeWindowElement) as NoticeWindow; 
            PlaylistItemRepeatElement = GetTemplateChild(SLPlayerTemplateParts.PlaylistItemRepeatElement) as ToggleButton;
            PlaylistItemShuffleElement = GetTemplateChild(SLPlayerTemplateParts.PlaylistItemShuffleElement) as ToggleButton;
            _albumUrlHyperlink = GetTemplateChild(SLPlayerTemplateParts.AlbumUrlHyperlink) as HyperlinkButton;
            _song = GetTemplateChild(SLPlayerTemplateParts.Song) as HyperlinkButton;
            _artistUrlHyperlink = GetTemplateChild(SLPlayerTemplateParts.ArtistUrlHyperlink) as HyperlinkButton;
        }
        
        // Runs before GetTemplateChildren, while the properties still point at the previous
        // template's parts, so handlers are detached from those old elements. On the first
        // application every part is null and nothing happens.
        private void UninitializeTemplateChildren()
        {
            ErrorHolderElement.IfNotNull(ehe => ehe.MouseLeftButtonUp -= ErrorHolderElement_MouseLeftButtonUp);
            PlayerControlsPinElement.IfNotNull(pins => pins.Click -= PlayerControlsPinElement_Click);
            PlayerInstallElement.IfNotNull(pe => pe.Click -= PlayerInstallElement_Click);
            PlayerRootElement.IfNotNull(pr => pr.MouseMove -= PlayerRootElement_MouseMove);
            PlaylistOpenElement.IfNotNull(po => po.Click -= PlaylistOpenElement_Click);
            PlaylistCloseElement.IfNotNull(pc => pc.Click -= PlaylistCloseElement_Click);
            MediaStopElement.IfNotNull(se => se.Click -= MediaStopElement_Click);
            LocalFileOpenElement.IfNotNull(fo => fo.Click -= LocalFileOpenElement_Click);
            PlaylistToggleElement.IfNotNull(pt => pt.Click -= PlaylistToggleElement_Click);
            PlaylistHotSpotElement.IfNotNull(ph => ph.MouseEnter -= PlaylistHotSpotElement_MouseEnter);
            PlaylistHotSpotElement.IfNotNull(pc => pc.MouseLeave -= PlaylistHotSpotElement_MouseLeave);
            AuthenticationWindowElement.IfNotNull(aw => aw.CloseAuthenticationWindow -= AuthenticationWindowElement_CloseAuthenticationWindow);
            StatesToggleElement.IfNotNull(se => se.Click -= StatesToggleElement_Click);
            PlayerCloseElement.IfNotNull(pc => pc.Click -= PlayerCloseElement_Click);
            PlayerRootElement.IfNotNull(pr => pr.MouseLeftButtonDown -= PlayerRootElement_MouseLeftButtonDown);
            PlayerResizeElement.IfNotNull(pr => pr.MouseLeftButtonDown -= PlayerResizeElement_MouseLeftButtonDown);
            SeekToLiveElement.IfNotNull(pc => pc.Click -= SeekToLiveElement_Click);
            SettingsToggleElement.IfNotNull(pc => pc.Click -= SettingsToggleElement_Click);
            CaptionsStreamSelectionElement.IfNotNull(pc => pc.SelectionChanged -= CaptionsStreamSelectionElement_SelectionChanged);
            CentralPlayElement.IfNotNull(pc => pc.Click -= CentralPlayElement_Click);
            PlaylistItemRepeatElement.IfNotNull(pr => pr.Click -= PlaylistItemRepeatElement_Click);
            PlaylistItemShuffleElement.IfNotNull(ps => ps.Click -= PlaylistItemShuffleElement_Click);
            _song.IfNotNull(s => s.Click -= _song_Click);
            _albumUrlHyperlink.IfNotNull(al => al.Click -= _albumUrlHyperlink_Click);
            _artistUrlHyperlink.IfNotNull(ar => ar.Click -= _artistUrlHyperlink_Click);
        }
        
        // Each subscription is guarded by IfNotNull, so a template may omit any part. The hot spot
        // gets both enter and leave handlers. The root gets mouse move, for auto-hide, and left
        // button down, for dragging the window out of browser.
        private void InitializeTemplateChildren()
        {
            ErrorHolderElement.IfNotNull(ehe => ehe.MouseLeftButtonUp += ErrorHolderElement_MouseLeftButtonUp);
            PlayerControlsPinElement.IfNotNull(pins => pins.Click += PlayerControlsPinElement_Click);
            PlayerInstallElement.IfNotNull(pe => pe.Click += PlayerInstallElement_Click);
            PlayerRootElement.IfNotNull(pr => pr.MouseMove += PlayerRootElement_MouseMove);
            PlaylistOpenElement.IfNotNull(po => po.Click += PlaylistOpenElement_Click);
            PlaylistCloseElement.IfNotNull(pc => pc.Click += PlaylistCloseElement_Click);
            MediaStopElement.IfNotNull(se => se.Click += MediaStopElement_Click);
            LocalFileOpenElement.IfNotNull(fo => fo.Click += LocalFileOpenElement_Click);
            PlaylistToggleElement.IfNotNull(pt => pt.Click += PlaylistToggleElement_Click);
            PlaylistHotSpotElement.IfNotNull(ph => ph.MouseEnter += PlaylistHotSpotElement_MouseEnter);
            PlaylistHotSpotElement.IfNotNull(pc => pc.MouseLeave += PlaylistHotSpotElement_MouseLeave);
            AuthenticationWindowElement.IfNotNull(aw => aw.CloseAuthenticationWindow += AuthenticationWindowElement_CloseAuthenticationWindow);
            StatesToggleElement.IfNotNull(se => se.Click += StatesToggleElement_Click);
            PlayerCloseElement.IfNotNull(pc => pc.Click += PlayerCloseElement_Click);
            PlayerRootElement.IfNotNull(pr => pr.MouseLeftButtonDown += PlayerRootElement_MouseLeftButtonDown);
            PlayerResizeElement.IfNotNull(pr => pr.MouseLeftButtonDown += PlayerResizeElement_MouseLeftButtonDown);
            // SeekToLiveElement is the base player's member and is not assigned in
            // GetTemplateChildren.
            SeekToLiveElement.IfNotNull(pc => pc.Click += SeekToLiveElement_Click);
            SettingsToggleElement.IfNotNull(pc => pc.Click += SettingsToggleElement_Click);
            CaptionsStreamSelectionElement.IfNotNull(pc => pc.SelectionChanged += CaptionsStreamSelectionElement_SelectionChanged);
            CentralPlayElement.IfNotNull(pc => pc.Click += CentralPlayElement_Click);
            PlaylistItemRepeatElement.IfNotNull(pr => pr.Click += PlaylistItemRepeatElement_Click);
            PlaylistItemShuffleElement.IfNotNull(ps => ps.Click += PlaylistItemShuffleElement_Click);
            _song.IfNotNull(s => s.Click += _song_Click);
            _albumUrlHyperlink.IfNotNull(al => al.Click += _albumUrlHyperlink_Click);
            _artistUrlHyperlink.IfNotNull(ar => ar.Click += _artistUrlHyperlink_Click);
        }

        private void _artistUrlHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               // If the URL cannot be read, for example when there is no current item or no artist
               // URL, the catch raises the event with an empty string instead.
               OnArtistUrlClick.IfNotNull(h => h(this, new CustomEventArgs<string>(CurrentPlaylistItem.ArtistUrl.ToString())));
            }
            catch
            {
                OnArtistUrlClick.IfNotNull(h => h(this, new CustomEventArgs<string>(String.Empty)));
            }
        }

        private void _albumUrlHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the artist link: the album URL, or an empty string when it
                // cannot be read.
                OnAlbumUrlClick.IfNotNull(h => h(this, new CustomEventArgs<string>(CurrentPlaylistItem.AlbumUrl.ToString())));
            }
            catch {
                OnAlbumUrlClick.IfNotNull(h => h(this, new CustomEventArgs<string>(String.Empty)));
            }
        }

        private void _song_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               // Passes the item's Title, or an empty string when there is no current item or
               // title.
               OnSongClick.IfNotNull(h => h(this, new CustomEventArgs<string>(CurrentPlaylistItem.Title.ToString())));
            }
            catch {
                OnSongClick.IfNotNull(h => h(this, new CustomEventArgs<string>(String.Empty)));
            }
        }

        private void ControlsHidingTimerStart()
        {
            try
            {
                // Restarts the countdown from zero using ControlsAutohidePeriod seconds, cast to
                // int so any fraction is dropped. Any failure, such as settings not yet parsed, is
                // swallowed, and this call then hides nothing.
                _playerControlVisibilityTimer.Stop();
                _playerControlVisibilityTimer = new DispatcherTimer();
                _playerControlVisibilityTimer.Interval = new TimeSpan(0, 0, (int)SLPlayer_PlayerSettings.ControlsAutohidePeriod);
                _playerControlVisibilityTimer.Tick += new EventHandler(_playerControlVisibilityTimer_Tick);
                _playerControlVisibilityTimer.Start();   
            }
            catch {}
        }

        private void PlaylistHidingTimerStart()
        {
            try 
            {
                // Does nothing when HidePlaylistWhenInactive is off. Otherwise the playlist gets
                // five seconds before the tick may hide it, and the old countdown is stopped so
                // only the newest one can fire.
                if (SLPlayer_PlayerSettings.HidePlaylistWhenInactive == false)
                    return;
                _playlistVisibilityTimer.Stop();
                _playlistVisibilityTimer = new DispatcherTimer();
                _playlistVisibilityTimer.Interval = new TimeSpan(0, 0, 5);
                _playlistVisibilityTimer.Tick += new EventHandler(_playlistVisibilityTimer_Tick);
                _playlistVisibilityTimer.Start();  
            }
            catch {}
        }

        private bool IsInDesignMode
        {
            get
            {
                // True inside a visual designer. Used to skip logging and auto-hide there.
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        private bool IsUsableLicenseAvailableForContent(Stream contentFile)
        {
            // Returns true as soon as one license that LicenseManagement finds for the stream is
            // usable. No licenses, or none usable, gives false. Exceptions from SelectLicenses
            // reach the caller.
            bool isLicenseFound = false;
            IEnumerable<MediaLicense> medialicenses = LicenseManagement.SelectLicenses(contentFile);
            foreach (MediaLicense medialicense in medialicenses)
            {
                if (medialicense.Usable == true)
                {
                    isLicenseFound = true;
                    break;
                }
            }
            return isLicenseFound;
        }

        private void SetLicenseAcquisitionStatus(Stream mediaItem)
        {
            try
            {
                // With a usable license, the status text is cleared and the current item is marked
                // as DRM. When the license lookup throws, the status shows the unencrypted text
                // instead. A stream with no usable license leaves both unchanged.
                if (IsUsableLicenseAvailableForContent(mediaItem) == true)  
                {
                    LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Hidden);
                    CurrentPlaylistItem.IsDRM = true;
                }
            }
            catch (Exception)
            {
                LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Unencrypted);
            }
        }

        // Pauses at position 0 instead of calling Stop, and shows "Stopped". _isStopEmulated keeps
        // the Paused state change that follows from overwriting that text. Play, or
        // OnMediaPluginLoaded when the next media loads, clears the flag. Ignored while the
        // controls are locked.
        private void EmulateStop()
        {
            if (AreControlsLocked == true)
                return;
            _isStopEmulated = true;
            // The seek comes first, so the paused player rests at the start of the item.
            SeekToPosition(0);
            Pause();
            
            PlayStateText = "Stopped";
        }

        /// <summary>
        /// Timer that hides player controle
        /// after the timer is expired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _playerControlVisibilityTimer_Tick(object sender, EventArgs e)
        {
            // Clearing _isMouseMoving lets the next mouse move show the controls and start a new
            // countdown. The timer is stopped, so it hides the controls once per start.
            _isMouseMoving = false;
            _playerControlVisibilityTimer.Stop();
            this.GoToVisualState(SLPlayerVisualStates.ControlsElementVisibility.Hidden);
        }

        private void _ResetLicenseAcquisitionEventHandlers()
        {
            // Detaching and then attaching means repeated calls keep one subscription per handler
            // on this acquirer. _licenseAcquirer must not be null; OnMediaPluginLoaded calls this
            // right after creating it.
            _licenseAcquirer.LicenseAcquisitionStarted -= _licenseAcquirer_LicenseAcquisitionStarted;
            _licenseAcquirer.LicenseAcquisitionCompleted -= _licenseAcquirer_LicenseAcquisitionCompleted;
            _licenseAcquirer.LicenseAcquisitionStateChanged -= _licenseAcquirer_LicenseAcquisitionStateChanged;
            _licenseAcquirer.LicenseAcquisitionFailed -= _licenseAcquirer_LicenseAcquisitionFailed;
            _licenseAcquirer.NonsilentAuthenticationRequestStarted -= _licenseAcquirer_NonsilentAuthenticationRequestStarted;
            _licenseAcquirer.NonsilentAuthenticationRequestFailed -= _licenseAcquirer_NonsilentAuthenticationRequestFailed;
            _licenseAcquirer.NonsilentAuthenticationRequestCompleted -= _licenseAcquirer_NonsilentAuthenticationRequestCompleted;
            _licenseAcquirer.SilentAuthenticationRequestStarted -= _licenseAcquirer_SilentAuthenticationRequestStarted;
            _licenseAcquirer.SilentAuthenticationRequestFailed -= _licenseAcquirer_SilentAuthenticationRequestFailed;
            _licenseAcquirer.SilentAuthenticationRequestCompleted -= _licenseAcquirer_SilentAuthenticationRequestCompleted;

            _licenseAcquirer.LicenseAcquisitionStarted += _licenseAcquirer_LicenseAcquisitionStarted;
            _licenseAcquirer.LicenseAcquisitionCompleted += _licenseAcquirer_LicenseAcquisitionCompleted;
            _licenseAcquirer.LicenseAcquisitionStateChanged += _licenseAcquirer_LicenseAcquisitionStateChanged;
            _licenseAcquirer.LicenseAcquisitionFailed += _licenseAcquirer_LicenseAcquisitionFailed;
            _licenseAcquirer.NonsilentAuthenticationRequestStarted += _licenseAcquirer_NonsilentAuthenticationRequestStarted;
            _licenseAcquirer.NonsilentAuthenticationRequestFailed += _licenseAcquirer_NonsilentAuthenticationRequestFailed;
            _licenseAcquirer.NonsilentAuthenticationRequestCompleted += _licenseAcquirer_NonsilentAuthenticationRequestCompleted;
            _licenseAcquirer.SilentAuthenticationRequestStarted += _licenseAcquirer_SilentAuthenticationRequestStarted;
            _licenseAcquirer.SilentAuthenticationRequestFailed += _licenseAcquirer_SilentAuthenticationRequestFailed;
            _licenseAcquirer.SilentAuthenticationRequestCompleted += _licenseAcquirer_SilentAuthenticationRequestCompleted;
        }

        // The active plugin can stay the same across playlist items, so without the detach each
        // media load would add another copy of these handlers.
        private void _ResetActiveMediaPluginEventHandlers()
        {
            ActiveMediaPlugin.BufferingProgressChanged -= ActiveMediaPlugin_BufferingProgressChanged;
            ActiveMediaPlugin.PluginUnloaded -= ActiveMediaPlugin_PluginUnloaded;
            ActiveMediaPlugin.DownloadProgressChanged -= ActiveMediaPlugin_DownloadProgressChanged;

            ActiveMediaPlugin.BufferingProgressChanged += ActiveMediaPlugin_BufferingProgressChanged;
            ActiveMediaPlugin.PluginUnloaded += ActiveMediaPlugin_PluginUnloaded;
            ActiveMediaPlugin.DownloadProgressChanged += ActiveMediaPlugin_DownloadProgressChanged;
        }

        private void ActiveMediaPlugin_DownloadProgressChanged(IMediaPlugin iMediaPlugin, double progress)
        {
            // Forwards the plugin and its progress value unchanged. Nothing happens when no
            // subscriber is attached.
            OnDownloadProgress.IfNotNull(d => d(iMediaPlugin, progress));
        }
        
        /// <summary>
        /// Tries to extract startup parameters from object.
        /// </summary>
        /// <typeparam name="T">object type.</typeparam>
        /// <param name="e">Container object to extract startup parameters from.</param>
        public static XDocument ExtractStartupSettings<T>(T e)
        {
            // Accepts an XDocument as it is, or a StartupEventArgs whose InitParams entry "params"
            // holds the XML text. Any other type is rejected. Either way the root element must be
            // named InitParams. Every failure leaves as an exception with a message, and a null
            // argument fails at e.GetType().
            try
            {
                XDocument xDoc = null;
                // Matching is by exact type, so a subclass of XDocument or StartupEventArgs falls
                // through to the unsupported-type branch.
                if (e.GetType() == typeof(XDocument))
                {
                    xDoc = e as XDocument;
                }
                else if (e.GetType() == typeof (StartupEventArgs))
                {
                    string startupParamsString = string.Empty;
                    StartupEventArgs src = e as StartupEventArgs;
                    if (src.InitParams.ContainsKey("params"))
                        startupParamsString = src.InitParams["params"];
                    else
                        throw new Exception("Startup parameters were not set.");
                    try
                    {
                        xDoc = XDocument.Parse(startupParamsString);
                    }
                    catch (Exception ex)
                    {
                        // The XML parser's message is kept in the new exception's text.
                        throw new Exception("Unable to parse startup parameters. Error: " + ex.Message);
                    }
                }
                else
                    throw new Exception("Unsuported type '" + e.GetType().ToString() + "'.");
                // For example, <InitParams>…</InitParams> passes and <Settings>…</Settings>
                // throws.
                if (xDoc.Root.Name != "InitParams")
                    throw new Exception("Invalid startup parameters passed.");
                return xDoc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Setups player.
        /// </summary>
        /// <param name="e">Startup parameters object.</param>
        public virtual void InitPlayer(XDocument e = null /*e = null if the function is called to call check settings separately. */)
        {
            // Order matters. Parser and settings objects come first; then the update check and
            // pre-delivery setup, which change AutoLoad and AutoPlay in the settings; then
            // SetPlayerSettings copies the settings onto the player; then the playlist is parsed.
            // Objects the caller already assigned are kept, and only null ones are built from e.
            // Any exception is shown in the error panel and not thrown.
            try
            {   
                // The default parser is created only when no custom parser was assigned.
                if (SLPlayer_StartupParamsParser == null)
                    SLPlayer_StartupParamsParser = new StartupParamsParser();  
                // This two functions must be called before any code because 
                // they make a lot of stuff
                if (SLPlayer_PlayerSettings == null)

                    SLPlayer_PlayerSettings = SLPlayer_StartupParamsParser.ParsePlayerSettingsParams(e);
                    
                if (SLPlayer_AuthenticationSettings == null)
                    SLPlayer_AuthenticationSettings = SLPlayer_StartupParamsParser.ParseAuthenticationSettingsParams(e);
                // The update check starts only when a network is reported available. Otherwise
                // only a log entry is written.
                if (SLPlayer_PlayerSettings.CheckForUpdates)
                {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        SendLogEntry("Downloading update for the player.");
                        Application.Current.CheckAndDownloadUpdateAsync();
                    }
                    else
                    {
                        SendLogEntry("Seems like network is not available.");
                    }
                }

                // Pre-delivery listening is used only in the browser. A LocalMessageReceiver under
                // ReceiverName waits for a sender on the same machine.
                if (SLPlayer_PlayerSettings.ListenPredeliveryModule && !Application.Current.IsRunningOutOfBrowser)
                {
                    try
                    {
                        _messageReceiver = new LocalMessageReceiver(SLPlayer_PlayerSettings.ReceiverName);
                        _messageReceiver.MessageReceived += _messageReceiver_MessageReceived;
                    }
                    catch (Exception ex)
                    {
                        ShowErrorMessage("Unable to create message receiver. Error: " + ex.Message);
                    }
                    // Set in the settings before SetPlayerSettings copies them. The first playlist
                    // item is started later by _messageReceiver_MessageReceived when a
                    // license_delivered message arrives.
                    SLPlayer_PlayerSettings.AutoLoad = false;
                    SLPlayer_PlayerSettings.AutoPlay = true;
                   
                    try
                    {
                        SendLogEntry("Listening to pre-delivery module.");
                        // Listen fails with ListenFailedException if the receiver name is already
                        // in use, and that case is shown as an error. A receiver that could not be
                        // created has shown its error above, and nothing listens.
                        if (_messageReceiver != null)
                        {
                            _messageReceiver.Listen();
                            // The notice stays up until a message arrives and
                            // _messageReceiver_MessageReceived hides it.
                            NoticeWindow.IfNotNull(n => n.Show("Please wait. Pre-delivery module delivers license for your content."));
                        }

                    }
                    catch (ListenFailedException ex)
                    {
                        SendLogEntry("Listen attempt failed. Error: " + ex); 
                        ShowErrorMessage("Listen attempt failed. See player logs to get more information (CTRL + SHIFT + L)");
                    }
                }

                SetPlayerSettings();

                // Only an empty playlist is filled from e, so items added before InitPlayer are
                // kept.
                if (Playlist.Count <= 0)
                    Playlist = SLPlayer_StartupParamsParser.ParsePlayListParams(e);
                
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message);
            }
           
        }
        #endregion

        #region override methods

        /// <summary>
        /// Raises the OnPlayStateChanged event
        /// </summary>
        /// <param name="e">
        /// Event arguments for the event.
        /// </param>
        protected virtual void OnPlayStateChanged(Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<MediaPluginState> e)
        {
            // Runs on every base play-state change. The error panel is hidden unless the plugin
            // has closed. The state name is copied into PlayStateText unless a stop is being
            // emulated. Controls are locked while opening and unlocked on Paused, Playing, Closed
            // and Stopped, and the license status text is updated. Any exception, for example with
            // no current item, is swallowed, and the rest of that change's handling is skipped.
            try
            {

                if (ActiveMediaPlugin.CurrentState != MediaPluginState.Closed)
                    this.GoToVisualState(SLPlayerVisualStates.ErrorElementVisibility.Hidden);

                // e.Value.ToString() gives the enum name, such as "Buffering" or "Playing".
                if (_isStopEmulated == false)
                    PlayStateText = e.Value.ToString();

                switch (ActiveMediaPlugin.CurrentState)
                {
                    case MediaPluginState.Opening:
                        AreControlsLocked = true; // Disable control buttons until media is loaded
                        break;
                    case MediaPluginState.Buffering:
                        LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Buffering);
                        break;
                    case MediaPluginState.AcquiringLicense:
                        LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.AcquiringLicence);
                        break;
                    case MediaPluginState.Individualizing:
                        LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Individualizing);
                        // An offline item that goes through individualization is marked as DRM,
                        // which the Playing and Closed cases and the stop paths read later.
                        if (CurrentPlaylistItem.IsOffline == true)
                            CurrentPlaylistItem.IsDRM = true;
                        break;

                    case MediaPluginState.Paused:
                        AreControlsLocked = false; // Enable control buttons.
                        LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Paused);
                        break;
                    case MediaPluginState.Playing:
                        AreControlsLocked = false;
                        // Online DRM items show the acquired text and non-DRM items show the
                        // please-wait text, both a single space. Offline DRM items keep whatever
                        // text was already shown.
                        if (CurrentPlaylistItem.IsOffline == false && CurrentPlaylistItem.IsDRM == true)
                        {
                            LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Acquired);
                        }
                        else if (CurrentPlaylistItem.IsDRM == false)
                        {
                            LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.PleaseWait);
                        }
                        break;

                    case MediaPluginState.Closed:
                        AreControlsLocked = false;
                        // A DRM item that closes outside a retry while the adaptive plugin is
                        // active gets a real Stop.
                        if (!IsRetrying && CurrentPlaylistItem.IsDRM && ActiveAdaptiveMediaPlugin != null)
                            Stop();
                        break;

                    case MediaPluginState.Stopped:
                        AreControlsLocked = false;
                        break;
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Raises the OnPlaylistItemChanged event.
        /// </summary>
        protected virtual void OnPlaylistItemChanged()
        {
            // Disposes the previous item's acquirer, since OnMediaPluginLoaded builds a new one.
            // Dispose errors are ignored so the reset below always runs. It then hides the license
            // status and, depending on settings, unchecks the playlist toggle; the graph toggle is
            // always unchecked. SLPlayer_PlayerSettings must be set by the time items change.
            try
            {
                if (_licenseAcquirer != null)
                {
                    _licenseAcquirer.Dispose();
                }
            }
            catch { }
            this.GoToVisualState(SLPlayerVisualStates.LicenseAcquisitionStates.Hidden);
            LAStatusViewer.IfNotNull(lvi => lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Hidden);
            //hide playlist when playlist item selected
            if (SLPlayer_PlayerSettings.HidePlaylistOnPlaylistItemChanged)
                PlaylistToggleElement.IfNotNull(h => h.IsChecked = false);
            //hide graph when playlist item selected
            GraphToggleElement.IfNotNull(h => h.IsChecked = false);
        }

        /// <summary>
        /// Raises the OnLicenseAcquisitionCompleted event.
        /// </summary>
        protected virtual void OnLicenseAcquisitionCompleted()
        {
        }

        /// <summary>
        /// Raises the OnLicenseAcquisitionFailed event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLicenseAcquisitionFailed(CustomEventArgs<Exception> e)
        {
            // Moves the player to the Failed license state and shows the exception's message. Any
            // failure here, such as a null exception value, is ignored.
            try
            {
                this.GoToVisualState(SLPlayerVisualStates.LicenseAcquisitionStates.Failed);
                ShowErrorMessage(e.Value.Message);
            }
            catch { }
        }

        /// <summary>
        /// Raises the OnLicenseAcquisitionStateChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLicenseAcquisitionStateChanged(CustomEventArgs<LicenseAcquisitionStates> e)
        {
            // Maps each enum value to its display text and moves LAStatusViewer to the visual
            // state named after the enum value. Values not listed fall to the default and show
            // their enum name as text.
            LAStatusViewer.IfNotNull(lvi =>
                                     {
                                         switch (e.Value)
                                         {
                                             case LicenseAcquisitionStates.Started:
                                                 lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Started;
                                                 break;
                                             case LicenseAcquisitionStates.Failed:
                                                 lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Failed;
                                                 break;
                                             case LicenseAcquisitionStates.Acquired:
                                                 lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Acquired;
                                                 break;
                                             case LicenseAcquisitionStates.Pending:
                                                 lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Pending;
                                                 break;
                                             case LicenseAcquisitionStates.Ended:
                                                 lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Ended;
                                                 break;
                                             case LicenseAcquisitionStates.Hidden:
                                                 lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Hidden;
                                                 break;
                                             case LicenseAcquisitionStates.Unencrypted:
                                                lvi.LicenseAcquisitionStatus = SLPlayerVisualStates.LicenseAcquisitionStateTexts.Unencrypted;
                                                break;
                                             default:
                                                 lvi.LicenseAcquisitionStatus = e.Value.ToString();
                                                 break;
                                         }
                                         lvi.GoToVisualState(e.Value.ToString());
                                     });
            
            // Only Ended and Started change the player's own license group, and Ended passes
            // through Acquired first. Other values affect only the viewer.
            if (e.Value == LicenseAcquisitionStates.Ended)
            {
                this.GoToVisualState(SLPlayerVisualStates.LicenseAcquisitionStates.Acquired);
                this.GoToVisualState(SLPlayerVisualStates.LicenseAcquisitionStates.Ended);
            }
            else if (e.Value == LicenseAcquisitionStates.Started)
                this.GoToVisualState(SLPlayerVisualStates.LicenseAcquisitionStates.Started);
        }

        /// <summary>
        /// Raises the OnBufferingProgressChanged event.
        /// </summary>
        /// <param name="b"></param>
        protected virtual void OnBufferingProgressChanged(double b)
        {
            // b is treated as a fraction and shown as a whole percent; for example, 0.456 becomes
            // "46".
            BufferingElement.IfNotNull(be => be.BufferingProgressPercents = (Math.Round(b*100)).ToString());
        }

        /// <summary>
        /// Raises the OnNoninsilentAuthenticationRequestStarted event.
        /// </summary>
        protected virtual void OnNonsilentAuthenticationRequestStarted()
        {
            // Shows the authentication holder through OnIsAuthWindowVisiblePropertyChanged. It
            // hides again on completion or when the window is closed.
            IsAuthWindowVisible = true;
        }

        /// <summary>
        /// Raises the OnNoninsilentAuthenticationRequestFailed event.
        /// </summary>
        protected virtual void OnNonsilentAuthenticationRequestFailed(CustomEventArgs<Exception> e)
        {
        }

        /// <summary>
        /// Raises the OnNoninsilentAuthenticationRequestCompleted event.
        /// </summary>
        protected virtual void OnNonsilentAuthenticationRequestCompleted()
        {
            // Completion hides the holder. A failed nonsilent request leaves it as it is.
            IsAuthWindowVisible = false;
        }

        /// <summary>
        /// Raises the OnSilentAuthenticationRequestStarted event.
        /// </summary>
        protected virtual void OnSilentAuthenticationRequestStarted()
        {
        }

        /// <summary>
        /// Raises the OnSilentAuthenticationRequestFailed event.
        /// </summary>
        protected virtual void OnSilentAuthenticationRequestFailed(CustomEventArgs<Exception> e)
        {
        }

        /// <summary>
        /// Raises the OnSilentAuthenticationRequestCompleted event.
        /// </summary>
        protected virtual void OnSilentAuthenticationRequestCompleted()
        {
        }

        /// <summary>
        /// Raises the OnLicenseAcquisitionStarted event.
        /// </summary>
        protected virtual void OnLicenseAcquisitionStarted()
        {
        }


        /// <summary>
        /// Applies control template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Order: base parts; detach from the old parts; fetch and attach to the new ones;
            // default states; re-subscribe base events; announce readiness. ControlReady is raised
            // before PlayerVersion is set, so a handler that reads PlayerVersion sees the earlier
            // value, which is empty on the first application.
            base.OnApplyTemplate();
			UninitializeTemplateChildren();
            GetTemplateChildren();
            InitializeTemplateChildren();
            GoToDefaultStates();
            UninitializeEventHandlers();
            InitializeEventHandlers();
            ControlReady.IfNotNull(h=>h(this, EventArgs.Empty));
            PlayerVersion = _playerVersion;
        }

        /// <summary>
        /// Cancels play method if controls are locked
        /// </summary>
        public override void Play()
        {
            // Locked controls, for example while media opens, make Play a no-op. A call that gets
            // through ends any emulated stop, so play-state text updates again.
            if (AreControlsLocked == true)
                    return;
            _isStopEmulated = false;
            base.Play();
        }
        
        /// <summary>
        /// Raises the MediaPluginLoaded event ands sets CurrentPlaylistItem.StreamSource in OOB release if it's not been set yet.
        /// </summary>
        protected override void OnMediaPluginLoaded()
        {
            // Runs on every media load. Out of browser, a file-scheme MediaSource or a
            // LocalFilePath gets a read-only FileStream as its StreamSource when the file exists.
            // Streams held by all other playlist items are closed and cleared. The video is then
            // sized, and a new license acquirer is configured and handed to the active plugin.
            if (CurrentPlaylistItem != null)
            {
                // This is workaround to manually setup playlist item stream 
                // for playing of local files.******************

                if (Application.Current.IsRunningOutOfBrowser && CurrentPlaylistItem != null && CurrentPlaylistItem.StreamSource == null)
                {
                    if (CurrentPlaylistItem.MediaSource != null && CurrentPlaylistItem.MediaSource.Scheme == "file")
                    {
                        if (File.Exists(CurrentPlaylistItem.MediaSource.LocalPath))
                            CurrentPlaylistItem.StreamSource = new FileStream(CurrentPlaylistItem.MediaSource.LocalPath, 
                                                                          FileMode.Open, 
                                                                          FileAccess.Read, 
                                                                          FileShare.Read);
                    }
                    else if (CurrentPlaylistItem.LocalFilePath != string.Empty)
                    {
                        // Reached when MediaSource is null or not a file URI. File.Exists returns
                        // false for a null path, so no stream is opened then. FileShare.Read still
                        // lets other readers open the file.
                        if (File.Exists(CurrentPlaylistItem.LocalFilePath))
                            CurrentPlaylistItem.StreamSource = new FileStream(CurrentPlaylistItem.LocalFilePath, 
                                                                          FileMode.Open, 
                                                                          FileAccess.Read, 
                                                                          FileShare.Read);
                    } 
                }
                // Runs in the browser as well, so only the current item keeps a file open.
                Playlist.Where(item => item.StreamSource != null && item != CurrentPlaylistItem).ForEach(item =>
                {
                    item.StreamSource.Close();
                    item.StreamSource = null;
                });
                // ********************************************

                base.OnMediaPluginLoaded();
                    // Runs on each load, so the new item's size and aspect ratio take effect.
                    ConfigureVideoSize();

                // A new load ends any emulated stop.
                _isStopEmulated = false;
                // The acquirer replaced here is not disposed at this point; that happens on
                // playlist item change or plugin unload.
                _licenseAcquirer = new SolsavanLicenseAcquirer();
                // IsFileLocal follows the item's IsOffline flag.
                CurrentPlaylistItem.IfNotNull(i => _licenseAcquirer.IsFileLocal = i.IsOffline);
                
                if (AuthenticationWindowElement != null)
                    _licenseAcquirer.AuthenticationWindow = AuthenticationWindowElement;
                _licenseAcquirer.AuthenticationSettings = SLPlayer_AuthenticationSettings;
                _ResetLicenseAcquisitionEventHandlers();

                // Set the right license retrieval URL
                if (CurrentPlaylistItem.AuthenticationURL != null)
                {
                    // The license server comes from the item's AuthenticationURL first, then from
                    // the settings' LicenseAcquisitionUrl. With neither, no override is set.
                    _licenseAcquirer.LicenseServerUriOverride = CurrentPlaylistItem.AuthenticationURL;
                }
                else if (SLPlayer_PlayerSettings != null && SLPlayer_PlayerSettings.LicenseAcquisitionUrl != null) 
                {
                    _licenseAcquirer.LicenseServerUriOverride = SLPlayer_PlayerSettings.LicenseAcquisitionUrl;
                }
                _licenseAcquirer.ChallengeCustomData = CurrentPlaylistItem.AuthenticationXML;
            
                // The plugin receives the configured acquirer, and AutoPlay is re-applied from the
                // settings on every load.
                ActiveMediaPlugin.LicenseAcquirer = _licenseAcquirer;
                ActiveMediaPlugin.AutoPlay = SLPlayer_PlayerSettings.AutoPlay;
                _ResetActiveMediaPluginEventHandlers();
            }
        }

       
		protected override void OnMediaFailed(Exception error)
        {
            // The message is shown first, then the failure passes to the base player.
            ShowErrorMessage(error.Message);
            base.OnMediaFailed(error);
        }

        #endregion

        #region Simple/standard Dependency Properties

        #region Player version
        #region PlayerVersion

        // Read-only to callers; the private setter is used only by OnApplyTemplate.
        public static readonly DependencyProperty PlayerVersionProperty = DependencyProperty.Register("PlayerVersion", typeof(string), typeof(SLPlayer),
                                                                                     new PropertyMetadata(string.Empty));
        /// <summary>
        /// Gets player version.
        /// </summary>
        public string PlayerVersion
        {
            get { return (string)GetValue(PlayerVersionProperty); }
            private set { SetValue(PlayerVersionProperty, value); }
        }
        // Static callbacks like this forward to the instance method. The as cast yields null for
        // any other owner type, and IfNotNull skips it.
        private static void OnIsOfflinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SLPlayer).IfNotNull(i => i.OnIsOfflinePropertyChanged());
        }
        private void OnIsOfflinePropertyChanged()
        {
            string state = IsOffline ? SLPlayerVisualStates.OfflineStatus.Offline : SLPlayerVisualStates.OfflineStatus.Online;
            this.GoToVisualState(state);
        }
        #endregion
       #endregion

        #region IsOffline Property

        // Defaults to false. Each change moves the template to IsOnline or IsOffline.
        public static readonly DependencyProperty IsOfflineProperty = DependencyProperty.Register("IsOffline", typeof(bool), typeof(SLPlayer),
                                                                                     new PropertyMetadata(false, OnIsOfflinePropertyChanged));
        /// <summary>
        /// Gets and sets IsOffline property.
        /// </summary>
        public bool IsOffline
        {
            get { return (bool)GetValue(IsOfflineProperty); }
            set { SetValue(IsOfflineProperty, value); }
        }
        #endregion IsOffline Property

        #region IsInstallElementVisible Property

        // Defaults to true, and the callback runs only on change. The install state is therefore
        // entered only when the value is switched, such as by SetPlayerSettings setting false.
        public static readonly DependencyProperty IsInstallElementVisibleProperty = DependencyProperty.Register("IsInstallElementVisible", typeof(bool), typeof(SLPlayer),
                                                                                     new PropertyMetadata(true, OnIsInstallElementVisiblePropertyChanged));
        private static void OnIsInstallElementVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SLPlayer).IfNotNull(i => i.OnIsInstallElementVisiblePropertyChanged());
        }
        private void OnIsInstallElementVisiblePropertyChanged()
        {
            string state = IsInstallElementVisible ? SLPlayerVisualStates.InstallElementVisibility.Visible : SLPlayerVisualStates.InstallElementVisibility.Hidden;
            this.GoToVisualState(state);
        }
        /// <summary>
        /// Gets and sets IsInstallElementVisible property.
        /// </summary>
        public bool IsInstallElementVisible
        {
            get { return (bool)GetValue(IsInstallElementVisibleProperty); }
            set { SetValue(IsInstallElementVisibleProperty, value); }
        }
        #endregion IsInstallElementVisible Property

        #region PlayerControlsAutoHide Property

        // Defaults to false. Turning it on syncs the pin toggle and starts the hide countdown.
        // Turning it off stops the countdown but does not show controls that are already hidden.
        public static readonly DependencyProperty PlayerControlsAutoHideProperty = DependencyProperty.Register("PlayerControlsAutoHide", typeof(bool), typeof(SLPlayer),
                                                                                     new PropertyMetadata(false, OnPlayerControlsAutoHidePropertyChanged));
        private static void OnPlayerControlsAutoHidePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SLPlayer).IfNotNull(i => i.OnPlayerControlsAutoHidePropertyChanged());
        }
        private void OnPlayerControlsAutoHidePropertyChanged()
        {
            // Setting IsChecked from code does not raise Click, so PlayerControlsPinElement_Click
            // is not triggered again from here.
            PlayerControlsPinElement.IfNotNull(i => i.IsChecked = PlayerControlsAutoHide);
            if (PlayerControlsAutoHide == true)
                ControlsHidingTimerStart();
            else if (PlayerControlsAutoHide == false)
                _playerControlVisibilityTimer.Stop();
        }
        /// <summary>
        /// Gets and sets PlayerControlsAutoHide property.
        /// </summary>
        public bool PlayerControlsAutoHide
        {
            get { return (bool)GetValue(PlayerControlsAutoHideProperty); }
            set { SetValue(PlayerControlsAutoHideProperty, value); }
        }
        #endregion PlayerControlsAutoHide Property

        #region PlaylistItemRepeat Property

        // Kept in step with the repeat toggle both ways: its click sets the property, and a change
        // from code sets its IsChecked. Read by SLPlayer_BeforeMediaEnded.
        public static readonly DependencyProperty PlaylistItemRepeatProperty = DependencyProperty.Register("PlaylistItemRepeat", typeof(bool), typeof(SLPlayer),
                                                                                     new PropertyMetadata(false, OnPlaylistItemRepeatPropertyChanged));
        private static void OnPlaylistItemRepeatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SLPlayer).IfNotNull(i => i.OnPlaylistItemRepeatPropertyChanged());
        }
        private void OnPlaylistItemRepeatPropertyChanged()
        {
            PlaylistItemRepeatElement.IfNotNull(i => i.IsChecked = PlaylistItemRepeat);
        }
        /// <summary>
        /// Gets and sets PlaylistItemRepeat property.
        /// </summary>
        public bool PlaylistItemRepeat
        {
            get { return (bool)GetValue(PlaylistItemRepeatProperty); }
            set { SetValue(PlaylistItemRepeatProperty, value); }
        }
        #endregion PlaylistItemRepeat Property

        #region PlaylistItemShuffle Property

        // Synced with the shuffle toggle like repeat. Read at media end and by the next and
        // previous handlers.
        public static readonly DependencyProperty PlaylistItemShuffleProperty = DependencyProperty.Register("PlaylistItemShuffle", typeof(bool), typeof(SLPlayer),
                                                                                     new PropertyMetadata(false, OnPlaylistItemShufflePropertyChanged));
        private static void OnPlaylistItemShufflePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SLPlayer).IfNotNull(i => i.OnPlaylistItemShufflePropertyChanged());
        }
        private void OnPlaylistItemShufflePropertyChanged()
        {
            PlaylistItemShuffleElement.IfNotNull(i => i.IsChecked = PlaylistItemShuffle);
        }
        /// <summary>
        /// Gets and sets PlaylistItemShuffle property.
        /// </summary>
        public bool PlaylistItemShuffle
        {
            get { return (bool)GetValue(PlaylistItemShuffleProperty); }
            set { SetValue(PlaylistItemShuffleProperty, value); }
        }
        #endregion PlaylistItemShuffle Property

        #region ErrorText Property

        // Holds the message set by ShowErrorMessage; HideErrorMessage resets it to empty.
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string), typeof(SLPlayer),
                                                                                                   new PropertyMetadata(string.Empty));
        /// <summary>
        /// Gets and sets ErrorText property.
        /// </summary>
        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }
        #endregion ErrorText Property

        #region PlayStateText Property

        // Starts as "Please Wait..." until the first play-state change. EmulateStop writes
        // "Stopped".
        public static readonly DependencyProperty PlayStateTextProperty = DependencyProperty.Register("PlayStateText", typeof(string), typeof(SLPlayer),
                                                                                                     new PropertyMetadata("Please Wait..."));
        /// <summary>
        /// Gets and sets PlayStateText property.
        /// </summary>
        public string PlayStateText
        {
            get { return (string)GetValue(PlayStateTextProperty); }
            set { SetValue(PlayStateTextProperty, value); }
        }
        #endregion PlayStateText Property

        #region IsAuthWindowVisible Property

        // Registered under the name "IsAuthHolderVisible". Each change moves the template to
        // AuthWindowVisible or AuthWindowHidden.
        public static readonly DependencyProperty IsAuthWindowVisibleProperty = DependencyProperty.Register("IsAuthHolderVisible", typeof(bool), typeof(SLPlayer),
                                                                               new PropertyMetadata(false, OnIsAuthWindowVisiblePropertyChanged));
        private static void OnIsAuthWindowVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SLPlayer).IfNotNull(i => i.OnIsAuthWindowVisiblePropertyChanged());
        }

        private void OnIsAuthWindowVisiblePropertyChanged()
        {
            string state = IsAuthWindowVisible ? SLPlayerVisualStates.AuthenticationWindowHolderVisibility.AuthWindowVisible : SLPlayerVisualStates.AuthenticationWindowHolderVisibility.AuthWindowHidden;
            this.GoToVisualState(state);
        }

        /// <summary>
        /// Gets and sets IsAuthWindowVisible property.
        /// </summary>
        public bool IsAuthWindowVisible
        {
            get { return (bool)GetValue(IsAuthWindowVisibleProperty); }
            set { SetValue(IsAuthWindowVisibleProperty, value); }
        }
        #endregion IsAuthWindowVisible Property

        #endregion Standard Dependency Properties

        /// <summary>
        /// Represents handler for messages received event.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Messages container object.</param>
        void _messageReceiver_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Handles one pre-delivery message. It is logged; an error message shows an error, and
            // license_delivered starts the first playlist item. A license_delivered reply is sent
            // for any message type. The notice is hidden and the receiver disposed, so no later
            // message is handled.
            SendLogEntry("Received message from '" + e.ReceiverName +"'. Message: " + e.Message);
            MessageObject mo = _messagingHelper.Parse(e.Message);
            if (mo.Type == MessagingHelper.MessageTypes.error)
                ShowErrorMessage("Pre-delivery module error: " + mo.Message);
            else if (mo.Type == MessagingHelper.MessageTypes.license_delivered)
                GoToPlaylistItem(0);
            //Sends a response to client that license was delivered.
            e.Response = _messagingHelper.Create("", MessagingHelper.MessageTypes.license_delivered);
            NoticeWindow.IfNotNull(n => n.Hide());
            _messageReceiver.Dispose();
        }

        #region Event handlers

        private void SLPlayer_FullScreenChanged(object sender, EventArgs e)
        {
             // Full screen changes the available area, so the video size is computed again.
             ConfigureVideoSize();
        }

        private void CentralPlayElement_Click(object sender, RoutedEventArgs e)
        {
            // Calls base.Play directly, so unlike the overridden Play it starts playback even
            // while controls are locked.
            _isStopEmulated = false;
            base.Play();
        }

        private void CaptionsStreamSelectionElement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not StreamMetadata sets the caption stream to null.
            SelectedCaptionStream = CaptionsStreamSelectionElement.SelectedItem as StreamMetadata;
        }

        private void SettingsToggleElement_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, and the cast below requires a two-state toggle.
            if (SettingsToggleElement == null) return;
            if ((bool)SettingsToggleElement.IsChecked)
                this.GoToVisualState(SLPlayerVisualStates.SettingsVisibility.SettingsVisible);
            else
                this.GoToVisualState(SLPlayerVisualStates.SettingsVisibility.SettingsHidden);
        }

        private void SeekToLiveElement_Click(object sender, RoutedEventArgs e)
        {
            // SeekToLive is the base player's method.
            SeekToLive();
        }

        private void PlayerResizeElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Window resizing is available only out of browser. In the browser the press is
            // ignored.
            if (!Application.Current.IsRunningOutOfBrowser) return;
            Application.Current.MainWindow.DragResize(WindowResizeEdge.BottomRight);
        }

        private void PlayerRootElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging the window works only out of browser, the same as resizing.
            if (!Application.Current.IsRunningOutOfBrowser) return;
            Application.Current.MainWindow.DragMove();
        }

        private void PlayerCloseElement_Click(object sender, RoutedEventArgs e)
        {
            // Closes the out-of-browser main window.
            Application.Current.MainWindow.Close();
        }

        private void StatesToggleElement_Click(object sender, RoutedEventArgs e)
        {
            if (StatesToggleElement == null) return;
            // Checked hides the states panel and unchecked shows it, the reverse of the settings
            // toggle.
            if ((bool)StatesToggleElement.IsChecked)
                this.GoToVisualState(SLPlayerVisualStates.StatesVisibility.StatesHidden);
            else
                this.GoToVisualState(SLPlayerVisualStates.StatesVisibility.StatesVisible);
        }

        private void ActiveMediaPlugin_PluginUnloaded(IPlugin obj)
        {
            // Unloading the plugin disposes the acquirer that was handed to it. Dispose errors are
            // ignored.
            try
            {
                if (_licenseAcquirer != null)
                {
                    _licenseAcquirer.Dispose();
                }
            }
            catch { }
        }

        // Repeat takes precedence over shuffle, and plays the item again from its start. At the
        // end of the list without ContinuousPlay, non-DRM items and DRM items outside the adaptive
        // plugin get an emulated stop. Other DRM items are left to the player.
        private void SLPlayer_BeforeMediaEnded(object sender, EventArgs e)
        {
            if (PlaylistItemRepeat == true)
            {
                // Play after the seek is ignored while controls are locked.
                SeekToPosition(0);
                Play();
            }
            else if (PlaylistItemShuffle == true)
            {
                // With a single item, GetRandomPlaylistItem returns the current index, so the same
                // item is loaded again.
                int randomPlaylistItemIndex = GetRandomPlaylistItem();

                GoToPlaylistItem(randomPlaylistItemIndex);
            }
            else if (Playlist.IndexOf(CurrentPlaylistItem) == Playlist.Count - 1 &&
                     !SLPlayer_PlayerSettings.ContinuousPlay)
            {
                if (!CurrentPlaylistItem.IsDRM || (CurrentPlaylistItem.IsDRM && ActiveAdaptiveMediaPlugin == null))
                    EmulateStop();
            }
        }
        private int GetRandomPlaylistItem()
        {
            // Draws again until the index differs from the current one, so each other item is
            // equally likely; with two items the other one is always returned. With one item the
            // current index is returned. When the current item is not in the list and the list has
            // at most one item, the result is -1.
            int currentPlaylistItemIndex = Array.IndexOf(Playlist.ToArray(), CurrentPlaylistItem);
            int randomPlaylistItem;
            if (Playlist.Count > 1)
            {
                do
                {
                    randomPlaylistItem = _random.Next(Playlist.Count);
                } while (randomPlaylistItem == currentPlaylistItemIndex);
            }
            else
            {
                randomPlaylistItem = currentPlaylistItemIndex;
            }
            return randomPlaylistItem;
        }

        private void SLPlayer_OnNextPlaylistItemButtonClicked(object sender, EventArgs e)
        {
            // With shuffle on, next picks a random other item instead of the following one.
            if (PlaylistItemShuffle == true)
            {
                int randomPlaylistItemIndex = GetRandomPlaylistItem();

                GoToPlaylistItem(randomPlaylistItemIndex);
            }
            else
            {
                GoToNextPlaylistItem();
            }
        }

        private void SLPlayer_OnPreviousPlaylistItemButtonClicked(object sender, EventArgs e)
        {
            // With shuffle on, previous also picks a random other item; otherwise the base
            // navigation runs.
            if (PlaylistItemShuffle == true)
            {
                int randomPlaylistItemIndex = GetRandomPlaylistItem();

                GoToPlaylistItem(randomPlaylistItemIndex);
            }
            else
            {
                GoToPreviousPlaylistItem();
            }
        }

        // Each acquirer handler first raises this player's public event, with the player as
        // sender, and then calls the matching overridable On method.
        private void _licenseAcquirer_SilentAuthenticationRequestCompleted(object sender, EventArgs e)
        {
            SilentAuthenticationRequestCompleted.IfNotNull(h => h(this, EventArgs.Empty));
            OnSilentAuthenticationRequestCompleted();
        }

        private void _licenseAcquirer_SilentAuthenticationRequestFailed(object sender, CustomEventArgs<Exception> e)
        {
            SilentAuthenticationRequestFailed.IfNotNull(h => h(this, e));
            OnSilentAuthenticationRequestFailed(e);
        }

        private void _licenseAcquirer_SilentAuthenticationRequestStarted(object sender, EventArgs e)
        {
            SilentAuthenticationRequestStarted.IfNotNull(h => h(this, EventArgs.Empty));
            OnSilentAuthenticationRequestStarted();
        }

        private void _licenseAcquirer_NonsilentAuthenticationRequestCompleted(object sender, EventArgs e)
        {
            NonsilentAuthenticationRequestCompleted.IfNotNull(h => h(this, EventArgs.Empty));
            OnNonsilentAuthenticationRequestCompleted();
        }

        private void _licenseAcquirer_NonsilentAuthenticationRequestFailed(object sender, CustomEventArgs<Exception> e)
        {
            NonsilentAuthenticationRequestFailed.IfNotNull(h => h(this, e));
            OnNonsilentAuthenticationRequestFailed(e);
        }

        private void _licenseAcquirer_NonsilentAuthenticationRequestStarted(object sender, EventArgs e)
        {
            NonsilentAuthenticationRequestStarted.IfNotNull(h => h(this, EventArgs.Empty));
            OnNonsilentAuthenticationRequestStarted();
        }

        private void _licenseAcquirer_LicenseAcquisitionFailed(object sender, CustomEventArgs<Exception> e)
        {
            // A one-shot timer unlocks the controls one second later. Subscribers and
            // OnLicenseAcquisitionFailed run at once.
            var t = new DispatcherTimer();
            t.Interval = TimeSpan.FromSeconds(1);
            t.Tick += delegate(object o, EventArgs s)
            {
                AreControlsLocked = false;
                t.Stop();
            };
            t.Start();
            LicenseAcquisitionFailed.IfNotNull(h => h(this, e));
            OnLicenseAcquisitionFailed(e);
        }

        private void _licenseAcquirer_LicenseAcquisitionStateChanged(object sender, CustomEventArgs<LicenseAcquisitionStates> e)
        {
            LicenseAcquisitionStateChanged.IfNotNull(h => h(this, e));
            OnLicenseAcquisitionStateChanged(e);
        }

        private void _licenseAcquirer_LicenseAcquisitionCompleted(object sender, EventArgs e)
        {
            LicenseAcquisitionCompleted.IfNotNull(h => h(this, EventArgs.Empty));
            OnLicenseAcquisitionCompleted();
        }

        private void _licenseAcquirer_LicenseAcquisitionStarted(object sender, EventArgs e)
        {
            // Starting acquisition marks the current item as DRM. StopTrack,
            // SLPlayer_BeforeMediaEnded and OnPlayStateChanged read that flag.
            CurrentPlaylistItem.IsDRM = true;

            LicenseAcquisitionStarted.IfNotNull(h => h(this, EventArgs.Empty));
            OnLicenseAcquisitionStarted();
        }

        private void AuthenticationWindowElement_CloseAuthenticationWindow(object sender, EventArgs e)
        {
            // Closing the window disposes the current acquirer and hides the authentication
            // holder.
            if (AuthenticationWindowElement == null) return;    
            _licenseAcquirer.Dispose();
            IsAuthWindowVisible = false;
        }
        private void ActiveMediaPlugin_BufferingProgressChanged(IMediaPlugin iMediaPlugin, double progress)
        {
            // Passes the fraction on; OnBufferingProgressChanged turns it into a percent.
            OnBufferingProgressChanged(progress);
        }

        private void SLPlayer_PlaylistItemChanged(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<PlaylistItem> e)
        {
            // Forwards to the overridable method, which resets the license state for the new item.
            OnPlaylistItemChanged();
        }

        private void SLPlayer_PlayStateChanged(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<MediaPluginState> e)
        {
            // Forwards the event arguments to the overridable handler.
            OnPlayStateChanged(e);
        }

        private void PlaylistToggleElement_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checking the toggle starts the inactivity countdown; unchecking it stops the
            // countdown.
            if (PlaylistToggleElement == null) return;
            if ((bool)PlaylistToggleElement.IsChecked)
                PlaylistHidingTimerStart();
            else
                _playlistVisibilityTimer.Stop();
        }

        private void PlaylistHotSpotElement_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restarts the five-second countdown. Entering stops it, so the playlist is
            // not hidden while the pointer is over it.
            _playlistIsMouseOver = false;
            PlaylistHidingTimerStart();
        }

        private void PlaylistHotSpotElement_MouseEnter(object sender, MouseEventArgs e)
        {
            _playlistIsMouseOver = true;
            _playlistVisibilityTimer.Stop();
        }

        void _playlistVisibilityTimer_Tick(object sender, EventArgs e)
        {
                // The timer stops after one tick either way. If the pointer is over the hot spot,
                // the playlist stays and no new countdown starts until the pointer leaves.
                if (_playlistIsMouseOver == false)
                {
                    this.GoToVisualState(SLPlayerVisualStates.PlaylistVisibility.PlaylistHidden);
                    PlaylistToggleElement.IfNotNull(pte => pte.IsChecked = false);
                }
                _playlistVisibilityTimer.Stop();
        }

        /// <summary>
        /// Raises MediaFailed event.
        /// </summary>
        /// <param name="error"></param>
        public void RaiseMediaFailedEvent(Exception error)
        {
            // Lets outside code run the same failure path as the player: the error panel first,
            // then the base handling.
            OnMediaFailed(error);
        }
        #endregion

        private void LocalFileOpenElement_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user pick one or more files and hands them as FileInfo objects to
            // OnOpenFileDialogUsedToOpenFiles. This handler does not add them to the playlist
            // itself. ShowDialog has to run from a user action such as this click.
            OpenFileDialog ofd = new OpenFileDialog();
            // Here it can be used ofd.Filter property for filtering files.
            ofd.Filter =
                "WMA (*.wma)|*.wma|ACC (*.acc)|*.acc|MP3 (*.mp3)|*.mp3|MP4 (*.mp4)|*.mp4|WAV (*.wav)|*.wav|WMV (*.wmv)|*.wmv|All (*.*)|*.*";
            ofd.Multiselect = true;
            PlaylistItem plItem;
            // ShowDialog returns true only when the user confirms, so cancelling does nothing.
            // Exceptions from subscribers are shown in the error panel.
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    plItem = null;
                    var opened = new List<FileInfo>();
                    foreach (FileInfo file in ofd.Files)
                    {
                        opened.Add(file);
                    }
                    OnOpenFileDialogUsedToOpenFiles.IfNotNull(d => d(this, new CustomEventArgs<List<FileInfo>>(opened)));
                    if (plItem != null)
                        SetLicenseAcquisitionStatus(plItem.StreamSource);
                }
                catch (Exception ex)
                {
                    ShowErrorMessage("Unable to open local file: Error: " + ex.Message);
                }


            }
        }

        private void PlaylistCloseElement_Click(object sender, RoutedEventArgs e)
        {
            // Close and open set the base player's PlaylistVisibility directly.
            PlaylistVisibility = FeatureVisibility.Hidden;
        }

        private void PlaylistOpenElement_Click(object sender, RoutedEventArgs e)
        {
            PlaylistVisibility = FeatureVisibility.Visible;
        }

        private void MediaStopElement_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same path as the public StopTrack.
            StopTrack();
        }
        /// <summary>
        /// Stopps playing of currently loaded media item.
        /// </summary>
        public void StopTrack()
        {
            // Ignored while controls are locked. Subscribers hear OnStopButtonClicked before the
            // stop. DRM items outside the adaptive plugin get the emulated stop, a pause at
            // position 0, and all others get the base Stop. A current playlist item is required.
            if (AreControlsLocked == true)
                return;
            
            OnStopButtonClicked.IfNotNull(s => s(this, EventArgs.Empty));

            if (CurrentPlaylistItem.IsDRM && ActiveAdaptiveMediaPlugin == null)
                EmulateStop();
            else
                Stop();
        }

        /// <summary>
        /// Stopps playing of currently loaded media item forcebly closing the stream that is needed to release the media.
        /// </summary>
        public void ReleaseTrackFile()
        {
            // Closes the current item's stream, if any, so its file is released. StreamSource
            // keeps pointing at the closed stream.
            CurrentPlaylistItem.StreamSource.IfNotNull(s => s.Close());
        }

        

        private void PlayerInstallElement_Click(object sender, RoutedEventArgs e)
        {
            // Install is offered only in the browser while the app is not yet installed. The call
            // must come from a user action such as this click, and its errors are ignored.
            if (Application.Current.IsRunningOutOfBrowser == false &&
                Application.Current.InstallState == InstallState.NotInstalled)
            {
                try
                {
                    Application.Current.Install();
                }

                catch
                {}
            }
        }

        private void PlayerControlsPinElement_Click(object sender, RoutedEventArgs e)
        {
            if (PlayerControlsPinElement == null) return;
            // Clearing the flag lets the next mouse move show the controls again under the new
            // setting.
            _isMouseMoving = false;
            PlayerControlsAutoHide = (bool)PlayerControlsPinElement.IsChecked;
        }

        private void PlaylistItemRepeatElement_Click(object sender, RoutedEventArgs e)
        {
            if (PlaylistItemRepeatElement == null) return;
            // The toggle drives PlaylistItemRepeat, whose change callback writes IsChecked back.
            PlaylistItemRepeat = (bool)PlaylistItemRepeatElement.IsChecked;
        }

        private void PlaylistItemShuffleElement_Click(object sender, RoutedEventArgs e)
        {
            if (PlaylistItemShuffleElement == null) return;
            // The toggle drives PlaylistItemShuffle, which is read at media end and on next and
            // previous clicks.
            PlaylistItemShuffle = (bool)PlaylistItemShuffleElement.IsChecked;
        }

        private void PlayerRootElement_MouseMove(object sender, MouseEventArgs e)
        {
            // Only the first move after the controls hide, or after a pin click, does anything: it
            // shows the controls and starts the countdown. Further moves are ignored until the
            // tick clears the flag, so moving does not extend the visible time. Does nothing while
            // auto-hide is off.
            if (_isMouseMoving == true)
                return;

            if (PlayerControlsAutoHide == false)
                return;
            _isMouseMoving = true;

            this.GoToVisualState(SLPlayerVisualStates.ControlsElementVisibility.Visible);
            ControlsHidingTimerStart();
        }

        private void ErrorHolderElement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the panel hides it; ErrorText keeps its value.
            this.GoToVisualState(SLPlayerVisualStates.ErrorElementVisibility.Hidden);
        }

        private void SLPlayer_RetrySuccessful(object sender, EventArgs e)
        {
            // A successful retry stops the monitor's timer.
            RetryMonitorElement.IfNotNull(c => c.TimerStop());
        }

        private void SLPlayer_RetryFailed(object sender, EventArgs e)
        {
            // A failed retry stops the monitor's timer as well.
            RetryMonitorElement.IfNotNull(c => c.TimerStop());
        }

        private void SLPlayer_RetryStarted(object sender, EventArgs e)
        {
            // Starts the monitor with the base player's RetryDuration and RetryInterval, which
            // SetPlayerSettings copied from the settings.
            RetryMonitorElement.IfNotNull(c => c.TimerStart(RetryDuration, RetryInterval));
        }
    }
}
