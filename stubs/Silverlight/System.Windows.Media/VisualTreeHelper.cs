// Stand-in for the Silverlight runtime (System.Windows.Media): walks the stand-in's visual tree.
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            return (reference as UIElement)?.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return (reference as UIElement)?.VisualChildren.Count(c => c != null) ?? 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.Where(c => c != null).ElementAt(childIndex);
        }
    }
}
