/*
 * The PlaylistService singleton is put through creating, renaming, filling and deleting playlists,
 * and the results come back as events that Pump waits for. ClearPlaylistRelatedInfo is called
 * before the first step and again before reloading, so the results are read from the files rather
 * than from what the instance already holds. The second test gives the media library an unreadable
 * file and expects the service to rewrite it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using static Infrastructure.Tests.PortalFixture;

namespace Infrastructure.Tests
{
    [Collection("Portal")]
    public class PlaylistServiceTests
    {
        private static PlaylistItem Item(int id, string title)
        {
            return new PlaylistItem { Title = title, DownloadUrl = new Uri("http://portal.example/downloadTrack.do?trackId=" + id) };
        }

        [Fact]
        public void PlaylistsAreCreatedRenamedDeletedAndFilledAndANewInstanceReadsThemBack()
        {
            string root = NewLibrary();
            // Instance is shared across tests, so its state is reset before it is used on a new
            // library.
            PlaylistService.ClearPlaylistRelatedInfo();
            var s = PlaylistService.Instance;
            CreatePlaylistEventArgs created = null;
            RenamePlaylistCompletedEventArgs renamed = null;
            AddPlaylistItemsCompletedEventArgs added = null;
            DeletePlaylistItemsCompleted deleted = null;
            BaseEventArgs removed = null;
            s.CreatePlaylistCompleted += (o, e) => created = e;
            s.RenamePlaylistCompleted += (o, e) => renamed = e;
            s.AddPlaylistItemsCompleted += (o, e) => added = e;
            s.DeletePlaylistItemsCompleted += (o, e) => deleted = e;
            s.DeletePlaylistCompleted += (o, e) => removed = e;

            s.CreatePlaylistAsync(root, "Road", PlaylistService.PlaylistType.UserPlaylist, PlaylistService.PlaylistSource.Local);
            Pump(() => created != null);
            // A UserPlaylist created with source Local is reported with source AddPlaylist.
            Assert.Equal(PlaylistService.PlaylistSource.AddPlaylist, created.Source);
            Assert.Equal("Road", created.NewItem.NodeName);
            s.CreatePlaylistAsync(root, "Home", PlaylistService.PlaylistType.Manual, PlaylistService.PlaylistSource.Offline);
            // A Manual playlist created with source Offline is reported with source
            // InitializeActiveDownloads.
            Pump(() => created.Source == PlaylistService.PlaylistSource.InitializeActiveDownloads);

            s.RenamePlaylistAsync("Road", "Home");
            Pump(() => renamed != null);
            // Renaming Road to the existing name Home fails with an IOException, and the next
            // rename to Trip succeeds.
            Assert.IsType<IOException>(renamed.Error);
            s.RenamePlaylistAsync("Road", "Trip");
            Pump(() => renamed.Error == null);
            Assert.Equal(Path.Combine(root, "Trip.qpl"), renamed.NewFilePath);

            s.AddPlaylistItemsAsync("Trip", new ObservableCollection<PlaylistItem> { Item(101, "Harbour Lights"), Item(102, "Salt Wind") }, true);
            Pump(() => added != null);
            s.AddPlaylistItemsAsync("Trip", Item(101, "Harbour Lights"), false, null);
            // Adding track 101 a second time adds nothing and leaves the count at 2.
            Pump(() => added.TotalItemsAfterAdd == 2 && !added.AddedItems.Any());
            s.DeletePlaylistItemsAsync("Trip", new[] { Item(101, "Harbour Lights") }, false, null);
            Pump(() => deleted != null);
            // Deleting Home leaves Trip as the only playlist after the reload, holding Salt Wind
            // once track 101 was deleted.
            s.DeletePlaylistAsync(Path.Combine(root, "Home.qpl"), "Home");
            Pump(() => removed != null);
            Assert.Null(removed.Error);

            PlaylistService.ClearPlaylistRelatedInfo();
            LoadPlaylistsCompletedEventArgs loaded = null;
            PlaylistService.Instance.PlaylistsLoadingCompleted += (o, e) => loaded = e;
            PlaylistService.Instance.LoadPlaylistsAsync(root);
            Pump(() => loaded != null);
            Assert.Equal("Trip", loaded.TreeItems.Single().NodeName);
            Assert.Equal("Salt Wind", loaded.TreeItems.Single().PlaylistItems.Single().Title);
            // The media library still lists both tracks after the reload. The second of them has
            // the download URL with trackId=102, so the ID read from it is "102".
            Assert.Equal(2, PlaylistService.Instance.GetAllTracks().Count);
            Assert.Equal("102", PlaylistService.Instance.GetTrackIdfromDownloadUrl(PlaylistService.Instance.GetAllTracks()[1]));
        }

        [Fact]
        public void AnUnreadableMediaLibraryIsRenewedEmpty()
        {
            NewLibrary();
            // A truncated system playlist makes the service renew it: no tracks are returned,
            // RenewingPlaylist is raised and the file is written again.
            File.WriteAllText(InitializationParameters.SystemPlaylistPath, "<Playlist><Track>");
            PlaylistService.ClearPlaylistRelatedInfo();
            bool renewed = false;
            PlaylistService.Instance.RenewingPlaylist += (o, e) => renewed = true;
            Assert.Empty(PlaylistService.Instance.GetAllTracks());
            Pump(() => renewed);
            Assert.Contains("<Playlist", File.ReadAllText(InitializationParameters.SystemPlaylistPath));
        }
    }
}
