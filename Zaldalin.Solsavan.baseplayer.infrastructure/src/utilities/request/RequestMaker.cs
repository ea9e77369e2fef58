/*
 * Sends key/value data as a form-urlencoded body to a URL with WebClient and re-raises the
 * client's progress and completion events from this instance. Set Url, Method and Data, subscribe
 * to the events, then call Execute; results arrive later through UploadStringCompleted.
 */
using System;
using System.Net;
using System.Windows.Browser;
using System.Collections.Generic;

using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.request
{
    public class RequestMaker
    {
        #region Events

        public event Action<UploadProgressChangedEventArgs> UploadProgressChanged;
        public event Action<UploadStringCompletedEventArgs> UploadStringCompleted;

        #endregion;

        #region Private properties

        /// <summary>
        /// One WebClient per instance, reused by every Execute call.
        /// </summary>
        WebClient _client;

        #endregion

        #region Public properties

        public enum Methods
        {
            POST,
            GET
        }

        public Methods Method { get; set; }
        public Uri Url { get; set; }
        public Dictionary<string, string> Data { get; set; }
        
        #endregion

        #region Construction

        /// <summary>
        /// A dictionary passed as data is stored as is, not copied; without one, Data starts empty.
        /// </summary>
        public RequestMaker(Uri url, Methods method = Methods.POST, Dictionary<string, string> data = null)
        {
            _client = new WebClient();
            Data = new Dictionary<string, string>();

            Url = url;
            Method = method;

            // Set key/value parameters if we have any.
            if (data != null)
                Data = data;
        }

        #endregion

        #region Methods

        public void Execute()
        {
            // Null or empty Data leaves the body as an empty string.
            string parameters = string.Empty;

            // If data holds key/value pairs, prepare the a list of such to be transmitted with the request.
            if (Data != null)
            {
                foreach (KeyValuePair<string, string> o in Data)
                {
                    // Values are URL-encoded but keys are not, and each pair gets a leading "&":
                    // {a:"1", b:"2"} gives "&a=1&b=2".
                    parameters += "&" + o.Key + "=" + HttpUtility.UrlEncode(o.Value);
                }
            }

            // Make sure we detatch the events to avoid multiple invokations if this instance is called more than once.
            _client.UploadProgressChanged -= new UploadProgressChangedEventHandler(_client_UploadProgressChanged);
            // Removing first and then adding leaves exactly one subscription per event, however
            // many times Execute runs on this instance.
            _client.UploadStringCompleted -= new UploadStringCompletedEventHandler(_client_UploadStringCompleted);

            _client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            _client.UploadProgressChanged += new UploadProgressChangedEventHandler(_client_UploadProgressChanged);
            _client.UploadStringCompleted += new UploadStringCompletedEventHandler(_client_UploadStringCompleted);
            // The enum name, "POST" or "GET", is passed as the HTTP method string.
            _client.UploadStringAsync(Url, Method.ToString(), parameters);
        }

        void _client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Forwards the client's completion arguments unchanged to subscribers of this
            // instance's event.
            UploadStringCompleted.IfNotNull(i => i(e));
        }

        void _client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadProgressChanged.IfNotNull(i => i(e));
        }

        #endregion
    }
}
