using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.DownloadManager;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A track being downloaded: the item, the playlists it goes to and the downloader's content.
    /// </summary>
    public class ActiveDownload
    {
        public PlaylistItem Item { get; set; }
        public List<string> PlaylistName { get; set; }
        public string PlaylistPath { get; set; }
        public DownloadableContent DownloadableContent { get; set; }

        /// <summary>
        /// The first playlist the download goes to.
        /// </summary>
        public string Source { get { return PlaylistName == null ? null : PlaylistName.FirstOrDefault(); } }

        /// <summary>
        /// True for a silent (background) download.
        /// </summary>
        public bool IsDownloading { get { return DownloadableContent != null && DownloadableContent.IsSilentDownload; } }

        public Uri DownloadURI { get { return DownloadableContent == null ? null : DownloadableContent.SourceUri; } }

        public string the_local_path { get { return Item == null ? null : Item.LocalFilePath; } }
    }
}
