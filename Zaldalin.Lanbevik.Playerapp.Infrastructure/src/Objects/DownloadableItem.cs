using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A track waiting to be downloaded into a playlist.
    /// </summary>
    public class DownloadableItem
    {
        public PlaylistItem PlayItem { get; set; }
        public string PlaylistName { get; set; }
        public string PlaylistPath { get; set; }
    }
}
