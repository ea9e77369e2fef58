using System.Windows;
using System.Windows.Media;

namespace Zaldalin.Solsavan.DataGridPlayList
{
    /// <summary>
    /// FindAncestor starts at the parent, so a control that is itself a T is never returned.
    /// </summary>
    public static class UIElementExtensions
    {
        /// <summary>
        /// Recursively finds an ancestor in the visual tree of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor to find.</typeparam>
        /// <param name="control">The child control to search from.</param>
        /// <returns>The ancestor control of the specified type, or null if not found.</returns>
        public static T FindAncestor<T>(this UIElement control) where T : UIElement
        {
            // Use VisualTreeHelper to get the parent of the current control
            UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;
            
            // If a parent is found
            if (parent != null)
            {
                // If the parent matches the specified type, return it
                if (parent is T)
                {
                    return parent as T;
                }
                // Otherwise, recursively search up the tree
                else
                {
                    // A parent that is not a UIElement ends the walk with null instead of being
                    // skipped.
                    return parent.FindAncestor<T>();
                }
            }

            // If no parent is found, return default (null)
            return default(T);
        }
    }
}
