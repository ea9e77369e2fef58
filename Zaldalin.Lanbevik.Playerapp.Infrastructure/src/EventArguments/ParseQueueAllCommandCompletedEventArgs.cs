/*
 * Holds the tracks from a parsed queue-all command. The command is handed to the base class, and
 * Items keeps the caller's collection reference, so changes made through it are seen by every
 * holder.
 */
using System.Collections.ObjectModel;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// Tracks the portal asks to add to the library queue.
    /// </summary>
    public class ParseQueueAllCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public ObservableCollection<PlaylistItem> Items { get; private set; }

        public ParseQueueAllCommandCompletedEventArgs(CommandDescriptor command, ObservableCollection<PlaylistItem> items)
            : base(command)
        {
            Items = items;
        }
    }
}
