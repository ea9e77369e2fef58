// Stand-in: replaces the music portal and account servers (portal.example, portal.musicservice.example,
// www.music-store.example, www.music-portal.example, accounts.example, usage.example, tracking.example,
// cdn.musicplayer.example, license.example, cert.example) for local runs. It listens on 127.0.0.1 and the
// program reaches it through HTTP_PROXY (and HTTPS_PROXY)=http://127.0.0.1:PORT, so each request is routed
// here by its Host and path and no address in the program is rewritten. README.md lists the routes.
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace Portal
{
    public static class Program
    {
        private static readonly string[] Verbs = { "GET", "POST", "HEAD" };

        /// <summary>
        /// A route handler that reads the request's fields first.
        /// </summary>
        private static Delegate D(Func<Req, IResult> handler) => async (HttpContext c) => handler(await Req.Read(c));

        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var config = builder.Configuration;
            int port = config.GetValue("Port", 5080);
            builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, port, l => l.Use(next => c => Tunnel.Serve(c, next))));
            var app = builder.Build();

            string mediaDir = config.GetValue("MediaDir", "");
            Site.Data = new Store(Path.Combine(AppContext.BaseDirectory, config.GetValue("DataDir", "data")), TimeSpan.FromMinutes(config.GetValue("SessionMinutes", 30)), config.GetValue("StateFile", ""));
            Site.Version = config.GetValue("Version", "VS.2013.08.07.002");
            Site.DefaultCountry = config.GetValue("DefaultCountry", "GB");
            Site.InvitationRequired = config.GetValue("InvitationRequired", false);
            Site.RadioSize = config.GetValue("RadioSize", 12);
            Site.MediaDir = Media.Generate(Site.Data, string.IsNullOrWhiteSpace(mediaDir) ? Path.Combine(Path.GetTempPath(), "lanbevik-portal-media") : mediaDir);
            string caFile = config.GetValue("CaFile", "");
            Tunnel.MakeCa(caFile = string.IsNullOrWhiteSpace(caFile) ? Path.Combine(Path.GetTempPath(), "lanbevik-portal-ca.pem") : caFile);
            Console.WriteLine($"Portal stand-in: {Site.Data.Catalogue.Tracks.Count} tracks, {Site.Data.Accounts.Accounts.Count} accounts, media in {Site.MediaDir}; HTTP_PROXY=HTTPS_PROXY=http://127.0.0.1:{port}, SSL_CERT_FILE={caFile}");

            app.Use(async (c, next) =>
            {
                c.Response.OnStarting(() => { Site.Data.Save(); return Task.CompletedTask; });
                await next();
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Scheme}://{c.Request.Host}{c.Request.Path}{c.Request.QueryString}{(c.Request.Headers.Range.Count > 0 ? " [" + c.Request.Headers.Range + "]" : "")} -> {c.Response.StatusCode}");
            });

            // On any host: what was recorded (?kind=usage|play|download|stream|ad|bug|mail|signin|signup|refused); DELETE clears it.
            app.MapGet("/_recorded", (HttpContext c) => Results.Json(Site.Data.RecordedOf(c.Request.Query["kind"].FirstOrDefault())));
            app.MapDelete("/_recorded", () => { Site.Data.ClearRecorded(); return Results.Text("cleared\n"); });
            // On any host: the rate downloads are sent at (bytes a second, 0: at once).
            Media.BytesPerSecond = config.GetValue("BytesPerSecond", 0);
            app.MapGet("/_throttle", (HttpContext c) => { Media.BytesPerSecond = int.Parse(c.Request.Query["bytesPerSecond"].FirstOrDefault() ?? "0"); return Results.Text("throttle " + Media.BytesPerSecond + "\n"); });

            // The portal and account hosts share the paths: the program sends sign-in to portal.example
            // and accounts.example, the session check to portal.musicservice.example, ...
            var portal = app.MapGroup("").RequireHost(Site.PortalHosts);
            portal.MapMethods("/SignInUserAction.do", Verbs, D(Accounts.SignIn));
            portal.MapMethods("/SignUpUserAction.do", Verbs, D(Accounts.SignUp));
            portal.MapMethods("/forgotPasswordUserAction.do", Verbs, D(Accounts.ForgotPassword));
            portal.MapMethods("/logoutUserAction.do", Verbs, D(Accounts.Logout));
            portal.MapMethods("/trialPeriod.do", Verbs, D(Accounts.Trial));
            portal.MapMethods("/albumDetail.do", Verbs, D(Music.AlbumDetail));
            portal.MapMethods("/artistDetail.do", Verbs, D(Pages.Artist));
            portal.MapMethods("/autoComplete.do", Verbs, D(Music.Suggestions));
            portal.MapMethods("/playlist.do", Verbs, D(Music.Playlist));
            portal.MapMethods("/streamTrack.do", Verbs, D(r => Music.MediaFile(r, "stream")));
            portal.MapMethods("/downloadTrack.do", Verbs, D(r => Music.MediaFile(r, "download")));
            portal.MapMethods("/advertisement.do", Verbs, D(Pages.Advertisement));
            portal.MapMethods("/reportIssue.do", Verbs, D(Pages.ReportIssue));
            portal.MapMethods("/search.do", Verbs, D(Pages.Search));
            portal.MapMethods("/allAvailable.do", Verbs, D(Pages.AllAvailable));
            portal.MapMethods("/loginUserAction.do", Verbs, D(Pages.WhatsNew));
            portal.MapMethods("/chartAction.do", Verbs, D(Pages.Chart));
            portal.MapMethods("/UserHome.do", Verbs, D(Pages.UserHome));
            portal.MapMethods("/faq.jsp", Verbs, D(Pages.Info));
            portal.MapMethods("/legal.html", Verbs, D(Pages.Info));
            portal.MapMethods("/customer/app/v3/no_connection.html", Verbs, D(Pages.Info));
            portal.MapMethods("/", Verbs, D(Pages.Home));

            app.MapMethods("/User_Guide/UserGuide.html", Verbs, D(Pages.Info)).RequireHost("cdn.musicplayer.example");
            app.MapMethods("/images/{kind}/{name}.png", Verbs, (Func<string, string, IResult>)Music.Picture).RequireHost("cdn.musicplayer.example");
            app.MapMethods("/AppUsageDataServlet", Verbs, D(Music.Usage)).RequireHost("usage.example");
            app.MapMethods("/tracklog/log_track_play.php", Verbs, D(Music.PlayReport)).RequireHost("tracking.example");
            app.Map("/{**rest}", D(Music.LicenceRefused)).RequireHost("license.example");
            app.Map("/{**rest}", D(Accounts.CertificateRefused)).RequireHost("cert.example");

            app.MapFallback("{**path}", async (HttpContext c) =>
            {
                var r = await Req.Read(c);
                var answer = !Site.PortalHosts.Concat(Site.OtherHosts).Contains(r.Host)
                    ? Results.Text($"The portal stand-in does not serve {r.Host}; it serves {string.Join(", ", Site.PortalHosts.Concat(Site.OtherHosts))}.\n", "text/plain", statusCode: 502)
                    : Site.PortalHosts.Contains(r.Host) && r.Path.Contains("trial", StringComparison.OrdinalIgnoreCase) ? Accounts.Trial(r)
                    : Pages.Html(r, "Not found", $"<p>The portal stand-in has no page at {Site.H(r.Host + r.Path)}.</p>", 404);
                await answer.ExecuteAsync(c);
            });

            app.Run();
        }
    }

    /// <summary>
    /// Settings and helpers shared by the handlers.
    /// </summary>
    public static class Site
    {
        public static readonly string[] PortalHosts = { "portal.example", "portal.musicservice.example", "www.music-store.example", "www.music-portal.example", "accounts.example" };
        public static readonly string[] OtherHosts = { "usage.example", "tracking.example", "cdn.musicplayer.example", "license.example", "cert.example" };
        public const string SessionCookie = "LanbevikSession";

        public static Store Data;
        public static string Version, DefaultCountry, MediaDir;
        public static bool InvitationRequired;
        public static int RadioSize;

        public static string H(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
        public static string E(string s) => Uri.EscapeDataString(s ?? "");
        public static string PortalUrl(string pathAndQuery) => "http://portal.example" + pathAndQuery;
        public static string MusicService(string pathAndQuery) => "http://portal.musicservice.example" + pathAndQuery;
        public static string Cdn(string path) => "http://cdn.musicplayer.example" + path;

        /// <summary>
        /// An element whose text has no line break; a null value gives no element.
        /// </summary>
        public static XElement X(string name, object value) => value == null ? null
            : new XElement(name, (value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)).Replace('\r', ' ').Replace('\n', ' '));

        /// <summary>
        /// An XML answer: the declaration and the whole document on one line.
        /// </summary>
        public static IResult Xml(XElement root, int status = 200) =>
            Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + root.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", Encoding.UTF8, status);

        /// <summary>
        /// A track in the radio and playlist answers: the PlaylistItem members the program uses.
        /// DownloadUrl's query is only trackId=N (the program takes the id after its first '=').
        /// </summary>
        public static XElement TrackX(Track t)
        {
            var album = Data.AlbumOf(t);
            var artist = Data.ArtistById(album.ArtistId);
            return new XElement("Track", X("TrackId", t.Id), X("CallBackId", t.Id), X("Title", t.Title), X("Artist", artist.Name), X("ArtistId", artist.Id),
                X("Album", album.Title), X("AlbumId", album.Id), X("Genre", Data.GenreOf(artist).Name), X("TrackNumber", t.Number),
                X("Duration", TimeSpan.FromSeconds(t.Seconds).ToString("c")), X("FileSize", new FileInfo(Media.FileOf(MediaDir, t.Id)).Length), X("IsDRM", t.IsDrm),
                X("MediaSource", PortalUrl("/streamTrack.do?trackId=" + t.Id)), X("DownloadUrl", PortalUrl("/downloadTrack.do?trackId=" + t.Id)),
                X("AlbumUrl", PortalUrl($"/albumDetail.do?ver={Version}&action=albumDetail&albumId={album.Id}")), X("AlbumArtUrl", Cdn($"/images/albums/{album.Id}.png")));
        }

        /// <summary>
        /// The request's session: the session cookie, else an authId/sessionId field, else the session of
        /// the machineid in the address; with orLatest, else the session opened last (the program's
        /// requests to the other portal hosts carry no cookie of the host it signed in on).
        /// </summary>
        public static Session SessionOf(Req r, bool orLatest) =>
            Data.FindSession(r.C.Request.Cookies[SessionCookie]) ?? Data.FindSession(r.Any("authId", "sessionId"))
            ?? Data.SessionOfMachine(r["machineid"]) ?? (orLatest ? Data.LatestSession() : null);

        public static Account AccountOf(Req r) => SessionOf(r, true) is Session s ? Data.AccountByEmail(s.Email) : null;
    }

    /// <summary>
    /// A request's fields: its query, then its body's name=value pairs (form or not), names without case.
    /// </summary>
    public sealed class Req
    {
        public HttpContext C;
        public string Host, Path, Body = "";
        public Dictionary<string, string> F = new(StringComparer.OrdinalIgnoreCase);

        public string this[string key] => F.TryGetValue(key, out var v) ? v : null;
        public string Any(params string[] keys) => keys.Select(k => this[k]).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))?.Trim();
        public bool Is(string action) => string.Equals(this["action"], action, StringComparison.OrdinalIgnoreCase);
        public string Ver => this["ver"] ?? Site.Version;

        public static async Task<Req> Read(HttpContext c)
        {
            var r = new Req { C = c, Host = c.Request.Host.Host.ToLowerInvariant(), Path = c.Request.Path.Value ?? "/" };
            foreach (var kv in c.Request.Query) r.F[kv.Key] = kv.Value.ToString();
            if (HttpMethods.IsPost(c.Request.Method))
            {
                r.Body = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
                if (r.Body.Contains('=') && !r.Body.TrimStart().StartsWith('<'))
                    foreach (var kv in QueryHelpers.ParseQuery(r.Body)) r.F[kv.Key] = kv.Value.ToString();
            }
            return r;
        }
    }
}
