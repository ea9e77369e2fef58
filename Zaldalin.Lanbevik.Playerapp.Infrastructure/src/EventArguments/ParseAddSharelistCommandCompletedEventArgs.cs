using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A share list the portal added, as its tree node.
    /// </summary>
    public class ParseAddSharelistCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public TreeItem TreeItemSharelist { get; private set; }

        public ParseAddSharelistCommandCompletedEventArgs(CommandDescriptor command, TreeItem sharelist)
            : base(command)
        {
            TreeItemSharelist = sharelist;
        }
    }
}
