// Stand-in: replaces the music portal and account servers (portal.example, accounts.example, ...) for
// local runs. The portal's HTML pages shown in the program's embedded browser, each built from the
// request and the data.
using System.Text;
using static Portal.Site;

namespace Portal
{
    public static class Pages
    {
        /// <summary>
        /// A page with the portal's links (on the host asked) and the functions the program calls with
        /// InvokeScript: checkdraging() (title being dragged, or empty), onDrag(action), setTrackIds(ids);
        /// notify(text) hands text to the program through window.external.notify.
        /// </summary>
        public static IResult Html(Req r, string title, string body, int status = 200)
        {
            string v = E(r.Ver), h = "http://" + r.Host, who = AccountOf(r)?.Name;
            string links = string.Join(" | ", new[] { ("/?ver=" + v, "Search"), ("/allAvailable.do?ver=" + v + "&amp;action=getAvailableMusic", "All available music"),
                ("/loginUserAction.do?ver=" + v + "&amp;action=whatsNewPage", "What's new"), ("/chartAction.do?ver=" + v + "&amp;action=chart", "Charts"),
                ("/UserHome.do?ver=" + v, "My Lanbevik"), ("/playlist.do?ver=" + v + "&amp;action=playlistHome", "Share lists"), ("/faq.jsp", "Support") }
                .Select(l => $"<a href=\"{h}{l.Item1}\">{l.Item2}</a>"));
            return Results.Content($@"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>Lanbevik - {H(title)}</title>
<script>
var dragged = '', dropAction = 'none', libraryTrackIds = '';
function checkdraging() {{ return dragged; }}
function onDrag(action) {{ dropAction = action; dragged = ''; }}
function setTrackIds(ids) {{ libraryTrackIds = ids; }}
function notify(text) {{ if (window.external && window.external.notify) window.external.notify(text); }}
</script></head>
<body>
<p>{links}</p>
<p>{(who == null ? "Not signed in." : "Signed in as " + H(who) + ".")}</p>
<h1>{H(title)}</h1>
{body}
<p><small>{H(r.Host)} - version {H(r.Ver)} - <a href=""{h}/legal.html"">Legal</a></small></p>
</body></html>
", "text/html; charset=utf-8", Encoding.UTF8, status);
        }

        /// <summary>
        /// Tracks in a table; each row carries its track id and its download address.
        /// </summary>
        private static string Table(IEnumerable<Track> tracks, Req r, Func<Track, string> extra = null)
        {
            var sb = new StringBuilder("<table>\n<tr><th>Track</th><th>Artist</th><th>Album</th><th>Time</th><th>Genre</th><th></th></tr>\n");
            foreach (var t in tracks)
            {
                var album = Data.AlbumOf(t);
                var artist = Data.ArtistById(album.ArtistId);
                sb.Append($"<tr data-track-id=\"{t.Id}\" onmousedown=\"dragged=this.cells[0].innerText\"><td>{H(t.Title)}{(t.IsDrm ? " (protected)" : "")}</td>")
                  .Append($"<td><a href=\"http://{r.Host}/artistDetail.do?ver={E(r.Ver)}&amp;artistId={artist.Id}\">{H(artist.Name)}</a></td>")
                  .Append($"<td><a href=\"http://{r.Host}/albumDetail.do?ver={E(r.Ver)}&amp;action=albumDetail&amp;albumId={album.Id}\">{H(album.Title)}</a></td>")
                  .Append($"<td>{t.Seconds / 60}:{t.Seconds % 60:00}</td><td>{H(Data.GenreOf(artist).Name)}</td>")
                  .Append($"<td><a href=\"{PortalUrl("/downloadTrack.do?trackId=" + t.Id)}\">download</a> {extra?.Invoke(t)}</td></tr>\n");
            }
            return sb.Append("</table>").ToString();
        }

        #region Catalogue pages

        /// <summary>
        /// The home (portal.example?ver=...): search form, featured radios, newest albums.
        /// </summary>
        public static IResult Home(Req r)
        {
            return Html(r, "Search music", $"<form action=\"http://{r.Host}/search.do\"><input type=\"hidden\" name=\"ver\" value=\"{H(r.Ver)}\"><input name=\"searchText\"> <input type=\"submit\" value=\"Search\"></form>\n" +
                "<h2>Featured radios</h2>\n<ul>" + string.Concat(Data.Catalogue.Radios.Select(x => $"<li>{H(x.Title)} (around {H(Data.ArtistById(x.ArtistId).Name)})</li>")) + "</ul>\n" +
                "<h2>Newest albums</h2>\n<ul>" + string.Concat(Data.Catalogue.Albums.OrderByDescending(a => a.Year).ThenBy(a => a.Id).Take(3).Select(a => $"<li>{H(a.Title)} - {H(Data.ArtistById(a.ArtistId).Name)} ({a.Year})</li>")) + "</ul>");
        }

        /// <summary>
        /// search.do?searchText=...: tracks whose title, artist, album or genre holds the text.
        /// </summary>
        public static IResult Search(Req r)
        {
            string text = r.Any("searchText", "term", "q", "searchTerm") ?? "";
            var found = Data.Catalogue.Tracks.Where(t => text.Length > 0 &&
                new[] { t.Title, Data.ArtistOf(t).Name, Data.AlbumOf(t).Title, Data.GenreOf(Data.ArtistOf(t)).Name }.Any(s => s.Contains(text, StringComparison.OrdinalIgnoreCase))).ToList();
            return Html(r, "Search: " + text, $"<p>{found.Count} track(s) for \"{H(text)}\".</p>\n" + Table(found, r));
        }

        public static IResult AllAvailable(Req r)
        {
            return Html(r, "All available music", $"<p>{Data.Catalogue.Tracks.Count} tracks on {Data.Catalogue.Albums.Count} albums.</p>\n" +
                Table(Data.Catalogue.Tracks.OrderBy(t => Data.ArtistOf(t).Name).ThenBy(t => t.AlbumId).ThenBy(t => t.Number), r));
        }

        /// <summary>
        /// loginUserAction.do?action=whatsNewPage: the tracks of the latest year's albums.
        /// </summary>
        public static IResult WhatsNew(Req r)
        {
            int year = Data.Catalogue.Albums.Max(a => a.Year);
            return Html(r, "What's new in " + year, Table(Data.Catalogue.Tracks.Where(t => Data.AlbumOf(t).Year == year), r));
        }

        /// <summary>
        /// chartAction.do?action=chart: the tracks most reported played to tracking.example.
        /// </summary>
        public static IResult Chart(Req r)
        {
            var plays = Data.PlayCounts();
            return Html(r, "Charts", $"<p>{plays.Values.Sum()} play(s) reported.</p>\n" +
                Table(Data.Catalogue.Tracks.OrderByDescending(t => plays.GetValueOrDefault(t.Id)).ThenBy(t => t.Id).Take(10), r, t => plays.GetValueOrDefault(t.Id) + " play(s)"));
        }

        /// <summary>
        /// albumDetail.do?action=albumDetail&amp;albumId=N (a track's AlbumUrl).
        /// </summary>
        public static IResult Album(Req r)
        {
            var album = Data.Catalogue.Albums.FirstOrDefault(a => a.Id.ToString() == r["albumId"]);
            if (album == null) return Html(r, "Album not found", $"<p>No album {H(r["albumId"])} in the catalogue.</p>", 404);
            return Html(r, album.Title, $"<p><img src=\"{Cdn($"/images/albums/{album.Id}.png")}\" alt=\"\"> {H(Data.ArtistById(album.ArtistId).Name)}, {album.Year}</p>\n" +
                Table(Data.Catalogue.Tracks.Where(t => t.AlbumId == album.Id).OrderBy(t => t.Number), r));
        }

        /// <summary>
        /// artistDetail.do?artistId=N (a radio's ArtistBiographyURL).
        /// </summary>
        public static IResult Artist(Req r)
        {
            var artist = Data.Catalogue.Artists.FirstOrDefault(a => a.Id.ToString() == r["artistId"]);
            if (artist == null) return Html(r, "Artist not found", $"<p>No artist {H(r["artistId"])} in the catalogue.</p>", 404);
            return Html(r, artist.Name, $"<p><img src=\"{Cdn($"/images/artists/{artist.Id}.png")}\" alt=\"\"> {H(Data.GenreOf(artist).Name)}</p>\n<p>{H(artist.Biography)}</p>\n" + Table(Data.TracksOfArtist(artist.Id), r));
        }

        #endregion

        #region Account pages

        /// <summary>
        /// UserHome.do: the session's account, its lists and its recent plays.
        /// </summary>
        public static IResult UserHome(Req r)
        {
            var a = AccountOf(r);
            if (a == null) return Html(r, "My Lanbevik", "<p>Please sign in to see your page.</p>", 401);
            var lists = Data.ListsOf(a.Email);
            var played = Data.RecordedOf("play").Where(x => x.Account == a.Email).Reverse().Select(x => Data.TrackById(x.TrackId.Value)).Distinct().Take(5);
            return Html(r, "My Lanbevik", $"<p>{H(a.Name)}, {H(a.Email)}, {H(Data.CountryOf(a).Name)}.</p>\n<p>{lists.Count(l => l.Kind == "playlist")} playlist(s), {lists.Count(l => l.Kind != "playlist")} share list(s), {Data.SubscribedBy(a.Email).Count} subscription(s).</p>\n<h2>Recently played</h2>\n" + Table(played, r));
        }

        /// <summary>
        /// playlist.do?action=playlistHome: the account's share lists and those it subscribes to.
        /// </summary>
        public static IResult PlaylistHome(Req r, Account a)
        {
            if (a == null) return Html(r, "Share lists", "<p>Please sign in to see your share lists.</p>", 401);
            var lists = Data.ListsOf(a.Email).Where(l => l.Kind != "playlist").Concat(Data.SubscribedBy(a.Email));
            return Html(r, "Share lists of " + a.Name, string.Join("\n", lists.Select(l =>
                $"<h2 data-sharelist-id=\"{l.Id}\">{H(l.Title)}{(l.Owner == a.Email ? "" : " (by " + H(Data.AccountByEmail(l.Owner)?.Name) + ")")}</h2>\n" +
                Table(l.TrackIds.Select(Data.TrackById).Where(t => t != null), r))));
        }

        #endregion

        #region Other pages

        /// <summary>
        /// faq.jsp, legal.html, customer/app/v3/no_connection.html, and the user guide
        /// (cdn.musicplayer.example/User_Guide/UserGuide.html).
        /// </summary>
        public static IResult Info(Req r)
        {
            var d = Data.Catalogue;
            return r.Path.ToLowerInvariant() switch
            {
                "/faq.jsp" => Html(r, "Support", $"<h2>How do I sign in?</h2><p>With the email and password of your account ({Data.Accounts.Accounts.Count} accounts are known).</p>\n" +
                    $"<h2>Where is the music available?</h2><p>In {H(string.Join(", ", Data.Accounts.Countries.Where(k => k.Available).Select(k => k.Name)))}.</p>\n" +
                    $"<h2>Why does a protected track not play?</h2><p>Its licence is refused ({d.Tracks.Count(t => t.IsDrm)} protected tracks).</p>"),
                "/legal.html" => Html(r, "Legal", $"<p>The {d.Tracks.Count} tracks of this catalogue are made-up samples served by the portal stand-in.</p>"),
                "/user_guide/userguide.html" => Html(r, "User guide", $"<h2>Find music</h2><p>Type three letters or more in the search box for suggestions from the {d.Tracks.Count} tracks of the portal or from your library.</p>\n" +
                    $"<h2>Radio</h2><p>A radio made from a track plays its artist and others of the same genre; {d.Radios.Count} radios are featured.</p>\n<h2>Downloads</h2><p>Downloads pause and resume where they stopped.</p>"),
                _ => Html(r, "No connection", $"<p>The page asked from {H(r.Host)} could not be reached. Check the connection and try again.</p>")
            };
        }

        /// <summary>
        /// advertisement.do?region=..&amp;album=..&amp;artist=..&amp;genre=..&amp;track=.. (an ad Source):
        /// recorded; recommends an album close to the playing track's.
        /// </summary>
        public static IResult Advertisement(Req r)
        {
            Data.Record("ad", r.C, r.F);
            bool Is(string a, string key) => a.Equals(r[key]?.Trim(), StringComparison.OrdinalIgnoreCase);
            var track = Data.Catalogue.Tracks.FirstOrDefault(t => Is(t.Title, "track"));
            var artist = track != null ? Data.ArtistOf(track) : Data.Catalogue.Artists.FirstOrDefault(a => Is(a.Name, "artist"));
            var genre = artist != null ? Data.GenreOf(artist) : Data.Catalogue.Genres.FirstOrDefault(g => Is(g.Name, "genre"));
            var current = track != null ? Data.AlbumOf(track) : Data.Catalogue.Albums.FirstOrDefault(a => Is(a.Title, "album"));
            var pick = Data.Catalogue.Albums.Where(a => a != current)
                .OrderBy(a => a.ArtistId == artist?.Id ? 0 : Data.ArtistById(a.ArtistId).GenreId == genre?.Id ? 1 : 2).ThenByDescending(a => a.Year).ThenBy(a => a.Id).First();
            string because = track != null ? "you are listening to " + track.Title : artist != null ? "you like " + artist.Name : genre != null ? "you like " + genre.Name : "it is new";
            return Html(r, "Advertisement (" + (r["region"] ?? "any region") + ")", $"<p>Because {H(because)}: <a href=\"http://{r.Host}/albumDetail.do?ver={E(r.Ver)}&amp;action=albumDetail&amp;albumId={pick.Id}\">{H(pick.Title)}</a> by {H(Data.ArtistById(pick.ArtistId).Name)} ({pick.Year}).</p>");
        }

        /// <summary>
        /// reportIssue.do?action=reportBugNew&amp;description=...: recorded.
        /// </summary>
        public static IResult ReportIssue(Req r)
        {
            string text = r["description"] ?? "";
            var rec = Data.Record("bug", r.C, r.F, AccountOf(r)?.Email);
            return Html(r, "Report a bug", $"<p>Report #{rec.Seq} recorded ({text.Length} characters):</p>\n<blockquote>{H(text)}</blockquote>\n<p><button onclick=\"notify('&lt;DataFormSubmitted/&gt;')\">Done</button></p>");
        }

        #endregion
    }
}
