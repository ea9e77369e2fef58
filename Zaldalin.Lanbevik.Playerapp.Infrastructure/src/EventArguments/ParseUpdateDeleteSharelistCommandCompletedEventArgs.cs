using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A share list the portal changed or deleted, and its node's type.
    /// </summary>
    public class ParseUpdateDeleteSharelistCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public string SharelistId { get; private set; }
        public TreeItem.Type Nodetype { get; private set; }

        public ParseUpdateDeleteSharelistCommandCompletedEventArgs(CommandDescriptor command, string sharelistId, TreeItem.Type nodetype)
            : base(command)
        {
            SharelistId = sharelistId;
            Nodetype = nodetype;
        }
    }
}
