using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The portal page's site map; the first link is the home page.
    /// </summary>
    public class ParseSiteMapInfoCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public List<LinkVisited> Data { get; private set; }

        public ParseSiteMapInfoCommandCompletedEventArgs(CommandDescriptor command, List<LinkVisited> data)
            : base(command)
        {
            Data = data;
        }
    }
}
