using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zaldalin.Solsavan.CustomTreeView.Controls
{
    /// <summary>
    /// The navigation tree: a TreeView of TreeItems (each its own TreeViewItemExtended container) that selects
    /// items by value and reports its containers' expansion, clicks and mouse moves.
    /// </summary>
    public class TreeViewExtended : TreeView
    {
        public event RoutedEventHandler ContainerExpanded;
        public event RoutedEventHandler ItemUnselected;
        public event MouseButtonEventHandler ContainerMouseLeftButtonUpEventHandler;
        public event MouseButtonEventHandler ContainerMouseRightButtonUpEventHandler;
        public event MouseEventHandler ContainerMouseEnterEventHandler;
        public event MouseEventHandler ContainerMouseLeaveEventHandler;

        /// <summary>
        /// The container of the selected item.
        /// </summary>
        public TreeViewItem SelectedItemContainer
        {
            get { return ContainerFromItem(SelectedItem) as TreeViewItem; }
        }

        /// <summary>
        /// Selects the item's container, expanding the nodes above it; an item not in the tree changes nothing.
        /// </summary>
        public void SelectItem(object item)
        {
            var container = ContainerFromItem(item) as TreeViewItem;
            if (container == null)
            {
                return;
            }
            for (var parent = container.Parent as TreeViewItem; parent != null; parent = parent.Parent as TreeViewItem)
            {
                parent.IsExpanded = true;
            }
            container.IsSelected = true;
        }

        /// <summary>
        /// Selects the item under the given parent node (the tree itself for a top node).
        /// </summary>
        public void SetSelectedItem(object item, object parent)
        {
            var parentItem = parent as TreeViewItem;
            if (parentItem != null)
            {
                parentItem.IsExpanded = true;
            }
            SelectItem(item);
        }

        public void ClearSelection()
        {
            var container = SelectedItemContainer;
            if (container != null)
            {
                container.IsSelected = false;
            }
        }

        /// <summary>
        /// The container of the item (the item itself, or the container whose Header it is), searched through all levels.
        /// </summary>
        public DependencyObject ContainerFromItem(object item)
        {
            return item == null ? null : FindContainer(c => c == item || c.Header == item);
        }

        /// <summary>
        /// The first container, top down, that meets the condition.
        /// </summary>
        public TreeViewItem FindContainer(Func<TreeViewItem, bool> condition)
        {
            return Containers(this).FirstOrDefault(condition);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            TreeViewItemExtended.Prepare(this);
        }

        internal void OnContainerExpanded(TreeViewItemExtended container, RoutedEventArgs e)
        {
            ContainerExpanded?.Invoke(container, e);
        }

        internal void OnItemUnselected(TreeViewItemExtended container, RoutedEventArgs e)
        {
            ItemUnselected?.Invoke(container, e);
        }

        internal void OnContainerMouseLeftButtonUp(TreeViewItemExtended container, MouseButtonEventArgs e)
        {
            ContainerMouseLeftButtonUpEventHandler?.Invoke(container, e);
        }

        internal void OnContainerMouseRightButtonUp(TreeViewItemExtended container, MouseButtonEventArgs e)
        {
            ContainerMouseRightButtonUpEventHandler?.Invoke(container, e);
        }

        internal void OnContainerMouseEnter(TreeViewItemExtended container, MouseEventArgs e)
        {
            ContainerMouseEnterEventHandler?.Invoke(container, e);
        }

        internal void OnContainerMouseLeave(TreeViewItemExtended container, MouseEventArgs e)
        {
            ContainerMouseLeaveEventHandler?.Invoke(container, e);
        }

        private static IEnumerable<TreeViewItem> Containers(ItemsControl owner)
        {
            foreach (var container in owner.Items.OfType<TreeViewItem>())
            {
                yield return container;
                foreach (var child in Containers(container))
                {
                    yield return child;
                }
            }
        }
    }
}
