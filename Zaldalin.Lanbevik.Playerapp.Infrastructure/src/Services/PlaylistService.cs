using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// The media library and the user's playlists, each a file "&lt;name&gt;.qpl" in the library
    /// folder: a Playlist element holding its Track elements (see XmlParsingService). The media
    /// library is "Media Library.qpl" and is kept in memory once read. Completions are raised on
    /// the dispatcher, after the file work is done.
    /// </summary>
    public class PlaylistService : ILogReporter
    {
        public const string MediaLibrary = "Media Library";

        /// <summary>
        /// A playlist the user keeps on this computer; the callers' four names are one kind.
        /// </summary>
        public enum PlaylistType { UserPlaylist, Manual = UserPlaylist, Playlist = UserPlaylist, LocalPlaylist = UserPlaylist }

        /// <summary>
        /// What asked for a new playlist, as the completion handler tells them apart; each
        /// creator's name is the name the handler tests.
        /// </summary>
        public enum PlaylistSource
        {
            AddPlaylist, Local = AddPlaylist,
            InitializeActiveDownloads, Offline = InitializeActiveDownloads,
            InitializeActiveDownloadsFromPlaylist, DownloadPlaylist = InitializeActiveDownloadsFromPlaylist,
            OfflinePlaylist, StreamingData = OfflinePlaylist
        }

        private static PlaylistService _instance;
        private ObservableCollection<PlaylistItem> _mediaLibrary;

        public static PlaylistService Instance
        {
            get { return _instance ?? (_instance = new PlaylistService()); }
        }

        /// <summary>
        /// Drops what the service holds (at sign-out); the next Instance reads the files again.
        /// </summary>
        public static void ClearPlaylistRelatedInfo()
        {
            _instance = null;
        }

        public string CurrentPlaylistId { get; set; }
        public string Staging_Tag { get; set; }

        public event EventHandler<RenamePlaylistCompletedEventArgs> RenamePlaylistCompleted;
        public event EventHandler<AddPlaylistItemsCompletedEventArgs> AddPlaylistItemsCompleted;
        public event EventHandler<BaseEventArgs> DeletePlaylistCompleted;
        public event EventHandler<CreatePlaylistEventArgs> CreatePlaylistCompleted;
        public event EventHandler<LoadPlaylistsCompletedEventArgs> PlaylistsLoadingCompleted;
        public event EventHandler<DeletePlaylistItemsCompleted> DeletePlaylistItemsCompleted;
        public event EventHandler<EventArgs> AddToMediaCompleted;
        public event EventHandler<GetMediaLibrarySuggestionsCompleted> GetMediaLibrarySuggestionsAsyncCompleted;
        public event EventHandler<EventArgs> RenewingPlaylist;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        #region Files

        private static string Root
        {
            get { return InitializationParameters.MLRootFolderPath; }
        }

        private static string FileOf(string name)
        {
            return name == MediaLibrary ? InitializationParameters.SystemPlaylistPath : Path.Combine(Root, name + ".qpl");
        }

        /// <summary>
        /// The tracks of a playlist file; an empty file has none. A media library that does not
        /// read is renewed empty (RenewingPlaylist); another playlist's error goes to the caller.
        /// </summary>
        private ObservableCollection<PlaylistItem> Read(string name)
        {
            if (name == MediaLibrary && _mediaLibrary != null) return _mediaLibrary;
            string file = FileOf(name);
            var items = new ObservableCollection<PlaylistItem>();
            try
            {
                string text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
                if (text.Trim().Length > 0)
                {
                    foreach (XElement t in XDocument.Parse(text).Root.Elements("Track")) items.Add(XmlParsingService.ParseTrack(t));
                }
            }
            catch (Exception e)
            {
                if (name != MediaLibrary) throw;
                DoLog(new LogInfo(e, "Read", LogInfo.LogType.Error, "Media library renewed."));
                Write(name, items);
                Raise(RenewingPlaylist, EventArgs.Empty);
            }
            if (name == MediaLibrary) _mediaLibrary = items;
            return items;
        }

        private void Write(string name, IEnumerable<PlaylistItem> items)
        {
            new XDocument(new XElement("Playlist", new XAttribute("Name", name), items.Select(XmlParsingService.TrackElement))).Save(FileOf(name));
        }

        private IEnumerable<string> PlaylistNames()
        {
            return Directory.Exists(Root)
                ? Directory.EnumerateFiles(Root, "*.qpl").Select(Path.GetFileNameWithoutExtension).Where(n => n != MediaLibrary).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                : Enumerable.Empty<string>();
        }

        private TreeItem NodeOf(string name, ObservableCollection<PlaylistItem> items)
        {
            return new TreeItem { NodeType = TreeItem.Type.Playlist, Title = name + (items.Count > 0 ? " (" + items.Count + ")" : string.Empty), NodeName = name, HelpText = name, FilePath = FileOf(name), PlaylistItems = items, AllowDrop = true, IsDeleteAllowed = true };
        }

        private static bool SameTrack(PlaylistItem a, PlaylistItem b)
        {
            return (a.DownloadUrl != null && a.DownloadUrl == b.DownloadUrl) || (!string.IsNullOrEmpty(a.LocalFilePath) && a.LocalFilePath == b.LocalFilePath) || (a.MediaSource != null && a.MediaSource == b.MediaSource);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => handler.IfNotNull(h => h(this, args)));
        }

        #endregion

        #region Playlists

        /// <summary>
        /// The user's playlists (not the media library) as tree nodes with their tracks.
        /// </summary>
        public void LoadPlaylistsAsync(string path)
        {
            try
            {
                var nodes = new ObservableCollection<TreeItem>(PlaylistNames().Select(n => NodeOf(n, Read(n))));
                Raise(PlaylistsLoadingCompleted, new LoadPlaylistsCompletedEventArgs(nodes));
            }
            catch (Exception e)
            {
                Raise(PlaylistsLoadingCompleted, new LoadPlaylistsCompletedEventArgs(e));
            }
        }

        public bool PlaylistExists(string name)
        {
            return name == MediaLibrary || File.Exists(FileOf(name));
        }

        /// <summary>
        /// A new empty playlist in root; an existing name is refused.
        /// </summary>
        public void CreatePlaylistAsync(string root, string name, PlaylistType type, PlaylistSource source)
        {
            try
            {
                if (PlaylistExists(name)) throw new IOException("The playlist " + name + " already exists.");
                Directory.CreateDirectory(root);
                new XDocument(new XElement("Playlist", new XAttribute("Name", name), new XAttribute("Type", type))).Save(Path.Combine(root, name + ".qpl"));
                Raise(CreatePlaylistCompleted, new CreatePlaylistEventArgs(source, NodeOf(name, new ObservableCollection<PlaylistItem>())));
            }
            catch (Exception e)
            {
                Raise(CreatePlaylistCompleted, new CreatePlaylistEventArgs(source, e));
            }
        }

        /// <summary>
        /// Renames a playlist's file; the media library and an existing name are refused.
        /// </summary>
        public void RenamePlaylistAsync(string oldName, string newName)
        {
            try
            {
                if (oldName == MediaLibrary || PlaylistExists(newName)) throw new IOException("The playlist " + newName + " already exists.");
                File.Move(FileOf(oldName), FileOf(newName));
                Write(newName, Read(newName));
                Raise(RenamePlaylistCompleted, new RenamePlaylistCompletedEventArgs(newName, FileOf(newName)));
            }
            catch (Exception e)
            {
                Raise(RenamePlaylistCompleted, new RenamePlaylistCompletedEventArgs(e));
            }
        }

        /// <summary>
        /// The tree's in-place rename: id is the playlist's name before the edit.
        /// </summary>
        public void Rename(string id, string newName, object sender, object template)
        {
            RenamePlaylistAsync(id, newName);
        }

        public void DeletePlaylistAsync(string filePath, string name)
        {
            try
            {
                if (name == MediaLibrary) throw new IOException("The media library cannot be deleted.");
                File.Delete(FileOf(name));
                Raise(DeletePlaylistCompleted, new BaseEventArgs());
            }
            catch (Exception e)
            {
                Raise(DeletePlaylistCompleted, new BaseEventArgs(e));
            }
        }

        /// <summary>
        /// Deletes the playlists that hold no track.
        /// </summary>
        public void DeleteEmptyPlaylist()
        {
            foreach (string name in PlaylistNames().Where(n => Read(n).Count == 0).ToList())
            {
                File.Delete(FileOf(name));
            }
        }

        public void ReorderMediaLibrary(ObservableCollection<PlaylistItem> items)
        {
            ReorderPlaylist(MediaLibrary, items);
        }

        public void ReorderPlaylist(string name, ObservableCollection<PlaylistItem> items)
        {
            Write(name, items);
            if (name == MediaLibrary) _mediaLibrary = items;
        }

        #endregion

        #region Tracks

        public void AddPlaylistItemsAsync(string name, PlaylistItem item, bool addToMedia, string playlistPath)
        {
            AddPlaylistItemsAsync(name, new ObservableCollection<PlaylistItem> { item }, addToMedia, playlistPath);
        }

        /// <summary>
        /// Adds the tracks the playlist does not hold yet; with addToMedia they also go into the
        /// media library (AddToMediaCompleted).
        /// </summary>
        public void AddPlaylistItemsAsync(string name, ObservableCollection<PlaylistItem> items, bool addToMedia, string playlistPath = null)
        {
            try
            {
                ObservableCollection<PlaylistItem> list = Read(name);
                List<PlaylistItem> added = items.Where(i => !list.Any(l => SameTrack(l, i))).ToList();
                added.ForEach(list.Add);
                Write(name, list);
                if (addToMedia && name != MediaLibrary)
                {
                    ObservableCollection<PlaylistItem> library = Read(MediaLibrary);
                    items.Where(i => !library.Any(l => SameTrack(l, i))).ToList().ForEach(library.Add);
                    Write(MediaLibrary, library);
                }
                Raise(AddPlaylistItemsCompleted, new AddPlaylistItemsCompletedEventArgs(name, list.Count, added));
                if (addToMedia) Raise(AddToMediaCompleted, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Raise(AddPlaylistItemsCompleted, new AddPlaylistItemsCompletedEventArgs(name, e));
            }
        }

        /// <summary>
        /// Removes the tracks from the playlist; with deleteFiles their files go too, except the
        /// file of the track playing now.
        /// </summary>
        public void DeletePlaylistItemsAsync(string name, IList items, bool deleteFiles, PlaylistItem current)
        {
            try
            {
                List<PlaylistItem> deleted = items.Cast<PlaylistItem>().ToList();
                ObservableCollection<PlaylistItem> list = Read(name);
                list.Where(l => deleted.Any(d => SameTrack(l, d))).ToList().ForEach(l => list.Remove(l));
                Write(name, list);
                if (deleteFiles)
                {
                    deleted.Where(d => !string.IsNullOrEmpty(d.LocalFilePath) && (current == null || current.LocalFilePath != d.LocalFilePath)).ToList().ForEach(d => File.Delete(d.LocalFilePath));
                }
                Raise(DeletePlaylistItemsCompleted, new DeletePlaylistItemsCompleted(deleted));
            }
            catch (Exception e)
            {
                Raise(DeletePlaylistItemsCompleted, new DeletePlaylistItemsCompleted(e));
            }
        }

        /// <summary>
        /// A finished download goes into the media library and its playlists.
        /// </summary>
        public void SaveCompletedDownload(ActiveDownload download)
        {
            foreach (string name in new[] { MediaLibrary }.Concat(download.PlaylistName.Where(n => !string.IsNullOrEmpty(n) && n != MediaLibrary)))
            {
                AddPlaylistItemsAsync(name, download.Item, false, null);
            }
        }

        /// <summary>
        /// A deleted download leaves the media library and its playlists.
        /// </summary>
        public void RemoveCompletedDownload(ActiveDownload download)
        {
            foreach (string name in new[] { MediaLibrary }.Concat(download.PlaylistName.Where(n => PlaylistExists(n) && n != MediaLibrary)))
            {
                DeletePlaylistItemsAsync(name, new List<PlaylistItem> { download.Item }, false, null);
            }
        }

        public ObservableCollection<PlaylistItem> GetAllTracks()
        {
            return Read(MediaLibrary);
        }

        public ObservableCollection<PlaylistItem> GetPlaylistbyName(string name)
        {
            return Read(name);
        }

        public bool IsMediaLibraryInMemory()
        {
            return _mediaLibrary != null;
        }

        public bool CheckIfItemExists(string name, PlaylistItem item)
        {
            return Read(name).Any(l => SameTrack(l, item));
        }

        /// <summary>
        /// The library's track with the item's download address; when there is none, an empty item
        /// (no local file), as the callers read its LocalFilePath at once.
        /// </summary>
        public PlaylistItem CheckIfItemExistsInMediaLibraryByDownloadUrl(PlaylistItem item)
        {
            return Read(MediaLibrary).FirstOrDefault(l => l.DownloadUrl != null && l.DownloadUrl == item.DownloadUrl) ?? new PlaylistItem();
        }

        /// <summary>
        /// The local file of the track with the item's download address in a playlist or download
        /// store file, or an empty string.
        /// </summary>
        public string CheckIfItemExistsByDownloadUrl(string file, PlaylistItem item)
        {
            string text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
            if (text.Trim().Length == 0 || item.DownloadUrl == null) return string.Empty;
            XElement track = XDocument.Parse(text).Descendants("Track").FirstOrDefault(t => (string)t.Element("DownloadUrl") == item.DownloadUrl.ToString());
            return track == null ? string.Empty : (string)track.Element("LocalFilePath") ?? string.Empty;
        }

        public bool CheckifLocalFileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// "name (n).ext", with n counted up from start until no such file exists.
        /// </summary>
        public string CalculateDuplicatefileName(FileInfo file, int start)
        {
            string candidate = Path.Combine(file.DirectoryName, Path.GetFileNameWithoutExtension(file.Name) + " (" + start + ")" + file.Extension);
            return File.Exists(candidate) ? CalculateDuplicatefileName(file, start + 1) : candidate;
        }

        /// <summary>
        /// The track id: the text after the first '=' of the download address's query.
        /// </summary>
        public string GetTrackIdfromDownloadUrl(PlaylistItem item)
        {
            string query = item.DownloadUrl == null ? string.Empty : item.DownloadUrl.Query;
            return query.Contains("=") ? query.Substring(query.IndexOf('=') + 1) : string.Empty;
        }

        /// <summary>
        /// The media library's track ids, comma separated, for the portal page.
        /// </summary>
        public string GetAllTrackIdsforMediaLibrary()
        {
            return string.Join(",", Read(MediaLibrary).Select(GetTrackIdfromDownloadUrl).Where(id => id.Length > 0));
        }

        /// <summary>
        /// The library's tracks whose title, artist or album holds the term.
        /// </summary>
        public void GetMediaLibrarySuggestionsAsync(string term)
        {
            Raise(GetMediaLibrarySuggestionsAsyncCompleted, new GetMediaLibrarySuggestionsCompleted(SuggestionsService.Matching(Read(MediaLibrary), term).ToList()));
        }

        #endregion

        private void DoLog(LogInfo info)
        {
            OnLogReady.IfNotNull(e => e(this, new LoggerEventArgs(info)));
        }
    }
}
