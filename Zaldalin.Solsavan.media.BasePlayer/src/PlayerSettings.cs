/*
 * Holds the player's configuration. The constructor sets every default, and callers can change any
 * value afterwards through the public setters. IStartupParamsParser returns this type from
 * ParsePlayerSettingsParams.
 */
namespace Zaldalin.Solsavan.media.BasePlayer
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

    public class PlayerSettings
    {
        public Uri LicenseAcquisitionUrl { get; set; }

        public bool AutoPlay { get; set; }

        public bool AutoLoad { get; set; }

        public bool StartMuted { get; set; }

        public bool IsInstallElementVisible { get; set; }

        public bool ControlsAutohide { get; set; }

        public uint ControlsAutohidePeriod { get; set; }

        public bool LogConsoleVisibility { get; set; }

        public LogLevel LogLevel { get; set; }

        public bool ContinuousPlay { get; set; }

        public ObservableCollection<SkinItem> AvailableSkins { get; set; }

        /// <summary>
        /// RetryInterval and RetryDuration have the same types as the arguments of
        /// RetryMonitorElement.TimerStart, which computes the attempt total as the duration divided
        /// by the interval, rounded up.
        /// </summary>
        public TimeSpan RetryInterval { get; set; }

        public TimeSpan RetryDuration { get; set; }

        public bool RetryChangePlaylistItem { get; set; }

        public bool CheckForUpdates { get; set; }

        public bool ListenPredeliveryModule { get; set; }
		
		public string ReceiverName { get; set; }
		
		public string ScriptableName { get; set; }

        public bool HidePlaylistWhenInactive { get; set; }

        public bool HidePlaylistOnPlaylistItemChanged { get; set; }

        /// <summary>
        /// Sets the defaults that apply whenever a value is not replaced after construction.
        /// </summary>
        public PlayerSettings()
        {
            LicenseAcquisitionUrl = new Uri("http://license.example/core/rightsmanager.asmx");

            AutoPlay = true;

            AutoLoad = true;

            StartMuted = false;

            IsInstallElementVisible = true;

            ControlsAutohide = false;

            ControlsAutohidePeriod = 5;

            LogConsoleVisibility = false;

            LogLevel = LogLevel.All;

            ContinuousPlay = false;

            // Starts as an empty collection rather than null, so callers can add skins without a
            // null check.
            AvailableSkins = new ObservableCollection<SkinItem>();

            RetryInterval = TimeSpan.Zero;

            RetryDuration = TimeSpan.Zero;

            RetryChangePlaylistItem = false;

            CheckForUpdates = true;

            ListenPredeliveryModule = false;
			
			ReceiverName = "Keyosplayerreceiver";
			
			// Left empty by default, unlike ReceiverName, which has a fixed default value.
			ScriptableName = string.Empty;

            HidePlaylistWhenInactive = true;

            HidePlaylistOnPlaylistItemChanged = true;
        }
    }
}
