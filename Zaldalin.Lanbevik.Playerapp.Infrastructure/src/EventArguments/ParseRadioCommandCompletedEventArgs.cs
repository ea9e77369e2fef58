using System.Collections.Generic;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A radio the portal asks for: its title and the track it starts from.
    /// </summary>
    public class ParseRadioCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public List<string> Data { get; private set; }

        public ParseRadioCommandCompletedEventArgs(CommandDescriptor command, List<string> data)
            : base(command)
        {
            Data = data;
        }
    }
}
