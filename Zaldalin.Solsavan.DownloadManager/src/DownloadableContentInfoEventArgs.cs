/*
 * Event arguments that carry one DownloadableContent item, set in the constructor and read-only
 * afterwards.
 */
using System;

namespace Zaldalin.Solsavan.DownloadManager
{
    public class DownloadableContentInfoEventArgs : EventArgs
    {
        public DownloadableContent Content { get; private set; }

        public DownloadableContentInfoEventArgs(DownloadableContent content)
        {
            Content = content;
        }
    }
}
