/*
 * Tests for the download list control, run against an in-process HTTP server that can stall, cut
 * or omit the length of its body. xUnit builds a new class instance for each test, so every test
 * gets its own server, temporary folder and control, and Dispose tears them down. Each test adds
 * DownloadableContent items to the control's Files, starts them, and then runs the dispatcher
 * through Pump until a state is reached. After that it checks states, raised events, the Range
 * headers the server recorded and the bytes on disk. The server's StallAt and Gate fix the point
 * where a transfer stops, so a pause, resume, cancel or retry always lands in the middle of a
 * body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xunit;
using Zaldalin.Solsavan.DownloadManager;
using Zaldalin.Solsavan.DownloadManager.Controls;
using States = Zaldalin.Solsavan.DownloadManager.Constants.FileStates;
using PauseType = Zaldalin.Solsavan.DownloadManager.DownloadableContent.DownloadPauseType;

namespace Downloads.Tests
{
    public sealed class DownloadTests : IDisposable
    {
        private readonly FileServer _server = new FileServer();
        /// <summary>
        /// A folder under the system temp path with a "downloads" prefix; every item's target and
        /// partial file are put here, and Dispose removes it.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("downloads").FullName;
        private readonly DownloaderControl _downloader = new DownloaderControl();

        public DownloadTests()
        {
            Dispatcher.Current.Attach();
            // The loopback server is reached directly, whatever HTTP_PROXY says.
            WebRequest.DefaultWebProxy = null;
        }

        public void Dispose()
        {
            // Disposing the server sets its Gate first, so transfers still stalled finish or close
            // before the folder is removed.
            _server.Dispose();
            try
            {
                // A file still held open makes the recursive delete throw IOException, which is
                // swallowed so the test's own result stands.
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        private FileCollection Files
        {
            get { return _downloader.Files; }
        }

        private DownloadableContent Item(string name, bool silent = false)
        {
            // The target path is in the test folder and the source is the same name on the
            // loopback server, so the server decides the outcome for every name.
            return new DownloadableContent
            {
                FileName = name,
                FullFileName = Path.Combine(_dir, name),
                SourceUri = _server.Url(name),
                UIDispatcher = Dispatcher.Current,
                IsSilentDownload = silent
            };
        }

        private static bool Pump(Func<bool> condition)
        {
            // The tests assert the result, so a condition not reached within ten seconds fails the
            // test instead of hanging it.
            return Dispatcher.Current.RunUntil(condition, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// A row of the download list, whose template buttons the test presses.
        /// </summary>
        private sealed class Row : FileListItemControl
        {
            public static void Press(DownloadableContent content, string part)
            {
                // A row of its own is bound to the item, so pressing a button acts on that item
                // only, as it would in the list.
                var row = new Row { DataContext = content };
                row.ApplyTemplate();
                // The name is a part of the row's template, such as "CancelButton", "DeleteButton"
                // or "RetryButton".
                var button = (UIElement)row.GetTemplateChild(part);
                // Two mouse-button events are raised on the part, differing only in the second
                // flag.
                button.RaiseMouseButton(true, true, new MouseButtonEventArgs());
                button.RaiseMouseButton(true, false, new MouseButtonEventArgs());
            }
        }

        [Fact]
        public void ManualDownload_CompletesToTheTargetFileWithTheServedBytes()
        {
            DownloadedContentEventArgs finished = null;
            _downloader.SingleFileDownloadFinished += (s, e) => finished = e;
            var item = Item("track.mp3");

            DownloadableContentInfoEventArgs selected = null;
            _downloader.ItemSelected += (s, e) => selected = e;
            // Applying the template creates the control's visual tree, whose first child is the
            // ListBox that holds the files.
            _downloader.ApplyTemplate();
            var list = (ListBox)VisualTreeHelper.GetChild(_downloader, 0);

            Assert.True(Files.Add(item));
            // Selecting the item in the list is what raises ItemSelected carrying that same
            // content object.
            list.SelectedItem = item;
            Assert.Same(item, selected.Content);
            _downloader.DownloadFiles();
            // A resume asked while the finished download waits for the dispatcher finds nothing to resume.
            string partial = item.FullFileName + DownloadManagerConstants.PartialDownloadSongExtension;
            // SpinWait does not run the dispatcher, so the transfer can write every byte to the
            // partial file while its completion is still waiting to be dispatched.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(partial) && new FileInfo(partial).Length == FileServer.Data.Length, 10000));
            // A short wait lets the transfer finish writing before the resume below is called.
            Thread.Sleep(100);
            _downloader.ResumeAllDownloadFiles(PauseType.Regular);

            Assert.True(Pump(() => finished != null));
            Assert.Equal(item.Guid, finished.FileGuid);
            Assert.Equal(States.Finished, item.State);
            Assert.Equal(100, item.Percentage);
            Assert.Equal(FileServer.Data, File.ReadAllBytes(item.FullFileName));
            Assert.False(File.Exists(item.FullFileName + DownloadManagerConstants.PartialDownloadSongExtension));
            // A finished item is taken out of Files.
            Assert.Empty(Files);
        }

        [Fact]
        public void PauseAndResume_ContinueWithRange_AndGiveTheSameBytes()
        {
            // Every body stops at 8192 bytes until the server's Gate is set.
            _server.StallAt = 8192;
            var item = Item("paused.mp3");
            Files.Add(item);
            _downloader.DownloadFiles();
            Assert.True(Pump(() => item.BytesDownloaded >= 8192));
            // The size request's connection is not held: only the body's is open.
            Assert.True(Pump(() => _server.Open == 1));

            _downloader.PauseAllDownloadFiles(PauseType.Regular);
            // Running the dispatcher once lets the pause be handled before the stalled body is
            // released.
            Dispatcher.Current.DoEvents();
            _server.Gate.Set();
            // Bytes released after the pause can still be counted, so the test waits for them and
            // then for 300 ms to read a settled count.
            Assert.True(Pump(() => item.BytesDownloaded > 8192));
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(300));
            long paused = item.BytesDownloaded;
            Assert.True(paused < FileServer.Data.Length);
            // The partial file holds exactly the counted bytes, so the resume can start at that
            // offset.
            Assert.Equal(paused, new FileInfo(item.FullFileName + ".qdownload").Length);

            // With the Gate reset, the resumed request stalls at once: for a Range starting at
            // paused, the server's stall point is max(paused, 8192) = paused.
            _server.Gate.Reset();
            _downloader.ResumeAllDownloadFiles(PauseType.Regular);
            // One recorded Range header shows the resumed request has reached the server.
            Assert.True(Pump(() => _server.Ranges.Count == 1));
            // A pause withdrawn by a resume before the next chunk leaves the download going.
            _downloader.PauseAllDownloadFiles(PauseType.Regular);
            _downloader.ResumeAllDownloadFiles(PauseType.Regular);
            Dispatcher.Current.DoEvents();
            _server.Gate.Set();

            Assert.True(Pump(() => item.State == States.Finished));
            // StartsWith allows the Range to name an end as well; the start has to be the byte
            // count at the pause.
            Assert.StartsWith("bytes=" + paused + "-", _server.Ranges.Single());
            // The whole file matches Data only if the resumed bytes were appended at the right
            // offset.
            Assert.Equal(FileServer.Data, File.ReadAllBytes(item.FullFileName));
        }

        [Fact]
        public void WithNoLengthSent_TheBytesAreCounted_AResumeAsksTheRestAndTheEndOfTheBodyFinishes()
        {
            // With no Content-Length, the client can only count bytes and see the body end when
            // the connection closes.
            _server.NoLength = true;
            _server.StallAt = 8192;
            var item = Item("nolength.mp3");
            Files.Add(item);
            _downloader.DownloadFiles();
            Assert.True(Pump(() => item.BytesDownloaded >= 8192));

            _downloader.PauseAllDownloadFiles(PauseType.Regular);
            Dispatcher.Current.DoEvents();
            _server.Gate.Set();
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(300));
            long paused = item.BytesDownloaded;
            // The Gate is still set, so the resumed body streams to the end without stalling.
            _downloader.ResumeAllDownloadFiles(PauseType.Regular);

            Assert.True(Pump(() => item.State == States.Finished));
            // Here the header is matched exactly: "bytes=N-" with no end.
            Assert.Equal("bytes=" + paused + "-", _server.Ranges.Single());
            Assert.Equal(FileServer.Data, File.ReadAllBytes(item.FullFileName));
            // With no length known, the percentage stays 0 even though all 40000 bytes arrived.
            Assert.Equal((FileServer.Data.Length, 0), (item.BytesDownloaded, item.Percentage));
        }

        [Fact]
        public void CancelRetryAndDelete_EndInTheirStatesAndEvents()
        {
            // No test in this block sets the Gate before the retry, so every transfer holds at
            // 8192 bytes until then.
            _server.StallAt = 8192;
            var canceled = new List<DownloadableContent>();
            var deleted = new List<DownloadableContent>();
            _downloader.DownloadCanceled += (s, e) => canceled.Add(e.Content);
            _downloader.DownloadDeleted += (s, e) => deleted.Add(e.Content);
            DownloadableContent a = Item("a.mp3"), b = Item("b.mp3"), c = Item("c.mp3");
            var states = new List<States>();
            // Records each State change of b, to check the full sequence that the retry produces.
            b.PropertyChanged += (s, e) => { if (e.PropertyName == "State") states.Add(b.State); };
            Files.Add(a);
            Files.Add(b);
            Files.Add(c);
            _downloader.DownloadFiles();
            Assert.True(Pump(() => a.BytesDownloaded > 0 && b.BytesDownloaded > 0));
            // Two items run at once, so the third waits as Pending.
            Assert.Equal(States.Pending, c.State);

            // A plain cancel ends in Canceled, is reported and frees the slot for the queued item.
            Row.Press(a, "CancelButton");
            Assert.True(Pump(() => a.State == States.Canceled && c.BytesDownloaded > 0));
            Assert.Equal(new[] { a }, canceled);
            // A cancel also removes the partial file.
            Assert.False(File.Exists(a.FullFileName + ".qdownload"));

            // Delete removes the item and its partial file.
            Row.Press(c, "DeleteButton");
            Assert.True(Pump(() => deleted.Count == 1));
            Assert.Equal(States.Deleted, c.State);
            Assert.DoesNotContain(c, Files);
            Assert.False(File.Exists(c.FullFileName + ".qdownload"));

            // A canceled item is deleted too, and gives back no second slot: with b running, one of two new items starts.
            Row.Press(a, "DeleteButton");
            Assert.True(Pump(() => deleted.Count == 2));
            Assert.DoesNotContain(a, Files);
            DownloadableContent d = Item("d.mp3"), e = Item("e.mp3");
            Files.Add(d);
            Files.Add(e);
            _downloader.DownloadFiles();
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(200));
            Assert.Equal(States.Pending, e.State);

            // Retry restarts the transfer from the start.
            Row.Press(b, "RetryButton");
            _server.Gate.Set();
            Assert.True(Pump(() => b.State == States.Finished));
            // A retry of a running item goes through Canceling and Canceled before Retrying, but
            // that cancel is not raised as DownloadCanceled: the list still holds only a.
            Assert.Equal(new[] { States.Downloading, States.Canceling, States.Canceled, States.Retrying, States.Downloading, States.Finished }, states);
            Assert.Equal(FileServer.Data, File.ReadAllBytes(b.FullFileName));
            Assert.Equal(new[] { a }, canceled);
        }

        [Fact]
        public void CutTransferOrMissingFile_EndsInError_AndDeletingAnErroredItemFreesNoSlot()
        {
            // The connection closes 200 bytes short while Content-Length still promises the full
            // body.
            _server.CutAt = FileServer.Data.Length - 200;
            var errors = new List<DownloadErrorOccurredEventArgs>();
            Files.ErrorOccurred += (s, e) => errors.Add(e);
            // With no retries, the first failure of each item is final.
            Files.MaxRetryCount = 0;
            DownloadableContent cut = Item("cut.mp3"), missing = Item("missing.mp3"), ftp = Item("ftp.mp3"), noFolder = Item("nofolder.mp3"), locked = Item("locked.mp3");
            // A link the downloader cannot request, a folder that a file stands in for, a partial file another program holds.
            ftp.SourceUri = new Uri("ftp://127.0.0.1/ftp.mp3");
            File.WriteAllText(Path.Combine(_dir, "taken"), "");
            noFolder.FullFileName = Path.Combine(_dir, "taken", "nofolder.mp3");
            // FileShare.None keeps the partial file locked from the downloader until the test
            // ends, through the using declaration.
            using var holder = File.Open(locked.FullFileName + ".qdownload", FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            var failing = new[] { cut, missing, ftp, noFolder, locked };
            foreach (var item in failing)
            {
                Files.Add(item);
            }
            _downloader.DownloadFiles();

            // The wait also ends if the cut item finishes, so a short body taken as complete fails
            // on the next assertions instead of timing out.
            Assert.True(Pump(() => errors.Count == failing.Length || cut.State == States.Finished));
            Assert.All(failing, i => Assert.Equal(States.Error, i.State));
            // Comparing the sorted GUIDs shows one error event for each failing item, with none
            // missing or repeated.
            Assert.Equal(failing.Select(i => i.Guid).OrderBy(g => g), errors.Select(e => e.Guid).OrderBy(g => g));
            // A cut transfer never produces the target file.
            Assert.False(File.Exists(cut.FullFileName));

            cut.DeleteDownload();
            Assert.True(Pump(() => cut.State == States.Deleted));
            _server.CutAt = 0;
            _server.StallAt = 8192;
            var queued = new[] { Item("q1.mp3"), Item("q2.mp3"), Item("q3.mp3") };
            foreach (var item in queued)
            {
                Files.Add(item);
            }
            _downloader.DownloadFiles();
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(200));
            // Errored items hold no slots, and deleting the errored cut item frees no extra one,
            // so of three new items exactly two run.
            Assert.Equal(2, queued.Count(i => i.State == States.Downloading));
        }

        [Fact]
        public void ManualItemsGoBeforeSilentOnes_AndNoMoreThanTwoRunAtOnce()
        {
            ActiveDownloadCountChangedEventArgs counts = null;
            _downloader.ActiveDownloadCountChanged += (s, e) => counts = e;
            // Added first, yet expected last in Files.
            var silent = Item("s1.mp3", true);
            var manual = new[] { Item("m1.mp3"), Item("m2.mp3"), Item("m3.mp3") };
            Files.Add(silent);
            foreach (var item in manual)
            {
                Files.Add(item);
            }
            // Manual items are placed before the silent one already in the list.
            Assert.Equal(manual.Append(silent), Files);
            // The last count event gives three manual and one silent download.
            Assert.Equal((3, 1), (counts.ManualDownloadCount, counts.SilentDownloadCount));

            int most = 0;
            foreach (var item in manual)
            {
                // Each state change of a manual item records how many manual items are downloading
                // at that moment, so most ends as the peak concurrency.
                item.PropertyChanged += (s, e) => most = Math.Max(most, manual.Count(i => i.State == States.Downloading));
            }
            _downloader.DownloadFiles();
            Assert.True(Pump(() => manual.All(i => i.State == States.Finished)));
            Assert.Equal(2, most);
            // DownloadFiles does not start silent items; only DownloadSilentFiles does.
            Assert.Equal(States.Pending, silent.State);

            _downloader.DownloadSilentFiles();
            Assert.True(Pump(() => silent.State == States.Finished));
            Assert.Equal(FileServer.Data, File.ReadAllBytes(silent.FullFileName));
        }
    }
}
