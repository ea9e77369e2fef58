/*
 * Drives the whole program through line scripts, covering sign-in, sign-up, the password reset,
 * the embedded portal browser, page commands, dragging and both search boxes. Run starts the
 * program on a new machine folder with the first-run steps prepended, and it returns the echoed
 * script with the control dumps that the asserts search. Each "tree X" line dumps a control as
 * lines such as TextBlock #Name Text="…". The constructor logs the portal out before each test, so
 * no session is carried from one test into the next. Requests that the program sends are read back
 * from the portal's recorded log through _program.Portal.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Jobs 7-14: accounts, the portal in the embedded browser, the page's commands and search, run
    /// from the start as a person runs them, against the portal stand-in.
    /// </summary>
    [Collection("Program")]
    public class AccountsPortalTests
    {
        /// <summary>
        /// Picks the language and confirms the first-run dialog; later runs on a machine that has
        /// already run start with just "wait 3" and skip these steps.
        /// </summary>
        private static readonly string[] FirstRun = { "select lstLanguages English", "click btnOk", "wait 3" };
        /// <summary>
        /// Later tests slice this: Skip(2) leaves the password, the button and the wait for a panel
        /// that is already open, and Take(3) stops before btnSignin so the remember box can be
        /// ticked first.
        /// </summary>
        private static readonly string[] SignIn = { "click SignInButton", "type txtSigninUsername anna@mail.example", "type txtSigninPassword anna2013", "click btnSignin", "wait 2" };
        /// <summary>
        /// Signing out goes through the user menu, followed by a wait for the portal to answer.
        /// </summary>
        private static readonly string[] SignOut = { "select UserDropDown Sign Out", "wait 2" };
        /// <summary>
        /// The start of the browser's dump line; asserts append the page path and the closing
        /// quote, so an exact page is matched.
        /// </summary>
        private const string Browser = "WebBrowser #ctrlWebBrowser Source=\"http://portal.example/";
        private readonly ProgramFixture _program;

        public AccountsPortalTests(ProgramFixture program)
        {
            _program = program;
            // No session left from another run: the session check at start finds none.
            _program.Portal("/logoutUserAction.do?action=logout");
        }

        private string Run(params string[] lines)
        {
            // Removing "\r" lets the asserts match "\n" line breaks whatever the platform writes.
            return _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun.Concat(lines).ToArray()).Replace("\r", string.Empty);
        }

        private static string Track(int id, string title)
        {
            // TrackId and CallBackId both equal id, and the stream and download addresses carry it
            // too, so ids asserted later (setTrackIds, "trackId":108) trace back to the calls.
            return "<Track><TrackId>" + id + "</TrackId><CallBackId>" + id + "</CallBackId><Title>" + title + "</Title><Artist>The Amber Lanterns</Artist><Album>Night Harbour</Album><Duration>00:03:00</Duration><IsDRM>false</IsDRM>"
                + "<MediaSource>http://portal.example/streamTrack.do?trackId=" + id + "</MediaSource><DownloadUrl>http://portal.example/downloadTrack.do?trackId=" + id + "</DownloadUrl></Track>";
        }

        [Fact]
        public void SignInRefusesEmptyFieldsShowsTheServersErrorThenTheAccountAndSignOutReturnsToSignedOut()
        {
            // The order matters: empty fields first, then a wrong password, then the right one,
            // then sign-out and reopening the panel, each followed by its own dump.
            var output = Run(new[] { "click SignInButton", "click btnSignin", "tree textBlockSigninErrorSummary",
                "type txtSigninUsername anna@mail.example", "type txtSigninPassword wrong", "click btnSignin", "wait 2", "tree textBlockSigninErrorSummary" }
                .Concat(SignIn.Skip(2)).Concat(new[] { "tree Appheader" }).Concat(SignOut).Concat(new[] { "click SignInButton", "tree Appheader", "tree ctrlSigninBusyIndicator" }).ToArray());

            // With both fields empty, both messages appear in one text, joined by a newline.
            Assert.Contains("Text=\"Please enter your user name.\nPlease enter your password.\"", output);
            Assert.Contains("Text=\"The password entered for anna@mail.example is not correct.\"", output);
            Assert.Contains("TextBlock #UserName Text=\"Anna Berg\"", output);
            Assert.Contains("Image #Flag Source=\"http://cdn.musicplayer.example/images/flags/gb.png\"", output);
            Assert.Contains("ComboBox #UserDropDown Items=[My Lanbevik, Sign Out]", output);
            // The user name and password go over https.
            Assert.Contains("\"url\":\"https://accounts.example/SignInUserAction.do?", _program.Portal("/_recorded?kind=signin"));
            // There are two "> tree Appheader" dumps, one signed in and one after sign-out;
            // LastIndexOf takes the second, so the asserts below check the state after sign-out
            // and that the busy indicator is not left on.
            var signedOut = output.Substring(output.LastIndexOf("> tree Appheader"));
            Assert.Contains("Button #SignInButton Content=\"Sign In / Sign Up\"\n", signedOut);
            Assert.Contains("BusyIndicator #ctrlSigninBusyIndicator IsBusy=\"False\"", signedOut);
        }

        [Fact]
        public void SignUpChecksTheConfirmationThenSignsUpWithAPasswordOfFormCharactersAndOpensTheRedirect()
        {
            // The password contains +, & and =, characters with meaning in a form body; a wrong
            // confirmation is typed first so the mismatch check runs before any request is sent.
            var output = Run("click SignInButton", "type txtSignupEmail plus@mail.test", "type txtSignupPassword a+b&c=1", "type txtSignupConfirmPassword a+b&c=2",
                "click btnSignup", "tree textBlockSignupErrorSummary", "type txtSignupConfirmPassword a+b&c=1", "click btnSignup", "wait 2", "tree UserName", "tree ctrlWebBrowser",
                SignOut[0], SignOut[1], "click SignInButton", "type txtSigninUsername plus@mail.test", "type txtSigninPassword a+b&c=1", "click btnSignin", "wait 2", "tree UserName", SignOut[0], SignOut[1]);

            Assert.Contains("Text=\"The password and the confirmation password do not match.\"", output);
            // Splitting on the name and subtracting one counts its dumps: two means both the
            // sign-up and the later sign-in with the same password worked, so those characters
            // reached the server unchanged.
            Assert.Equal(2, output.Split("TextBlock #UserName Text=\"Plus\"").Length - 1);
            // After sign-up, the browser opens the page that the sign-up returned.
            Assert.Contains(Browser + "UserHome.do?ver=VS.2013.08.07.002\"", output);
            Assert.Contains("\"url\":\"https://accounts.example/SignUpUserAction.do?", _program.Portal("/_recorded?kind=signup"));
        }

        [Fact]
        public void SignUpByInvitationAsksForTheCodeRefusesAWrongOneAndFinishesWithTheRightOne()
        {
            // A sign-up for this address is answered with an invitation form; a wrong code comes
            // first, then the right one, then the sign-up is repeated.
            var output = Run("click SignInButton", "type txtSignupEmail dora@mail.test", "type txtSignupPassword secret1", "type txtSignupConfirmPassword secret1", "click btnSignup", "wait 2",
                "tree GridSigninSignup", "type txtSignupInvitationEmail dora@mail.test", "type txtSignupInvitationCode LNBV-WRONG", "click btnSignupInvitation", "wait 2", "tree textBlockSignupInvitationErrorSummary",
                "type txtSignupInvitationCode LNBV-FRIEND-7", "click btnSignupInvitation", "wait 2", "tree txtSignupEmail",
                "type txtSignupPassword secret1", "type txtSignupConfirmPassword secret1", "click btnSignup", "wait 2", "tree UserName", SignOut[0], SignOut[1]);

            // The plain sign-up panel is collapsed while the invitation form is shown.
            Assert.Contains("StackPanel #GridSignup [Collapsed]", output);
            Assert.Contains("Text=\"The invitation code LNBV-WRONG is not valid for dora@mail.test.\"", output);
            // After the right code, the form returns with the address still filled in.
            Assert.Contains("TextBox #txtSignupEmail Text=\"dora@mail.test\"", output);
            Assert.Contains("TextBlock #UserName Text=\"Dora\"", output);
        }

        [Fact]
        public void AForgottenPasswordIsMailedAndAnUnknownEmailShowsTheServersError()
        {
            // An unknown address is tried first, so the error and then the success text are each
            // read from their own summary block.
            var output = Run("click SignInButton", "click hlbSigninForgotPassword", "type txtForgetPasswordEmail nobody@mail.test", "click btnForgetPassword", "wait 2", "tree textBlockSigninErrorSummary",
                "type txtForgetPasswordEmail erik@mail.test", "click btnForgetPassword", "wait 2", "tree textBlockSigninSuccessSummary");

            Assert.Contains("Text=\"No account is registered for nobody@mail.test.\"", output);
            Assert.Contains("Text=\"An email with instructions to reset your password has been sent.\"", output);
            // The recorded mail request shows the reset went out for the known address.
            Assert.Contains("erik@mail.test", _program.Portal("/_recorded?kind=mail"));
        }

        [Fact]
        public void TheSessionCheckAtStartSignsInAUserTheServerHoldsAcrossItsRestartsAndLeavesOthersSignedOut()
        {
            // One machine folder is kept across all three runs, so files the program saved in one
            // run are there in the next.
            var machine = ProgramFixture.NewMachine();
            // Take(3) opens the panel and types both fields, then the remember box is ticked
            // before the button.
            _program.Run(machine, "--oob", FirstRun.Concat(SignIn.Take(3)).Concat(new[] { "click chkBoxSigninRemember", "click btnSignin", "wait 2" }).ToArray());
            // Restarting the portal between runs shows that the session comes back from the
            // server, not from anything the program kept in memory.
            _program.RestartPortal();
            var held = _program.Run(machine, "--oob", "wait 3", "tree Appheader", SignOut[0], SignOut[1]);
            _program.RestartPortal();
            // After sign-out and another restart, no session exists, so this run starts signed
            // out; the site map is fed by a page notification before a link is chosen from it.
            var none = _program.Run(machine, "--oob", "wait 3", "tree Appheader", "click ChartsQuickLink", "wait 2",
                "notify ctrlWebBrowser <SiteMapInfo><Link><Title>Home</Title><Url>http://portal.example/?ver=1</Url></Link><Link><Title>Charts</Title><Url>http://portal.example/chartAction.do?action=chart</Url></Link></SiteMapInfo>",
                "select SiteMap Charts", "wait 2", "tree ctrlWebBrowser");

            Assert.Contains("TextBlock #UserName Text=\"Anna Berg\"", held);
            Assert.DoesNotContain("#UserName", none);
            Assert.Contains("Button #SignInButton Content=\"Sign In / Sign Up\"\n", none);
            // A signed-out user choosing from the site map is sent to sign in (the logout page).
            Assert.Contains(Browser + "logoutUserAction.do?ver=VS.2013.08.07.002&action=logout\"", none);
        }

        [Fact]
        public void QuickLinksMenusFooterBreadcrumbSiteMapHomeHistoryAndRecentLinksLoadTheirPages()
        {
            // The notifications in the middle act as messages from the page: one fills the site
            // map and two record visited links, which the back, forward and links list then use.
            var output = Run(new[] { "size 1200 800" }.Concat(SignIn).Concat(new[]
            {
                "click WhatsNewQuickLink", "wait 2", "tree ctrlWebBrowser", "click TermsConditionsLink", "wait 2", "tree ctrlWebBrowser",
                "click Lanbevik_PopupMenuTarget", "click ctrl_Lanbevik_PopUpMenu/Charts", "wait 2", "tree ctrlWebBrowser",
                "select PortalLinksDropDownListBox Support", "wait 2", "tree ctrlWebBrowser",
                "notify ctrlWebBrowser <SiteMapInfo><Link><Title>Home</Title><Url>http://portal.example/?ver=1</Url></Link><Link><Title>Charts</Title><Url>http://portal.example/chartAction.do?action=chart</Url></Link></SiteMapInfo>",
                "notify ctrlWebBrowser <LinkVisited><Title>Charts</Title><Url>http://portal.example/chartAction.do?action=chart</Url><Type>Chart</Type></LinkVisited>",
                "notify ctrlWebBrowser <LinkVisited><Title>New</Title><Url>http://portal.example/loginUserAction.do?action=whatsNewPage</Url><Type>WhatsNew</Type></LinkVisited>",
                "select SiteMap Charts", "wait 2", "tree ctrlWebBrowser", "click HomeButton", "wait 2", "tree ctrlWebBrowser",
                "click BackButton", "wait 2", "tree ctrlWebBrowser", "click ForwardButton", "wait 2", "tree ctrlWebBrowser",
                "select LinksListBox Charts", "wait 2", "tree ctrlWebBrowser"
            }).Concat(SignOut).ToArray());

            // Captures the path and query after the host from every browser dump, in order, so one
            // array covers every navigation.
            var pages = Regex.Matches(output, "WebBrowser #ctrlWebBrowser Source=\"http://[^/]*/([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
            // Quick links and menus load their own pages with the version added; the site map and
            // Home load the address the page sent as is; back, forward and the links list add
            // "&nav=true" to a visited address.
            Assert.Equal(new[]
            {
                "loginUserAction.do?ver=VS.2013.08.07.002&action=whatsNewPage", "legal.html", "chartAction.do?ver=VS.2013.08.07.002&action=chart", "faq.jsp",
                "chartAction.do?action=chart", "?ver=1", "chartAction.do?action=chart&nav=true", "loginUserAction.do?action=whatsNewPage&nav=true", "chartAction.do?action=chart&nav=true"
            }, pages);
            // The capture above ignores the host, so this pins the one page that loads from a
            // second host.
            Assert.Contains("Source=\"http://www.music-store.example/chartAction.do", output);
        }

        [Fact]
        public void ForwardFromThePageAfterARestartKeepsThePage()
        {
            var machine = ProgramFixture.NewMachine();
            // The first run leaves a visited link and history behind on this machine before
            // signing out.
            _program.Run(machine, "--oob", FirstRun.Concat(SignIn).Concat(new[] { "click WhatsNewQuickLink", "wait 2",
                "notify ctrlWebBrowser <LinkVisited><Title>Charts</Title><Url>http://portal.example/chartAction.do?action=chart</Url><Type>Chart</Type></LinkVisited>" }).Concat(SignOut).ToArray());
            // A forward request from the page right after start, before any navigation in this
            // run.
            var output = _program.Run(machine, "--oob", "wait 3", "notify ctrlWebBrowser <Forward/>", "wait 1", "tree LinksListBox");

            // The unhandled error check shows the forward was handled; the links list still holds
            // the link from the first run.
            Assert.DoesNotContain("Unhandled Error", output);
            Assert.Contains("ListBox #LinksListBox Items=[Charts]", output);
        }

        [Fact]
        public void CommandsFromThePageAndFromACommandFileReachTheirHandlers()
        {
            var machine = ProgramFixture.NewMachine();
            // The commands folder sits under the machine folder, so the program finds the command
            // file at start.
            var commands = Path.Combine(machine, "Lanbevik", "Player", "Commands");
            Directory.CreateDirectory(commands);
            // This command asks for a page, and the faq.jsp dump below shows it ran before any
            // script step reached the browser.
            File.WriteAllText(Path.Combine(commands, "7"), "<LanbeVikCommand>\n<OpenUrl><Url>http://portal.example/faq.jsp</Url></OpenUrl>\n</LanbeVikCommand>\n");
            // The page notifications run in order, each giving the program time to act before the
            // next.
            var output = _program.Run(machine, "--oob", FirstRun.Concat(new[] { "wait 2", "tree ctrlWebBrowser" }).Concat(SignIn).Concat(new[]
            {
                "click ctrlTreeView/Playlists", "wait 2", "notify ctrlWebBrowser <Play>" + Track(101, "Lantern Light") + "</Play>", "wait 1",
                "notify ctrlWebBrowser <PlayAll><Tracks>" + Track(102, "Quay Lights") + Track(103, "Morning Ferry") + "</Tracks></PlayAll>", "wait 1",
                "notify ctrlWebBrowser <Queue>" + Track(104, "Tide Song") + "</Queue>", "wait 1",
                "notify ctrlWebBrowser <QueueAll><Tracks>" + Track(107, "Pier Song") + "</Tracks></QueueAll>", "wait 1",
                "notify ctrlWebBrowser <Download><PlaylistName>Road</PlaylistName>" + Track(108, "Salt Air") + "</Download>",
                "notify ctrlWebBrowser <DownloadPlaylist><PlaylistName>Night</PlaylistName><Tracks>" + Track(105, "Low Tide") + "</Tracks></DownloadPlaylist>", "wait 3",
                "notify ctrlWebBrowser <AddSharelist><Node><NodeType>Sharelist</NodeType><PlaylistID>150</PlaylistID><Title>Summer</Title></Node></AddSharelist>",
                "notify ctrlWebBrowser <AdRefresh><Advertisement Region=\"Bottom\"><Argument Name=\"album\" Token=\"album\"/></Advertisement></AdRefresh>", "wait 1",
                "notify ctrlWebBrowser <Radio><Title>The Amber Lanterns</Title><TrackId>101</TrackId></Radio>", "wait 2",
                "notify ctrlWebBrowser <RadioPlayAll><Tracks>" + Track(101, "Lantern Light") + Track(103, "Morning Ferry") + "</Tracks></RadioPlayAll>", "wait 1",
                "tree ctrlTreeView",
                "notify ctrlWebBrowser <RenameSharelist><SharelistId>101</SharelistId><NewSharelistTitle>Road Trip 2</NewSharelistTitle><OldSharelistTitle>Road Trip</OldSharelistTitle></RenameSharelist>",
                "notify ctrlWebBrowser <DeleteSharelist><SharelistId>104</SharelistId><NodeType>SusbcribedSharelist</NodeType></DeleteSharelist>", "wait 0.5", "tree ctrlTreeView",
                "notify ctrlWebBrowser <DeleteSharelist><SharelistId>103</SharelistId><NodeType>SubscribedSpecificSharelist</NodeType></DeleteSharelist>",
                "notify ctrlWebBrowser <DeleteSharelist><SharelistId>101</SharelistId><NodeType>UserCreatedSharelist</NodeType></DeleteSharelist>", "wait 0.5", "tree ctrlTreeView",
                "notify ctrlWebBrowser <BrokenSession><ErrorCode>201</ErrorCode><ErrorMessage>Session ended.</ErrorMessage><Redirect>http://portal.example/faq.jsp?broken</Redirect></BrokenSession>", "wait 2",
                "tree Appheader", "tree ctrlWebBrowser", "notify ctrlWebBrowser <Play>" + Track(106, "Grey Morning") + "</Play>", "wait 2", "tree txtLoginHeader1"
            }).ToArray()).Replace("\r", string.Empty);

            Assert.Contains(Browser + "faq.jsp\"", output);
            Assert.Contains("TreeItem Title=\"Streaming (2)\"", output);
            // setTrackIds is called on the page with the track ids the program holds; the later
            // assert checks only the start, so more ids may follow 107.
            Assert.Contains("[WebBrowser] InvokeScript setTrackIds(101,102,104)", output);
            // Four spaces of indent place the downloaded playlist one level under its parent node.
            Assert.Contains("    TreeItem Title=\"Night (1)\"", output);
            Assert.Contains("InvokeScript setTrackIds(101,102,104,107", output);
            // Spaces are removed so the match does not depend on how the recorded JSON is spaced.
            Assert.Contains("\"trackId\":108", _program.Portal("/_recorded?kind=download").Replace(" ", string.Empty));
            Assert.Contains("    TreeItem Title=\"Summer\"", output);
            // The ad request recorded by the portal carries a track title from the list.
            Assert.Contains("Quay Lights", _program.Portal("/_recorded?kind=ad"));
            // The radio node counts the two tracks sent with RadioPlayAll.
            Assert.Contains("TreeItem Title=\"The Amber Lanterns (2)\"", output);
            // Share lists renamed and deleted by id: a delete of a subscribed list the tree does not hold leaves the others, and the own list goes after the header emptied.
            Assert.Contains("    TreeItem Title=\"Subscribed Sharelists\"\n      TreeItem Title=\"Jazz for Rain\"\n    TreeItem Title=\"Road Trip 2\"\n", output);
            // LastIndexOf takes the dump made after both later deletes, when the own list and the
            // header have both gone.
            var emptied = output.Substring(output.LastIndexOf("> tree ctrlTreeView"));
            Assert.DoesNotContain("Road Trip", emptied);
            Assert.DoesNotContain("Subscribed Sharelists", emptied);
            // A broken session sends the browser to its redirect, signs the user out, and the Play
            // after it then shows the trial-ended greeting.
            Assert.Contains(Browser + "faq.jsp?broken\"", output);
            Assert.Contains("Button #SignInButton Content=\"Sign In / Sign Up\"\n", output);
            Assert.Contains("Text=\"Welcome to Lanbevik! Your trial has ended. Sign in or sign up to continue.\"", output);
            // The command file is deleted once its command has run.
            Assert.False(File.Exists(Path.Combine(commands, "7")));
        }

        [Fact]
        public void SignInRequiredFromThePageSendsASignedInUserToTheSignInPageSignedOut()
        {
            // The sign-in request arrives from the page while a user is signed in, after a page
            // has loaded.
            var output = Run(SignIn.Concat(new[] { "click WhatsNewQuickLink", "wait 2", "notify ctrlWebBrowser <SignInRequired/>", "wait 1", "tree Appheader", "tree txtLoginHeader" }).ToArray());

            Assert.DoesNotContain("Unhandled Error", output);
            Assert.Contains("Button #SignInButton Content=\"Sign In / Sign Up\"\n", output);
            // The user ends up signed out, with the panel header showing.
            Assert.Contains("TextBlock #txtLoginHeader Text=\"Sign in or sign up\"", output);
        }

        [Fact]
        public void ADragFromThePageDroppedOnTheTreeIsAnsweredPlayDownloadOrNone()
        {
            // Each drag starts on the page, passes over the main page and is dropped on a tree
            // node; the cursor is dumped during the first drag.
            var output = Run("click ChartsQuickLink", "wait 3",
                "script ctrlWebBrowser checkdraging Night Train North", "enter MainPage", "enter Streaming", "tree CustomCursor", "click Streaming",
                "script ctrlWebBrowser checkdraging Night Train North", "enter MainPage", "click Media Library",
                "script ctrlWebBrowser checkdraging Night Train North", "enter MainPage", "click Radio", "enter MainPage", "click Downloads");

            // While dragging, the cursor shows the dragged title.
            Assert.Contains("TextBlock #txtitem Text=\"Night Train North\"", output);
            // The sequence shows the page is asked about a drag again on entering the main page,
            // and that a drop on Media Library is answered with download after Streaming gave
            // play.
            Assert.Contains("InvokeScript onDrag(play)\n> script ctrlWebBrowser checkdraging Night Train North\n> enter MainPage\n[WebBrowser] InvokeScript checkdraging()\n> click Media Library\n[WebBrowser] InvokeScript onDrag(download)", output);
            // Splitting and subtracting one counts the answers: exactly one none in the whole run.
            Assert.Equal(1, output.Split("onDrag(none)").Length - 1);
        }

        [Fact]
        public void BothSearchBoxesSuggestFromTheSiteOrTheLibraryAndSearchOnEnterAndAnEmptyHomeSearchShowsItsNotice()
        {
            // Each search box is typed and then given a key, because the suggestions follow key
            // input, not the typed text alone.
            var output = Run(SignIn.Concat(new[]
            {
                "key ctrlSearchHomeBox Enter", "tree MessageText",
                "type ctrlSearchHomeBox ni", "key ctrlSearchHomeBox I", "wait 1", "tree ctrlSearchHomeBox",
                "type ctrlSearchHomeBox nig", "key ctrlSearchHomeBox G", "wait 2", "tree ctrlSearchHomeBox", "key ctrlSearchHomeBox Enter", "wait 2", "tree ctrlWebBrowser",
                "type ctrlSearchBox lan", "key ctrlSearchBox N", "wait 2", "tree ctrlSearchBox", "key ctrlSearchBox Enter", "wait 2", "tree ctrlWebBrowser",
                "notify ctrlWebBrowser <PlayAll><Tracks>" + Track(101, "Lantern Light") + "</Tracks></PlayAll>", "wait 5", "click ctrlTreeView/Media Library (1)", "wait 2",
                "select searchOption Library", "type ctrlSearchBox lan", "key ctrlSearchBox N", "wait 1", "tree ctrlSearchBox",
                "type ctrlSearchBox zzz", "key ctrlSearchBox Enter", "wait 1", "tree txtNoResult"
            }).Concat(SignOut).ToArray());

            Assert.Contains("TextBlock #MessageText Text=\"Please enter something to search for.\"", output);
            // The line ends right after the text, so two characters bring no suggestions.
            Assert.Contains("AutoCompleteBox #ctrlSearchHomeBox Text=\"ni\"\n", output);
            Assert.Contains("AutoCompleteBox #ctrlSearchHomeBox Text=\"nig\" DropDown=[Night Harbour, Night Train North]", output);
            // Enter in the home box loads the site search with the typed text.
            Assert.Contains(Browser + "search.do?ver=VS.2013.08.07.002&action=search&searchText=nig&", output);
            Assert.Contains("AutoCompleteBox #ctrlSearchBox Text=\"lan\" DropDown=[Lantern Light, The Amber Lanterns]", output);
            Assert.Contains(Browser + "search.do?ver=VS.2013.08.07.002&action=search&searchText=lan&", output);
            // After a track joins Media Library and the option is switched to Library, the
            // suggestions come from the library and differ from the site's list.
            Assert.Contains("AutoCompleteBox #ctrlSearchBox Text=\"lan\" DropDown=[Lantern Light, Night Harbour, The Amber Lanterns]", output);
            // Text with no match in the library shows the no-results notice.
            Assert.Contains("TextBlock #txtNoResult Text=\"No results\"\n", output);
        }
    }
}
