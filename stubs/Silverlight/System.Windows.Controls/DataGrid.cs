// Stand-in for the Silverlight SDK DataGrid (System.Windows.Controls.Data): one row per item of
// ItemsSource (rebuilt when the source changes), selection by pressing a row (Ctrl adds), sorting by
// a left click on a column header when the source is a PagedCollectionView. No cells or layout.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(DataGridRow row)
        {
            Row = row;
        }

        public DataGridRow Row { get; private set; }
    }

    public class DataGrid : Control
    {
        private readonly List<DataGridColumnHeader> _headers = new List<DataGridColumnHeader>();
        private readonly List<DataGridRow> _rows = new List<DataGridRow>();
        private readonly List<object> _selectedItems = new List<object>();
        private IEnumerable _itemsSource;

        public DataGrid()
        {
            Columns = new ObservableCollection<DataGridColumn>();
            Columns.CollectionChanged += (s, e) => LoadHeaders();
        }

        /// <summary>
        /// Raised for each row made for an item.
        /// </summary>
        public event EventHandler<DataGridRowEventArgs> LoadingRow;

        public ObservableCollection<DataGridColumn> Columns { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (_itemsSource is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= OnSourceChanged;
                }
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged notifying)
                {
                    notifying.CollectionChanged += OnSourceChanged;
                }
                LoadRows();
            }
        }

        public object SelectedItem
        {
            get { return _selectedItems.FirstOrDefault(); }
            set
            {
                _selectedItems.Clear();
                if (value != null && _rows.Any(r => r.DataContext == value))
                {
                    _selectedItems.Add(value);
                }
            }
        }

        public IList SelectedItems
        {
            get { return _selectedItems; }
        }

        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _headers.Cast<UIElement>().Concat(_rows); }
        }

        internal void OnRowPressed(DataGridRow row)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                _selectedItems.Clear();
            }
            if (!_selectedItems.Contains(row.DataContext))
            {
                _selectedItems.Add(row.DataContext);
            }
        }

        /// <summary>
        /// A header click sorts the view by the column's SortMemberPath, ascending first, then the other way.
        /// </summary>
        internal void OnHeaderClicked(DataGridColumn column)
        {
            var view = _itemsSource as PagedCollectionView;
            if (view == null || string.IsNullOrEmpty(column.SortMemberPath))
            {
                return;
            }
            var current = view.SortDescriptions.FirstOrDefault();
            var direction = current.PropertyName == column.SortMemberPath && current.Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(column.SortMemberPath, direction));
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadRows();
        }

        private void LoadHeaders()
        {
            _headers.ForEach(RemoveVisualChild);
            _headers.Clear();
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].DisplayIndex = i;
                var header = new DataGridColumnHeader(Columns[i]) { Content = Columns[i].Header };
                _headers.Add(header);
                AddVisualChild(header);
            }
        }

        private void LoadRows()
        {
            _rows.ForEach(RemoveVisualChild);
            _rows.Clear();
            var items = _itemsSource == null ? new List<object>() : _itemsSource.Cast<object>().ToList();
            _selectedItems.RemoveAll(i => !items.Contains(i));
            foreach (var item in items)
            {
                var row = new DataGridRow(_rows.Count) { DataContext = item };
                _rows.Add(row);
                AddVisualChild(row);
                LoadingRow?.Invoke(this, new DataGridRowEventArgs(row));
            }
        }
    }

    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }

        public int DisplayIndex { get; set; }

        public string SortMemberPath { get; set; }

        public Visibility Visibility { get; set; }
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGridRow : Control
    {
        private readonly int _index;

        internal DataGridRow(int index)
        {
            _index = index;
        }

        public int GetIndex()
        {
            return _index;
        }

        internal override void OnMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            if (left && down)
            {
                (Parent as DataGrid)?.OnRowPressed(this);
            }
            base.OnMouseButton(left, down, e);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class DataGridColumnHeader : Control
    {
        internal DataGridColumnHeader(DataGridColumn column)
        {
            Column = column;
        }

        public object Content { get; set; }

        internal DataGridColumn Column { get; private set; }

        internal override void OnMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            base.OnMouseButton(left, down, e);
            if (left && !down)
            {
                (Parent as DataGrid)?.OnHeaderClicked(Column);
            }
        }
    }
}
