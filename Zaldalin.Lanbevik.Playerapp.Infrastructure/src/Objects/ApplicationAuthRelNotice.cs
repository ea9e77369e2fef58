using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// An account notice from the portal: an error, the session id, and the page to go to.
    /// </summary>
    public class ApplicationAuthRelNotice
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string AuthId { get; set; }
        public Uri Redirect { get; set; }
    }
}
