/*
 * Carries the outcome of parsing a play command. On success it holds the parsed command, passed to
 * the base class, and the playlist item to play; on failure it holds only the exception given to
 * the base class.
 */
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    public class ParsePlayCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public PlaylistItem PlayItem { get; private set; }

        public ParsePlayCommandCompletedEventArgs(Exception e)
            : base(e)
        {
        }

        public ParsePlayCommandCompletedEventArgs(CommandDescriptor command, PlaylistItem playItem)
            : base(command)
        {
            this.PlayItem = playItem;
        }
    }
}
