using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// Search suggestions: the portal's for a typed term (asked once typing has paused for the
    /// delay; the portal answers Suggestion elements), or the tracks of a list that match.
    /// </summary>
    public class SuggestionsService : ILogReporter
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private string _url;
        private string _query;

        public string AccessToken { get; set; }

        public event EventHandler<GetSuggestionsFromServerCompletedEventArgs> GetSuggestionsFromServerCompleted;

        /// <summary>
        /// Raised with the suggestions when some came back; Cleared when none did.
        /// </summary>
        public event EventHandler<GetSuggestionsFromServerCompletedEventArgs> Found;
        public event EventHandler Cleared;
        public event EventHandler<LoggerEventArgs> OnLogReady;

        public SuggestionsService()
            : this(TimeSpan.Zero)
        {
        }

        public SuggestionsService(TimeSpan delay)
        {
            _timer.Interval = delay;
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                Ask();
            };
        }

        /// <summary>
        /// Asks url for the suggestions of query (the search arguments, e.g. term=abc); a later
        /// call within the delay replaces it.
        /// </summary>
        public void GetSuggestionsFromServer(string url, string query)
        {
            _url = url;
            _query = string.IsNullOrEmpty(AccessToken) ? query : query + "&accessToken=" + Uri.EscapeDataString(AccessToken);
            _timer.Stop();
            if (_timer.Interval > TimeSpan.Zero) _timer.Start(); else Ask();
        }

        private void Ask()
        {
            var request = new RequestsService();
            request.PostResponseCompleted += (s, e) =>
            {
                GetSuggestionsFromServerCompletedEventArgs args;
                try
                {
                    if (e.Error != null) throw e.Error;
                    args = new GetSuggestionsFromServerCompletedEventArgs(XElement.Parse(e.Response).Elements("Suggestion").Select(x => x.Value).ToList());
                }
                catch (Exception ex)
                {
                    OnLogReady.IfNotNull(h => h(this, new LoggerEventArgs(new LogInfo(ex, "GetSuggestionsFromServer", LogInfo.LogType.Error))));
                    args = new GetSuggestionsFromServerCompletedEventArgs(ex);
                }
                GetSuggestionsFromServerCompleted.IfNotNull(h => h(this, args));
                if (args.Error == null && args.Suggestions.Count > 0) Found.IfNotNull(h => h(this, args));
                else Cleared.IfNotNull(h => h(this, EventArgs.Empty));
            };
            request.Send(_url, _query);
        }

        public IEnumerable<PlaylistItem> GetSuggestionsFromCollection(IEnumerable<PlaylistItem> items, string term)
        {
            return Matching(items, term);
        }

        /// <summary>
        /// The items whose title, artist or album holds the term, ignoring case.
        /// </summary>
        internal static IEnumerable<PlaylistItem> Matching(IEnumerable<PlaylistItem> items, string term)
        {
            return items.Where(i => new[] { i.Title, i.Artist, i.Album }.Any(t => t != null && t.IndexOf(term ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}
