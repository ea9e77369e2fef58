/*
 * Serialises download records and tracks as XML. AddPersistedDownload writes one Download element
 * per file and GetPersistedDownloads reads them back, both through TrackElement and ParseTrack, so
 * those two must agree on element names and formats. RemovePersistedDownload and
 * GetPersistedDownloads first check the root with CheckStore. AddPersistedDownload assumes a root
 * exists, such as the one CreatePersistedSilentDownloadsXml makes. Documents are changed in place
 * and returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.DownloadManager;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// The XML of the download stores (.dlm) and of tracks. A store is a PersistedDownloads
    /// element holding one Download per file: its playlist names and path, its Track and its
    /// downloader Content. A Track has the elements the portal's answers give (TrackId, Title,
    /// Artist, Album, Genre, Duration, IsDRM, MediaSource, DownloadUrl, AlbumUrl, AlbumArtUrl, ...)
    /// and, once on this computer, LocalFilePath and IsOffline.
    /// </summary>
    public class XmlParsingService
    {
        /// <summary>
        /// Used only in exception messages, to say which folder's store failed.
        /// </summary>
        private readonly string _path;

        /// <param name="path">The folder the store's file is in.</param>
        public XmlParsingService(string path)
        {
            _path = path;
        }

        public XDocument CreatePersistedSilentDownloadsXml()
        {
            return new XDocument(new XElement("PersistedDownloads"));
        }

        public XDocument AddPersistedDownload(XDocument doc, ActiveDownload download)
        {
            DownloadableContent c = download.DownloadableContent;
            // Null strings are written as empty attributes, so they read back as "" rather than
            // null. Guid, int and bool values are written in XML form and read back in
            // GetPersistedDownloads with explicit casts.
            doc.Root.Add(new XElement("Download",
                new XAttribute("PlaylistPath", download.PlaylistPath ?? string.Empty),
                (download.PlaylistName ?? new List<string>()).Select(n => new XElement("PlaylistName", n ?? string.Empty)),
                TrackElement(download.Item),
                new XElement("Content",
                    new XAttribute("Guid", c.Guid),
                    new XAttribute("SourceUri", c.SourceUri),
                    new XAttribute("FullFileName", c.FullFileName ?? string.Empty),
                    new XAttribute("FileName", c.FileName ?? string.Empty),
                    new XAttribute("CallbackId", c.CallbackId ?? string.Empty),
                    new XAttribute("ChunkSizeKB", c.ChunkSizeKB),
                    new XAttribute("Playtime", c.Playtime ?? string.Empty),
                    new XAttribute("IsSilentDownload", c.IsSilentDownload))));
            return doc;
        }

        /// <summary>
        /// Drops the entries for the download's file.
        /// </summary>
        public XDocument RemovePersistedDownload(XDocument doc, ActiveDownload download)
        {
            CheckStore(doc);
            // Every Download whose Content FullFileName equals the download's is removed,
            // duplicates included.
            doc.Root.Elements("Download").Where(d => (string)d.Element("Content").Attribute("FullFileName") == download.DownloadableContent.FullFileName).Remove();
            return doc;
        }

        public List<ActiveDownload> GetPersistedDownloads(XDocument doc)
        {
            CheckStore(doc);
            try
            {
                // ToList forces every entry to be read inside the try. A missing Content element,
                // a bad Guid or an unreadable Track therefore fails the whole load, wrapped in
                // XmlParsingServiceException with the folder in its message.
                return doc.Root.Elements("Download").Select(d =>
                {
                    XElement c = d.Element("Content");
                    PlaylistItem item = ParseTrack(d.Element("Track"));
                    // Title, Artist, Album and AlbumUrl are not stored in Content; they are copied
                    // from the parsed track. The dispatcher is the current deployment's, taken
                    // when the store is read.
                    return new ActiveDownload
                    {
                        PlaylistPath = (string)d.Attribute("PlaylistPath"),
                        PlaylistName = d.Elements("PlaylistName").Select(n => n.Value).ToList(),
                        Item = item,
                        DownloadableContent = new DownloadableContent
                        {
                            Guid = (Guid)c.Attribute("Guid"),
                            SourceUri = new Uri((string)c.Attribute("SourceUri")),
                            FullFileName = (string)c.Attribute("FullFileName"),
                            FileName = (string)c.Attribute("FileName"),
                            CallbackId = (string)c.Attribute("CallbackId"),
                            ChunkSizeKB = (int)c.Attribute("ChunkSizeKB"),
                            Playtime = (string)c.Attribute("Playtime"),
                            IsSilentDownload = (bool)c.Attribute("IsSilentDownload"),
                            Title = item.Title,
                            Artist = item.Artist,
                            Album = item.Album,
                            AlbumUrl = item.AlbumUrl,
                            UIDispatcher = Deployment.Current.Dispatcher
                        }
                    };
                }).ToList();
            }
            catch (Exception e)
            {
                throw new XmlParsingServiceException("A download in " + _path + " is not readable.", e);
            }
        }

        private void CheckStore(XDocument doc)
        {
            // A document with no root, or with a root of any other name, is rejected before any
            // element is read.
            if (doc.Root == null || doc.Root.Name != "PersistedDownloads")
            {
                throw new XmlParsingServiceException("The file in " + _path + " is not a download store.", null);
            }
        }

        #region Tracks

        /// <summary>
        /// A Track element of the item, with only the values it has.
        /// </summary>
        public static XElement TrackElement(PlaylistItem item)
        {
            var t = new XElement("Track");
            // Null values produce no element, and conversion uses the invariant culture, so
            // numbers keep '.' whatever the user's settings.
            Action<string, object> add = (name, value) => { if (value != null) t.Add(new XElement(name, Convert.ToString(value, CultureInfo.InvariantCulture))); };
            add("TrackId", item.TrackId);
            add("Title", item.Title);
            add("Artist", item.Artist);
            add("Album", item.Album);
            add("Genre", item.Genre);
            // The "c" format writes 3 minutes 5 seconds as 00:03:05, which TimeSpan.Parse in
            // ParseTrack reads back.
            add("Duration", item.Duration.HasValue ? item.Duration.Value.ToString("c", CultureInfo.InvariantCulture) : null);
            add("FileSize", item.FileSize);
            // The two flags are always written, as lowercase "true" or "false", the exact text
            // ParseTrack compares against.
            add("IsDRM", item.IsDRM ? "true" : "false");
            add("MediaSource", item.MediaSource);
            add("DownloadUrl", item.DownloadUrl);
            add("AlbumUrl", item.AlbumUrl);
            add("ArtistUrl", item.ArtistUrl);
            add("AlbumArtUrl", item.AlbumArtUrl);
            add("Filename", item.Filename);
            // An empty path is left out; ParseTrack turns a missing LocalFilePath back into an
            // empty string.
            add("LocalFilePath", string.IsNullOrEmpty(item.LocalFilePath) ? null : item.LocalFilePath);
            add("IsOffline", item.IsOffline ? "true" : "false");
            return t;
        }

        /// <summary>
        /// The item a Track element describes; a radio's track (one with a CallBackId) is a
        /// RadioPlaylistItem.
        /// </summary>
        public static PlaylistItem ParseTrack(XElement t)
        {
            Func<string, string> v = name => (string)t.Element(name);
            // A missing or empty element gives null; RelativeOrAbsolute lets relative addresses
            // through without throwing.
            Func<string, Uri> u = name => string.IsNullOrEmpty(v(name)) ? null : new Uri(v(name), UriKind.RelativeOrAbsolute);
            // Any CallBackId element, even an empty one, makes the item a RadioPlaylistItem.
            PlaylistItem item = v("CallBackId") == null ? new PlaylistItem() : new RadioPlaylistItem { CallBackId = v("CallBackId") };
            item.TrackId = v("TrackId");
            item.Title = v("Title");
            item.Artist = v("Artist");
            item.Album = v("Album");
            item.Genre = v("Genre");
            // A missing Duration gives null; text that TimeSpan.Parse cannot read throws
            // FormatException.
            item.Duration = v("Duration") == null ? (TimeSpan?)null : TimeSpan.Parse(v("Duration"), CultureInfo.InvariantCulture);
            // A missing FileSize gives 0; non-numeric text throws.
            item.FileSize = v("FileSize") == null ? 0 : long.Parse(v("FileSize"), CultureInfo.InvariantCulture);
            item.IsDRM = v("IsDRM") == "true";
            item.MediaSource = u("MediaSource");
            item.DownloadUrl = u("DownloadUrl");
            item.AlbumUrl = u("AlbumUrl");
            item.ArtistUrl = u("ArtistUrl");
            item.AlbumArtUrl = u("AlbumArtUrl");
            // A missing Filename falls back to the title plus .wma, unchanged, so the title Song
            // gives Song.wma; with no Title, Filename stays null.
            item.Filename = v("Filename") ?? (item.Title == null ? null : item.Title + ".wma");
            item.LocalFilePath = v("LocalFilePath") ?? string.Empty;
            item.IsOffline = v("IsOffline") == "true";
            return item;
        }

        #endregion
    }
}
