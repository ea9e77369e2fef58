using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A parsed command's arguments: the command, or the error that stopped it.
    /// </summary>
    public class CommandParseCompletedEventArgs : BaseEventArgs
    {
        public CommandDescriptor Command { get; private set; }

        public CommandParseCompletedEventArgs(Exception error)
            : base(error)
        {
        }

        public CommandParseCompletedEventArgs(CommandDescriptor command)
        {
            Command = command;
        }
    }
}
