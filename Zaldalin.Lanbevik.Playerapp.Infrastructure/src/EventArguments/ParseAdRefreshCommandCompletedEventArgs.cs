using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The ads the portal asks to show, each with its region's arguments.
    /// </summary>
    public class ParseAdRefreshCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public List<Advertisement> Advertisements { get; private set; }

        public ParseAdRefreshCommandCompletedEventArgs(CommandDescriptor command, List<Advertisement> advertisements)
            : base(command)
        {
            Advertisements = advertisements;
        }
    }
}
