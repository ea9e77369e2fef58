// Stand-in for the Silverlight Toolkit (System.Windows.Automation.Peers): a TreeView's peer, which
// scrolls through the ScrollViewer of the tree's template as other items controls do.
using System.Windows.Controls;

namespace System.Windows.Automation.Peers
{
    public class TreeViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public TreeViewAutomationPeer(TreeView owner) : base(owner)
        {
        }
    }
}
