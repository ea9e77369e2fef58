// Stand-in for the Silverlight runtime (System.Windows.Controls.Primitives): an items control with one
// selected item. SelectedItem and SelectedIndex agree; each change raises SelectionChanged once.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(SelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, SelectedIndexChanged));

        private bool _updating;
        private int _pendingIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// The selected item's value; with no SelectedValuePath, the selected item itself.
        /// </summary>
        public object SelectedValue
        {
            // This stub has no setter and no path property, so the value is always SelectedItem;
            // in Silverlight SelectedValue can be set, and SelectedValuePath picks a member of the
            // item.
            get { return SelectedItem; }
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A removed selected item, or items replaced, move the selection to what is still there.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (_pendingIndex >= 0 && _pendingIndex < Items.Count)
            {
                int pending = _pendingIndex;
                _pendingIndex = -1;
                Move(Items[pending], pending);
                return;
            }
            var selected = SelectedItem;
            if (selected != null && !Items.Contains(selected))
            {
                Move(null, -1);
            }
            else if (selected != null && Items.IndexOf(selected) != SelectedIndex)
            {
                _updating = true;
                SelectedIndex = Items.IndexOf(selected);
                _updating = false;
            }
        }

        /// <summary>
        /// Called after each change of the selected item, before SelectionChanged is raised.
        /// </summary>
        internal virtual void SelectionMoved(object oldItem, object newItem)
        {
            foreach (var item in Items)
            {
                if (ContainerFor(item) is ListBoxItem container)
                {
                    container.SetValue(ListBoxItem.IsSelectedProperty, item == newItem);
                }
            }
            var removed = new List<object>();
            var added = new List<object>();
            if (oldItem != null)
            {
                removed.Add(oldItem);
            }
            if (newItem != null)
            {
                added.Add(newItem);
            }
            OnSelectionChanged(new SelectionChangedEventArgs(removed, added));
        }

        private void Move(object item, int index)
        {
            var old = SelectedItem;
            _updating = true;
            try
            {
                SelectedItem = item;
                SelectedIndex = index;
            }
            finally
            {
                _updating = false;
            }
            if (!Equals(old, item))
            {
                SelectionMoved(old, item);
            }
        }

        private static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            if (selector._updating)
            {
                return;
            }
            int index = e.NewValue == null ? -1 : selector.Items.IndexOf(e.NewValue);
            if (e.NewValue != null && index < 0)
            {
                selector._updating = true;
                selector.SelectedItem = e.OldValue;
                selector._updating = false;
                return;
            }
            selector._updating = true;
            selector.SelectedIndex = index;
            selector._updating = false;
            selector.SelectionMoved(e.OldValue, e.NewValue);
        }

        private static void SelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            if (selector._updating)
            {
                return;
            }
            int index = (int)e.NewValue;
            if (index < -1 || index >= selector.Items.Count)
            {
                // An index past the items (XAML sets it before the items are added) waits for them.
                selector._pendingIndex = index;
                selector._updating = true;
                selector.SelectedIndex = (int)e.OldValue;
                selector._updating = false;
                return;
            }
            selector._pendingIndex = -1;
            selector.Move(index < 0 ? null : selector.Items[index], index);
        }
    }
}
