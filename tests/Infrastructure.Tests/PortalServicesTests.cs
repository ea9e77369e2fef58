/*
 * Drives the portal-facing services end to end. The tests sign in, fetch search suggestions and
 * load the playlist tree with its tracks. They also save a streaming list as a share-list, and
 * turn radio answers into play items and stored visited or bookmarked radios. Every test starts
 * with NewLibrary, and tests that need an account sign in first because the later requests are
 * made as that account. The services answer through events, so each test subscribes first, starts
 * the request, then calls Pump with a condition on the captured result before asserting. Sharing
 * the Portal collection keeps these tests from running in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;
using static Infrastructure.Tests.PortalFixture;

namespace Infrastructure.Tests
{
    /// <summary>
    /// The services that ask the portal, as MainPage.Init creates them, against the stand-in.
    /// </summary>
    [Collection("Portal")]
    public class PortalServicesTests
    {
        /// <summary>
        /// Signs in through a new AuthenticationService and returns the completion arguments,
        /// whether the sign-in worked or not. The address appends the Source and MachineId init
        /// parameters to the sign-in action. The handler is attached before SignInAsync starts, and
        /// Pump is given the condition that the handler has run, so the method returns only with a
        /// result.
        /// </summary>
        private static SignInRequestCompletedEventArgs SignIn(string user, string password)
        {
            SignInRequestCompletedEventArgs done = null;
            var auth = new AuthenticationService(new Uri("http://portal.example/SignInUserAction.do?ver=VS.2013.08.07.002&action=processSignIn" + InitializationParameters.Source + InitializationParameters.MachineId));
            auth.SignInRequestCompleted += (o, e) => done = e;
            auth.SignInAsync(new SignInData { Username = user, Password = password });
            Pump(() => done != null);
            return done;
        }

        [Fact]
        public void SignInSucceedsForAnAccountAndFailsWithTheServersMessageForAWrongPassword()
        {
            NewLibrary();
            var ok = SignIn("anna@mail.example", "anna2013");
            // A successful sign-in leaves both error fields empty and echoes the user name back in
            // Data.
            Assert.Equal(new[] { string.Empty, string.Empty, "anna@mail.example" }, new[] { ok.Response.ErrorCode, ok.Response.ErrorMessage, ok.Data.Username });
            // The session id handed out is 32 characters long.
            Assert.Equal(32, ok.Response.AuthId.Length);
            var wrong = SignIn("anna@mail.example", "anna2012");
            // A wrong password raises no exception: it comes back as error code 102 with the
            // server's own text.
            Assert.Equal("102", wrong.Response.ErrorCode);
            Assert.Equal("The password entered for anna@mail.example is not correct.", wrong.Response.ErrorMessage);
        }

        [Fact]
        public void SuggestionsComeBackForTheLastTermTypedWithinTheDelay()
        {
            NewLibrary();
            // With a 200 ms delay, a second call made inside that window takes the place of the
            // first.
            var s = new SuggestionsService(TimeSpan.FromMilliseconds(200));
            var answers = new List<List<string>>();
            s.GetSuggestionsFromServerCompleted += (o, e) => answers.Add(e.Suggestions);
            bool found = false;
            s.Found += (o, e) => found = true;
            // Builds the autocomplete query by putting the term in place of TOKEN_SEARCHTERM in
            // the configured search arguments.
            Func<string, string> query = t => InitializationParameters.SearchSettings.Arguments.ToQueryString(new Dictionary<ReplaceableTokens, string> { { ReplaceableTokens.TOKEN_SEARCHTERM, t } });
            // Two calls back to back: only the later term should reach the server.
            s.GetSuggestionsFromServer(InitializationParameters.SearchSettings.AutoCompleteScriptUrl, query("zzz"));
            s.GetSuggestionsFromServer(InitializationParameters.SearchSettings.AutoCompleteScriptUrl, query("lant"));
            Pump(() => answers.Count == 1);
            // Sleeping past the 200 ms delay gives any request for the first term time to have
            // been sent.
            System.Threading.Thread.Sleep(300);
            // RunUntil returning false means no second answer arrived within 500 ms, so the first
            // term was dropped.
            Assert.False(System.Windows.Threading.Dispatcher.Current.RunUntil(() => answers.Count > 1, TimeSpan.FromMilliseconds(500)));
            // The single answer is for the later term, and Found was raised as well.
            Assert.Contains("The Amber Lanterns", answers[0]);
            Assert.True(found);
        }

        [Fact]
        public void TheAccountsTreeLoadsAndAListsTracksLoadIntoItsNode()
        {
            NewLibrary();
            // The tree is requested as the signed-in account.
            SignIn("anna@mail.example", "anna2013");
            var service = new DynamicPlaylistService();
            GetDynamicTreeCompletedEventArgs tree = null;
            LoadDynamicTreePlaylistItemsCompletedEventArgs items = null;
            service.GetDynamicTreeCompleted += (o, e) => tree = e;
            service.LoadPlaylistItemsCompleted += (o, e) => items = e;
            service.GetDynamicPlaylistTree("http://portal.musicservice.example/playlist.do?ver=VS.2013.08.07.002&action=getPlaylistTreeStructure");
            Pump(() => tree != null);
            // The tree has a default node for dynamic playlists and one for share-lists; this
            // picks the playlists node.
            TreeItem playlists = tree.Treeitems.Single(t => t.NodeType == TreeItem.Type.DynamicPlaylistDefaultNode);
            // The first three children of the playlists node have ids 3, 4 and 5.
            Assert.Equal(new[] { 3, 4, 5 }, playlists.Items.Take(3).Select(t => t.PlaylistID));
            TreeItem quiet = playlists.Items.Single(t => t.Title == "Quiet Evenings");
            // The subscribed share-list with id 16 holds a single list beneath it.
            TreeItem subscribed = tree.Treeitems.Single(t => t.NodeType == TreeItem.Type.SharelistDefaultNode).Items.Single(t => t.PlaylistID == 16);
            Assert.Single(subscribed.Items);
            // A share-list update marks the subscribed lists' node old: its lists load their tracks again.
            subscribed.IsItemOld = true;
            // Nothing calls LoadPlaylistItems here: the tracks arrive only because of the flag.
            Pump(() => subscribed.Items[0].PlaylistItems != null);
            Assert.Equal(3, subscribed.Items[0].PlaylistItems.Count);
            items = null;
            // An explicit load reports through LoadPlaylistItemsCompleted with the same node
            // instance and fills that node's PlaylistItems.
            service.LoadPlaylistItems(quiet);
            Pump(() => items != null);
            Assert.Same(quiet, items.PlaylistTreeitem);
            Assert.Equal(3, quiet.PlaylistItems.Count);
            // An OnEveryPlay refresh for the played list marks lists old: of the first three, the
            // first and third end up old and the second does not.
            service.ApplyRefreshEventOnDynamicTree(TreeItem.RefreshEventType.OnEveryPlay, quiet);
            Assert.Equal(new[] { true, false, true }, playlists.Items.Take(3).Select(t => t.IsItemOld));
        }

        [Fact]
        public void AStreamingListIsSavedAsAShareListAndComesBackAsItsNode()
        {
            NewLibrary();
            SignIn("bob@mail.example", "bob2013");
            var requests = new RequestsService();
            PostGetRequestCompletedEventArgs answer = null;
            requests.PostResponseCompleted += (o, e) => answer = e;
            // Two tracks, identified only by their download addresses with track ids 101 and 102.
            var tracks = new[] { 101, 102 }.Select(id => new Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem { DownloadUrl = new Uri("http://portal.example/downloadTrack.do?trackId=" + id) }).ToList();
            // Posts the list under the name Harbour to the upload address from the init
            // parameters; the answer arrives through PostResponseCompleted.
            requests.CreateSharelistPostAsync(InitializationParameters.DynamciPlaylistUploadUrl, "Harbour", tracks);
            Pump(() => answer != null);
            string error;
            // ParseSaveStreamingResponse turns the server's reply into a tree node and reports
            // failure through the out parameter instead of throwing.
            TreeItem node = new DynamicPlaylistService().ParseSaveStreamingResponse(answer.Result, out error);
            Assert.Null(error);
            Assert.Equal("Harbour", node.Title);
            // A reply with Status error gives a null node and hands back the ErrorMessage text.
            Assert.Null(new DynamicPlaylistService().ParseSaveStreamingResponse("<PlaylistResponse><Status>error</Status><ErrorMessage>Taken</ErrorMessage></PlaylistResponse>", out error));
            Assert.Equal("Taken", error);
        }

        [Fact]
        public void ARadioAnswersTracksAndTheVisitedRadiosBookmarksAndFeaturedListsAreKept()
        {
            // NewLibrary returns the library root, which is passed to the parsing and link
            // services below.
            string root = NewLibrary();
            var requests = new RequestsService();
            var answers = new List<PostGetRequestCompletedEventArgs>();
            requests.GetResponseCompleted += (o, e) => answers.Add(e);
            // Two GETs run together, so the answers are told apart by their Address rather than by
            // arrival order.
            requests.Get("http://portal.example/albumDetail.do?action=getRadioForTrack&trackId=101", string.Empty);
            requests.Get("http://portal.musicservice.example/albumDetail.do?ver=VS.2013.08.07.002&action=getFeaturedRadiosRequested&NoOfFeaturedRadiosRequested=21", string.Empty);
            Pump(() => answers.Count == 2);
            var commands = new CommandParsingService(root);
            ObservableCollection<Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem> radio = null;
            commands.ParseRadioPlayAllCommandCompleted += (o, e) => radio = e.Items;
            commands.ParseRadioAllItemsCommand(answers.Single(a => a.Address.Contains("trackId")).Response);
            // The radio's first item keeps the track id it was built from as its CallBackId.
            Assert.Equal("101", ((RadioPlaylistItem)radio[0]).CallBackId);

            var links = new LinkVisitedService(root);
            Assert.NotEmpty(links.GetFeaturedRadios(answers.Single(a => a.Address.Contains("Featured")).Response));
            // Both stores are XML files inside the library root.
            string visited = root + "\\RadiosVisited.xml", bookmarks = root + "\\BookmarkRadios.xml";
            links.WriteRadioVisited(visited, new RadioVisited("Rock", "http://portal.example/a", ""));
            links.WriteRadioVisited(visited, new RadioVisited("Jazz", "http://portal.example/b", ""));
            // Writing the same radio again adds no second entry: the visited list stays Rock, Jazz
            // in first-written order.
            links.WriteRadioVisited(visited, new RadioVisited("Rock", "http://portal.example/a", ""));
            Assert.Equal(new[] { "Rock", "Jazz" }, links.GetAllRadiosVisited(visited).Select(r => r.Title));
            // WriteBookmarkRadios returns true when it adds a bookmark and false for one already
            // stored.
            Assert.True(links.WriteBookmarkRadios(bookmarks, new FavouriteRadios("Rock", "http://portal.example/a", "")));
            Assert.False(links.WriteBookmarkRadios(bookmarks, new FavouriteRadios("Rock", "http://portal.example/a", "")));
            // Deletion matches on Title and Url, so a new object with the same values removes the
            // stored one.
            links.DeleteBookmarkRadios(bookmarks, new FavouriteRadios { Title = "Rock", Url = "http://portal.example/a" });
            Assert.Empty(links.GetAllBookmarkRadios(bookmarks));
        }
    }
}
