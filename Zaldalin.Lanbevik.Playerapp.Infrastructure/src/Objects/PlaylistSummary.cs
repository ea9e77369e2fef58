/*
 * Fixed English texts for the header and description above the playlist grid. Because they are
 * const, their values are copied into calling assemblies at compile time, so changing one means
 * rebuilding those assemblies. As literals, they cannot change at run time or follow the language
 * resources the way ApplicationStrings does in the options popup.
 */
namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// The texts of the summary above the playlist grid.
    /// </summary>
    public static class PlaylistSummary
    {
        public const string TracksText = "Tracks";
        public const string AlbumsText = "Albums";
        public const string PlaylistDescriptionText = "Your playlist";
        public const string MediaLibraryHeader = "Media Library";
        public const string MediaLibraryDescriptionText = "The tracks on this computer";
        public const string StreamingHeader = "Streaming";
        public const string StreamingDescriptionText = "The tracks you played from the portal";
        public const string RadioHeaderSuffix = "Radio";
        public const string RadioDescriptionText = "Tracks of the artist and of artists like them";
        public const string DownloadsHeaderPrefix = "Downloads";
        public const string DownloadDescriptionText = "The tracks being downloaded to this computer";
        public const string DownloadingTracksText = "Downloading tracks";
    }
}
