// Stand-in for the Silverlight runtime (System.Windows.Automation.Peers): the peer of an element, one per
// element. An items control scrolls through the ScrollViewer of its template, as ListBox's peer does.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace System.Windows.Automation.Peers
{
    public class FrameworkElementAutomationPeer : AutomationPeer
    {
        private static readonly ConditionalWeakTable<UIElement, AutomationPeer> _peers = new ConditionalWeakTable<UIElement, AutomationPeer>();

        public FrameworkElementAutomationPeer(FrameworkElement owner)
        {
            Owner = owner;
        }

        public UIElement Owner { get; private set; }

        /// <summary>
        /// The peer made for the element before, else null.
        /// </summary>
        public static AutomationPeer FromElement(UIElement element)
        {
            AutomationPeer peer;
            return _peers.TryGetValue(element, out peer) ? peer : null;
        }

        /// <summary>
        /// The element's peer, made on first use.
        /// </summary>
        public static AutomationPeer CreatePeerForElement(UIElement element)
        {
            return _peers.GetValue(element, e => e is ScrollViewer viewer ? new ScrollViewerAutomationPeer(viewer) : e is TreeView tree ? new TreeViewAutomationPeer(tree) : new FrameworkElementAutomationPeer((FrameworkElement)e));
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Scroll && Owner is ItemsControl)
            {
                var viewer = Descendants(Owner).OfType<ScrollViewer>().FirstOrDefault();
                return viewer == null ? null : CreatePeerForElement(viewer).GetPattern(patternInterface);
            }
            return null;
        }

        private static IEnumerable<UIElement> Descendants(UIElement element)
        {
            return element.VisualChildren.Where(c => c != null).SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }
    }
}
