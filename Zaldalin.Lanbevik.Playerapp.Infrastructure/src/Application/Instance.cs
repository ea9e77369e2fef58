using System;
using System.Collections.Generic;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure
{
    /// <summary>
    /// The running application's addresses, resources and current download.
    /// </summary>
    public static class Instance
    {
        public static Uri NavigationUri { get; set; }
        public static Uri ApplicationUri { get; set; }
        public static ApplicationResources ResourceManager { get; set; } = new ApplicationResources();
        public static CurrentDownload AudioWithCurrentDownloadDetails { get; set; } = new CurrentDownload();

        /// <summary>
        /// The download of the track playing now.
        /// </summary>
        public class CurrentDownload
        {
            public Uri AudioWithCurrentDownloadUrl { get; set; }
            public object CurrentDownloadDetails { get; set; }
        }
    }

    /// <summary>
    /// The application's images and layout values by key.
    /// </summary>
    public class ApplicationResources : Dictionary<string, object>
    {
        /// <summary>
        /// The value under key, or null.
        /// </summary>
        public object GetKeyValue(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value : null;
        }
    }
}
