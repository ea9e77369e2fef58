// Stand-in: replaces the music portal and account servers (portal.example, accounts.example, ...) for
// local runs. The music answers, computed from the catalogue: radios, featured radios, suggestions,
// playlists and share lists, media (Range, 206), pictures, usage pings and play reports (recorded),
// and the DRM licence server (always refused).
using System.Xml.Linq;
using static Portal.Site;

namespace Portal
{
    public static class Music
    {
        #region Radio

        /// <summary>
        /// albumDetail.do: action=getRadioForTrack (trackId, or artistId / artistName),
        /// action=getFeaturedRadiosRequested (NoOfFeaturedRadiosRequested), else the album page.
        /// </summary>
        public static IResult AlbumDetail(Req r)
        {
            return r.Is("getRadioForTrack") ? RadioFor(r) : r.Is("getFeaturedRadiosRequested") ? Featured(r) : Pages.Album(r);
        }

        private static int Played(Artist a, Dictionary<int, int> plays) => Data.TracksOfArtist(a.Id).Sum(t => plays.GetValueOrDefault(t.Id));

        /// <summary>
        /// The radio MainPage.PortalCommandReplies reads: the body holds "RadioArtist"; the seed artist's ArtistName
        /// (Base64 of UTF-8, which MainPage.PortalCommandReplies decodes) and ArtistId come before any SuggestedArtist
        /// (plain ArtistName, ArtistId); then the station's tracks: the seed track, the artist's, then
        /// those of the genre's other artists.
        /// </summary>
        private static IResult RadioFor(Req r)
        {
            var seed = int.TryParse(r["trackId"], out int trackId) ? Data.TrackById(trackId) : null;
            var artist = seed != null ? Data.ArtistOf(seed)
                : int.TryParse(r["artistId"], out int artistId) ? Data.ArtistById(artistId)
                : Data.Catalogue.Artists.FirstOrDefault(a => a.Name.Equals(r["artistName"]?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (artist == null)
                return Xml(new XElement("Radio", X("Status", "error"), X("ErrorMessage", "No track or artist in the catalogue for " + (r.Any("trackId", "artistId", "artistName") ?? "an empty request") + ".")));

            var plays = Data.PlayCounts();
            var sameGenre = Data.Catalogue.Artists.Where(a => a.Id != artist.Id && a.GenreId == artist.GenreId).ToList();
            var tracks = new[] { seed }.Where(t => t != null).Concat(Data.TracksOfArtist(artist.Id))
                .Concat(sameGenre.SelectMany(a => Data.TracksOfArtist(a.Id))).Distinct().Take(RadioSize);
            var suggested = sameGenre.Concat(Data.Catalogue.Artists.Where(a => a.GenreId != artist.GenreId).OrderByDescending(a => Played(a, plays))).Take(4);
            return Xml(new XElement("Radio", X("Status", "success"),
                new XElement("RadioArtist",
                    X("ArtistName", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(artist.Name))),
                    X("ArtistId", artist.Id),
                    X("ArtistImageURL", Cdn($"/images/artists/{artist.Id}.png")),
                    X("ArtistBiography", artist.Biography),
                    X("ArtistBiographyURL", PortalUrl($"/artistDetail.do?ver={r.Ver}&action=biography&artistId={artist.Id}")),
                    X("Genre", Data.GenreOf(artist).Name),
                    X("SeedTrackId", seed?.Id),
                    new XElement("SuggestedArtists", suggested.Select(a => new XElement("SuggestedArtist",
                        X("ArtistName", a.Name), X("ArtistId", a.Id), X("ArtistImageURL", Cdn($"/images/artists/{a.Id}.png")))))),
                new XElement("Tracks", tracks.Select(TrackX))));
        }

        /// <summary>
        /// Featured radios (Radio: Title, Url, ImageUrl, the members of RadioVisited): the data's radios,
        /// then one for each other artist, most played first. The Title is the artist's name, the name
        /// the radio's answer gives, which MainPage.DownloadAndRadioCommandResults.cs finds the station's tree node by.
        /// </summary>
        private static IResult Featured(Req r)
        {
            int count = int.TryParse(r["NoOfFeaturedRadiosRequested"], out int n) ? Math.Max(0, n) : 21;
            var plays = Data.PlayCounts();
            var radios = Data.Catalogue.Radios.Select(x => (Title: Data.ArtistById(x.ArtistId).Name, Artist: Data.ArtistById(x.ArtistId)))
                .Concat(Data.Catalogue.Artists.Where(a => Data.Catalogue.Radios.All(x => x.ArtistId != a.Id))
                    .OrderByDescending(a => Played(a, plays)).Select(a => (Title: a.Name, Artist: a)))
                .Take(count);
            return Xml(new XElement("FeaturedRadios", radios.Select(x => new XElement("Radio", X("Title", x.Title),
                X("Url", PortalUrl($"/albumDetail.do?action=getRadioForTrack&artistId={x.Artist.Id}&artistName={E(x.Artist.Name)}")),
                X("ImageUrl", Cdn($"/images/artists/{x.Artist.Id}.png"))))));
        }

        #endregion

        /// <summary>
        /// autoComplete.do?term=... (or q, searchText, searchTerm): up to 10 track, artist, album and
        /// genre names holding the term, those starting with it first.
        /// </summary>
        public static IResult Suggestions(Req r)
        {
            string term = r.Any("term", "q", "searchText", "searchTerm") ?? "";
            var names = Data.Catalogue.Tracks.Select(t => t.Title).Concat(Data.Catalogue.Artists.Select(a => a.Name))
                .Concat(Data.Catalogue.Albums.Select(a => a.Title)).Concat(Data.Catalogue.Genres.Select(g => g.Name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(w => term.Length > 0 && w.Contains(term, StringComparison.OrdinalIgnoreCase))
                .OrderBy(w => w.StartsWith(term, StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(w => w).Take(10);
            return Xml(new XElement("Suggestions", X("Term", term), names.Select(w => X("Suggestion", w))));
        }

        #region Playlists and share lists

        private const int RecentlyPlayed = 3, RecentlyDownloaded = 4, TopPlayed = 5, Subscribed = 16;
        private static readonly Dictionary<int, string> DynamicTitles = new() { [RecentlyPlayed] = "Recently played", [RecentlyDownloaded] = "Recently downloaded", [TopPlayed] = "Top played" };

        /// <summary>
        /// playlist.do: playlistHome (page), getPlaylistTreeStructure, getPlaylistItems (playlistId),
        /// addPlaylistAndTracks (streamingsharelist), createPlaylist (name, type, trackIds),
        /// renamePlaylist (playlistId, name), updatePlaylist (playlistId; trackIds, addTrackIds,
        /// removeTrackIds), deletePlaylist (playlistId); for the session's account.
        /// </summary>
        public static IResult Playlist(Req r)
        {
            string action = (r["action"] ?? "playlistHome").ToLowerInvariant();
            var a = AccountOf(r);
            if (action == "playlisthome") return Pages.PlaylistHome(r, a);
            if (a == null)
                return Xml(new XElement(action == "getplaylisttreestructure" ? "PlaylistTree" : action == "getplaylistitems" ? "Playlist" : "PlaylistResponse",
                    X("Status", "error"), X("ErrorCode", 201), X("ErrorMessage", "Please sign in: no session is open.")));
            return action == "getplaylisttreestructure" ? Tree(r, a) : action == "getplaylistitems" ? Items(r, a) : Change(r, a, action);
        }

        private static XElement Node(Req r, string type, int id, string title, int count, string owner = null, IEnumerable<XElement> children = null) =>
            new XElement("Node", X("NodeType", type), X("PlaylistID", id), X("Title", title), X("TrackCount", count), X("Owner", owner),
                X("GetPlaylistUrl", MusicService($"/playlist.do?ver={r.Ver}&action=getPlaylistItems&playlistId={id}")),
                children == null ? null : new XElement("Items", children));

        private static string TypeOf(UserList l, Account a) => !l.Owner.Equals(a.Email, StringComparison.OrdinalIgnoreCase) ? "SusbcribedSharelist" : l.Kind == "playlist" ? "DynamicPlaylist" : "Sharelist";
        private static XElement ListNode(Req r, UserList l, Account a) => Node(r, TypeOf(l, a), l.Id, l.Title, l.TrackIds.Count, Data.AccountByEmail(l.Owner)?.Name);

        /// <summary>
        /// DynamicPlaylistDefaultNode (3 recently played, 4 recently downloaded, 5 top played, then the
        /// account's playlists) and SharelistDefaultNode (16 subscribed share lists holding them, then
        /// the account's share lists).
        /// </summary>
        private static IResult Tree(Req r, Account a)
        {
            var own = Data.ListsOf(a.Email);
            var subscribed = Data.SubscribedBy(a.Email);
            return Xml(new XElement("PlaylistTree", X("Status", "success"),
                Node(r, "DynamicPlaylistDefaultNode", 1, "Playlists", 0, children:
                    DynamicTitles.Select(d => Node(r, "DynamicPlaylist", d.Key, d.Value, Dynamic(d.Key, a).Count))
                        .Concat(own.Where(l => l.Kind == "playlist").Select(l => ListNode(r, l, a)))),
                Node(r, "SharelistDefaultNode", 2, "Share lists", 0, children:
                    new[] { Node(r, "SubscribedSharelistDefaultHeader", Subscribed, "Subscribed share lists", subscribed.Sum(l => l.TrackIds.Count), children: subscribed.Select(l => ListNode(r, l, a))) }
                        .Concat(own.Where(l => l.Kind != "playlist").Select(l => ListNode(r, l, a))))));
        }

        /// <summary>
        /// The dynamic lists, from the plays and downloads recorded for the account (or for no account).
        /// </summary>
        private static List<int> Dynamic(int id, Account a)
        {
            var mine = Data.RecordedOf(id == RecentlyDownloaded ? "download" : "play")
                .Where(x => x.TrackId.HasValue && (x.Account == null || x.Account == a.Email)).Select(x => x.TrackId.Value).ToList();
            return (id == TopPlayed ? mine.GroupBy(t => t).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key)
                                    : Enumerable.Reverse(mine).Distinct()).Take(20).ToList();
        }

        private static IResult Items(Req r, Account a)
        {
            int.TryParse(r["playlistId"], out int id);
            var list = Data.ListById(id);
            (string title, string type, List<int> ids) =
                DynamicTitles.ContainsKey(id) ? (DynamicTitles[id], "DynamicPlaylist", Dynamic(id, a))
                : id == Subscribed ? ("Subscribed share lists", "SubscribedSharelistDefaultHeader", Data.SubscribedBy(a.Email).SelectMany(l => l.TrackIds).Distinct().ToList())
                : list != null && (list.Owner == a.Email || list.Subscribers.Contains(a.Email)) ? (list.Title, TypeOf(list, a), list.TrackIds)
                : (null, null, null);
            if (ids == null) return Xml(new XElement("Playlist", X("Status", "error"), X("ErrorMessage", "No playlist " + r["playlistId"] + " for " + a.Email + ".")));
            return Xml(new XElement("Playlist", X("Status", "success"), X("PlaylistID", id), X("Title", title), X("NodeType", type),
                new XElement("Tracks", ids.Select(Data.TrackById).Where(t => t != null).Select(TrackX))));
        }

        /// <summary>
        /// The changes; each answers a PlaylistResponse: Status, ErrorMessage, Message and the list's Node.
        /// </summary>
        private static IResult Change(Req r, Account a, string action)
        {
            IResult Fail(string message) => Xml(new XElement("PlaylistResponse", X("Status", "error"), X("ErrorMessage", message)));
            IResult Done(UserList l, string message) => Xml(new XElement("PlaylistResponse", X("Status", "success"), X("ErrorMessage", ""), X("Message", message), l == null ? null : ListNode(r, l, a)));

            string name = r.Any("name", "title")?.Trim(), kind = "playlist".Equals(r["type"], StringComparison.OrdinalIgnoreCase) ? "playlist" : "sharelist";
            var ids = Ids(r.Any("trackIds", "trackId"));
            if (action == "addplaylistandtracks")
            {
                // streamingsharelist = <StreamingSharelist><Name>..</Name><TrackIds><TrackId>..</TrackId>..</TrackIds></StreamingSharelist>,
                // URL-encoded by MainPage.NestedCallbackClasses (once more by the form, perhaps).
                string text = r["streamingsharelist"] ?? r.Body;
                for (int i = 0; i < 2 && text.TrimStart().StartsWith('%'); i++) text = Uri.UnescapeDataString(text.Replace('+', ' '));
                try
                {
                    var doc = XDocument.Parse(text);
                    name = doc.Descendants("Name").FirstOrDefault()?.Value.Trim() ?? name;
                    ids = doc.Descendants("TrackId").SelectMany(e => Ids(e.Value)).ToList();
                }
                catch (System.Xml.XmlException e) { return Fail("The share list sent is not readable: " + e.Message); }
                (action, kind) = ("createplaylist", "sharelist");
            }

            UserList list = null;
            if (action != "createplaylist")
            {
                list = int.TryParse(r["playlistId"], out int id) ? Data.ListById(id) : null;
                if (list == null || list.Owner != a.Email) return Fail("No playlist " + r["playlistId"] + " of " + a.Email + " to change.");
                kind = list.Kind;
            }
            var unknown = ids.Concat(Ids(r["addTrackIds"])).Where(i => Data.TrackById(i) == null).ToList();
            if (unknown.Count > 0) return Fail("Unknown track id(s): " + string.Join(", ", unknown) + ".");
            if (action is "createplaylist" or "renameplaylist")
            {
                if (string.IsNullOrEmpty(name)) return Fail("Please give the " + kind + " a name.");
                if (Data.ListsOf(a.Email).Any(l => l.Kind == kind && l != list && l.Title.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    return Fail("A " + kind + " named " + name + " already exists.");
            }
            switch (action)
            {
                case "createplaylist":
                    list = Data.AddList(a.Email, kind, name, ids);
                    return Done(list, "Created " + kind + " " + name + " with " + ids.Count + " track(s).");
                case "renameplaylist":
                    string old = list.Title;
                    Data.Change(() => list.Title = name);
                    return Done(list, "Renamed " + old + " to " + name + ".");
                case "updateplaylist":
                    Data.Change(() =>
                    {
                        if (r["trackIds"] != null) list.TrackIds = ids;
                        list.TrackIds.AddRange(Ids(r["addTrackIds"]).Where(i => !list.TrackIds.Contains(i)));
                        list.TrackIds.RemoveAll(Ids(r["removeTrackIds"]).Contains);
                    });
                    return Done(list, "Updated " + list.Title + ": " + list.TrackIds.Count + " track(s).");
                case "deleteplaylist":
                    Data.Change(() => Data.Accounts.Lists.Remove(list));
                    return Done(null, "Deleted " + list.Title + ".");
                default:
                    return Fail("Unknown action " + r["action"] + " on " + r.Path + ".");
            }
        }

        /// <summary>
        /// Track ids from "1,2 3"; "?trackId=7" gives 7 (the program's id forms); anything else gives -1.
        /// </summary>
        private static List<int> Ids(string text) =>
            (text ?? "").Split(new[] { ',', ';', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.TryParse(s.Replace("trackId=", "").Trim('?'), out int i) ? i : -1).ToList();

        #endregion

        #region Media, pictures, usage and play reports

        /// <summary>
        /// streamTrack.do / downloadTrack.do?trackId=N: the track's file with Content-Length; a Range
        /// answers 206 with those bytes only (an end past the file, as 006 sends, stops at the last byte).
        /// </summary>
        public static IResult MediaFile(Req r, string kind)
        {
            var t = int.TryParse(r["trackId"], out int id) ? Data.TrackById(id) : null;
            if (t == null) return Results.Text("No track " + r["trackId"] + " in the catalogue.\n", "text/plain", statusCode: 404);
            if (!HttpMethods.IsHead(r.C.Request.Method))
                Data.Record(kind, r.C, new Dictionary<string, string>(r.F) { ["range"] = r.C.Request.Headers.Range.ToString() }, AccountOf(r)?.Email, t.Id);
            if (Media.BytesPerSecond > 0 && kind == "download")
                return Results.File(new Media.SlowStream(Media.FileOf(MediaDir, t.Id)), "audio/x-ms-wma", enableRangeProcessing: true);
            return Results.File(Media.FileOf(MediaDir, t.Id), "audio/x-ms-wma", enableRangeProcessing: true);
        }

        /// <summary>
        /// cdn.musicplayer.example/images/{artists|albums|flags}/{artist id, album id or country}.png
        /// </summary>
        public static IResult Picture(string kind, string name)
        {
            bool known = kind switch
            {
                "artists" => Data.Catalogue.Artists.Any(x => x.Id.ToString() == name),
                "albums" => Data.Catalogue.Albums.Any(x => x.Id.ToString() == name),
                "flags" => Data.Accounts.Countries.Any(x => x.Code.Equals(name, StringComparison.OrdinalIgnoreCase)),
                _ => false
            };
            return known ? Results.File(Media.Png(kind + "/" + name.ToLowerInvariant()), "image/png") : Results.NotFound();
        }

        /// <summary>
        /// usage.example/AppUsageDataServlet?type=..&amp;source=..&amp;version=..: recorded.
        /// </summary>
        public static IResult Usage(Req r)
        {
            var rec = Data.Record("usage", r.C, r.F);
            return Results.Text($"OK usage #{rec.Seq} type={r["type"]} source={r["source"]} version={r["version"]}\n", "text/plain");
        }

        /// <summary>
        /// tracking.example/tracklog/log_track_play.php, form track_id: recorded; answers the play count.
        /// </summary>
        public static IResult PlayReport(Req r)
        {
            var ids = Ids(r.Any("track_id", "trackId"));
            var t = ids.Count == 1 ? Data.TrackById(ids[0]) : null;
            if (t == null) return Xml(new XElement("TrackLog", X("Status", "error"), X("ErrorMessage", "No track " + r.Any("track_id", "trackId") + " in the catalogue.")));
            Data.Record("play", r.C, r.F, AccountOf(r)?.Email, t.Id);
            return Xml(new XElement("TrackLog", X("Status", "success"), X("TrackId", t.Id), X("PlayCount", Data.PlayCounts()[t.Id])));
        }

        /// <summary>
        /// license.example (PlayReady rightsmanager.asmx): always refused, 403 with a SOAP fault.
        /// </summary>
        public static IResult LicenceRefused(Req r)
        {
            Data.Record("refused", r.C, new Dictionary<string, string> { ["soapAction"] = r.C.Request.Headers["SOAPAction"].ToString(), ["bodyLength"] = r.Body.Length.ToString() });
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            return Xml(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap.NamespaceName),
                new XElement(soap + "Body", new XElement(soap + "Fault", X("faultcode", "soap:Client"),
                    X("faultstring", $"Licence refused for {r.Host}{r.Path} ({r.Body.Length} bytes of challenge): this stand-in grants no licence."),
                    new XElement("detail", X("StatusCode", "0x8004C600"))))), 403);
        }

        #endregion
    }
}
