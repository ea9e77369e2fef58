using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A page the user visited on the portal: its title, address and type.
    /// </summary>
    public class ParseLinkVisitedCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public List<string> Data { get; private set; }

        public ParseLinkVisitedCommandCompletedEventArgs(CommandDescriptor command, List<string> data)
            : base(command)
        {
            Data = data;
        }
    }
}
