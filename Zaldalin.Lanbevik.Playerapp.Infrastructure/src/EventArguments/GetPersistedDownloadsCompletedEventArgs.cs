using System;
using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The downloads a store kept, or the error that stopped reading them.
    /// </summary>
    public class GetPersistedDownloadsCompletedEventArgs : BaseEventArgs
    {
        public List<ActiveDownload> PersistedDownloads { get; private set; }

        public GetPersistedDownloadsCompletedEventArgs(List<ActiveDownload> downloads)
        {
            PersistedDownloads = downloads;
        }

        public GetPersistedDownloadsCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
