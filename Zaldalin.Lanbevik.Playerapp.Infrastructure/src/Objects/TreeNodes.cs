/*
 * Names and help texts for the navigation tree's nodes, as compile-time string constants. Several
 * texts, such as "Search", "Media Library" and "Streaming", also appear in
 * TopPopupMenu.FileMenu.Titles and PlaylistSummary. They are separate constants, so changing one
 * here leaves the others unchanged.
 */
namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The tree's node names and help texts.
    /// </summary>
    public static class TreeNodes
    {
        public const string LanbeVikPortal = "Lanbevik";
        public const string LanbeVikPortalHelpText = "The music portal";
        public const string LanbeVikSearch = "Search";
        public const string LanbeVikAllAvailableMusic = "All Available Music";
        public const string LanbeVikWhatsNew = "What's New";
        public const string LanbeVikCharts = "Charts";
        /// <summary>
        /// Radio nodes use three help texts: one for the Radio group, one for each station under it
        /// and one for the station now playing.
        /// </summary>
        public const string LanbeVikRadio = "Radio";
        public const string LanbeVikRadioHelpText = "Radios you played";
        public const string LanbeVikRadioItemHelpText = "Radio station";
        public const string LanbeVikRadioCurrentItemHelpText = "Radio playing now";
        public const string LanbeVikStreaming = "Streaming";
        public const string LanbeVikStreamingHelpText = "Tracks played from the portal";
        public const string LanbeVikMediaLibrary = "Media Library";
        public const string LanbeVikMediaLibraryHelpText = "Tracks on this computer";
        public const string LanbeVikDownloads = "Downloads";
        public const string LanbeVikDownloadsHelpText = "Tracks being downloaded";
        public const string LanbeVikPlaylists = "Playlists";
        public const string LanbeVikPlaylistsHelpText = "Your playlists";
        public const string LanbeVikAddPlaylist = "New Playlist";
        public const string LanbeVikSharelists = "Sharelists";
    }
}
