// Stand-in for the Silverlight Toolkit's TreeView and TreeViewItem (System.Windows.Controls): items that
// are TreeViewItems are their own containers (no containers are generated for other items); one item
// is selected at a time, by IsSelected or a left press on it; IsExpanded raises Expanded/Collapsed.
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class TreeView : ItemsControl
    {
        private TreeViewItem _selectedContainer;

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        /// <summary>
        /// The selected item (its own container).
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedContainer; }
        }

        internal void ChangeSelection(TreeViewItem container, bool selected)
        {
            var old = _selectedContainer;
            if (selected && old != container)
            {
                _selectedContainer = container;
                if (old != null)
                {
                    old.IsSelected = false;
                }
                SelectedItemChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, container));
            }
            else if (!selected && old == container)
            {
                _selectedContainer = null;
                SelectedItemChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, null));
            }
        }
    }

    public class TreeViewItem : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TreeViewItem), null);
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeViewItem), new PropertyMetadata(false, OnIsExpandedChanged));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TreeViewItem), new PropertyMetadata(false, OnIsSelectedChanged));

        public event RoutedEventHandler Expanded;
        public event RoutedEventHandler Collapsed;
        public event RoutedEventHandler Selected;
        public event RoutedEventHandler Unselected;

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The tree this item is in, through its visual parents.
        /// </summary>
        internal TreeView ParentTreeView
        {
            get
            {
                DependencyObject el = VisualParent;
                while (el != null && !(el is TreeView))
                {
                    el = (el as UIElement)?.VisualParent;
                }
                return (TreeView)el;
            }
        }

        protected virtual void OnExpanded(RoutedEventArgs e)
        {
            Expanded?.Invoke(this, e);
        }

        protected virtual void OnCollapsed(RoutedEventArgs e)
        {
            Collapsed?.Invoke(this, e);
        }

        protected virtual void OnSelected(RoutedEventArgs e)
        {
            Selected?.Invoke(this, e);
        }

        protected virtual void OnUnselected(RoutedEventArgs e)
        {
            Unselected?.Invoke(this, e);
        }

        internal override void OnMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            base.OnMouseButton(left, down, e);
            // Only selection happens on a press here, and ClickCount is not read, so a double
            // click does not toggle IsExpanded, unlike the Toolkit's TreeViewItem, which expands
            // or collapses on a double click of its header.
            if (left && down && IsEnabled)
            {
                IsSelected = true;
                e.Handled = true;
            }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (TreeViewItem)d;
            var args = new RoutedEventArgs { OriginalSource = item };
            if ((bool)e.NewValue)
            {
                item.OnExpanded(args);
            }
            else
            {
                item.OnCollapsed(args);
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (TreeViewItem)d;
            bool selected = (bool)e.NewValue;
            item.ParentTreeView?.ChangeSelection(item, selected);
            var args = new RoutedEventArgs { OriginalSource = item };
            if (selected)
            {
                item.OnSelected(args);
            }
            else
            {
                item.OnUnselected(args);
            }
        }
    }
}
