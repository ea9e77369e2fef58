/*
 * PersistedDownloadsService and PersistedSilentDownloadsService are checked against separate files
 * under one library root. Entries are written through one instance and read back through a new
 * one. The checks come straight after each GetPersistedDownloadsAsync call, with no pumping, so
 * the completed event has already fired by the time the call returns. The second test covers a
 * store that does not exist yet and one that cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.DownloadManager;
using static Infrastructure.Tests.PortalFixture;

namespace Infrastructure.Tests
{
    [Collection("Portal")]
    public class DownloadStoreTests
    {
        /// <summary>
        /// Builds a download whose file is "Track&lt;id&gt;.wma" under the root, with the playlist
        /// name Road. The silent flag decides which of the two stores the download belongs to.
        /// </summary>
        private static ActiveDownload Download(string root, int id, bool silent)
        {
            string file = System.IO.Path.Combine(root, "Track" + id + ".wma");
            return new ActiveDownload
            {
                PlaylistName = new List<string> { "Road" },
                PlaylistPath = System.IO.Path.Combine(root, "Road.qpl"),
                Item = new PlaylistItem { Title = "Track " + id, LocalFilePath = file, DownloadUrl = new Uri("http://portal.example/downloadTrack.do?trackId=" + id) },
                DownloadableContent = new DownloadableContent { Title = "Track " + id, FullFileName = file, SourceUri = new Uri("http://portal.example/downloadTrack.do?trackId=" + id), ChunkSizeKB = 256, IsSilentDownload = silent }
            };
        }

        [Fact]
        public void BothStoresKeepTheirQueueAcrossANewInstanceAndDropARemovedEntry()
        {
            string root = NewLibrary();
            ActiveDownload first = Download(root, 101, false), second = Download(root, 102, false), silent = Download(root, 103, true);
            var manual = new PersistedDownloadsService(root);
            // One entry goes in through PersistDownloadAsync and one through Add, and the manual
            // store reads both back.
            manual.PersistDownloadAsync(first);
            manual.Add(second);
            new PersistedSilentDownloadsService(root).PersistDownloadAsync(silent);

            List<ActiveDownload> read = null, readSilent = null;
            var again = new PersistedDownloadsService(root);
            again.GetPersistedDownloadsCompleted += (o, e) => read = e.PersistedDownloads;
            again.GetPersistedDownloadsAsync();
            var silentAgain = new PersistedSilentDownloadsService(root);
            silentAgain.GetPersistedDownloadsCompleted += (o, e) => readSilent = e.PersistedDownloads;
            silentAgain.GetPersistedDownloadsAsync();
            Assert.Equal(new[] { "Track 101", "Track 102" }, read.Select(d => d.Item.Title));
            Assert.Equal(first.DownloadableContent.Guid, read[0].DownloadableContent.Guid);
            // Source is read back as "Road", the first playlist name given in Download.
            Assert.Equal("Road", read[0].Source);
            Assert.Equal(second.Item.DownloadUrl, read[1].DownloadURI);
            // The silent download is read back as already downloading.
            Assert.True(readSilent.Single().IsDownloading);

            // After the removal, later instances no longer find the first entry, and looking it up
            // by its download URL in the persisted-downloads file gives an empty result.
            again.RemovePersistedDownloadAsync(read[0]);
            Assert.False(new PersistedDownloadsService(root).IsPresent(first));
            Assert.Equal("Track 102", new PersistedDownloadsService(root).GetActiveDownloads().Single().Item.Title);
            Assert.Equal(second.Item.LocalFilePath, PlaylistService.Instance.CheckIfItemExistsByDownloadUrl(InitializationParameters.PersistedDownloadsFilePath, second.Item));
            Assert.Empty(PlaylistService.Instance.CheckIfItemExistsByDownloadUrl(InitializationParameters.PersistedDownloadsFilePath, first.Item));
        }

        [Fact]
        public void AStoreNotMadeYetAnswersWithNoDownloadsAndAnUnreadableOneWithAnError()
        {
            string root = NewLibrary();
            var silent = new PersistedSilentDownloadsService(root);
            GetPersistedDownloadsCompletedEventArgs answer = null;
            silent.GetPersistedDownloadsCompleted += (o, e) => answer = e;

            // With no store file yet, the answer is an empty list rather than an error.
            silent.GetPersistedDownloadsAsync();
            Assert.Empty(answer.PersistedDownloads);

            answer = null;
            // A truncated root element makes the file unreadable, so the next read reports an
            // Error.
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "Persisted Silent Downloads.dlm"), "<PersistedDownloads>");
            silent.GetPersistedDownloadsAsync();
            Assert.NotNull(answer.Error);
        }
    }
}
