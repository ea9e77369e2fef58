// Stand-in: replaces the music portal and account servers (portal.example, accounts.example, ...) for
// local runs. The data (data/catalogue.json, data/accounts.json) and the state kept while it runs:
// sessions, signed-up accounts, playlists and share lists, recorded requests (in the state file, when set).
using System.Text.Json;

namespace Portal
{
    public sealed record Genre(int Id, string Name);
    public sealed record Artist(int Id, string Name, int GenreId, string Biography);
    public sealed record Album(int Id, string Title, int ArtistId, int Year);
    public sealed record Track(int Id, string Title, int AlbumId, int Number, int Seconds, bool IsDrm);
    public sealed record Radio(int Id, string Title, int ArtistId);
    public sealed record Country(string Code, string Name, bool Available);
    public sealed record Account(string Email, string Password, string Name, string Country);
    public sealed class Invitation { public string Code { get; set; } public string Email { get; set; } public List<string> UsedBy { get; set; } = new(); }
    public sealed class UserList { public int Id { get; set; } public string Owner { get; set; } public string Kind { get; set; } public string Title { get; set; } public List<int> TrackIds { get; set; } = new(); public List<string> Subscribers { get; set; } = new(); }
    public sealed record Catalogue(List<Genre> Genres, List<Artist> Artists, List<Album> Albums, List<Track> Tracks, List<Radio> Radios);
    public sealed record AccountsFile(List<Country> Countries, List<Account> Accounts, List<Invitation> Invitations, List<UserList> Lists);
    public sealed class Session { public string Id; public string Email; public bool Remember; public DateTime LastSeen; }

    /// <summary>
    /// A request the stand-in recorded: usage ping, play report, download, stream, ad, bug report,
    /// mail, sign-in, sign-up, refusal.
    /// </summary>
    public sealed class Recorded
    {
        public long Seq { get; set; }
        public DateTime Time { get; set; }
        public string Kind { get; set; }
        public string Url { get; set; }
        public string Account { get; set; }
        public int? TrackId { get; set; }
        public Dictionary<string, string> Fields { get; set; }
    }

    /// <summary>
    /// What the state file holds: the accounts with their lists, the sessions and the records.
    /// </summary>
    public sealed class State
    {
        public AccountsFile Accounts { get; set; }
        public Dictionary<string, Session> Sessions { get; set; }
        public Dictionary<string, string> Machines { get; set; }
        public Dictionary<string, DateTime> FirstSeen { get; set; }
        public List<Recorded> Recorded { get; set; }
        public string Latest { get; set; }
        public int NextListId { get; set; }
    }

    /// <summary>
    /// The catalogue, the accounts and the state, read from the state file at start when there is one;
    /// every change goes through one lock.
    /// </summary>
    public sealed class Store
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Session> _sessions = new();
        private readonly Dictionary<string, string> _machines = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DateTime> _firstSeen = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<Recorded> _recorded = new();
        private readonly TimeSpan _sessionLife;
        private readonly string _stateFile;
        private readonly JsonSerializerOptions _stateOptions = new JsonSerializerOptions { IncludeFields = true };
        private string _latest;
        private int _nextListId = 101;

        public Catalogue Catalogue { get; }
        public AccountsFile Accounts { get; }

        public Store(string dataDir, TimeSpan sessionLife, string stateFile)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            Catalogue = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(Path.Combine(dataDir, "catalogue.json")), options);
            Accounts = JsonSerializer.Deserialize<AccountsFile>(File.ReadAllText(Path.Combine(dataDir, "accounts.json")), options);
            _sessionLife = sessionLife;
            _stateFile = stateFile;
            foreach (var list in Accounts.Lists) list.Id = _nextListId++;
            if (string.IsNullOrEmpty(stateFile) || !File.Exists(stateFile)) return;
            var state = JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), _stateOptions);
            Accounts = state.Accounts;
            foreach (var kv in state.Sessions) _sessions[kv.Key] = kv.Value;
            foreach (var kv in state.Machines) _machines[kv.Key] = kv.Value;
            foreach (var kv in state.FirstSeen) _firstSeen[kv.Key] = kv.Value;
            _recorded.AddRange(state.Recorded);
            _latest = state.Latest;
            _nextListId = state.NextListId;
        }

        /// <summary>
        /// Writes the state to the state file (when there is one), for the next start.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(_stateFile)) return;
            lock (_lock)
            {
                var state = new State { Accounts = Accounts, Sessions = _sessions, Machines = _machines, FirstSeen = _firstSeen, Recorded = _recorded, Latest = _latest, NextListId = _nextListId };
                File.WriteAllText(_stateFile + ".new", JsonSerializer.Serialize(state, _stateOptions));
                File.Move(_stateFile + ".new", _stateFile, true);
            }
        }

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        #region Catalogue

        public Track TrackById(int id) => Catalogue.Tracks.FirstOrDefault(t => t.Id == id);
        public Album AlbumOf(Track t) => Catalogue.Albums.First(a => a.Id == t.AlbumId);
        public Artist ArtistById(int id) => Catalogue.Artists.FirstOrDefault(a => a.Id == id);
        public Artist ArtistOf(Track t) => ArtistById(AlbumOf(t).ArtistId);
        public Genre GenreOf(Artist a) => Catalogue.Genres.First(g => g.Id == a.GenreId);
        public Country CountryOf(Account a) => Accounts.Countries.FirstOrDefault(c => Same(c.Code, a.Country)) ?? new Country(a.Country, a.Country, false);

        /// <summary>
        /// An artist's tracks in catalogue order (album, number).
        /// </summary>
        public IEnumerable<Track> TracksOfArtist(int artistId) => Catalogue.Tracks.Where(t => AlbumOf(t).ArtistId == artistId).OrderBy(t => t.AlbumId).ThenBy(t => t.Number);

        public Dictionary<int, int> PlayCounts() => RecordedOf("play").Where(r => r.TrackId.HasValue).GroupBy(r => r.TrackId.Value).ToDictionary(g => g.Key, g => g.Count());

        #endregion

        #region Accounts and sessions

        public Account AccountByEmail(string email) { lock (_lock) return Accounts.Accounts.FirstOrDefault(a => Same(a.Email, email)); }
        public void AddAccount(Account account) { lock (_lock) Accounts.Accounts.Add(account); }

        /// <summary>
        /// Opens a session, bound to the machine id when one is given (the session check finds it so).
        /// </summary>
        public Session StartSession(Account account, bool remember, string machineId)
        {
            lock (_lock)
            {
                var s = new Session { Id = Guid.NewGuid().ToString("N"), Email = account.Email, Remember = remember, LastSeen = DateTime.UtcNow };
                _sessions[s.Id] = s;
                _latest = s.Id;
                if (!string.IsNullOrEmpty(machineId)) _machines[machineId] = s.Id;
                return s;
            }
        }

        /// <summary>
        /// The live session with this id; a session without "remember me" ends after SessionMinutes unused.
        /// </summary>
        public Session FindSession(string id)
        {
            lock (_lock)
            {
                if (id == null || !_sessions.TryGetValue(id, out var s)) return null;
                if (!s.Remember && DateTime.UtcNow - s.LastSeen > _sessionLife) { _sessions.Remove(id); return null; }
                s.LastSeen = DateTime.UtcNow;
                return s;
            }
        }

        public Session SessionOfMachine(string machineId) { lock (_lock) return machineId != null && _machines.TryGetValue(machineId, out var id) ? FindSession(id) : null; }
        public Session LatestSession() => FindSession(_latest);

        public void EndSession(Session s)
        {
            lock (_lock)
            {
                _sessions.Remove(s.Id);
                foreach (var key in _machines.Where(kv => kv.Value == s.Id).Select(kv => kv.Key).ToList()) _machines.Remove(key);
                if (_latest == s.Id) _latest = _sessions.Values.OrderByDescending(x => x.LastSeen).FirstOrDefault()?.Id;
            }
        }

        /// <summary>
        /// Takes the invitation code for the email (an invitation without email is open to any), or null.
        /// </summary>
        public Invitation UseInvitation(string code, string email)
        {
            lock (_lock)
            {
                var inv = Accounts.Invitations.FirstOrDefault(i => Same(i.Code, code) && (string.IsNullOrEmpty(i.Email) || Same(i.Email, email)));
                if (inv != null && !inv.UsedBy.Any(u => Same(u, email))) inv.UsedBy.Add(email);
                return inv;
            }
        }

        public bool HasInvitation(string email) { lock (_lock) return Accounts.Invitations.Any(i => Same(i.Email, email)); }
        public bool IsInvited(string email) { lock (_lock) return Accounts.Invitations.Any(i => i.UsedBy.Any(u => Same(u, email))); }
        public DateTime FirstSeen(string machineId) { lock (_lock) return _firstSeen.TryGetValue(machineId, out var t) ? t : _firstSeen[machineId] = DateTime.UtcNow; }

        #endregion

        #region Playlists and share lists

        public List<UserList> ListsOf(string email) { lock (_lock) return Accounts.Lists.Where(l => Same(l.Owner, email)).ToList(); }
        public List<UserList> SubscribedBy(string email) { lock (_lock) return Accounts.Lists.Where(l => l.Subscribers.Any(s => Same(s, email))).ToList(); }
        public UserList ListById(int id) { lock (_lock) return Accounts.Lists.FirstOrDefault(l => l.Id == id); }
        public void Change(Action change) { lock (_lock) change(); }

        public UserList AddList(string owner, string kind, string title, List<int> trackIds)
        {
            lock (_lock)
            {
                var list = new UserList { Id = _nextListId++, Owner = owner, Kind = kind, Title = title, TrackIds = trackIds };
                Accounts.Lists.Add(list);
                return list;
            }
        }

        #endregion

        #region Recorded requests

        public Recorded Record(string kind, HttpContext c, Dictionary<string, string> fields, string account = null, int? trackId = null)
        {
            lock (_lock)
            {
                var r = new Recorded
                {
                    Seq = _recorded.Count == 0 ? 1 : _recorded[^1].Seq + 1, Time = DateTime.UtcNow, Kind = kind,
                    Url = c.Request.Scheme + "://" + c.Request.Host + c.Request.Path + c.Request.QueryString, Account = account, TrackId = trackId,
                    Fields = fields.Where(kv => !Same(kv.Key, "password")).ToDictionary(kv => kv.Key, kv => kv.Value)
                };
                _recorded.Add(r);
                return r;
            }
        }

        public List<Recorded> RecordedOf(string kind) { lock (_lock) return _recorded.Where(r => kind == null || r.Kind == kind).ToList(); }
        public void ClearRecorded() { lock (_lock) _recorded.Clear(); }

        #endregion
    }
}
