/*
 * Keeps one shared RequestMaker for authentication requests; Init must run before Client is used,
 * or Client is null.
 */
using System;
using System.Collections.Generic;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.session;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.request;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.request
{
    public static class RequestHelper
    {
        #region Properties

        private static RequestMaker _rm;
        public static Uri Url { get; set; }

        #endregion

        #region Methods

        public static void Init(Uri url = null,
            RequestMaker.Methods method = RequestMaker.Methods.POST, System.Collections.Generic.Dictionary<string, string> data = null)
        {
            // A url passed here replaces the stored Url; with neither set, Init throws.
            if (url == null && Url == null) throw new Exception("Authentication URL was not set.");
            if (url != null) Url = url;
            _rm = new RequestMaker(Url, method, data);
            // Replaces any data passed to Init with a copy of SessionManager.Request, so later
            // changes to the session request do not reach this client.
            _rm.Data = new Dictionary<string, string>(SessionManager.Request);
        }

        public static RequestMaker Client
        {
            get { return _rm; }
        }

        #endregion
    }
}
