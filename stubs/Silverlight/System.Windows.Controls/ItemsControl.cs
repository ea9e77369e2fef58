// Stand-in for the Silverlight runtime (System.Windows.Controls): controls that show a list of items.
// Items given as elements are the control's visual children; items from ItemsSource are kept in Items
// (which follows the source's changes). Every other item gets a container (ListBoxItem in a ListBox,
// ContentPresenter elsewhere, none in a closed ComboBox) showing the ItemTemplate's content with the
// item as DataContext; a container is kept while its item stays.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>
    /// The items of an ItemsControl; while ItemsSource is set it mirrors the source and cannot be changed.
    /// </summary>
    public sealed class ItemCollection : PresentationFrameworkCollection<object>, INotifyCollectionChanged
    {
        private readonly ItemsControl _owner;
        private bool _fromSource;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
            Owner = owner;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Replaces the items with the source's.
        /// </summary>
        internal void Mirror(IEnumerable source)
        {
            _fromSource = true;
            try
            {
                base.ClearItems();
                foreach (var item in source ?? Enumerable.Empty<object>())
                {
                    base.InsertItem(Count, item);
                }
            }
            finally
            {
                _fromSource = false;
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            base.InsertItem(index, item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void SetItem(int index, object item)
        {
            CheckWritable();
            var old = this[index];
            base.SetItem(index, item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            var old = this[index];
            base.RemoveItem(index);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, index));
        }

        protected override void ClearItems()
        {
            CheckWritable();
            base.ClearItems();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void CheckWritable()
        {
            if (!_fromSource && _owner.ItemsSource != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            }
        }

        private void Raise(NotifyCollectionChangedEventArgs e)
        {
            _owner.RaiseItemsChanged(e);
            CollectionChanged?.Invoke(this, e);
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(ItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(ItemTemplateChanged));
        /// <summary>
        /// ItemsPanel is only stored in this stub: nothing here reads it, while Silverlight builds
        /// the panel that holds the item containers from this template.
        /// </summary>
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        /// <summary>
        /// DisplayMemberPath is only stored in this stub and no container reads it, unlike
        /// Silverlight, where an item without an ItemTemplate shows the value found at this path.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);

        private List<KeyValuePair<object, UIElement>> _containers = new List<KeyValuePair<object, UIElement>>();

        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        internal void RaiseItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            GenerateContainers();
            OnItemsChanged(e);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return base.VisualChildren.Concat(Items.OfType<UIElement>().Where(u => u.VisualParent == this)).Concat(_containers.Select(c => c.Value)); }
        }

        /// <summary>
        /// The generated container of the item, else the item when it is an element.
        /// </summary>
        internal UIElement ContainerFor(object item)
        {
            return _containers.FirstOrDefault(c => c.Key == item).Value ?? item as UIElement;
        }

        /// <summary>
        /// The item a generated container shows, else the element itself.
        /// </summary>
        internal object ItemFor(UIElement container)
        {
            var found = _containers.FirstOrDefault(c => c.Value == container);
            return found.Value == null ? container : found.Key;
        }

        /// <summary>
        /// A new container for an item that is not an element: a presenter of the item through ItemTemplate.
        /// </summary>
        internal virtual UIElement CreateContainer(object item)
        {
            return new ContentPresenter { DataContext = item, ContentTemplate = ItemTemplate, Content = item };
        }

        /// <summary>
        /// Brings the containers in step with Items: kept for the items still there, new for the others.
        /// </summary>
        private void GenerateContainers()
        {
            var old = _containers;
            _containers = new List<KeyValuePair<object, UIElement>>();
            foreach (var item in Items.Where(i => !(i is UIElement)))
            {
                int at = old.FindIndex(c => c.Key == item);
                var container = at >= 0 ? old[at].Value : CreateContainer(item);
                if (at >= 0)
                {
                    old.RemoveAt(at);
                }
                if (container != null)
                {
                    _containers.Add(new KeyValuePair<object, UIElement>(item, container));
                    AddVisualChild(container);
                }
            }
            old.ForEach(c => RemoveVisualChild(c.Value));
        }

        private static void ItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            control._containers.ForEach(c => control.RemoveVisualChild(c.Value));
            control._containers.Clear();
            control.GenerateContainers();
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Mirror(ItemsSource);
        }

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= control.SourceCollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += control.SourceCollectionChanged;
            }
            control.Items.Mirror((IEnumerable)e.NewValue);
        }
    }

    /// <summary>
    /// Where an ItemsControl's template shows the items; the items stay the control's own children here.
    /// </summary>
    public sealed class ItemsPresenter : FrameworkElement
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public enum SelectionMode
    {
        Single,
        Multiple,
        Extended
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ListBox), null);

        private readonly List<object> _selectedItems = new List<object>();

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// The selected items: the selected item, or in a multiple selection all that SelectAll chose.
        /// </summary>
        public IList SelectedItems
        {
            get { return _selectedItems; }
        }

        public void SelectAll()
        {
            if (SelectionMode == SelectionMode.Single)
            {
                throw new InvalidOperationException("SelectAll needs a multiple selection.");
            }
            var added = Items.Where(i => !_selectedItems.Contains(i)).ToList();
            _selectedItems.Clear();
            _selectedItems.AddRange(Items);
            if (added.Count > 0)
            {
                OnSelectionChanged(new SelectionChangedEventArgs(new List<object>(), added));
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Silverlight, where the ListBox scrolls so that the
        /// item becomes visible.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }

        /// <summary>
        /// A ListBoxItem with the item as DataContext and the ItemTemplate's content (else the item) as content.
        /// </summary>
        internal override UIElement CreateContainer(object item)
        {
            return new ListBoxItem { DataContext = item, Content = ItemTemplate?.LoadContent() ?? item };
        }

        internal override void SelectionMoved(object oldItem, object newItem)
        {
            _selectedItems.Clear();
            if (newItem != null)
            {
                _selectedItems.Add(newItem);
            }
            base.SelectionMoved(oldItem, newItem);
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(IsSelectedChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// A left click selects the item in its list.
        /// </summary>
        internal override void OnMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            base.OnMouseButton(left, down, e);
            if (left && !down && IsEnabled)
            {
                IsSelected = true;
            }
        }

        private static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (ListBoxItem)d;
            var owner = item.VisualParent as Selector;
            if (owner == null)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                owner.SelectedItem = owner.ItemFor(item);
            }
            else if (owner.SelectedItem == owner.ItemFor(item))
            {
                owner.SelectedItem = null;
            }
        }
    }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), new PropertyMetadata(IsDropDownOpenChanged));
        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(ComboBox), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ComboBox), null);

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// The closed drop-down shows no items.
        /// </summary>
        internal override UIElement CreateContainer(object item)
        {
            // No item ever gets a container in this stub, open or closed, unlike Silverlight,
            // where a ComboBox wraps each item in a ComboBoxItem.
            return null;
        }

        /// <summary>
        /// Choosing an item closes the drop-down.
        /// </summary>
        internal override void SelectionMoved(object oldItem, object newItem)
        {
            base.SelectionMoved(oldItem, newItem);
            IsDropDownOpen = false;
        }

        private static void IsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (ComboBox)d;
            ((bool)e.NewValue ? box.DropDownOpened : box.DropDownClosed)?.Invoke(box, EventArgs.Empty);
        }
    }

    public class ComboBoxItem : ListBoxItem
    {
    }
}
