// Stand-in for the Silverlight runtime (System.Net.Browser): the client and browser HTTP stacks a
// prefix can be registered to. Both hand the request to .NET's own HttpWebRequest.
namespace System.Net.Browser
{
    /// <summary>
    /// The HTTP stacks for WebRequest.RegisterPrefix.
    /// </summary>
    public static class WebRequestCreator
    {
        private static readonly IWebRequestCreate _http = new NetHttpCreator();

        public static IWebRequestCreate ClientHttp
        {
            get { return _http; }
        }

        public static IWebRequestCreate BrowserHttp
        {
            get { return _http; }
        }

        /// <summary>
        /// Creates .NET's request for the scheme (the default creator, not the registered prefixes).
        /// </summary>
        private sealed class NetHttpCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(uri);
            }
        }
    }
}
