// Stand-in for the Silverlight SDK DataGrid (System.Windows.Controls.Data): one row per item of
// ItemsSource (rebuilt when the source changes), selection by pressing a row (Ctrl adds), sorting by
// a left click on a column header when the source is a PagedCollectionView, a header dropped on another
// moves its column there (ColumnReordered). Each row has a cell for
// each DataGridTemplateColumn: its CellTemplate's content, with the row's item as DataContext. No layout.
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

    public class DataGridColumnEventArgs : EventArgs
    {
        public DataGridColumnEventArgs(DataGridColumn column)
        {
            Column = column;
        }

        public DataGridColumn Column { get; private set; }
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

        public event EventHandler<DataGridColumnEventArgs> ColumnReordered;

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

        /// <summary>
        /// Does nothing in this stub; the SDK grid scrolls until the item's row, and the column if
        /// given, is in view.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _headers.OrderBy(h => h.Column.DisplayIndex).Cast<UIElement>().Concat(_rows); }
        }

        internal void OnRowPressed(DataGridRow row)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                _selectedItems.Clear();
            }
            // A Ctrl press on a row already selected keeps it selected, and Shift is ignored; in
            // the SDK grid Ctrl-click unselects such a row and Shift selects a range.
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
            // A column without SortMemberPath never sorts here; in the SDK a bound column such as
            // a text column falls back to its binding's path.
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

        internal DataGridColumnHeader PressedHeader { get; set; }

        /// <summary>
        /// A release on the header pressed sorts; on another header, the pressed column takes that place and the ones between shift over.
        /// </summary>
        internal void OnHeaderReleased(DataGridColumnHeader header)
        {
            var pressed = PressedHeader;
            PressedHeader = null;
            if (pressed == null || pressed == header)
            {
                OnHeaderClicked(header.Column);
                return;
            }
            int from = pressed.Column.DisplayIndex, to = header.Column.DisplayIndex;
            foreach (var column in Columns.Where(c => c.DisplayIndex >= Math.Min(from, to) && c.DisplayIndex <= Math.Max(from, to)))
            {
                column.DisplayIndex += from < to ? -1 : 1;
            }
            pressed.Column.DisplayIndex = to;
            ColumnReordered?.Invoke(this, new DataGridColumnEventArgs(pressed.Column));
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
                foreach (var column in Columns.OfType<DataGridTemplateColumn>())
                {
                    row.AddCell(column, column.CellTemplate?.LoadContent() as UIElement);
                }
                _rows.Add(row);
                AddVisualChild(row);
                // Raised for every item at once; the SDK grid raises LoadingRow only as rows come
                // into view and reuses rows while scrolling.
                LoadingRow?.Invoke(this, new DataGridRowEventArgs(row));
            }
        }
    }

    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }

        /// <summary>
        /// A plain value here: setting it shifts no other column, unlike the SDK, which moves the
        /// others and throws when the index is out of range.
        /// </summary>
        public int DisplayIndex { get; set; }

        public string SortMemberPath { get; set; }

        public Visibility Visibility { get; set; }

        /// <summary>
        /// The element the column shows in the row, else null.
        /// </summary>
        public FrameworkElement GetCellContent(DataGridRow dataGridRow)
        {
            // Text columns get no cells here, so they always give null; in the SDK a text column's
            // cell content is its TextBlock.
            UIElement cell = null;
            dataGridRow?.Cells.TryGetValue(this, out cell);
            return cell as FrameworkElement;
        }
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }

    public class DataGridRow : Control
    {
        private readonly int _index;

        internal DataGridRow(int index)
        {
            _index = index;
        }

        /// <summary>
        /// The row's cells by column (template columns only).
        /// </summary>
        internal Dictionary<DataGridColumn, UIElement> Cells { get; } = new Dictionary<DataGridColumn, UIElement>();

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return base.VisualChildren.Concat(Cells.Values); }
        }

        internal void AddCell(DataGridColumn column, UIElement content)
        {
            if (content != null)
            {
                Cells[column] = content;
                AddVisualChild(content);
            }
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
            if (left && down && Parent is DataGrid grid)
            {
                grid.PressedHeader = this;
            }
            else if (left && !down)
            {
                (Parent as DataGrid)?.OnHeaderReleased(this);
            }
        }
    }
}
