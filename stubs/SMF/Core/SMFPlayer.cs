// Stand-in for the Silverlight Media Framework (Microsoft.SilverlightMediaFramework.Core): the media
// player control of the customised build: a playlist played item by item through a media plugin, the
// template's play, next and previous buttons, and the build's own events (play, next and previous
// clicks, before media ends, about to end, go to next after a failure).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Microsoft.SilverlightMediaFramework.Core
{
    [TemplatePart(Name = "PlayElement", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "NextElement", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PreviousElement", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "SeekToLiveElement", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "GraphToggleElement", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "LoggingDisplayElement", Type = typeof(TextBox))]
    [TemplatePart(Name = "MediaPresenterElement", Type = typeof(ContentControl))]
    public class SMFPlayer : Control
    {
        private ObservableCollection<PlaylistItem> _playlist = new ObservableCollection<PlaylistItem>();
        private ProgressiveMediaPlugin _plugin;
        private ButtonBase _playElement;
        private ButtonBase _nextElement;
        private ButtonBase _previousElement;
        private ContentControl _mediaPresenter;
        private bool _areControlsLocked;
        private int _load;
        private bool _stopped;
        private bool _changing;
        private bool _endHandled;
        private DateTime _retryEnd;
        private FeatureVisibility _playlistVisibility;
        private FeatureVisibility _loggingConsoleVisibility;

        /// <summary>
        /// The default template is the one of the player's own type, from its assembly's theme.
        /// </summary>
        public SMFPlayer()
        {
            DefaultStyleKey = GetType();
            AutoPlay = true;
            AutoLoad = true;
            _playlist.CollectionChanged += Playlist_CollectionChanged;
        }

        public event EventHandler<CustomEventArgs<MediaPluginState>> PlayStateChanged;
        public event EventHandler<CustomEventArgs<PlaylistItem>> PlaylistItemChanged;
        public event EventHandler<CustomEventArgs<Exception>> MediaFailed;
        public event EventHandler FullScreenChanged;
        public event EventHandler ChaptersChanged;
        public event EventHandler BeforeMediaAboutToEnd;
        public event EventHandler BeforeMediaEnded;
        public event EventHandler GoToNextAfterMediaFailed;
        public event EventHandler RetryStarted;
        public event EventHandler RetryFailed;
        public event EventHandler RetrySuccessful;
        public event EventHandler OnPlayButtonClicked;
        public event EventHandler OnNextPlaylistItemButtonClicked;
        public event EventHandler OnPreviousPlaylistItemButtonClicked;

        #region Properties

        /// <summary>
        /// Set, the playlist's first item loads at once when AutoLoad is on.
        /// </summary>
        public ObservableCollection<PlaylistItem> Playlist
        {
            get { return _playlist; }
            set
            {
                _playlist.CollectionChanged -= Playlist_CollectionChanged;
                _playlist = value ?? new ObservableCollection<PlaylistItem>();
                _playlist.CollectionChanged += Playlist_CollectionChanged;
                if (AutoLoad && _playlist.Count > 0)
                {
                    GoToPlaylistItem(_playlist[0], CurrentPlaylistItem, PlaylistItemChangeReasonType.NewTrack);
                }
            }
        }

        public PlaylistItem CurrentPlaylistItem { get; set; }
        public PlaylistItem PrevPlaylistItem { get; private set; }
        public PlaylistItemChangeReasonType PlaylistItemChangeReason { get; private set; }
        public IMediaPlugin ActiveMediaPlugin { get; private set; }

        public IAdaptiveMediaPlugin ActiveAdaptiveMediaPlugin
        {
            get { return ActiveMediaPlugin as IAdaptiveMediaPlugin; }
        }

        public TimeSpan PlaybackPosition
        {
            get { return _plugin == null ? TimeSpan.Zero : _plugin.Position; }
        }

        /// <summary>
        /// Locked, the template's play, next and previous buttons are disabled.
        /// </summary>
        public bool AreControlsLocked
        {
            get { return _areControlsLocked; }
            set
            {
                _areControlsLocked = value;
                foreach (var button in new[] { _playElement, _nextElement, _previousElement })
                {
                    if (button != null)
                    {
                        button.IsEnabled = !value;
                    }
                }
            }
        }

        public bool IsFullScreen
        {
            get { return Application.Current != null && Application.Current.Host.Content.IsFullScreen; }
            set
            {
                Application.Current.Host.Content.IsFullScreen = value;
                FullScreenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsRetrying { get; private set; }
        public bool AutoPlay { get; set; }
        public bool AutoLoad { get; set; }
        /// <summary>
        /// StartMuted is only stored and is never read, so media never starts muted in this stub,
        /// unlike the public player, which starts its media muted when this is set.
        /// </summary>
        public bool StartMuted { get; set; }
        public bool ContinuousPlay { get; set; }
        public bool DoesRetryChangePlaylistItems { get; set; }
        public TimeSpan RetryDuration { get; set; }
        public TimeSpan RetryInterval { get; set; }
        public LogLevel LogLevel { get; set; }
        public string ScriptableName { get; set; }
        public StreamMetadata SelectedCaptionStream { get; set; }

        /// <summary>
        /// Shown or hidden through the template's LoggingConsoleVisible/Hidden/Disabled states.
        /// </summary>
        public FeatureVisibility LoggingConsoleVisibility
        {
            get { return _loggingConsoleVisibility; }
            set
            {
                _loggingConsoleVisibility = value;
                VisualStateManager.GoToState(this, "LoggingConsole" + value, true);
            }
        }

        /// <summary>
        /// Shown or hidden through the template's PlaylistVisible/Hidden/Disabled states.
        /// </summary>
        public FeatureVisibility PlaylistVisibility
        {
            get { return _playlistVisibility; }
            set
            {
                _playlistVisibility = value;
                VisualStateManager.GoToState(this, "Playlist" + value, true);
            }
        }

        protected ButtonBase SeekToLiveElement { get; private set; }
        protected ToggleButton GraphToggleElement { get; private set; }
        protected TextBox LoggingDisplayElement { get; private set; }

        #endregion

        #region Playing

        /// <summary>
        /// Plays the loaded item; with none loaded, loads the playlist's first item and plays it.
        /// </summary>
        public virtual void Play()
        {
            _endHandled = true;
            if (_plugin == null || CurrentPlaylistItem == null)
            {
                if (Playlist.Count > 0)
                {
                    GoToPlaylistItem(Playlist[0], CurrentPlaylistItem, PlaylistItemChangeReasonType.NewTrack);
                    _plugin?.Play();
                }
                return;
            }
            _plugin.Play();
        }

        public void Pause()
        {
            _endHandled = true;
            _plugin?.Pause();
        }

        public void Stop()
        {
            _endHandled = true;
            _stopped = _plugin == null || _changing;
            _plugin?.Stop();
        }

        public void SeekToPosition(double seconds)
        {
            _endHandled = true;
            _plugin?.Seek(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Moves to the live edge: the end of what is loaded.
        /// </summary>
        public void SeekToLive()
        {
            _plugin?.Seek(TimeSpan.MaxValue);
        }

        public void GoToPlaylistItem(int playlistItemIndex)
        {
            if (playlistItemIndex >= 0 && playlistItemIndex < Playlist.Count)
            {
                GoToPlaylistItem(Playlist[playlistItemIndex], CurrentPlaylistItem, PlaylistItemChangeReasonType.Manual);
            }
        }

        public void GoToPlaylistItem(PlaylistItem playlistItem)
        {
            GoToPlaylistItem(playlistItem, CurrentPlaylistItem, PlaylistItemChangeReasonType.NewTrack);
        }

        /// <summary>
        /// Loads the item (played at once when AutoPlay is on), noting the item before it and why it
        /// changed; PlaylistItemChanged is raised first, while the item before is still loaded, and a
        /// handler moving elsewhere or stopping wins (a stop stops the item before, as at a list's end).
        /// </summary>
        public void GoToPlaylistItem(PlaylistItem playlistItem, PlaylistItem prevPlaylistItem, PlaylistItemChangeReasonType reason)
        {
            int load = ++_load;
            _endHandled = true;
            _stopped = false;
            IsRetrying = false;
            PrevPlaylistItem = prevPlaylistItem;
            PlaylistItemChangeReason = reason;
            CurrentPlaylistItem = playlistItem;
            _changing = true;
            PlaylistItemChanged?.Invoke(this, new CustomEventArgs<PlaylistItem>(playlistItem));
            _changing = false;
            if (load != _load)
            {
                return;
            }
            if (_plugin != null)
            {
                _plugin.Unload();
                _plugin = null;
                ActiveMediaPlugin = null;
            }
            if (playlistItem == null || _stopped)
            {
                return;
            }
            ChaptersChanged?.Invoke(this, EventArgs.Empty);
            _plugin = new ProgressiveMediaPlugin(this) { AutoPlay = AutoPlay };
            ActiveMediaPlugin = _plugin;
            if (_mediaPresenter != null)
            {
                _mediaPresenter.Content = _plugin.VisualElement;
            }
            OnMediaPluginLoaded();
            if (load == _load)
            {
                _plugin.Open(playlistItem);
            }
        }

        /// <summary>
        /// The next item; from the last one, the first.
        /// </summary>
        public void GoToNextPlaylistItem()
        {
            if (Playlist.Count > 0)
            {
                int index = Playlist.IndexOf(CurrentPlaylistItem) + 1;
                GoToPlaylistItem(Playlist[index >= Playlist.Count ? 0 : index], CurrentPlaylistItem, PlaylistItemChangeReasonType.Next);
            }
        }

        /// <summary>
        /// The previous item; from the first one, the last.
        /// </summary>
        public void GoToPreviousPlaylistItem()
        {
            if (Playlist.Count > 0)
            {
                int index = Playlist.IndexOf(CurrentPlaylistItem) - 1;
                GoToPlaylistItem(Playlist[index < 0 ? Playlist.Count - 1 : index], CurrentPlaylistItem, PlaylistItemChangeReasonType.Previous);
            }
        }

        protected virtual void OnMediaPluginLoaded()
        {
        }

        /// <summary>
        /// Raises MediaFailed, then GoToNextAfterMediaFailed for a host that moves on.
        /// </summary>
        protected virtual void OnMediaFailed(Exception error)
        {
            MediaFailed?.Invoke(this, new CustomEventArgs<Exception>(error));
            GoToNextAfterMediaFailed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A cleared playlist leaves no current item.
        /// </summary>
        private void Playlist_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                CurrentPlaylistItem = null;
            }
        }

        #endregion

        #region Plugin notifications

        internal void PluginStateChanged(MediaPluginState state)
        {
            PlayStateChanged?.Invoke(this, new CustomEventArgs<MediaPluginState>(state));
        }

        internal void PluginOpened()
        {
            if (IsRetrying)
            {
                IsRetrying = false;
                RetrySuccessful?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void PluginAboutToEnd()
        {
            BeforeMediaAboutToEnd?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The item played to its end: BeforeMediaEnded first; when no handler played, paused, stopped
        /// or moved, the next item plays (from the last, only with ContinuousPlay; else it stops).
        /// </summary>
        internal void PluginEnded()
        {
            _endHandled = false;
            BeforeMediaEnded?.Invoke(this, EventArgs.Empty);
            if (_endHandled)
            {
                return;
            }
            if (ContinuousPlay || Playlist.IndexOf(CurrentPlaylistItem) < Playlist.Count - 1)
            {
                GoToNextPlaylistItem();
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Opening failed: retried every RetryInterval for RetryDuration when both are set (not for a
        /// protected item), else OnMediaFailed.
        /// </summary>
        internal void PluginFailed(Exception error)
        {
            var item = CurrentPlaylistItem;
            if (item != null && !item.IsDRM && RetryDuration > TimeSpan.Zero && RetryInterval > TimeSpan.Zero)
            {
                if (!IsRetrying)
                {
                    IsRetrying = true;
                    _retryEnd = DateTime.UtcNow + RetryDuration;
                    RetryStarted?.Invoke(this, EventArgs.Empty);
                }
                if (DateTime.UtcNow + RetryInterval <= _retryEnd)
                {
                    var plugin = _plugin;
                    var timer = new DispatcherTimer { Interval = RetryInterval };
                    timer.Tick += (s, e) =>
                    {
                        timer.Stop();
                        if (plugin == _plugin && IsRetrying)
                        {
                            plugin.Open(item);
                        }
                    };
                    timer.Start();
                    return;
                }
                IsRetrying = false;
                RetryFailed?.Invoke(this, EventArgs.Empty);
                if (DoesRetryChangePlaylistItems)
                {
                    GoToNextPlaylistItem();
                    return;
                }
            }
            OnMediaFailed(error);
        }

        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _playElement.IfNotNull(b => b.Click -= PlayElement_Click);
            _nextElement.IfNotNull(b => b.Click -= NextElement_Click);
            _previousElement.IfNotNull(b => b.Click -= PreviousElement_Click);
            _playElement = GetTemplateChild("PlayElement") as ButtonBase;
            _nextElement = GetTemplateChild("NextElement") as ButtonBase;
            _previousElement = GetTemplateChild("PreviousElement") as ButtonBase;
            SeekToLiveElement = GetTemplateChild("SeekToLiveElement") as ButtonBase;
            GraphToggleElement = GetTemplateChild("GraphToggleElement") as ToggleButton;
            LoggingDisplayElement = GetTemplateChild("LoggingDisplayElement") as TextBox;
            _mediaPresenter = GetTemplateChild("MediaPresenterElement") as ContentControl;
            _playElement.IfNotNull(b => b.Click += PlayElement_Click);
            _nextElement.IfNotNull(b => b.Click += NextElement_Click);
            _previousElement.IfNotNull(b => b.Click += PreviousElement_Click);
            if (_mediaPresenter != null && _plugin != null)
            {
                _mediaPresenter.Content = _plugin.VisualElement;
            }
            AreControlsLocked = _areControlsLocked;
        }

        /// <summary>
        /// Playing, the button pauses; paused, it plays; with nothing playing it asks the host
        /// (OnPlayButtonClicked), else plays.
        /// </summary>
        private void PlayElement_Click(object sender, RoutedEventArgs e)
        {
            var state = _plugin == null ? MediaPluginState.Closed : _plugin.CurrentState;
            if (state == MediaPluginState.Playing)
            {
                Pause();
            }
            else if (state == MediaPluginState.Paused || OnPlayButtonClicked == null)
            {
                Play();
            }
            else
            {
                OnPlayButtonClicked(this, EventArgs.Empty);
            }
        }

        private void NextElement_Click(object sender, RoutedEventArgs e)
        {
            if (OnNextPlaylistItemButtonClicked != null)
            {
                OnNextPlaylistItemButtonClicked(this, EventArgs.Empty);
            }
            else
            {
                GoToNextPlaylistItem();
            }
        }

        private void PreviousElement_Click(object sender, RoutedEventArgs e)
        {
            if (OnPreviousPlaylistItemButtonClicked != null)
            {
                OnPreviousPlaylistItemButtonClicked(this, EventArgs.Empty);
            }
            else
            {
                GoToPreviousPlaylistItem();
            }
        }

        #endregion
    }
}
