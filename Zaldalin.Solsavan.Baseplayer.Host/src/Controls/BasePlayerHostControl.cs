/*
 * Hosts an SLPlayer taken from the control template and turns its events into this control's own
 * events. The constructor sets the default style and hooks Loaded, which applies the template.
 * OnApplyTemplate then finds the BasePlayer part and subscribes to its play-state, playlist-item
 * and licence-failure events. Play-state changes become a true/false IsPlayingChanged event,
 * raised only on entering or leaving Playing, and each change also resets the tooltip of the
 * player's PlayElement. Setup errors go out as OnLogReady entries instead of being thrown.
 */
using System;
using System.Windows;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Solsavan.Logger;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Zaldalin.Solsavan.Baseplayer.Host.Controls
{
    [TemplatePart(Name = "BasePlayer", Type = typeof(SLPlayer))]
    public class BasePlayerHostControl : System.Windows.Controls.Control, ILogReporter
    {

        public event EventHandler<LoggerEventArgs> OnLogReady;

        /// <summary>
        /// No licence key came for a protected item (the player's licence acquisition failed).
        /// </summary>
        public event EventHandler<Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<Exception>> OnUdrmNoKeyFound;

        /// <summary>
        /// The licence of a protected item has expired; the licence acquirer reports no expiry, so
        /// nothing raises it here.
        /// </summary>
        public event EventHandler<Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<Exception>> OnUdrmLicenseExpired;

        /// <summary>
        /// The player started (true) or stopped (false) playing.
        /// </summary>
        public event EventHandler<Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<bool>> IsPlayingChanged;

        /// <summary>
        /// The host's play options. The player plays by its own settings (SLPlayer_PlayerSettings,
        /// given by the page or read from the start-up parameters), which these do not replace.
        /// </summary>
        public PlayerSettings PlayOptions { get; private set; }

        /// <summary>
        /// Last state seen from the player, starting as the enum's default value;
        /// Player_PlayStateChanged compares each new state against it to detect transitions.
        /// </summary>
        MediaPluginState lastPlayingStatus;
        private SLPlayer _Player;
        public SLPlayer Player
        {
            get { return _Player; }
            private set { _Player = value; }
        }

        private void BasePlayerHostControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Applying the template on Loaded makes OnApplyTemplate run, and so wires up the
            // player, once the control is in the tree.
            ApplyTemplate();
        }

        public BasePlayerHostControl()
        {
            // Selects the default style keyed to this type, whose template is expected to hold the
            // BasePlayer part.
            this.DefaultStyleKey = typeof(BasePlayerHostControl);
            PlayOptions = new PlayerSettings();
            Loaded += new RoutedEventHandler(BasePlayerHostControl_Loaded);
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                // If the part is missing or not an SLPlayer, Player is null and the subscriptions
                // below throw; the catch turns that into an error log entry.
                Player = GetTemplateChild("BasePlayer") as SLPlayer;
                OnLogReady.IfNotNull(o => o(this, new LoggerEventArgs(new LogInfo(
                    "Player sucessfully loaded.",
                    "OnApplyTemplate",
                    LogInfo.LogType.Info,
                    ""))));

                Player.PlayStateChanged += new EventHandler<CustomEventArgs<MediaPluginState>>(Player_PlayStateChanged);
                Player.PlaylistItemChanged += new EventHandler<CustomEventArgs<PlaylistItem>>(Player_PlaylistItemChanged);
                // The player's failure args are passed on unchanged, with this control as the
                // sender.
                Player.LicenseAcquisitionFailed += (s, e) => OnUdrmNoKeyFound.IfNotNull(o => o(this, e));
            }
            catch (Exception ex)
            {
                OnLogReady.IfNotNull(o => o(this, new LoggerEventArgs(new LogInfo(
                    ex,
                    "OnApplyTemplate",
                    LogInfo.LogType.Error,
                    "Error while loading player."))));
            }
        }

        void Player_PlaylistItemChanged(object sender, CustomEventArgs<PlaylistItem> e)
        {
        }


        void Player_PlayStateChanged(object sender, CustomEventArgs<MediaPluginState> e)
        {
            // Only Playing counts as playing here; ClipPlaying and Opening do not. Example: last
            // Playing, new Paused gives true against false, so the event fires with false; last
            // Paused, new Stopped gives false against false, so nothing fires.
            bool wasPlaying = lastPlayingStatus == MediaPluginState.Playing;
            lastPlayingStatus = e.Value; 
            if (wasPlaying != (e.Value == MediaPluginState.Playing))
            {
                IsPlayingChanged.IfNotNull(o => o(this, new Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<bool>(!wasPlaying)));
            }

            // The play button is looked up by name inside the player; if it isn't found, the
            // tooltip step is skipped.
            var playElement = (((Player as SMFPlayer)).FindName("PlayElement") as FrameworkElement);
            if (playElement != null)
            {
                var toolTip = new ToolTip();
                if (e.Value == MediaPluginState.Playing || e.Value == MediaPluginState.ClipPlaying || e.Value == MediaPluginState.Opening)
                {
                    toolTip.Content = ApplicationStrings.PauseText;
                }
                else if (e.Value == MediaPluginState.Stopped || e.Value == MediaPluginState.Paused)
                {
                    toolTip.Content = ApplicationStrings.PlayText;
                }
                // A new tooltip is set on every state change; for states other than the five
                // listed it goes on with no content.
                ToolTipService.SetToolTip(playElement, toolTip);
            }
        }
    }
}
