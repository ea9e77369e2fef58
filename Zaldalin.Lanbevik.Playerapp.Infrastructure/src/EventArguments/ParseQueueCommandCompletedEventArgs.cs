using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A track the portal asks to add to the library queue.
    /// </summary>
    public class ParseQueueCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public PlaylistItem QueueItem { get; private set; }

        public ParseQueueCommandCompletedEventArgs(CommandDescriptor command, PlaylistItem queueItem)
            : base(command)
        {
            QueueItem = queueItem;
        }
    }
}
