using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The application's settings and addresses. Only DownloadImageUrl comes from the InitParams;
    /// the rest are the values the portal and the player use.
    /// </summary>
    public static class InitializationParameters
    {
        /// <summary>
        /// The portal links' kinds; a visited link's type string is matched against these names.
        /// </summary>
        public enum LinkType { Default, Search, SearchHome, AllAvailableMusic, WhatsNew, Chart, MyLanbevik, SharelistsMyLanbevik, Personal, Site, Support, Video, Subscription }

        /// <summary>
        /// The playlist grid's columns, in their declared order.
        /// </summary>
        public enum GridHeader { Title, Artist, Album, Duration, Genre }

        public static string DownloadImageUrl { get; set; }
        public static string LanbevikUserLanguage = "LanbevikUserLanguage";
        public static string LanbevikUserOptionsSaved = "LanbevikUserOptionsSaved";
        public static bool ShowCancelButtonAppUpdatePopup = true;
        public static bool IsShowAddtoLibraryAfterUpdate = false;
        public static bool IsCheckAuthentication = true;
        public static Size MinMainWindowSize = new Size(1024, 640);

        /// <summary>
        /// Appended as they are to the portal's addresses.
        /// </summary>
        public static string Source = "&source=player";
        public static string MachineId = "&machineid=" + Environment.MachineName;

        public static string MLRootFolderPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic, Environment.SpecialFolderOption.DoNotVerify), "Lanbevik");
        public static string SystemPlaylistPath { get { return Path.Combine(MLRootFolderPath, "Media Library.qpl"); } }
        public static string PersistedDownloadsFilePath { get { return Path.Combine(MLRootFolderPath, "Persisted Downloads.dlm"); } }

        public static string DownloadAppendString = string.Empty;
        public static string DynamciPlaylistUploadUrl = "http://portal.musicservice.example/playlist.do?ver=VS.2013.08.07.002&action=addPlaylistAndTracks";
        public static string ScriptFileURL = "http://portal.example/js/player.js";
        public static IEnumerable<string> ClientHttpWebRequests = new[] { "http://", "https://" };
        public static IEnumerable<string> BrowserHttpWebRequests = new string[0];

        public static class DownloaderSetings
        {
            public static int ChunkSize = 256;
            public static int RetriesPerFile = 3;
            public static int SimultaneousDownloadsCount = 2;
        }

        public static class SearchSettings
        {
            public static string SearchScriptUrl = "http://portal.example/search.do?ver=VS.2013.08.07.002&action=search";
            public static string AutoCompleteScriptUrl = "http://portal.example/autoComplete.do?ver=VS.2013.08.07.002";
            public static QueryArguments Arguments = new QueryArguments { { "searchText", ReplaceableTokens.TERM } };
        }

        /// <summary>
        /// The ad regions; a refresh command replaces a region's arguments.
        /// </summary>
        public static IEnumerable<Advertisement> AdvertisementsList = new[]
        {
            new Advertisement { Region = Advertisement.Regions.Right, Source = "http://portal.example/advertisement.do?", Arguments = Advertisement.TrackArguments() },
            new Advertisement { Region = Advertisement.Regions.Bottom, Source = "http://portal.example/advertisement.do?", Arguments = Advertisement.TrackArguments() }
        };

        /// <summary>
        /// The user's options, kept in the settings under LanbevikUserOptionsSaved.
        /// </summary>
        public class LanbevikOptions
        {
            public UserSettings LanbevikUserSettings = new UserSettings();

            public class UserSettings
            {
                public bool AllowDownloadSong = true;
            }
        }

        public static LanbevikOptions LanbevikUserOptions = new LanbevikOptions();

        /// <summary>
        /// The desktop notifier, when installed, drops its command files under
        /// &lt;parent of My Documents&gt;\Lanbevik\Player.
        /// </summary>
        public static bool IsNotificationExists()
        {
            DirectoryInfo home = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
            return home != null && Directory.Exists(Path.Combine(home.FullName, "Lanbevik", "Player"));
        }
    }
}
