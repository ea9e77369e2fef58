using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Extensions
{
    /// <summary>
    /// Visual-tree helpers. IfNotNull is 003's (Zaldalin.Solsavan.baseplayer.infrastructure.extensions).
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Every element below root in the visual tree, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> Descendents(this DependencyObject root)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                yield return child;
                foreach (DependencyObject descendent in child.Descendents())
                {
                    yield return descendent;
                }
            }
        }
    }
}
