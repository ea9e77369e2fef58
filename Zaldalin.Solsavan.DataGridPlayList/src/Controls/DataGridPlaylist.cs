/*
 * Hosts a CustomDataGrid over a PagedCollectionView and turns grid input into events for the host.
 * _rows maps each item to its loaded row so that SetPlayingItem and RaiseErrorOnPlaylistItem can
 * restyle a single row through MarkRow, which reads _playingItem and ErrorsPlaylistItems. A drag
 * starts when DragMonitor raises RowMoveAllowed: the selected items are captured and a handler on
 * the top of the visual tree waits for the release. That release either reorders the source list
 * through MoveItems or reports a drop elsewhere. Source_CollectionChanged reports removed items,
 * except while MoveItems sets _isMoving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DataGridPlayList.Objects;
using Zaldalin.Solsavan.Logger;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.DataGridPlayList.Controls
{
    /// <summary>
    /// The playlist grid: a CustomDataGrid over a PagedCollectionView of playlist items, with double click to play,
    /// row drag (gated by DragMonitor) to reorder or to drop on another target, filter, and playing/error row marks.
    /// </summary>
    public class DataGridPlaylist : UserControl, INotifyPropertyChanged, ILogReporter
    {
        private readonly DoubleClickMonitor _doubleClickMonitor = new DoubleClickMonitor();
        private readonly DragMonitor _dragMonitor = new DragMonitor();
        /// <summary>
        /// Keyed by each row's DataContext; filled on LoadingRow and cleared whenever PCVSource is
        /// replaced, so items without a loaded row are skipped when marking.
        /// </summary>
        private readonly Dictionary<object, DataGridRow> _rows = new Dictionary<object, DataGridRow>();
        private readonly DataGridTextColumn _deleteColumn = new DataGridTextColumn();
        /// <summary>
        /// The template is parsed once, at construction; each row's button gets its Click handler
        /// in LoadingRow.
        /// </summary>
        private readonly DataGridTemplateColumn _createRadioColumn = new DataGridTemplateColumn
        {
            CellTemplate = (DataTemplate)XamlReader.Load("<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"><Button x:Name=\"btnCreateRadio\" Content=\"Create Radio\" /></DataTemplate>")
        };
        private PagedCollectionView _pcvSource;
        private PlaylistItem _playingItem;
        private List<PlaylistItem> _draggedItems;
        private UIElement _dropListener;
        /// <summary>
        /// True only inside MoveItems, so the removals made while reordering are not reported as
        /// deletions.
        /// </summary>
        private bool _isMoving;
        private string _rootFolderPath;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<LoggerEventArgs> OnLogReady;
        public event EventHandler<LoadPlaylistItemsCompleted> LoadPlaylistItemsCompleted;
        public event EventHandler<CustomEventArgs<PlaylistItem>> ItemDoubleClicked;
        public event EventHandler<CustomEventArgs<List<PlaylistItem>>> ItemDroppedStarted;
        public event EventHandler<CustomEventArgs<List<PlaylistItem>>> ItemDroppedOnTarget;
        public event EventHandler ItemsReordered;
        public event EventHandler DeleteClicked;
        public event EventHandler<CustomEventArgs<PlaylistItem>> DataGridItemRemovedCallback;
        public event MouseButtonEventHandler OnMouseLeftButtonUpCallback;
        /// <summary>
        /// Raised by the row's delete, create-radio, artist and album links (cell templates) with the item's address.
        /// </summary>
        public event EventHandler<CustomEventArgs<string>> DataGridDeleteClick;
        public event EventHandler<CustomEventArgs<string>> DataGridCreateRadioClick;
        public event EventHandler<CustomEventArgs<string>> DataGridArtistClick;
        public event EventHandler<CustomEventArgs<string>> DataGridAlbumClick;
        /// <summary>
        /// Raised with {settings key, column display indexes joined by ';'} when the user reorders the columns.
        /// </summary>
        public event EventHandler<CustomEventArgs<List<string>>> DataGridHeaderSetting;

        public DataGridPlaylist()
        {
            PlaylistDataGrid = new CustomDataGrid();
            // Only these five columns get a SortMemberPath here; PlaylistDataGrid_ColumnReordered
            // uses that to choose which columns' positions to save.
            foreach (var path in new[] { "Title", "Artist", "Album", "Duration", "Genre" })
            {
                PlaylistDataGrid.Columns.Add(new DataGridTextColumn { Header = path, SortMemberPath = path });
            }
            PlaylistDataGrid.Columns.Add(_createRadioColumn);
            PlaylistDataGrid.Columns.Add(_deleteColumn);
            // The assignment returns the row, which is then marked at once. Rows are reused for
            // other items, so their visual state must be set every time one loads, and the map is
            // re-keyed to the row's new item.
            PlaylistDataGrid.LoadingRow += (s, e) => MarkRow(_rows[e.Row.DataContext] = e.Row);
            // The button is found through GetCellContent; when the cell holds no ButtonBase, the
            // as-cast gives null and IfNotNull does nothing.
            PlaylistDataGrid.LoadingRow += (s, e) => (_createRadioColumn.GetCellContent(e.Row) as ButtonBase).IfNotNull(b => b.Click += CreateRadio_Click);
            PlaylistDataGrid.KeyDown += PlaylistDataGrid_KeyDown;
            PlaylistDataGrid.ColumnReordered += PlaylistDataGrid_ColumnReordered;
            PlaylistDataGrid.MouseLeftButtonUp += (s, e) => OnMouseLeftButtonUpCallback.IfNotNull(i => i(this, e));
            _doubleClickMonitor.MonitorTarget = PlaylistDataGrid;
            // A double click raises ItemDoubleClicked only when the selected item is a
            // PlaylistItem.
            _doubleClickMonitor.OnDoubleClick += (s, e) => SelectedPlaylistItem.IfNotNull(item => ItemDoubleClicked.IfNotNull(i => i(this, new CustomEventArgs<PlaylistItem>(item))));
            _dragMonitor.MonitorTarget = PlaylistDataGrid;
            _dragMonitor.RowMoveAllowed += _dragMonitor_RowMoveAllowed;
            ErrorsPlaylistItems = new Dictionary<PlaylistItem, Exception>();
            Content = PlaylistDataGrid;
            // Setting the property rather than the field subscribes to the empty collection, so
            // the grid starts with a valid view.
            PCVSource = new PagedCollectionView(new ObservableCollection<PlaylistItem>());
        }

        public CustomDataGrid PlaylistDataGrid { get; private set; }

        /// <summary>
        /// The view the grid shows; its source collection holds the playlist's items.
        /// </summary>
        public PagedCollectionView PCVSource
        {
            get { return _pcvSource; }
            set
            {
                // Unsubscribing from the old source stops a replaced list from reporting removals;
                // only sources that implement INotifyCollectionChanged get the handler.
                if (_pcvSource != null && _pcvSource.SourceCollection is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= Source_CollectionChanged;
                }
                _pcvSource = value;
                if (_pcvSource != null && _pcvSource.SourceCollection is INotifyCollectionChanged source)
                {
                    source.CollectionChanged += Source_CollectionChanged;
                }
                // Rows for the new items will load again, so the old item-to-row entries are
                // dropped.
                _rows.Clear();
                PlaylistDataGrid.ItemsSource = value;
                PropertyChanged.IfNotNull(i => i(this, new PropertyChangedEventArgs("PCVSource")));
            }
        }

        public string PlaylistName { get; set; }

        public string TreeSelectionName { get; set; }

        public string PlayingFromTreeSelectionName { get; set; }

        public bool IsDeleteAllowed { get; set; }

        public bool IsDragAllowed
        {
            get { return _dragMonitor.IsDragAllowed; }
            set { _dragMonitor.IsDragAllowed = value; }
        }

        public IList SelectedItems
        {
            get { return PlaylistDataGrid.SelectedItems; }
        }

        public PlaylistItem SelectedPlaylistItem
        {
            get { return PlaylistDataGrid.SelectedItem as PlaylistItem; }
            set { PlaylistDataGrid.SelectedItem = value; }
        }

        /// <summary>
        /// The items whose playing failed, with the error.
        /// </summary>
        public Dictionary<PlaylistItem, Exception> ErrorsPlaylistItems { get; private set; }

        /// <summary>
        /// The number of items in the list, whatever the filter.
        /// </summary>
        public int PlaylistCount
        {
            // Counts the source collection, not the view, so 10 items with a filter showing 3
            // still give 10; GetFilteredItems gives the 3.
            get { return PCVSource == null ? 0 : PCVSource.SourceCollection.Cast<object>().Count(); }
        }

        public void Init(string rootFolderPath)
        {
            _rootFolderPath = rootFolderPath;
        }

        /// <summary>
        /// Loads the node's items on the next dispatcher pass and raises LoadPlaylistItemsCompleted; a load in the
        /// background leaves the grid's list name alone.
        /// </summary>
        public void LoadPlaylistItems(TreeItem treeItem, bool loadInBackground = false)
        {
            // A background load leaves PlaylistName alone, so the grid's current list name does
            // not change.
            if (!loadInBackground)
            {
                PlaylistName = treeItem.NodeName;
            }
            // The work is deferred to the dispatcher, so the result always arrives after this
            // method returns.
            Dispatcher.BeginInvoke(() =>
            {
                ObservableCollection<PlaylistItem> items = null;
                Exception error = null;
                try
                {
                    // Reading PlaylistItems may throw; the error is then passed in the completed
                    // event with items null, rather than escaping the dispatcher call.
                    items = treeItem.PlaylistItems ?? new ObservableCollection<PlaylistItem>();
                }
                catch (Exception ex)
                {
                    error = ex;
                    OnLogReady.IfNotNull(i => i(this, new LoggerEventArgs(new LogInfo(ex, "LoadPlaylistItems", LogInfo.LogType.Exception))));
                }
                LoadPlaylistItemsCompleted.IfNotNull(i => i(this, new LoadPlaylistItemsCompleted(treeItem, items, loadInBackground, error)));
            });
        }

        /// <summary>
        /// Shows the given items (none when null).
        /// </summary>
        public void ReplacePlaylistWith(ObservableCollection<PlaylistItem> items)
        {
            PCVSource = new PagedCollectionView(items ?? new ObservableCollection<PlaylistItem>());
        }

        /// <summary>
        /// Keeps only the items whose title, artist, album or genre contains the text (any case); empty text shows all.
        /// </summary>
        public void ApplyFilter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                RemoveFilter();
                return;
            }
            // Each call replaces the previous filter, and the lambda keeps this call's text; for
            // example, rock matches an item whose Genre is Rock.
            PCVSource.Filter = o =>
            {
                var item = o as PlaylistItem;
                return item != null && new[] { item.Title, item.Artist, item.Album, item.Genre }
                    .Any(f => f != null && f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            };
        }

        public void RemoveFilter()
        {
            // Setting Filter only when one is present avoids refreshing the view for nothing.
            if (PCVSource != null && PCVSource.Filter != null)
            {
                PCVSource.Filter = null;
            }
        }

        public void EmptyTextBox()
        {
            ApplyFilter(string.Empty);
        }

        public List<PlaylistItem> GetFilteredItems()
        {
            // Enumerating the view applies the current filter and sort; Cast throws if the view
            // holds anything other than a PlaylistItem.
            return PCVSource == null ? new List<PlaylistItem>() : PCVSource.Cast<PlaylistItem>().ToList();
        }

        public void DeleteVisibility(bool isVisible)
        {
            _deleteColumn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ScrollSelectedItemintoView(PlaylistItem item)
        {
            PlaylistDataGrid.ScrollIntoView(item, null);
        }

        /// <summary>
        /// Marks the row of the item being played (none when null).
        /// </summary>
        public void SetPlayingItem(PlaylistItem item)
        {
            // The previous item is repainted first, then the new one, so the old row loses the
            // mark and the new row gains it.
            var old = _playingItem;
            _playingItem = item;
            MarkRowOf(old);
            MarkRowOf(item);
        }

        /// <summary>
        /// Records that the item failed to play and marks its row.
        /// </summary>
        public void RaiseErrorOnPlaylistItem(PlaylistItem item, Exception exception)
        {
            if (item == null)
            {
                return;
            }
            // The indexer overwrites any earlier error for the same item; nothing in this control
            // removes entries.
            ErrorsPlaylistItems[item] = exception;
            MarkRowOf(item);
        }

        private void MarkRowOf(PlaylistItem item)
        {
            DataGridRow row;
            if (item != null && _rows.TryGetValue(item, out row))
            {
                MarkRow(row);
            }
        }

        private void MarkRow(DataGridRow row)
        {
            var item = row.DataContext as PlaylistItem;
            // Error wins over Playing, which wins over Normal, so an item that failed while
            // playing shows Error.
            string state = item != null && ErrorsPlaylistItems.ContainsKey(item) ? "Error" : item != null && item == _playingItem ? "Playing" : "Normal";
            VisualStateManager.GoToState(row, state, false);
        }

        /// <summary>
        /// A row's create-radio button selects its item and raises DataGridCreateRadioClick with the item's address.
        /// </summary>
        private void CreateRadio_Click(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as PlaylistItem;
            SelectedPlaylistItem = item;
            // Convert.ToString turns a null DownloadUrl into an empty string.
            DataGridCreateRadioClick.IfNotNull(i => i(this, new CustomEventArgs<string>(Convert.ToString(item.DownloadUrl))));
        }

        /// <summary>
        /// Raises DataGridHeaderSetting keyed as the host restores it: a user playlist (under the playlists root,
        /// TreeNodes.LanbeVikPlaylists) by its name, any other list by its tree selection name.
        /// </summary>
        private void PlaylistDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // For example, TreeSelectionName Playlists with PlaylistName Road gives the key Road;
            // any other selection is keyed by TreeSelectionName itself.
            string key = TreeSelectionName == "Playlists" ? PlaylistName : TreeSelectionName;
            // Values follow the columns' collection order. If Album is dragged to the front,
            // Title, Artist, Album, Duration and Genre have display indexes 1;2;0;3;4.
            string indexes = string.Join(";", PlaylistDataGrid.Columns.Where(c => c.SortMemberPath != null).Select(c => c.DisplayIndex));
            DataGridHeaderSetting.IfNotNull(i => i(this, new CustomEventArgs<List<string>>(new List<string> { key, indexes })));
        }

        private void PlaylistDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // The event carries no item; the host reads SelectedItems to learn what to delete.
            if (e.Key == Key.Delete && IsDeleteAllowed)
            {
                DeleteClicked.IfNotNull(i => i(this, EventArgs.Empty));
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only changes that carry OldItems, such as Remove and Replace, are reported; a Reset
            // from Clear has none, so nothing is reported for it.
            if (e.OldItems != null && !_isMoving)
            {
                foreach (PlaylistItem item in e.OldItems)
                {
                    DataGridItemRemovedCallback.IfNotNull(i => i(this, new CustomEventArgs<PlaylistItem>(item)));
                }
            }
        }

        /// <summary>
        /// A press held past the DragMonitor's gate starts dragging the selected rows; the release, wherever it
        /// lands in the visual tree, ends it.
        /// </summary>
        private void _dragMonitor_RowMoveAllowed(object sender, EventArgs e)
        {
            // The selection is taken as a snapshot; with nothing selected, no drag starts and no
            // release listener is added.
            _draggedItems = SelectedItems.Cast<PlaylistItem>().ToList();
            if (_draggedItems.Count == 0)
            {
                return;
            }
            // The loop climbs to the topmost UIElement, so a release anywhere in the visual tree
            // reaches the listener. Passing true makes it fire even when a control has already
            // handled the event.
            for (_dropListener = this; VisualTreeHelper.GetParent(_dropListener) is UIElement; _dropListener = (UIElement)VisualTreeHelper.GetParent(_dropListener))
            {
            }
            _dropListener.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(DropListener_MouseLeftButtonUp), true);
            ItemDroppedStarted.IfNotNull(i => i(this, new CustomEventArgs<List<PlaylistItem>>(_draggedItems)));
        }

        private void DropListener_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The listener removes itself, so each drag gets exactly one release; a new delegate
            // for the same method and instance matches the one added.
            _dropListener.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(DropListener_MouseLeftButtonUp));
            var items = _draggedItems;
            _draggedItems = null;
            var source = e.OriginalSource as UIElement;
            // The row is the source itself or its nearest DataGridRow ancestor; a row of this grid
            // means a reorder. A release elsewhere on this control does nothing, and anywhere else
            // raises ItemDroppedOnTarget with the dragged items.
            var row = source as DataGridRow ?? (source == null ? null : source.FindAncestor<DataGridRow>());
            if (row != null && row.Parent == PlaylistDataGrid)
            {
                MoveItems(items, row.DataContext as PlaylistItem);
            }
            else if (source != this && (source == null || source.FindAncestor<DataGridPlaylist>() != this))
            {
                ItemDroppedOnTarget.IfNotNull(i => i(this, new CustomEventArgs<List<PlaylistItem>>(items)));
            }
        }

        /// <summary>
        /// Moves the dragged items in the source list to the place of the row they were dropped on.
        /// </summary>
        private void MoveItems(List<PlaylistItem> items, PlaylistItem target)
        {
            var list = PCVSource.SourceCollection as IList;
            // Nothing moves when the source is not an IList, no row item was hit, or the drop
            // lands on one of the dragged items.
            if (list == null || target == null || items.Contains(target))
            {
                return;
            }
            _isMoving = true;
            foreach (var item in items)
            {
                // Removing first means the target's index is taken after the removals. For
                // example, with A, B, C, D and D dropped on B, D is removed, B is at 1, and D goes
                // in at 1, giving A, D, B, C.
                list.Remove(item);
            }
            int index = list.IndexOf(target);
            for (int i = 0; i < items.Count; i++)
            {
                list.Insert(index + i, items[i]);
            }
            // The flag is cleared before ItemsReordered, so removals made by its listeners are
            // reported again.
            _isMoving = false;
            ItemsReordered.IfNotNull(i => i(this, EventArgs.Empty));
        }
    }
}
