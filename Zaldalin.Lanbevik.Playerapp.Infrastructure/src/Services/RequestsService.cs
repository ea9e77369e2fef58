using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Services
{
    /// <summary>
    /// GET and form POST requests to the portal; each answer (or error) comes back on the
    /// calling thread's context, with the address asked.
    /// </summary>
    public class RequestsService
    {
        public event EventHandler<PostGetRequestCompletedEventArgs> GetResponseCompleted;
        public event EventHandler<PostGetRequestCompletedEventArgs> PostResponseCompleted;

        /// <summary>
        /// GET url, with data (name=value pairs) added to its query when given.
        /// </summary>
        public void Get(string url, string data)
        {
            string address = string.IsNullOrEmpty(data) ? url : url + (url.Contains("?") ? "&" : "?") + data;
            var client = new WebClient();
            client.DownloadStringCompleted += (s, e) => Completed(GetResponseCompleted, url, e.Error, () => e.Result);
            client.DownloadStringAsync(new Uri(address));
        }

        /// <summary>
        /// POST the form; the callers escape its values.
        /// </summary>
        public void Post(string url, Dictionary<string, string> form)
        {
            Send(url, string.Join("&", form.Select(f => f.Key + "=" + f.Value)));
        }

        /// <summary>
        /// POST a new share list of the tracks to url (field streamingsharelist).
        /// </summary>
        public void CreateSharelistPostAsync(string url, string name, List<PlaylistItem> tracks)
        {
            List<string> ids = tracks.Select(t => PlaylistService.Instance.GetTrackIdfromDownloadUrl(t)).ToList();
            Send(url, "streamingsharelist=" + Uri.EscapeDataString(new DynamicPlaylistService().CreateStreamingtracklist(ids, name)));
        }

        /// <summary>
        /// POST a form body already encoded.
        /// </summary>
        internal void Send(string url, string body)
        {
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += (s, e) => Completed(PostResponseCompleted, url, e.Error, () => e.Result);
            client.UploadStringAsync(new Uri(url), "POST", body);
        }

        private void Completed(EventHandler<PostGetRequestCompletedEventArgs> handler, string url, Exception error, Func<string> result)
        {
            var args = error == null
                ? new PostGetRequestCompletedEventArgs(url, result(), null)
                : new PostGetRequestCompletedEventArgs(url, null, new RequestException(error.Message, error));
            handler.IfNotNull(h => h(this, args));
        }
    }
}
