using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Player.Tests.ListsPopups
{
    /// <summary>
    /// What the Silverlight host does for the tests: a root visual that loads what joins it (templates
    /// applied, bindings evaluated), and the user's clicks.
    /// </summary>
    internal static class Ui
    {
        private static Grid _root;

        public static T Show<T>(T element) where T : UIElement
        {
            if (_root == null)
            {
                _root = new Grid();
                (Application.Current ?? new Application()).RootVisual = _root;
            }
            _root.Children.Add(element);
            return element;
        }

        /// <summary>
        /// The named element of the control's applied template, or of a view's page.
        /// </summary>
        public static T Part<T>(FrameworkElement owner, string name) where T : class
        {
            var found = owner is UserControl ? owner.FindName(name) : ((FrameworkElement)VisualTreeHelper.GetChild(owner, 0)).FindName(name);
            return (T)found;
        }

        /// <summary>
        /// The list's item container that shows the item.
        /// </summary>
        public static ListBoxItem Item(DependencyObject list, object item)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(list); i++)
            {
                var child = VisualTreeHelper.GetChild(list, i);
                var found = child is ListBoxItem container && container.DataContext == item ? container : Item(child, item);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void Click(UIElement element)
        {
            element.RaiseMouseButton(true, true, new MouseButtonEventArgs());
            element.RaiseMouseButton(true, false, new MouseButtonEventArgs());
        }

        public static void Press(UIElement element, Key key)
        {
            element.RaiseKey(true, new KeyEventArgs(key));
        }
    }
}
