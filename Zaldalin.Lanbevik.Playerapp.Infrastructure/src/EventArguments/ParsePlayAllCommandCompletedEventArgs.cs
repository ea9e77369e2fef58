/*
 * Result of parsing a play-all command, holding either an exception or the parsed command
 * descriptor together with the playlist items it produced.
 */
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Collections.ObjectModel;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    public class ParsePlayAllCommandCompletedEventArgs: CommandParseCompletedEventArgs
    {
        /// <summary>
        /// Declared with new, so it hides any inherited Items; reading through a base-typed
        /// reference does not reach this collection, which stays null on the exception path.
        /// </summary>
        public new ObservableCollection<PlaylistItem> Items { get; private set; }

        public ParsePlayAllCommandCompletedEventArgs(System.Exception e) : base(e)
        {
        }

        public ParsePlayAllCommandCompletedEventArgs(CommandDescriptor command,
                                                     ObservableCollection<PlaylistItem> items)
              : base(command)
        {
            // Stores the caller's collection reference, so later changes to it show here.
            this.Items = items;
        }

    }
}
