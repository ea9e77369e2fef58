/*
 * Drives the program through line scripts for downloads, the notification bar, sharing, guides and
 * settings, bug reports, radios and bookmarks, the trial check, ads, the log console, and the
 * network going down. Each test starts from a new machine folder or reuses one across runs, so it
 * can check what stays saved after a restart. Tests with a running download first slow the portal
 * to 2000 bytes per second, so the download is still going when the next step acts. They set the
 * rate back to 0 in finally, so a failed assert does not leave later tests slowed. Results are
 * read from the control dumps, from files under the machine folder and from the requests the
 * portal records.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Jobs 24-35: downloads, radio and the trial gate, ads, notifications, popups, sharing, the log
    /// console, from App as the host creates it.
    /// </summary>
    [Collection("Program")]
    public class ExtrasTests
    {
        /// <summary>
        /// Each constant holds several script lines separated by newlines and is passed as one
        /// argument next to single-line ones.
        /// </summary>
        private const string FirstRun = "select lstLanguages English\nclick btnOk\nwait 3";
        private const string SignIn = "click SignInButton\ntype txtSigninUsername anna@mail.example\ntype txtSigninPassword anna2013\nclick btnSignin\nwait 3";
        /// <summary>
        /// Other tracks are built by replacing "104" and "Four": for 106 that changes the id, both
        /// addresses and the title "Track Six" in one step.
        /// </summary>
        private const string Track104 = "<Track><TrackId>104</TrackId><Title>Track Four</Title><Artist>Ana Ray</Artist><Album>Harbour</Album><Genre>Folk</Genre><Duration>00:03:00</Duration>" +
            "<MediaSource>http://portal.example/streamTrack.do?trackId=104</MediaSource><DownloadUrl>http://portal.example/downloadTrack.do?trackId=104</DownloadUrl></Track>";
        private readonly ProgramFixture _program;

        public ExtrasTests(ProgramFixture program)
        {
            _program = program;
        }

        [Fact]
        public void ADownloadFromThePageIsPausedAtSignOutAndResumedFromItsBytesAfterARestart()
        {
            var machine = ProgramFixture.NewMachine();
            // The download must still be unfinished at sign-out, two seconds later.
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>" + Track104 + "</Download>", "wait 2", "select UserDropDown Sign Out", "wait 1");
                // The partial file keeps the .qdownload suffix until it completes; its length is
                // the point the download resumes from.
                long partial = new FileInfo(Directory.GetFiles(machine, "Track Four.wma.qdownload", SearchOption.AllDirectories).Single()).Length;
                Assert.True(partial > 0);

                // The second run signs in on the same machine without a download command and waits
                // for the resume to finish.
                _program.Run(machine, "--oob", "wait 3", SignIn, "wait 5");

                var file = Directory.GetFiles(machine, "Track Four.wma", SearchOption.AllDirectories).Single();
                // The finished file must equal the source media byte for byte, so the resumed part
                // was joined onto the saved part correctly.
                Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "lanbevik-portal-media", "104.wma")), File.ReadAllBytes(file));
                // Resuming asks for a range from the saved length onward: with 4000 bytes saved,
                // the request holds "bytes=4000-".
                Assert.Contains("bytes=" + partial + "-", _program.Portal("/_recorded?kind=download"));
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void APlaylistFromThePageIsDownloadedIntoItsPlaylistAndATrackAlreadyThereIsReplacedOnlyAfterOk()
        {
            var machine = ProgramFixture.NewMachine();
            string track106 = Track104.Replace("104", "106").Replace("Four", "Six");
            // Track Four is downloaded on its own first, so the playlist that follows finds it
            // already there and has to ask.
            var output = _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>" + Track104 + "</Download>", "wait 3",
                "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>Road Trip</PlaylistName><Tracks>" + Track104 + track106 + "</Tracks></DownloadPlaylist>", "wait 0.5",
                "tree spNotification", "tree ctrlTreeView", "click btnOkMessage", "wait 3", "tree ctrlTreeView");

            Assert.Contains("TextBlock #MessageText Text=\"The file \"Track Four.wma\" already exists. Do you want to replace it?\"", output);
            // Before Ok, only the new track is in the playlist (1); after Ok the replaced one
            // joins it (2).
            Assert.Contains("TreeItem Title=\"Road Trip (1)\"", output);
            Assert.Contains("TreeItem Title=\"Road Trip (2)\"", output);
            Assert.Single(Directory.GetFiles(machine, "Track Six.wma", SearchOption.AllDirectories));
        }

        [Fact]
        public void AStreamedTrackIsDownloadedSilentlyAndTurnsManualWhenTheUserDownloadsIt()
        {
            var machine = ProgramFixture.NewMachine();
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Playing starts a silent download; the user download of the same track arrives
                // one second later.
                _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 1", "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>" + Track104 + "</Download>", "wait 0.5");

                // The track has moved from the silent downloads file into the user downloads file.
                Assert.DoesNotContain("<TrackId>104</TrackId>", File.ReadAllText(Directory.GetFiles(machine, "Persisted Silent Downloads.dlm", SearchOption.AllDirectories).Single()));
                Assert.Contains("<TrackId>104</TrackId>", File.ReadAllText(Directory.GetFiles(machine, "Persisted Downloads.dlm", SearchOption.AllDirectories).Single()));
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void AStreamedTracksDownloadRetriedFromTheDownloadsIsFetchedAgain()
        {
            var machine = ProgramFixture.NewMachine();
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Streaming puts the silent download into the downloads list, where its Retry
                // fetches it again.
                _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 1", "click FilesListBox/Track Four/Retry", "wait 8");

                Assert.Single(Directory.GetFiles(machine, "Track Four.wma", SearchOption.AllDirectories));
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void AStreamedTrackPausedForADownloadFinishesWhenTheUserDownloadsItAndTwoDownloadsStillRunAtOnce()
        {
            var machine = ProgramFixture.NewMachine();
            string download = "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>";
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Track Four streams first, Six is downloaded, then Four is downloaded by the
                // user; after those, three downloads are requested at once.
                var output = _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 1.5",
                    download + Track104.Replace("104", "106").Replace("Four", "Six") + "</Download>", "wait 1", download + Track104 + "</Download>", "wait 8",
                    download + Track104.Replace("104", "107").Replace("Four", "Seven") + "</Download>", download + Track104.Replace("104", "108").Replace("Four", "Eight") + "</Download>",
                    download + Track104.Replace("104", "109").Replace("Four", "Nine") + "</Download>", "wait 1", "tree FilesListBox");

                Assert.Single(Directory.GetFiles(machine, "Track Four.wma", SearchOption.AllDirectories));
                // Exactly two of the three new downloads show as downloading, so no more than two
                // run at a time.
                Assert.Equal(2, output.Split("TextBlock Text=\"Downloading\"").Length - 1);
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void TheNotificationBarShowsQueuedMessagesInTurnWithCancelDroppingAndOkDownloading()
        {
            string tracks = Track104 + Track104.Replace("104", "106").Replace("Four", "Six");
            // Both playlists hold the same two tracks, so the second one queues two replace
            // questions after the first finishes.
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn,
                "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>Mix</PlaylistName><Tracks>" + tracks + "</Tracks></DownloadPlaylist>", "wait 3",
                "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>Road Trip</PlaylistName><Tracks>" + tracks + "</Tracks></DownloadPlaylist>", "wait 0.3",
                "click btnCancelMessage", "wait 0.3", "tree MessageText", "click btnOkMessage", "wait 3", "tree spNotification", "tree ctrlTreeView");

            Assert.Contains("TextBlock #MessageText Text=\"The file \"Track Six.wma\" already exists. Do you want to replace it?\"", output);
            // With both questions answered, the bar collapses, and the playlist holds only the
            // track that Ok allowed.
            Assert.Contains("StackPanel #spNotification [Collapsed]", output);
            Assert.Contains("TreeItem Title=\"Road Trip (1)\"", output);
        }

        [Fact]
        public void SharingTheCurrentTrackPointsTheSocialLinksAtIt()
        {
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 2",
                "click ButtonFacebook", "click ButtonTwitter", "click ButtonAmazon");

            // Artist and title are joined with a space and escaped, so the spaces become %20 in
            // each link.
            Assert.Contains("&name=Ana%20Ray%20Track%20Four&link=www.example", output);
            Assert.Contains("[Navigate] http://twitter.com/share?text=", output);
            Assert.Contains("[Navigate] http://www.amazon.com/gp/search?ie=UTF8&keywords=Ana%20Ray%20Track%20Four", output);
        }

        [Fact]
        public void TheUserGuidesDontShowAgainAndTheOptionsAreKeptAcrossARestart()
        {
            var machine = ProgramFixture.NewMachine();
            // The user guide opens on a fresh start; ticking its box and closing it stops it
            // showing again, and a settings box is toggled and saved with Ok.
            var first = _program.Run(machine, "--oob", FirstRun, "tree PopupWindowTitleTextBlock", "click chkBoxShowSetting", "click btnClose",
                "click Help_PopupMenuTarget", "click About Lanbevik", "tree ctrlPopupWindow", "click PopupWindowCloseButton",
                "click Tools_PopupMenuTarget", "click Settings", "click chkAllowDownloadSong", "click btnOk");
            // The same machine is run again, so the dumps below read what the first run saved.
            var second = _program.Run(machine, "--oob", "wait 3", "tree PopupWindowTitleTextBlock", "click Tools_PopupMenuTarget", "click Settings", "tree chkAllowDownloadSong");

            Assert.Contains("TextBlock #PopupWindowTitleTextBlock Text=\"User Guide\"", first);
            Assert.Contains("TextBlock #txtVersion Text=\"VS.2013.08.07.002\"", first);
            // An empty title means the guide did not open on the second start.
            Assert.Contains("TextBlock #PopupWindowTitleTextBlock Text=\"\"", second);
            Assert.Contains("CheckBox #chkAllowDownloadSong Content=\"Download the tracks I stream to my library\" IsChecked=\"False\"", second);
        }

        [Fact]
        public void TheErrorsReportABugSendsTheEditedMessageFromTheReportBugViewAndTheQuickLinksReportIsThankedWhenSubmitted()
        {
            // Making the same playlist twice raises an error, which opens the error view that
            // holds the report button.
            const string create = "click ctrlTreeView/New Playlist\nwait 0.5\ntype newName Road Trip\nclick ButtonCreate\nwait 1";
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, create, create, "click ReportBug", "tree PopupWindowTitleTextBlock",
                "type error Road Trip made twice", "click ReportBug", "wait 2", "click PopupWindowCloseButton", "click ReportBugQuickLink", "wait 2", "tree ctrlPopupWebBrowser",
                "notify ctrlPopupWebBrowser <DataFormSubmitted/>", "wait 1", "tree MessageText");

            Assert.Contains("TextBlock #PopupWindowTitleTextBlock Text=\"Report Bug\"", output);
            // The typed text is sent first, with platform details added after it.
            Assert.Contains("\"description\":\"Road Trip made twice Platform - ", _program.Portal("/_recorded?kind=bug"));
            // The quick-link report page opens in the popup browser with an empty description.
            Assert.Contains("WebBrowser #ctrlPopupWebBrowser Source=\"http://www.music-store.example/reportIssue.do?ver=VS.2013.08.07.002&action=reportBugNew&description=\"", output);
            // A submitted form from that page is answered with the thank-you message.
            Assert.Contains("TextBlock #MessageText Text=\"Thank you. The bug was reported successfully.\"", output);
        }

        [Fact]
        public void ARadioFromAPageTrackGetsItsStationTracksAndJoinsTheRecentlyPlayedRadios()
        {
            // A radio request with an artist and a track id fills the radio node, the artist image
            // and biography, and the suggested list.
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn,
                "notify ctrlWebBrowser <Radio><Title>Kestrel Drive</Title><TrackId>104</TrackId></Radio>", "wait 3", "tree Radio", "tree imgArtistImage", "tree txtArtistBiography", "tree ctrlRadioSuggested/lstRecentRadios", "click Radio", "tree ctrlRadioRecentlyVisitedImageListBox",
                "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 1", "click ctrlTreeView/Streaming (1)", "wait 0.5", "click ctrlDataGridPlaylist/Track Four/btnCreateRadio", "wait 3", "tree Radio");

            // The count in brackets is the number of station tracks returned.
            Assert.Contains("TreeItem Title=\"Kestrel Drive (5)\"", output);
            Assert.Contains("Image #imgArtistImage Source=\"http://cdn.musicplayer.example/images/artists/12.png\"", output);
            Assert.Contains("TextBlock #txtArtistBiography Text=\"Road songs written in a borrowed van between two hundred small stages.\"", output);
            Assert.Contains("ListBox #lstRecentRadios Items=[The Amber Lanterns, Mira Solé, Harrow and Wren, Northbound Echo]", output);
            Assert.Contains("ListBox #lstRadioImages Items=[Kestrel Drive]", output);
            // LastIndexOf takes the final dump, made after a radio was created from the played
            // track's row, so it must show that track's artist.
            Assert.Contains("TreeItem Title=\"Ana Ray", output.Substring(output.LastIndexOf("> tree Radio")));
        }

        [Fact]
        public void ARadioChosenInTheRecentlyPlayedOrSuggestedListsIsLoaded()
        {
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn,
                "notify ctrlWebBrowser <Radio><Title>Kestrel Drive</Title><TrackId>104</TrackId></Radio>", "wait 3",
                "notify ctrlWebBrowser <Radio><Title>The Amber Lanterns</Title><TrackId>101</TrackId></Radio>", "wait 3", "click Radio", "tree ctrlRadioRecentlyVisitedImageListBox",
                "key RootLayout E ctrl shift", "select lstRadioImages Kestrel Drive", "wait 3", "key RootLayout L ctrl shift", "tree ctrlLog",
                "select ctrlRadioSuggested/lstRecentRadios Mira Solé", "wait 3", "tree Radio");

            Assert.Contains("ListBox #lstRadioImages Items=[The Amber Lanterns, Kestrel Drive]", output);
            // Taking the output from the select onward ties the logged artist name to that choice,
            // not to the earlier requests.
            Assert.Contains("[Received Radio Artist Name] >> Kestrel Drive", output.Substring(output.IndexOf("> select lstRadioImages")));
            Assert.Contains("TreeItem Title=\"Mira Solé (", output);
        }

        [Fact]
        public void ABookmarkedRadioIsAFavoriteKeptInTheLibraryFolderUntilItIsDeleted()
        {
            var machine = ProgramFixture.NewMachine();
            // Bookmarking is done from the radio's node, and the bookmark list is dumped in the
            // same run.
            var output = _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Radio><Title>Kestrel Drive</Title><TrackId>104</TrackId></Radio>", "wait 3",
                "click Kestrel Drive (5)", "click imgAddBookmarkHeader", "wait 1", "click Radio", "tree ctrlRadioBookmarkImageListBox");
            // The bookmark is written to a file in the library folder, so it persists.
            string bookmarks = File.ReadAllText(Directory.GetFiles(machine, "BookmarkRadios.xml", SearchOption.AllDirectories).Single());
            // A second run on the same machine deletes the bookmark and finds the list empty.
            var deleted = _program.Run(machine, "--oob", "wait 3", "click Kestrel Drive (5)", "click imgDeleteBookmarkHeader", "wait 1", "click Radio", "tree ctrlRadioBookmarkImageListBox");

            Assert.Contains("ListBox #lstRadioImages Items=[Kestrel Drive]", output);
            Assert.Contains("Kestrel Drive", bookmarks);
            Assert.Contains("TextBlock #txtNoData Text=\"You have no favorite radios yet.\"\n", deleted.Replace("\r", ""));
        }

        [Fact]
        public void RemoveAllInTheDownloadsStopsTheDownloadAndDeletesItsFile()
        {
            var machine = ProgramFixture.NewMachine();
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Counting before the run removes requests from earlier tests: a Split length is
                // one more than the number of matches.
                int before = _program.Portal("/_recorded?kind=download").Split("\"trackId\":104").Length;
                // Six is cancelled and then deleted, Four is retried, and Remove All then clears
                // the list while Four is still downloading.
                var output = _program.Run(machine, "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>" + Track104 + "</Download>",
                    "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>" + Track104.Replace("104", "106").Replace("Four", "Six") + "</Download>", "wait 1",
                    "click FilesListBox/Track Six/Cancel", "wait 0.3", "click FilesListBox/Track Six/Delete", "click FilesListBox/Track Four/Retry", "wait 1", "tree FilesListBox", "click btnDownloadRemoveAll", "wait 1", "tree FilesListBox");

                Assert.Contains("ListBox #FilesListBox Items=[Track Four]\n  ListBoxItem\n    FileListItemControl", output.Replace("\r", ""));
                Assert.Equal(4, _program.Portal("/_recorded?kind=download").Split("\"trackId\":104").Length - before);
                // The wildcard also matches the partial .qdownload file, so nothing of Six is
                // left.
                Assert.Empty(Directory.GetFiles(machine, "Track Six.wma*", SearchOption.AllDirectories));
                // The last dump is an empty list followed only by quit, and the next line shows
                // Four's files were deleted too.
                Assert.EndsWith("ListBox #FilesListBox\n> quit\n", output.Replace("\r", ""));
                Assert.Empty(Directory.GetFiles(machine, "Track Four.wma*", SearchOption.AllDirectories));
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void ACanceledDownloadIsNotFetchedAgainAfterARestartAndOneRetriedInTheSameSessionJoinsTheMediaLibrary()
        {
            var machine = ProgramFixture.NewMachine();
            string download = "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>";
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Both downloads are cancelled, then only Six is retried and given time to finish.
                _program.Run(machine, "--oob", FirstRun, SignIn, download + Track104 + "</Download>", download + Track104.Replace("104", "106").Replace("Four", "Six") + "</Download>", "wait 1",
                    "click FilesListBox/Track Four/Cancel", "click FilesListBox/Track Six/Cancel", "wait 0.3", "click FilesListBox/Track Six/Retry", "wait 8");
                // The restart on the same machine signs in and waits, which would be enough for
                // Four to download if it were fetched again.
                _program.Run(machine, "--oob", "wait 3", SignIn, "wait 6");

                Assert.Empty(Directory.GetFiles(machine, "Track Four.wma", SearchOption.AllDirectories));
                Assert.Single(Directory.GetFiles(machine, "Track Six.wma", SearchOption.AllDirectories));
                // Media Library's saved list holds the retried track and not the cancelled one.
                string library = File.ReadAllText(Directory.GetFiles(machine, "Media Library.qpl", SearchOption.AllDirectories).Single());
                Assert.DoesNotContain("trackId=104", library);
                Assert.Contains("trackId=106", library);
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void APlaylistDownloadWhileTwoOfItsTracksAreDownloadingSaysSomeAreAlreadyDownloading()
        {
            string mix = "notify ctrlWebBrowser <Download><PlaylistName>Mix</PlaylistName>";
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Two single downloads into Mix are still running when a download of the Mix
                // playlist arrives.
                var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, mix + Track104 + "</Download>", mix + Track104.Replace("104", "106").Replace("Four", "Six") + "</Download>", "wait 1",
                    "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>Mix</PlaylistName><Tracks>" + Track104.Replace("104", "107").Replace("Four", "Seven") + "</Tracks></DownloadPlaylist>", "wait 0.5", "tree error");

                Assert.Contains("TextBox #error Text=\"Some of the items are already being downloaded.\"", output);
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void APlaylistWhoseListCouldNotBeCreatedAskedForAgainSaysSoAgainAndItsTracksAreNotDownloadedWithTheNextPlaylist()
        {
            // A name with a slash is not a file name, so the first request's playlist is not created and its two tracks are dropped.
            var machine = ProgramFixture.NewMachine();
            // The same request is sent twice, so the second must produce the same error without
            // the first leaving anything half made.
            string slash = "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>AC/DC</PlaylistName><Tracks>" + Track104 + Track104.Replace("104", "106").Replace("Four", "Six") + "</Tracks></DownloadPlaylist>";
            var output = _program.Run(machine, "--oob", FirstRun, SignIn, slash, "wait 0.5", slash, "wait 0.5", "tree error",
                "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>Mix</PlaylistName><Tracks>" + Track104.Replace("104", "107").Replace("Four", "Seven") + "</Tracks></DownloadPlaylist>", "wait 3");

            Assert.DoesNotContain("Unhandled Error", output);
            // LastIndexOf reads the dump after the second request.
            Assert.Contains("TextBox #error Text=\"The playlist could not be created.\"", output.Substring(output.LastIndexOf("> tree error")));
            // Only the later playlist's track is downloaded; the tracks dropped earlier are not
            // carried into it.
            Assert.Single(Directory.GetFiles(machine, "Track Seven.wma", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(machine, "Track Four.wma", SearchOption.AllDirectories));
        }

        [Fact]
        public void ASignedOutPlayAsksTheTrialServerAndItsRefusalShowsTheSignInPageWhateverAPageSaysOfTheTrial()
        {
            // The portal is logged out first, so the program starts signed out.
            _program.Portal("/logoutUserAction.do?action=logout");
            // The page reports an active trial, but the Play still asks the trial server, whose
            // refusal decides what is shown.
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun,
                "notify ctrlWebBrowser <TrialPeriodResponse><Status>Tiral_Active</Status><ReminingDays>5</ReminingDays></TrialPeriodResponse>",
                "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 2", "tree GridSigninSignup");

            Assert.Contains("TextBlock #txtLoginHeader1 Text=\"Welcome to Lanbevik! Your trial has ended. Sign in or sign up to continue.\"", output);
        }

        [Fact]
        public void TheAdRegionsLoadTheAdPageWithThePlayingTracksTokens()
        {
            _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 3");

            // The recorded ad request carries the playing track's album, artist, genre and title,
            // escaped, in that order.
            Assert.Contains("album=Harbour&artist=Ana%20Ray&genre=Folk&track=Track%20Four", _program.Portal("/_recorded?kind=ad"));
        }

        [Fact]
        public void CtrlShiftLShowsTheLogConsoleWithTheLinesLoggedWhileCtrlShiftEHadTurnedLoggingOn()
        {
            // Ctrl+Shift+E turns logging on and Ctrl+Shift+D turns it off, so only the first
            // switch falls inside the logged span; Ctrl+Shift+L then shows the console.
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun,
                "key RootLayout E ctrl shift", "click Downloads", "key RootLayout D ctrl shift", "click Media Library", "key RootLayout L ctrl shift", "tree LogHolder");

            Assert.Contains("Grid #LogHolder\n", output.Replace("\r", ""));
            // Exactly one switch line means the one made after logging was turned off was not
            // recorded.
            Assert.Equal(1, output.Split("[SwitchTo] >> Filter Cleared").Length - 1);
        }

        [Fact]
        public void WhileTheNetworkIsOffTheDownloadFailsAndWhenItComesBackTheDownloaderIsAskedToStartTheQueuedDownloads()
        {
            _program.Portal("/_throttle?bytesPerSecond=2000");
            try
            {
                // Logging is on only while the network comes back, so the count below checks the
                // downloader is asked to start the queued downloads once on reconnect and not
                // again on Retry.
                var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, "notify ctrlWebBrowser <Download><PlaylistName></PlaylistName>" + Track104 + "</Download>", "wait 0.5",
                    "network off", "wait 1", "tree FilesListBox", "key RootLayout E ctrl shift", "network on", "wait 0.3", "key RootLayout D ctrl shift",
                    "click FilesListBox/Track Four/Retry", "wait 6", "key RootLayout L ctrl shift", "tree ctrlLog", "tree FilesListBox");

                // Reading from the first list dump checks that the download shows Error while the
                // network is off.
                Assert.Contains("TextBlock Text=\"Error\"", output.Substring(output.IndexOf("> tree FilesListBox")));
                Assert.Equal(1, output.Split("Enumerating through items to see which ones to download...").Length - 1);
                // After the retry, no item remains in the list at the end of the run.
                Assert.EndsWith("ListBox #FilesListBox\n> quit\n", output.Replace("\r", ""));
            }
            finally
            {
                _program.Portal("/_throttle?bytesPerSecond=0");
            }
        }

        [Fact]
        public void ARadioCommandWhoseRequestFailedWhileTheNetworkWasOffDoesNotHoldUpThePageCommandsAfterIt()
        {
            // The radio request fails while the network is off; a Play sent after the network is
            // back must still be handled.
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, "network off",
                "notify ctrlWebBrowser <Radio><Title>Kestrel Drive</Title><TrackId>104</TrackId></Radio>", "wait 2", "network on", "wait 0.5",
                "notify ctrlWebBrowser <Play>" + Track104 + "</Play>", "wait 2", "tree ctrlTreeView");

            // The played track reaching Streaming shows that the failed radio command did not
            // block the commands after it.
            Assert.Contains("TreeItem Title=\"Streaming (1)\"", output);
        }
    }
}
