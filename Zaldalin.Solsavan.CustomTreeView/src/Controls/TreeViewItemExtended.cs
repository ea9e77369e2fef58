using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zaldalin.Solsavan.CustomTreeView.Controls
{
    /// <summary>
    /// A tree node that is its own container: its Header holds the TreeItem it stands for, its children are
    /// the TreeItem's Items, and its expansion, clicks and mouse moves are reported through the TreeViewExtended it is in.
    /// </summary>
    public class TreeViewItemExtended : TreeViewItem
    {
        public TreeViewItemExtended()
        {
            MouseLeftButtonUp += (s, e) => RaiseOnTree(e, t => t.OnContainerMouseLeftButtonUp(this, e));
            MouseRightButtonUp += (s, e) => RaiseOnTree(e, t => t.OnContainerMouseRightButtonUp(this, e));
            MouseEnter += (s, e) => Tree?.OnContainerMouseEnter(this, e);
            MouseLeave += (s, e) => Tree?.OnContainerMouseLeave(this, e);
        }

        private TreeViewExtended Tree
        {
            get
            {
                DependencyObject el = Parent;
                while (el is TreeViewItem)
                {
                    el = ((FrameworkElement)el).Parent;
                }
                return el as TreeViewExtended;
            }
        }

        /// <summary>
        /// Readies each child node as its own container.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            Prepare(this);
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            Tree?.OnContainerExpanded(this, e);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            Tree?.OnItemUnselected(this, e);
        }

        /// <summary>
        /// Gives the nodes of the control their Header (the node itself) and their children (the TreeItem's Items).
        /// </summary>
        internal static void Prepare(ItemsControl owner)
        {
            foreach (var item in owner.Items)
            {
                var node = item as TreeItem;
                if (node == null || node.Header != null)
                {
                    continue;
                }
                node.Header = node;
                ((ItemsControl)node).ItemsSource = node.Items;
                node.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Items")
                    {
                        ((ItemsControl)node).ItemsSource = node.Items;
                    }
                };
            }
        }

        /// <summary>
        /// A button event bubbles through the nodes above; only the innermost node under the pointer reports it.
        /// </summary>
        private void RaiseOnTree(MouseButtonEventArgs e, System.Action<TreeViewExtended> raise)
        {
            DependencyObject el = e.OriginalSource as DependencyObject;
            while (el != null && !(el is TreeViewItemExtended))
            {
                el = (el as FrameworkElement)?.Parent;
            }
            if (el == this && Tree != null)
            {
                raise(Tree);
            }
        }
    }
}
