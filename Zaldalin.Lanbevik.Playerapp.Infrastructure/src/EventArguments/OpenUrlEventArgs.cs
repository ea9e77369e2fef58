using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A page the portal asks the application to open.
    /// </summary>
    public class OpenUrlEventArgs : CommandParseCompletedEventArgs
    {
        public Uri UrlToOpen { get; private set; }

        public OpenUrlEventArgs(CommandDescriptor command, Uri url)
            : base(command)
        {
            UrlToOpen = url;
        }
    }
}
