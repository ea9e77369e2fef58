using System;

namespace Zaldalin.Solsavan.DownloadManager
{
    /// <summary>
    /// Event data of a download that finished or changed kind; FileGuid is its Guid.
    /// </summary>
    public class DownloadedContentEventArgs : DownloadableContentInfoEventArgs
    {
        public Guid FileGuid { get { return Content.Guid; } }

        public DownloadedContentEventArgs(DownloadableContent content)
            : base(content)
        {
        }
    }
}
