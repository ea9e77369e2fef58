/*
 * CommandParsingService is fed command strings in its XML format, and the tests check which events
 * it raises and with what data, using a library folder and a trial server from PortalFixture. The
 * helper Service subscribes to every event and writes one line per event into a shared log, so the
 * order of lines shows the order of the events. Some command kinds stay in the service's queue
 * until a handler removes them and asks for the next one. The helper does this for those kinds, as
 * the first and third tests rely on. The last test covers the signed-out path, where the trial
 * server's answer decides whether a command runs.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;
using static Infrastructure.Tests.PortalFixture;

namespace Infrastructure.Tests
{
    [Collection("Portal")]
    public class CommandParsingServiceTests
    {
        /// <summary>
        /// One track element, reused as the payload of every track-bearing command below.
        /// </summary>
        private const string Track = "<Track><TrackId>101</TrackId><CallBackId>101</CallBackId><Title>Harbour Lights</Title><Artist>The Amber Lanterns</Artist><Duration>00:03:10</Duration><DownloadUrl>http://portal.example/downloadTrack.do?trackId=101</DownloadUrl></Track>";

        /// <summary>
        /// The service as MainPage.Init creates it, with each event recorded as "kind: data"; the
        /// queued kinds leave the queue as their handlers do in MainPage.
        /// </summary>
        private static CommandParsingService Service(string root, List<string> log)
        {
            var s = new CommandParsingService(root);
            // Removes the command at the head of the queue, then runs the next one. Only handlers
            // of queued kinds call this. If they did not, every later queued command would stay
            // waiting.
            Action next = () => { s.RemoveFromCommandParsingQueue(0); s.ProcessCommandParsingQueue(); };
            // A play that fails to parse is logged as "error" instead of its title and duration,
            // and the queue still moves on.
            s.ParsePlayCommandCompleted += (o, e) => { log.Add("Play: " + (e.Error != null ? "error" : e.PlayItem.Title + " " + e.PlayItem.Duration)); next(); };
            s.ParsePlayAllCommandStarted += (o, e) => log.Add("PlayAllStarted");
            s.ParsePlayAllCommandCompleted += (o, e) => { log.Add("PlayAll: " + e.Items.Count); next(); };
            s.ParseRadioPlayAllCommandCompleted += (o, e) => { log.Add("RadioPlayAll: " + ((RadioPlaylistItem)e.Items[0]).CallBackId); next(); };
            s.ParseRadioCommandCompleted += (o, e) => { log.Add("Radio: " + string.Join(",", e.Data)); next(); };
            // The Queue and QueueAll handlers do not call next, yet later commands still run in
            // the first test, so these kinds do not hold the queue.
            s.ParseQueueCommandCompleted += (o, e) => log.Add("Queue: " + e.QueueItem.Artist);
            s.ParseQueueAllCommandCompleted += (o, e) => log.Add("QueueAll: " + e.Items.Count);
            // The library root is cut off, so the log holds only the part of the path below it.
            // For example, the Download command yields the separator followed by "Harbour
            // Lights.wma".
            s.ParseDownloadCommandCompleted += (o, e) => log.Add("Download: " + e.PlaylistName + " " + e.PlayItem.LocalFilePath.Substring(root.Length));
            s.ParseDownloadPlaylistCommandCompleted += (o, e) => log.Add("DownloadPlaylist: " + e.PlaylistName + " " + e.Items.Count);
            s.ParseAddSharelistCommandCompleted += (o, e) => log.Add("AddSharelist: " + (e.TreeItemSharelist.NodeType == TreeItem.Type.Sharelist) + " " + e.TreeItemSharelist.SharelistId);
            s.ParseDeleteSharelistCommandCompleted += (o, e) => log.Add("DeleteSharelist: " + e.SharelistId + " " + e.Nodetype);
            s.ParseUpdateSharelistCommandCompleted += (o, e) => log.Add("UpdateSharelist: " + e.SharelistId);
            s.ParseRenameSharelistCommandCompleted += (o, e) => log.Add("RenameSharelist: " + e.OldSharelistTitle + ">" + e.NewSharelistTitle);
            s.ParseLinkVisitedCommandCompleted += (o, e) => log.Add("LinkVisited: " + string.Join(",", e.Data));
            s.ParseSiteMapInfoCommandCompleted += (o, e) => log.Add("SiteMapInfo: " + e.Data[0].Title + " " + e.Data[1].Url);
            // The argument is formatted with ARTIST mapped to "Kestrel Drive", which gives
            // "artist=Kestrel%20Drive" in the expected log.
            s.ParseAdRefreshCommandCompleted += (o, e) => log.Add("AdRefresh: " + e.Advertisements[0].Region + " " + e.Advertisements[0].Arguments.ToQueryString(new Dictionary<ReplaceableTokens, string> { { ReplaceableTokens.ARTIST, "Kestrel Drive" } }));
            s.ParseBrokenSessionCommandCompleted += (o, e) => log.Add("BrokenSession: " + e.Data.ErrorCode + " " + e.Data.Redirect);
            s.OnOpenUrl += (o, e) => log.Add("OpenUrl: " + e.UrlToOpen);
            s.TrialPeriodResultFound += (o, e) => log.Add("Trial: " + (e.TrialPeriodResponse.Status == TrialPeriodResponse.TrialPeriodResponseStatus.Finish ? "over" : "running"));
            s.ParseSignupCommandCompleted += (o, e) => log.Add("Signup");
            s.ParseSigninCommandCompleted += (o, e) => log.Add("Signin");
            s.SignInRequired += (o, e) => log.Add("SignInRequired");
            s.ShowTrialMessage += (o, e) => log.Add("ShowTrialMessage");
            s.ParseDataFormSubmittedCommandCompleted += (o, e) => log.Add("DataFormSubmitted");
            s.ParseDataFormCanceledCommandCompleted += (o, e) => log.Add("DataFormCanceled");
            s.ParseBackCommandCompleted += (o, e) => log.Add("Back");
            s.ParseForwardCommandCompleted += (o, e) => log.Add("Forward");
            s.ParseBrowserRefreshCommandCompleted += (o, e) => log.Add("BrowserRefresh");
            s.ParsePlayerSearchCommandCompleted += (o, e) => log.Add("PlayerSearch");
            return s;
        }

        [Fact]
        public void EachCommandKindRaisesItsEventWithTheDataItCarried()
        {
            string root = NewLibrary();
            var log = new List<string>();
            var s = Service(root, log);
            string[] commands =
            {
                "<Play>" + Track + "</Play>", "<Queue>" + Track + "</Queue>", "<PlayAll><Tracks>" + Track + Track + "</Tracks></PlayAll>",
                "<QueueAll>" + Track + "</QueueAll>", "<RadioPlayAll>" + Track + "</RadioPlayAll>", "<Radio><Title>Rock</Title><TrackId>101</TrackId></Radio>",
                "<Download><PlaylistName>Road</PlaylistName>" + Track + "</Download>", "<DownloadPlaylist><PlaylistName>Road</PlaylistName>" + Track + Track + "</DownloadPlaylist>",
                "<AddSharelist><Node><NodeType>Sharelist</NodeType><PlaylistID>101</PlaylistID><Title>Road Trip</Title></Node></AddSharelist>",
                "<DeleteSharelist><SharelistId>101</SharelistId><NodeType>UserCreatedSharelist</NodeType></DeleteSharelist>",
                "<UpdateSharelist><SharelistId>102</SharelistId><NodeType>Sharelist</NodeType></UpdateSharelist>",
                "<RenameSharelist><SharelistId>101</SharelistId><NewSharelistTitle>B</NewSharelistTitle><OldSharelistTitle>A</OldSharelistTitle></RenameSharelist>",
                "<LinkVisited><Title>Charts</Title><Url>http://portal.example/chartAction.do</Url><Type>Chart</Type></LinkVisited>",
                "<SiteMapInfo><Link><Title>Home</Title><Url>http://portal.example/</Url></Link><Link><Title>Jazz</Title><Url>http://portal.example/jazz</Url></Link></SiteMapInfo>",
                "<AdRefresh><Advertisement><Region>Bottom</Region><Argument Name=\"artist\" Token=\"ARTIST\" /></Advertisement></AdRefresh>",
                "<BrokenSession><ErrorCode>201</ErrorCode><ErrorMessage>No session</ErrorMessage><Redirect>http://portal.example/</Redirect></BrokenSession>",
                "<OpenUrl><Url>http://portal.example/faq.jsp</Url></OpenUrl>", "<TrialPeriodResponse><Status>Finish</Status></TrialPeriodResponse>",
                "<Signup/>", "<Signin/>", "<SignInRequired/>", "<DataFormSubmitted/>", "<DataFormCanceled/>", "<Back/>", "<Forward/>", "<BrowserRefresh/>", "<PlayerSearch/>"
            };
            // Every command is parsed as signed in with no trial answer, and each call must return
            // true.
            Assert.All(commands, c => Assert.True(s.Parse(c, true, null)));
            // The log shows PlayAllStarted just before PlayAll, a DeleteSharelist of node type
            // UserCreatedSharelist reported as TreeItem.Type.SharelistItem, and for SiteMapInfo
            // the title of the first link with the URL of the second.
            Assert.Equal(new[]
            {
                "Play: Harbour Lights 00:03:10", "Queue: The Amber Lanterns", "PlayAllStarted", "PlayAll: 2", "QueueAll: 1", "RadioPlayAll: 101", "Radio: Rock,101",
                "Download: Road " + System.IO.Path.DirectorySeparatorChar + "Harbour Lights.wma", "DownloadPlaylist: Road 2", "AddSharelist: True 101",
                "DeleteSharelist: 101 " + TreeItem.Type.SharelistItem, "UpdateSharelist: 102", "RenameSharelist: A>B", "LinkVisited: Charts,http://portal.example/chartAction.do,Chart",
                "SiteMapInfo: Home http://portal.example/jazz", "AdRefresh: Bottom artist=Kestrel%20Drive", "BrokenSession: 201 http://portal.example/",
                "OpenUrl: http://portal.example/faq.jsp", "Trial: over", "Signup", "Signin", "SignInRequired", "DataFormSubmitted", "DataFormCanceled",
                "Back", "Forward", "BrowserRefresh", "PlayerSearch"
            }, log);
        }

        [Fact]
        public void AnEmptyUnreadableOrUnknownCommandIsRefusedAndRaisesNothing()
        {
            var log = new List<string>();
            var s = Service(NewLibrary(), log);
            int errors = 0;
            // Counts the log entries of type Exception, so each refused input below can be checked
            // as logged.
            s.OnLogReady += (o, e) => errors += e.Info.Type == Zaldalin.Solsavan.Logger.LogInfo.LogType.Exception ? 1 : 0;
            // Parse returns true even for empty, non-XML and unknown input, so refusal shows only
            // in the logged exceptions.
            Assert.True(s.Parse(string.Empty, true, null));
            Assert.True(s.Parse("Done", true, null));
            Assert.True(s.Parse("<Dance/>", true, null));
            // Only this well-formed Play with an unreadable duration raises an event, which
            // carries an Error. The four inputs add up to the four exceptions checked below.
            Assert.True(s.Parse("<Play><Track><Duration>soon</Duration></Track></Play>", true, null));
            Assert.Equal(4, errors);
            Assert.Equal(new[] { "Play: error" }, log);
        }

        [Fact]
        public void QueuedCommandsRunOneAtATimeUntilTheirHandlerRemovesThem()
        {
            // The service is built without the helper, so no handler removes anything from the
            // queue.
            var s = new CommandParsingService(NewLibrary());
            var played = new List<string>();
            s.ParsePlayCommandCompleted += (o, e) => played.Add(e.PlayItem.Title);
            s.Parse("<Play><Track><Title>A</Title></Track></Play>", true, null);
            s.Parse("<Play><Track><Title>B</Title></Track></Play>", true, null);
            // The second play waits behind the first, which is still in the queue.
            Assert.Equal(new[] { "A" }, played);
            s.RemoveFromCommandParsingQueue(0);
            s.ProcessCommandParsingQueue();
            Assert.Equal(new[] { "A", "B" }, played);
        }

        [Fact]
        public void SignedOutTheTrialServerIsAskedAndItsRefusalAsksForSignIn()
        {
            var log = new List<string>();
            var s = Service(NewLibrary(), log);
            string play = "<Play>" + Track + "</Play>";
            // Signed out with no trial answer, Parse still returns true, but the command waits for
            // the trial server. Its "Finish" answer is logged as "Trial: over", followed by a
            // request to sign in.
            Assert.True(s.Parse(play, false, null));
            Pump(() => log.Contains("SignInRequired"));
            Assert.Equal(new[] { "Trial: over", "SignInRequired" }, log);
            // A Denied answer makes Parse return false and raises nothing.
            Assert.False(s.Parse(play, false, new TrialPeriodResponse { Status = TrialPeriodResponse.TrialPeriodResponseStatus.Denied }));
            // Back runs while signed out without any trial check.
            Assert.True(s.Parse("<Back/>", false, null));
            // A success answer first shows the trial message, then plays the track.
            Assert.True(s.Parse(play, false, new TrialPeriodResponse { Status = TrialPeriodResponse.TrialPeriodResponseStatus.success }));
            Assert.Equal(new[] { "Trial: over", "SignInRequired", "Back", "ShowTrialMessage", "Play: Harbour Lights 00:03:10" }, log);
        }
    }
}
