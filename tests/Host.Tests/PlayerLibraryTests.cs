/*
 * Runs the whole program from a blank machine through scripted command lines (select, click, type,
 * wait, notify, drag, open, key, dclick) and checks the text it prints for each "tree" and
 * "states" line, plus what the fixture's portal has recorded. Every test here goes through a fresh
 * machine. Run first ends the portal session, then prepends the first-run steps, and most scripts
 * then sign in. Track and PlayAll build the XML that the embedded browser control is notified with
 * to start playback. Because all tests share one fixture through the "Program" collection, portal
 * state carries across tests, and checks on recorded plays and ads look only at the latest
 * entries.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Jobs 15-23: the player, protected tracks, the library tree, playlists and adding media, run
    /// from the start as a person runs them.
    /// </summary>
    [Collection("Program")]
    public class PlayerLibraryTests
    {
        /// <summary>
        /// Steps that get past the first-run language prompt. Run always prepends them. Tests that
        /// call the fixture directly add them by hand, except a second run on an already used
        /// machine.
        /// </summary>
        private static readonly string[] FirstRun = { "select lstLanguages English", "click btnOk", "wait 3" };
        /// <summary>
        /// Sign-in steps. The user name and password lines share the same account prefix, so a
        /// single string replace switches both to another account.
        /// </summary>
        private static readonly string[] SignIn = { "click SignInButton", "wait 1", "type txtSigninUsername anna@mail.example", "type txtSigninPassword anna2013", "click btnSignin", "wait 3" };
        /// <summary>
        /// Folder under the system temp path holding .wma files named by track id. This class only
        /// reads them through the "open" command and never creates them.
        /// </summary>
        private static readonly string Media = Path.Combine(Path.GetTempPath(), "lanbevik-portal-media");
        /// <summary>
        /// Shared by every test in the collection. xUnit runs the collection's tests one at a time,
        /// so runs never overlap.
        /// </summary>
        private readonly ProgramFixture _program;

        /// <summary>
        /// xUnit injects the collection fixture here. A new test class instance is made per test,
        /// but the fixture is the same one each time.
        /// </summary>
        public PlayerLibraryTests(ProgramFixture program)
        {
            _program = program;
        }

        /// <summary>
        /// Runs the program signed out: the portal's last session (bound to the machine) is ended first.
        /// </summary>
        private string Run(params string[] lines)
        {
            // Logging out first makes the run start signed out even if an earlier test left a
            // session. The signed-out test depends on this.
            _program.Portal("/logoutUserAction.do?action=logout");
            // Each call gets a new machine, so no library, playlist or setting survives from
            // another test. FirstRun goes before the caller's lines.
            return _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun.Concat(lines).ToArray());
        }

        /// <summary>
        /// Builds one Track element. The seconds value is appended after "00:00:0", so only 0 to 9
        /// give a two-digit field: 6 gives 00:00:06. The album is the title's first character, so
        /// an empty title throws. Titles go in unescaped, so they must not contain XML markup
        /// characters. The id appears in TrackId and in both URLs.
        /// </summary>
        private static string Track(int id, string title, int seconds, bool drm = false)
        {
            return "<Track><TrackId>" + id + "</TrackId><Title>" + title + "</Title><Artist>Ana Ray</Artist><Album>" + title[0] + "</Album><Duration>00:00:0" + seconds
                + "</Duration><IsDRM>" + (drm ? "true" : "false") + "</IsDRM><MediaSource>http://portal.example/streamTrack.do?trackId=" + id
                + "</MediaSource><DownloadUrl>http://portal.example/downloadTrack.do?trackId=" + id + "</DownloadUrl></Track>";
        }

        private static string PlayAll(params string[] tracks)
        {
            // Wraps the tracks, in argument order, in PlayAll/Tracks and sends them as a notify to
            // the browser control, as the page would when asking for playback.
            return "notify ctrlWebBrowser <PlayAll><Tracks>" + string.Join(string.Empty, tracks) + "</Tracks></PlayAll>";
        }

        [Fact]
        public void APlayedListFollowsTheGridsSortThenStopsAtItsEndAndReportsThePlays()
        {
            // Playback starts on Lantern Light. Clicking the Title header sorts the grid to
            // Harbour, Lantern, Morning. Next must then follow the sorted order to Morning Ferry,
            // not list order to Harbour Wall. Play pauses, Play resumes, and the 6-second wait
            // outlasts the 4-second last track.
            var output = Run(SignIn.Concat(new[]
            {
                "click AllAvailablemusicQuickLink", "wait 2",
                PlayAll(Track(101, "Lantern Light", 6), Track(102, "Harbour Wall", 6), Track(103, "Morning Ferry", 4)), "wait 1",
                "click ctrlTreeView/Streaming (3)", "wait 0.5", "tree txtTracksCount", "click ctrlDataGridPlaylist/Title",
                "click NextElement", "wait 0.5", "tree ctrlDataGridPlaylist",
                "click PlayElement", "wait 0.3", "tree PlayStateTextElement", "click PlayElement", "wait 6", "tree ctrlDataGridPlaylist"
            }).ToArray());

            // Opening Streaming (3) dumps the count first, so all three tracks reached the list.
            Assert.Contains("TextBlock #txtTracksCount Text=\"3\"", output);
            // Removing \r lets this multi-line match, with its four-space indents, pass on Windows
            // line endings too.
            Assert.Contains("DataGridRow Item=\"Harbour Wall\" State=Normal\n    DataGridRow Item=\"Lantern Light\" State=Normal\n    DataGridRow Item=\"Morning Ferry\" State=Playing", output.Replace("\r", string.Empty));
            Assert.Contains("Text=\"Paused\"", output);
            // Looks only at the last grid dump, taken after the final track ran out. No row may
            // still be playing there.
            Assert.DoesNotContain("State=Playing", output.Substring(output.LastIndexOf("> tree ctrlDataGridPlaylist")));
            // Spaces are stripped so the check holds however the portal formats its recorded JSON.
            Assert.Contains("\"trackId\":103", _program.Portal("/_recorded?kind=play").Replace(" ", string.Empty));
        }

        [Fact]
        public void ASignedOutUserIsSentToTheSignInPageInsteadOfPlaying()
        {
            // No SignIn lines, so the playback request meets a signed-out program.
            var output = Run("click AllAvailablemusicQuickLink", "wait 2", PlayAll(Track(104, "Quiet Bay", 5)), "wait 2", "tree CentralRegion", "tree PlayStateTextElement");

            // The trailing newline requires the element name to end there, not merely start with
            // GridSigninSignup.
            Assert.Contains("Grid #GridSigninSignup\n", output.Replace("\r", string.Empty));
            // The play state never leaves its waiting text because nothing was played.
            Assert.Contains("Text=\"Please Wait...\"", output);
        }

        [Fact]
        public void AProtectedTrackIsRefusedItsLicenceThenTheNextTrackPlaysWithAMessage()
        {
            // Two protected tracks come before an unprotected one. Both must be refused, and
            // playback must move on to Harbour Wall.
            var output = Run(SignIn.Concat(new[]
            {
                "click AllAvailablemusicQuickLink", "wait 2",
                PlayAll(Track(105, "Closed Door", 6, true), Track(112, "Glass Cities", 6, true), Track(102, "Harbour Wall", 6)), "wait 0.5",
                "tree spNotification", "tree ErrorTextElement", "click ctrlTreeView/Streaming (3)", "wait 0.5", "tree ctrlDataGridPlaylist"
            }).ToArray());

            // The notification names only the first refused track.
            Assert.Contains("Text=\"The track \"Closed Door\" could not be played.\"", output);
            Assert.Contains("DataGridRow Item=\"Closed Door\" State=Error", output);
            Assert.Contains("DataGridRow Item=\"Glass Cities\" State=Error", output);
            // A refusal must go through the program's own error handling, not its unhandled-error
            // path.
            Assert.DoesNotContain("Unhandled Error", output);
            Assert.Contains("DataGridRow Item=\"Harbour Wall\" State=Playing", output);
            // The portal must have recorded the refused licence request and the licence host it
            // named.
            Assert.Contains("cert.example", _program.Portal("/_recorded?kind=refused"));
        }

        [Fact]
        public void AProtectedTrackAloneInAListIsRefusedByTheCodesOwnHandlingAndTheListEndsStopped()
        {
            // With one protected track there is nothing to move on to, so the list must end
            // stopped while the refusal text stays shown.
            var output = Run(SignIn.Concat(new[]
            {
                "click AllAvailablemusicQuickLink", "wait 2", PlayAll(Track(112, "Glass Cities", 6, true)), "wait 1", "tree spNotification", "tree ErrorTextElement",
                "tree PlayStateTextElement"
            }).ToArray());

            Assert.DoesNotContain("Unhandled Error", output);
            Assert.Contains("Text=\"The track \"Glass Cities\" could not be played.\"", output);
            // Only the start of the text is matched, so the check does not depend on the rest of
            // the refusal reason.
            Assert.Contains("TextBlock #ErrorTextElement Text=\"Authentication refused", output);
            Assert.Contains("TextBlock #PlayStateTextElement Text=\"Stopped\"", output);
        }

        [Fact]
        public void NextPastTheLastRowEndsTheListStoppedWithNoRowPlayingAndPlayThenStartsAtTheSelectedRow()
        {
            // Both tracks last 9 seconds, so within the waits the first Next reaches Harbour Wall
            // and the second passes the last row. Selecting Lantern Light and pressing Play must
            // then start at that row.
            var output = Run(SignIn.Concat(new[]
            {
                "click AllAvailablemusicQuickLink", "wait 2", PlayAll(Track(101, "Lantern Light", 9), Track(102, "Harbour Wall", 9)), "wait 1",
                "click NextElement", "wait 1", "click NextElement", "wait 1", "tree PlayStateTextElement",
                "click ctrlTreeView/Streaming (2)", "wait 0.5", "tree ctrlDataGridPlaylist", "click ctrlDataGridPlaylist/Lantern Light", "click PlayElement", "wait 1", "tree ctrlDataGridPlaylist"
            }).ToArray());
            // Splits the output at the last grid dump. Every earlier dump, including the one right
            // after stopping, must show no playing row, and the last must show Lantern Light.
            int played = output.LastIndexOf("> tree ctrlDataGridPlaylist");

            Assert.Contains("TextBlock #PlayStateTextElement Text=\"Stopped\"", output);
            Assert.DoesNotContain("State=Playing", output.Substring(0, played));
            Assert.Contains("DataGridRow Item=\"Lantern Light\" State=Playing", output.Substring(played));
        }

        [Fact]
        public void ThePlayerHidesItsControlsAndItsErrorPanel()
        {
            // After pinning, the 6-second wait lets the controls hide. A refused track then shows
            // the error panel, which a click on its holder hides again.
            var output = Run(SignIn.Concat(new[]
            {
                "click PlayerControlsPinElement", "wait 6", "states BasePlayer",
                "click AllAvailablemusicQuickLink", "wait 2", PlayAll(Track(105, "Closed Door", 6, true)), "wait 1", "click ErrorHolderElement", "states BasePlayer"
            }).ToArray());

            Assert.Contains("PlayerControlsHidden", output);
            // "states" prints a line of visual-state names. The last such line must end with the
            // error panel shown then hidden, as its latest changes.
            Assert.EndsWith("ErrorVisible, ErrorHidden", output.Split('\n').Last(l => l.StartsWith("[States]")).Trim());
        }

        [Fact]
        public void FilesAddedToTheLibraryHaveTheirTagsReadAndFillTheMediaLibraryGridAndAreDeletedFromTheDriveWhenAsked()
        {
            // The machine path is needed later to check files, so this test does Run's logout and
            // FirstRun steps by hand instead of calling it.
            var machine = ProgramFixture.NewMachine();
            _program.Portal("/logoutUserAction.do?action=logout");
            // Four files are added through the Tools menu, a search for "zzz" and then "Light" is
            // run, and Harbour Wall is deleted. The first OK answers the removal, and the second
            // answers the question about deleting the files.
            var output = _program.Run(machine, "--oob", FirstRun.Concat(SignIn).Concat(new[]
            {
                "click Tools_PopupMenuTarget", "click ctrl_Tools_PopUpMenu/Add to Library", "wait 0.5",
                "open " + string.Join(" ", new[] { "101", "102", "103", "110" }.Select(n => Path.Combine(Media, n + ".wma"))),
                "click btnBrowse", "click ctrlBrowseMedia/OK", "wait 1",
                "click ctrlTreeView/Media Library (4)", "wait 1", "tree PlaylistGridHolder",
                "select searchOption Library", "type ctrlSearchBox zzz", "key ctrlSearchBox Enter", "wait 1", "type ctrlSearchBox Light", "key ctrlSearchBox Enter", "wait 1", "tree txtTracksCount",
                "click ctrlTreeView/Media Library (4)", "wait 1", "click ctrlDataGridPlaylist/Harbour Wall", "key ctrlDataGridPlaylist/Harbour Wall Delete", "wait 0.3",
                "click spButtons/OK", "wait 0.5", "tree txtMessage", "click spButtons/OK", "wait 1", "tree ctrlTreeView"
            }).ToArray());

            // Any command naming an element the program lacks prints this text, which would mean a
            // step never ran.
            Assert.DoesNotContain("no element named", output);
            Assert.Contains("TextBlock #txtTracksCount Text=\"4\"", output);
            Assert.Contains("TextBlock #txtAlbumsCount Text=\"3\"", output);
            Assert.Contains("DataGridRow Item=\"Signal Fires\"", output);
            // Only the last count dump counts, which is the one after searching "Light".
            Assert.Contains("TextBlock #txtTracksCount Text=\"2\"", output.Substring(output.LastIndexOf("> tree txtTracksCount")));
            Assert.Contains("Text=\"Do you also want to delete the files from your computer?\"", output);
            // The tree count drops from 4 to 3 once the row is removed.
            Assert.Contains("TreeItem Title=\"Media Library (3)\"", output);
            // Added files live under the machine's Music/Lanbevik folder, not in Media. Only the
            // deleted row's file may be gone, while 101 stays.
            Assert.False(File.Exists(Path.Combine(machine, "Music", "Lanbevik", "102.wma")));
            Assert.True(File.Exists(Path.Combine(machine, "Music", "Lanbevik", "101.wma")));
        }

        [Fact]
        public void APlaylistIsCreatedRenamedAndDeletedAndASecondOfTheSameNameIsRefused()
        {
            // Creates Road Trip, then tries the same name again and closes the refusal popup with
            // X. It renames the list to Night Drive, then deletes it after answering Yes.
            var output = Run(SignIn.Concat(new[]
            {
                "click ctrlTreeView/New Playlist", "wait 0.5", "type newName Road Trip", "click ButtonCreate", "wait 1", "tree ctrlPopupWindow", "tree ctrlTreeView",
                "click ctrlTreeView/New Playlist", "wait 0.5", "type newName Road Trip", "click ButtonCreate", "wait 1", "tree ctrlPopupWindow",
                "click ctrlPopupWindow/X", "click ctrlTreeView/Road Trip", "wait 0.5", "click Playlist_PopupMenuTarget", "click ctrl_Playlist_PopUpMenu/Rename", "wait 0.3", "type newName Night Drive", "click ButtonRename", "wait 1", "tree ctrlTreeView",
                "click Playlist_PopupMenuTarget", "click ctrl_Playlist_PopUpMenu/Delete", "wait 0.3", "tree txtMessage", "click spButtons/Yes", "wait 1", "tree ctrlTreeView"
            }).ToArray());

            // The span from the first popup dump to the first tree dump must not contain the
            // create popup, so a successful create closed it. IndexOf finds the first of each.
            Assert.DoesNotContain("PopupPlaylistCreate", output.Substring(output.IndexOf("> tree ctrlPopupWindow"), output.IndexOf("> tree ctrlTreeView") - output.IndexOf("> tree ctrlPopupWindow")));
            Assert.Contains("TreeItem Title=\"Playlists\"\n    TreeItem Title=\"Road Trip\"", output.Replace("\r", string.Empty));
            Assert.Contains("A playlist named \"Road Trip\" already exists.", output);
            Assert.Contains("TreeItem Title=\"Playlists\"\n    TreeItem Title=\"Night Drive\"", output.Replace("\r", string.Empty));
            Assert.Contains("Are you sure you want to delete the playlist \"Night Drive\"?", output);
            // In the last tree dump, Sharelists directly follows Playlists at the same indent, so
            // no playlist remains.
            Assert.Contains("TreeItem Title=\"Playlists\"\n  TreeItem Title=\"Sharelists\"", output.Substring(output.LastIndexOf("> tree ctrlTreeView")).Replace("\r", string.Empty));
        }

        [Fact]
        public void TheStreamingListIsSavedAsAShareListAndAsAPlaylistWhoseTracksCanBeDeletedThenCleared()
        {
            // Saves the Streaming list as a share list, then as a playlist. ButtonCreate is
            // clicked once before the name is typed and again after it. It then removes all
            // streaming tracks and deletes one row from Ferry Days.
            var output = Run(SignIn.Concat(new[]
            {
                "click AllAvailablemusicQuickLink", "wait 2", PlayAll(Track(101, "Lantern Light", 9), Track(102, "Harbour Wall", 9)), "wait 1",
                "click ctrlTreeView/Streaming (2)", "wait 0.5", "click btnSaveAsSharelist", "wait 0.3", "type newName Harbour Mix", "click ButtonCreate", "wait 2",
                "click btnSaveAsPlaylist", "wait 0.3", "click ButtonCreate", "wait 0.3", "type newName Ferry Days", "click ButtonCreate", "wait 2", "tree ctrlTreeView",
                "click btnStreamingRemoveAll", "wait 1", "tree PlayStateTextElement",
                "click ctrlTreeView/Ferry Days (2)", "wait 0.5", "click ctrlDataGridPlaylist/Harbour Wall", "key ctrlDataGridPlaylist/Harbour Wall Delete", "wait 0.3", "click spButtons/OK", "wait 1", "tree ctrlTreeView"
            }).ToArray());

            Assert.Contains("TreeItem Title=\"Sharelists\"\n    TreeItem Title=\"Harbour Mix\"", output.Replace("\r", string.Empty));
            Assert.Contains("TreeItem Title=\"Ferry Days (2)\"", output);
            // The trailing newline requires the Streaming title to carry no count once all its
            // tracks are removed.
            Assert.Contains("TreeItem Title=\"Streaming\"\n", output.Substring(output.LastIndexOf("> tree ctrlTreeView")).Replace("\r", string.Empty));
            Assert.Contains("Text=\"Stopped\"", output);
            // Ferry Days must keep its own copy of the tracks. Clearing Streaming leaves it at 2,
            // and only the row deletion brings it to 1.
            Assert.Contains("TreeItem Title=\"Ferry Days (1)\"", output.Substring(output.LastIndexOf("> tree ctrlTreeView")));
        }

        /// <summary>
        /// Shared setup: an empty Road Trip playlist and three tracks playing in Streaming. Tree
        /// titles include counts, so later drags name "Road Trip", then "Road Trip (1)", "(2)" as
        /// the list grows.
        /// </summary>
        private static readonly string[] RoadTripAndStreaming =
        {
            "click ctrlTreeView/New Playlist", "wait 0.5", "type newName Road Trip", "click ButtonCreate", "wait 1", "click AllAvailablemusicQuickLink", "wait 2",
            PlayAll(Track(101, "Lantern Light", 9), Track(102, "Harbour Wall", 9), Track(103, "Morning Ferry", 4)), "wait 1", "click ctrlTreeView/Streaming (3)", "wait 0.5"
        };

        [Fact]
        public void RowsDraggedOntoAPlaylistAreAddedOnceAndADropOnAnotherNodeIsRefused()
        {
            // The same row dropped twice must leave the count at 1. A drop on Radio must be
            // refused with a popup.
            var output = Run(SignIn.Concat(RoadTripAndStreaming).Concat(new[]
            {
                "drag ctrlDataGridPlaylist/Harbour Wall onto ctrlTreeView/Road Trip", "drag ctrlDataGridPlaylist/Harbour Wall onto ctrlTreeView/Road Trip (1)", "tree ctrlTreeView",
                "drag ctrlDataGridPlaylist/Lantern Light onto ctrlTreeView/Radio", "wait 0.5", "tree ctrlPopupWindow"
            }).ToArray());

            Assert.Contains("TreeItem Title=\"Playlists\"\n    TreeItem Title=\"Road Trip (1)\"", output.Replace("\r", string.Empty));
            Assert.Contains("The items could not be moved.", output);
        }

        [Fact]
        public void RowsDraggedWithinAPlaylistKeepTheirNewOrderWhenItIsShownAgain()
        {
            // Road Trip gets Harbour Wall then Morning Ferry. Inside its grid, Morning Ferry is
            // dropped on Harbour Wall, and switching away and back must keep that order.
            var output = Run(SignIn.Concat(RoadTripAndStreaming).Concat(new[]
            {
                "drag ctrlDataGridPlaylist/Harbour Wall onto ctrlTreeView/Road Trip", "drag ctrlDataGridPlaylist/Morning Ferry onto ctrlTreeView/Road Trip (1)",
                "click ctrlTreeView/Road Trip (2)", "wait 1", "drag ctrlDataGridPlaylist/Morning Ferry onto ctrlDataGridPlaylist/Harbour Wall",
                "click ctrlTreeView/Streaming (3)", "wait 1", "click ctrlTreeView/Road Trip (2)", "wait 1", "tree ctrlDataGridPlaylist"
            }).ToArray());

            var shown = output.Substring(output.LastIndexOf("> tree ctrlDataGridPlaylist"));
            // Requires Morning Ferry to be found and to come before Harbour Wall. A missing row
            // gives -1 and fails the range.
            Assert.InRange(shown.IndexOf("DataGridRow Item=\"Morning Ferry\""), 0, shown.IndexOf("DataGridRow Item=\"Harbour Wall\""));
        }

        [Fact]
        public void NextFromTheLastFilteredRowOfTheReorderedLibraryNotShownEndsTheListStopped()
        {
            // Plays from the library, reorders it by dragging, filters it to "Light", then shows
            // Streaming so the library grid is no longer on screen. Next must then end the list
            // stopped, without an error.
            var output = Run(SignIn.Concat(new[]
            {
                "click Tools_PopupMenuTarget", "click ctrl_Tools_PopUpMenu/Add to Library", "wait 0.5",
                "open " + string.Join(" ", new[] { "101", "102", "103", "110" }.Select(n => Path.Combine(Media, n + ".wma"))), "click btnBrowse", "click ctrlBrowseMedia/OK", "wait 1",
                "click ctrlTreeView/Media Library (4)", "wait 1", "dclick ctrlDataGridPlaylist/Morning Ferry", "wait 1", "drag ctrlDataGridPlaylist/Signal Fires onto ctrlDataGridPlaylist/Lantern Light",
                "select searchOption Library", "type ctrlSearchBox Light", "key ctrlSearchBox Enter", "wait 0.5", "click ctrlTreeView/Streaming", "wait 1", "click NextElement", "wait 1", "tree PlayStateTextElement"
            }).ToArray());

            Assert.DoesNotContain("Unhandled Error", output);
            Assert.Contains("TextBlock #PlayStateTextElement Text=\"Stopped\"", output);
        }

        [Fact]
        public void NextInAReorderedPlaylistNotShownPlaysTheRowAfterThePlayingOne()
        {
            // Road Trip holds Harbour, Morning, Lantern. Harbour Wall is played and Lantern Light
            // is dropped on it to reorder. With Streaming shown, Next must play Morning Ferry.
            var output = Run(SignIn.Concat(RoadTripAndStreaming).Concat(new[]
            {
                "drag ctrlDataGridPlaylist/Harbour Wall onto ctrlTreeView/Road Trip", "drag ctrlDataGridPlaylist/Morning Ferry onto ctrlTreeView/Road Trip (1)", "drag ctrlDataGridPlaylist/Lantern Light onto ctrlTreeView/Road Trip (2)",
                "click ctrlTreeView/Road Trip (3)", "wait 1", "dclick ctrlDataGridPlaylist/Harbour Wall", "wait 1", "drag ctrlDataGridPlaylist/Lantern Light onto ctrlDataGridPlaylist/Harbour Wall",
                "click ctrlTreeView/Streaming (3)", "wait 1", "click NextElement", "wait 1"
            }).ToArray());
            // The portal records an ad request per track played, with the title URL-encoded.
            var ads = _program.Portal("/_recorded?kind=ad");

            Assert.DoesNotContain("Unhandled Error", output);
            // Only the text after the last "track=" is checked, that is, the latest played track.
            Assert.Contains("track=Morning%20Ferry", ads.Substring(ads.LastIndexOf("track=")));
        }

        [Fact]
        public void ColumnsMovedInAPlaylistComeBackInTheirOrderAfterARestartWithItsTrackCount()
        {
            // One machine is reused for two runs so the saved column order has to survive a
            // restart.
            var machine = ProgramFixture.NewMachine();
            _program.Portal("/logoutUserAction.do?action=logout");
            _program.Run(machine, "--oob", FirstRun.Concat(SignIn).Concat(RoadTripAndStreaming).Concat(new[]
            {
                "drag ctrlDataGridPlaylist/Harbour Wall onto ctrlTreeView/Road Trip", "click ctrlTreeView/Road Trip (1)", "wait 1",
                "drag ctrlDataGridPlaylist/Genre onto ctrlDataGridPlaylist/Title"
            }).ToArray());
            // The session is ended again so the second run signs in from scratch.
            _program.Portal("/logoutUserAction.do?action=logout");
            // No FirstRun here, because this machine is already past the first-run prompt.
            var output = _program.Run(machine, "--oob", SignIn.Concat(new[] { "click ctrlTreeView/Road Trip (1)", "wait 1", "tree ctrlDataGridPlaylist" }).ToArray());

            // Genre, dragged onto Title, must now be the first column header.
            Assert.Contains("CustomDataGrid\n    DataGridColumnHeader Content=\"Genre\"\n    DataGridColumnHeader Content=\"Title\"", output.Replace("\r", string.Empty));
        }

        [Fact]
        public void TheServersPlaylistsAndShareListsFillTheTreeAndTheirTracksTheGrid()
        {
            // \r is removed once for the whole output, so every multi-line check below can use
            // plain \n.
            var output = Run(SignIn.Concat(new[]
            {
                "click ctrlTreeView/Playlists", "wait 2", "tree ctrlTreeView",
                "click ctrlTreeView/Quiet Evenings", "wait 1", "tree ctrlDataGridPlaylist", "click ctrlTreeView/Jazz for Rain", "wait 1", "tree ctrlDataGridPlaylist"
            }).ToArray()).Replace("\r", string.Empty);

            // Indents show nesting. Four spaces are a child of Playlists, and six are a child of
            // Subscribed Sharelists.
            Assert.Contains("    TreeItem Title=\"Top Played\"\n    TreeItem Title=\"Quiet Evenings\"", output);
            Assert.Contains("    TreeItem Title=\"Subscribed Sharelists\"\n      TreeItem Title=\"Jazz for Rain\"", output);
            Assert.Contains("DataGridRow Item=\"Wren Song\"", output);
            Assert.Contains("DataGridRow Item=\"Tide Tables\"", output);
        }

        [Fact]
        public void AServerListShownInTheGridLoadsItsNewTracksWhenAFinishedDownloadMarksItOld()
        {
            // Bob, whose downloads no other test makes, so the list starts without the track.
            var output = Run(SignIn.Select(l => l.Replace("anna", "bob")).Concat(new[]
            {
                "click ctrlTreeView/Playlists", "wait 2", "click ctrlTreeView/Recently Downloaded", "wait 1", "tree ctrlDataGridPlaylist",
                "notify ctrlWebBrowser <Download><PlaylistName>Media Library</PlaylistName>" + Track(113, "Late Walk", 7) + "</Download>", "wait 4", "tree ctrlDataGridPlaylist"
            }).ToArray());

            // Splits the output at the download notification. The track must be absent before it
            // and present after the 4-second wait.
            int download = output.IndexOf("> notify ctrlWebBrowser <Download>");
            Assert.DoesNotContain("DataGridRow Item=\"Late Walk\"", output.Substring(0, download));
            Assert.Contains("DataGridRow Item=\"Late Walk\"", output.Substring(download));
        }

        [Fact]
        public void ListsOpenedFromAPageShowTheirGrid()
        {
            // Each list is opened after the program has moved to a page, and each time its grid
            // must come back.
            var output = Run(SignIn.Concat(new[]
            {
                "click ctrlTreeView/Playlists", "wait 2", "click AllAvailablemusicQuickLink", "wait 2", "click ctrlTreeView/Quiet Evenings", "wait 1", "tree PlaylistGridHolder",
                "click AllAvailablemusicQuickLink", "wait 2", "click ctrlTreeView/Jazz for Rain", "wait 1", "tree PlaylistGridHolder"
            }).ToArray());

            // Counts lines that are exactly the holder grid, one per dump, so both opens must have
            // shown it.
            Assert.Equal(2, output.Split('\n').Count(l => l.TrimEnd() == "Grid #PlaylistGridHolder"));
        }

        [Fact]
        public void TheServersPlaylistsJoinALocalPlaylistWhichStays()
        {
            // A local playlist made before the server's playlists load must stay, listed after
            // them and before Sharelists.
            var output = Run(SignIn.Concat(new[]
            {
                "click ctrlTreeView/New Playlist", "wait 0.5", "type newName Night Drive", "click ButtonCreate", "wait 1",
                "click ctrlTreeView/Playlists", "wait 2", "tree ctrlTreeView"
            }).ToArray()).Replace("\r", string.Empty);

            Assert.Contains("    TreeItem Title=\"Quiet Evenings\"\n    TreeItem Title=\"Night Drive\"\n  TreeItem Title=\"Sharelists\"", output);
        }

        [Fact]
        public void PlayingAShareListOrAServerPlaylistMarksTheRowAndWhereItPlaysFrom()
        {
            // Plays a row from a share list, then one from a server playlist. The SongRedirect
            // dump shows an icon for where playback comes from.
            var output = Run(SignIn.Concat(new[]
            {
                "click ctrlTreeView/Playlists", "wait 2", "click ctrlTreeView/Jazz for Rain", "wait 1", "dclick ctrlDataGridPlaylist/Tide Tables", "wait 1", "tree ctrlDataGridPlaylist", "tree SongRedirect",
                "click ctrlTreeView/Quiet Evenings", "wait 1", "dclick ctrlDataGridPlaylist/Wren Song", "wait 1", "tree ctrlDataGridPlaylist", "tree SongRedirect"
            }).ToArray());

            Assert.Contains("DataGridRow Item=\"Tide Tables\" State=Playing", output);
            // The share-list icon marks the first play, and the playlist icon below marks the
            // second.
            Assert.Contains("Icons/SharelistList.png", output);
            Assert.Contains("DataGridRow Item=\"Wren Song\" State=Playing", output);
            Assert.Contains("Icons/PlaylistList.png", output);
        }
    }
}
