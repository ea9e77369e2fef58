/*
 * Carries a share list rename parsed from a command. The base receives the command, and the id is
 * kept together with both the new and the old title, so a handler can locate the list either by id
 * or by its previous title.
 */
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A share list the portal renamed.
    /// </summary>
    public class ParseRenameSharelistCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public string SharelistId { get; private set; }
        public string NewSharelistTitle { get; private set; }
        public string OldSharelistTitle { get; private set; }

        public ParseRenameSharelistCommandCompletedEventArgs(CommandDescriptor command, string sharelistId, string newTitle, string oldTitle)
            : base(command)
        {
            SharelistId = sharelistId;
            NewSharelistTitle = newTitle;
            OldSharelistTitle = oldTitle;
        }
    }
}
