// Stand-in for the SL4PopupMenu library: an entry of a popup menu, a button showing its Header.
using System.Windows.Controls.Primitives;

namespace SL4PopupMenu
{
    /// <summary>
    /// One entry of a PopupMenu, showing its Header.
    /// </summary>
    public class PopupMenuItem : ButtonBase
    {
        public object Header { get; set; }
    }
}
