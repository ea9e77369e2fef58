/*
 * Drives a fully templated SLPlayer through real playback, using a temp file on disk and a track
 * fetched from a local HTTP server. Each test builds a playlist, clicks template parts by name and
 * waits with Server.RunUntil for plugin states, play-state text, raised events and the requests
 * the server recorded. The constructor runs Server.Attach first and calls InitPlayer only after
 * ApplyTemplate, and it subscribes to PlayStateChanged last. The DRM tests start a second server
 * that refuses with a SOAP fault or an auth error body, then check the request that was sent and
 * where the failure shows up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Xunit;
using Zaldalin.Solsavan.media.BasePlayer;
using Zaldalin.Solsavan.media.LicenseAcquirer;

namespace Player.Tests
{
    /// <summary>
    /// SLPlayer on the SMF stand-in, playing a local file and a track served on 127.0.0.1.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// Every request gets status 200 and a 4000-character body of 'x', the same size as the
        /// local file, so both items last equally long. xUnit builds a new instance for each test,
        /// so each test has its own server.
        /// </summary>
        private readonly Server _media = new Server(200, new string('x', 4000));
        /// <summary>
        /// A GUID name in the temp folder keeps repeated or parallel runs from sharing a file, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp3");
        private readonly PlaylistItem _local;
        private readonly PlaylistItem _remote;
        private readonly SLPlayer _player;
        /// <summary>
        /// Play-state names in the order PlayStateChanged raised them, compared as strings such as
        /// "Complete" and "Playing".
        /// </summary>
        private readonly List<string> _states = new List<string>();

        public PlayerTests()
        {
            Server.Attach();
            // 4000 zero bytes, matching the length of the served body.
            File.WriteAllBytes(_file, new byte[4000]);
            _local = new PlaylistItem { Title = "local", MediaSource = new Uri(_file) };
            // The request line later asserted as "GET /track.mp3" shows that _media.Url already
            // ends in a slash, which this concatenation relies on.
            _remote = new PlaylistItem { Title = "remote", MediaSource = new Uri(_media.Url + "track.mp3") };
            _player = new SLPlayer { SLPlayer_PlayerSettings = new PlayerSettings() };
            // The template is applied before InitPlayer, and the tests later look up parts such as
            // PlayElement and PlayerRoot by name.
            _player.ApplyTemplate();
            _player.InitPlayer();
            // Subscribed after InitPlayer, so _states holds only changes raised after
            // initialization.
            _player.PlayStateChanged += (s, e) => _states.Add(e.Value.ToString());
        }

        public void Dispose()
        {
            // Casting null picks the PlaylistItem overload, so the player has no current item
            // before the server is disposed and the file deleted.
            _player.GoToPlaylistItem((PlaylistItem)null);
            _media.Dispose();
            File.Delete(_file);
        }

        /// <summary>
        /// True only when the item is current and the active plugin reports Playing; matching the
        /// item alone would also pass while its plugin is in another state.
        /// </summary>
        private bool Playing(PlaylistItem item)
        {
            return _player.CurrentPlaylistItem == item && _player.ActiveMediaPlugin.CurrentState == MediaPluginState.Playing;
        }

        [Fact]
        public void PlaysTheLocalFileThenTheServedTrackAndStopsAtTheEndOfTheList()
        {
            // 4000 bytes at 128 kbit/s: a quarter of a second each.
            _player.Playlist = new ObservableCollection<PlaylistItem> { _local, _remote };

            // The remote item is reached without any click, so the player advanced by itself, and
            // the recorded Complete shows that the first item ran to its end.
            Assert.True(Server.RunUntil(() => Playing(_remote)));
            Assert.Contains("Complete", _states);
            // Single fails unless the remote track was fetched exactly once; the local item never
            // touched the server.
            Assert.StartsWith("GET /track.mp3", _media.Requests.Single());
            // After the last item ends, the plugin settles in Paused while the player reports
            // Stopped, keeps the last item current and rewinds to zero instead of moving back to
            // the first item.
            Assert.True(Server.RunUntil(() => _player.ActiveMediaPlugin.CurrentState == MediaPluginState.Paused));
            Assert.Equal("Stopped", _player.PlayStateText);
            Assert.Same(_remote, _player.CurrentPlaylistItem);
            Assert.Equal(TimeSpan.Zero, _player.PlaybackPosition);
        }

        [Fact]
        public void PauseStopNextAndPreviousFollowTheButtons()
        {
            // These 30-second durations contrast with the 0.3 seconds given to the item that has
            // to end in the shuffle test, and both items keep playing while the buttons are
            // clicked.
            _local.Duration = _remote.Duration = TimeSpan.FromSeconds(30);
            bool stopClicked = false;
            _player.OnStopButtonClicked += (s, e) => stopClicked = true;
            _player.Playlist = new ObservableCollection<PlaylistItem> { _local, _remote };
            Assert.True(Server.RunUntil(() => Playing(_local)));

            // PlayElement toggles: this click pauses and the one below resumes.
            Server.Click(_player, "PlayElement");
            var paused = _player.PlaybackPosition;
            // Sleeping 150 ms and then pumping the dispatcher gives a running clock time to move,
            // so an unchanged position shows that playback really paused.
            Thread.Sleep(150);
            System.Windows.Threading.Dispatcher.Current.DoEvents();
            Assert.Equal(MediaPluginState.Paused, _player.ActiveMediaPlugin.CurrentState);
            Assert.Equal(paused, _player.PlaybackPosition);
            Server.Click(_player, "PlayElement");
            // Resuming is proven by the position moving past the paused value, not by the state
            // alone.
            Assert.True(Server.RunUntil(() => _player.PlaybackPosition > paused));
            // The flag is checked right after the click without any wait, so OnStopButtonClicked
            // is raised during the click itself; Stop also rewinds to zero.
            Server.Click(_player, "StopElement");
            Assert.True(stopClicked);
            Assert.Equal("Stopped", _player.PlayStateText);
            Assert.Equal(TimeSpan.Zero, _player.PlaybackPosition);

            // Next works from the stopped state, and PlaylistItemChangeReason records which button
            // caused each change.
            Server.Click(_player, "NextElement");
            Assert.True(Server.RunUntil(() => Playing(_remote)));
            Assert.Equal(PlaylistItemChangeReasonType.Next, _player.PlaylistItemChangeReason);
            Server.Click(_player, "PreviousElement");
            Assert.True(Server.RunUntil(() => Playing(_local)));
            Assert.Equal(PlaylistItemChangeReasonType.Previous, _player.PlaylistItemChangeReason);
            // After Previous, PrevPlaylistItem names the item just left, which is the remote one.
            Assert.Same(_remote, _player.PrevPlaylistItem);
        }

        [Fact]
        public void ShuffleNextPicksTheOtherItemAndRepeatPlaysTheEndedItemAgain()
        {
            // Only the remote item is short, so it is the only one that can end by itself during
            // the test.
            _local.Duration = TimeSpan.FromSeconds(30);
            _remote.Duration = TimeSpan.FromSeconds(0.3);
            _player.Playlist = new ObservableCollection<PlaylistItem> { _local, _remote };
            Assert.True(Server.RunUntil(() => Playing(_local)));

            // Shuffle is on before Next, but with two items the only other choice is the remote
            // one, so the outcome is fixed.
            Server.Click(_player, "ShuffleElement");
            Server.Click(_player, "NextElement");
            Assert.True(_player.PlaylistItemShuffle);
            Assert.True(Server.RunUntil(() => Playing(_remote)));

            // Shuffle is turned off before repeat goes on, leaving repeat alone to decide what
            // follows the ending item.
            Server.Click(_player, "ShuffleElement");
            Server.Click(_player, "RepeateElement");
            Assert.True(_player.PlaylistItemRepeat);
            // Clearing here lets the wait below see only the 0.3-second item ending and playback
            // starting again.
            _states.Clear();
            // Requiring both Complete and a final Playing shows the item really ended and
            // restarted rather than simply playing on.
            Assert.True(Server.RunUntil(() => _states.Contains("Complete") && _states.Last() == "Playing"));
            Assert.Same(_remote, _player.CurrentPlaylistItem);
        }

        [Fact]
        public void OpenFilesHandsTheChosenFilesToTheHost()
        {
            List<FileInfo> opened = null;
            _player.OnOpenFileDialogUsedToOpenFiles += (s, e) => opened = e.Value;
            // The next open dialog returns these two paths, and the second was never written; the
            // event still receives both, in order.
            OpenFileDialog.QueueAnswer(new[] { _file, _file + ".second" });

            Server.Click(_player, "LocalFileOpenElement");

            Assert.Equal(new[] { _file, _file + ".second" }, opened.Select(f => f.FullName));
            // No playlist was set and nothing became current, so opening files only hands them to
            // the host through the event.
            Assert.Null(_player.CurrentPlaylistItem);
        }

        [Fact]
        public void PinnedAutoHideHidesTheControlsAfterThePeriodAndAMouseMoveShowsThem()
        {
            // A short period of 1 keeps the wait for the hidden state brief.
            _player.SLPlayer_PlayerSettings.ControlsAutohidePeriod = 1;
            // The history is fetched once and read again inside both waits, so it keeps recording
            // the player's visual-state changes.
            var states = VisualStateManager.GetStateHistory(_player);

            // Clicking the pin turns PlayerControlsAutoHide on; no playlist is needed for the
            // controls to hide.
            Server.Click(_player, "PlayerControlsPinElement");

            Assert.True(_player.PlayerControlsAutoHide);
            Assert.True(Server.RunUntil(() => states.LastOrDefault() == "PlayerControlsHidden"));
            ((UIElement)_player.FindName("PlayerRoot")).RaiseMouse("Move", new System.Windows.Input.MouseEventArgs());
            // The mouse move over PlayerRoot brings the controls back, seen as
            // PlayerControlsVisible becoming the latest state.
            Assert.True(Server.RunUntil(() => states.LastOrDefault() == "PlayerControlsVisible"));
        }

        [Fact]
        public void AMissingFileShowsItsErrorInTheErrorPanel()
        {
            // This path is never written, so opening it fails.
            var missing = new PlaylistItem { MediaSource = new Uri(_file + ".missing") };
            Exception failed = null;
            _player.MediaFailed += (s, e) => failed = e.Value;

            _player.Playlist = new ObservableCollection<PlaylistItem> { missing };

            Assert.True(Server.RunUntil(() => failed != null && _player.ActiveMediaPlugin.CurrentState == MediaPluginState.Closed));
            Assert.IsType<FileNotFoundException>(failed);
            // The error panel shows the exception message unchanged, and the ErrorVisible state
            // follows the failure.
            Assert.Equal(failed.Message, _player.ErrorText);
            Assert.True(Server.RunUntil(() => VisualStateManager.GetStateHistory(_player).LastOrDefault() == "ErrorVisible"));
        }

        [Fact]
        public void AProtectedItemEndsInLicenseAcquisitionFailedWhenTheLicenceServerRefuses()
        {
            // The licence server answers 403 with a SOAP fault whose faultstring is expected to
            // reach the failure message.
            using (var licence = new Server(403, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring>no licence here</faultstring></s:Fault></s:Body></s:Envelope>"))
            {
                _player.SLPlayer_PlayerSettings.LicenseAcquisitionUrl = new Uri(licence.Url + "core/rightsmanager.asmx");
                // Marking the item as DRM makes the player request a licence before playing, and
                // AuthenticationXML is sent as the request's CustomData, as the assertion below
                // checks.
                _local.IsDRM = true;
                _local.AuthenticationXML = "token-7";
                var states = new List<LicenseAcquisitionStates>();
                Exception failed = null;
                _player.LicenseAcquisitionStateChanged += (s, e) => states.Add(e.Value);
                _player.LicenseAcquisitionFailed += (s, e) => failed = e.Value;

                _player.Playlist = new ObservableCollection<PlaylistItem> { _local };

                Assert.True(Server.RunUntil(() => failed != null && _player.ActiveMediaPlugin.CurrentState == MediaPluginState.Closed));
                // The active plugin has to use this project's own licence acquirer type.
                Assert.IsType<SolsavanLicenseAcquirer>(_player.ActiveMediaPlugin.LicenseAcquirer);
                Assert.Contains("no licence here", failed.Message);
                // The states arrive strictly as Started, Pending, Failed, each exactly once.
                Assert.Equal(new[] { LicenseAcquisitionStates.Started, LicenseAcquisitionStates.Pending, LicenseAcquisitionStates.Failed }, states);
                var request = licence.Requests.Single();
                // The recorded request begins with the method, the path and the quoted
                // AcquireLicense SOAP action.
                Assert.StartsWith("POST /core/rightsmanager.asmx \"http://schemas.microsoft.com/DRM/2007/03/protocols/AcquireLicense\"", request);
                Assert.Contains("<CustomData>token-7</CustomData>", request);
                Assert.Equal(failed.Message, _player.ErrorText);
                // The licence status viewer is a template part: its history must reach Failed, and
                // the controls must unlock once the failure is handled.
                var viewer = (Control)_player.FindName("LAStatusViewerElement");
                Assert.True(Server.RunUntil(() => VisualStateManager.GetStateHistory(viewer).Contains("Failed") && !_player.AreControlsLocked));
            }
        }

        [Fact]
        public void ARefusedSilentAuthenticationFailsTheLicenceBeforeTheLicenceServerIsAsked()
        {
            // The auth server refuses with an error status and a Message element, and that message
            // text alone becomes the failure message.
            using (var cert = new Server(403, "<?xml version=\"1.0\"?><AuthServerResponse><ErrorStatus>1</ErrorStatus><Message>refused here</Message></AuthServerResponse>"))
            {
                // Silent authentication is enabled against the refusing server, and the licence
                // URL points at _media so any licence request would be recorded there.
                _player.SLPlayer_AuthenticationSettings = new AuthenticationSettings { Url = new Uri(cert.Url + "auth1/auth.php?appid=7"), IsSilentAuthEnabled = true };
                _player.SLPlayer_PlayerSettings.LicenseAcquisitionUrl = new Uri(_media.Url + "licence");
                _local.IsDRM = true;
                Exception silentFailed = null, failed = null;
                _player.SilentAuthenticationRequestFailed += (s, e) => silentFailed = e.Value;
                _player.LicenseAcquisitionFailed += (s, e) => failed = e.Value;

                _player.Playlist = new ObservableCollection<PlaylistItem> { _local };

                // Only the licence failure is awaited; silentFailed is read without waiting, so
                // silent authentication must already have failed by then.
                Assert.True(Server.RunUntil(() => failed != null));
                Assert.Equal("refused here", silentFailed.Message);
                // Same instance: the silent-auth exception is passed on as the licence failure
                // unchanged.
                Assert.Same(silentFailed, failed);
                Assert.StartsWith("GET /auth1/auth.php?appid=7", cert.Requests.Single());
                // _media recorded nothing, so the licence server was never asked once
                // authentication was refused.
                Assert.Empty(_media.Requests);
                Assert.Equal("refused here", _player.ErrorText);
            }
        }
    }
}
