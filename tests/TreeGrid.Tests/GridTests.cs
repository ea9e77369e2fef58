/*
 * Exercises the DataGridPlaylist control and its loading of playlist items from tree nodes. The
 * constructor attaches the dispatcher and places the grid beside a Border inside one Grid, so the
 * Border can serve as a drop target outside the grid. Show binds _items through a new
 * PagedCollectionView, and Row finds a row among the data grid's visual children by its
 * DataContext. Tests wait on the dispatcher for LoadPlaylistItemsCompleted, sort by clicking a
 * header, filter by text, and drive clicks, drags, drops, row states and the Delete key with
 * raised events, checking the grid's events and the order of _items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Xunit;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.DataGridPlayList.Controls;
using Zaldalin.Solsavan.DataGridPlayList.Objects;

namespace Player.Tests.TreeGrid
{
    public class GridTests
    {
        /// <summary>
        /// Upper bound for each dispatcher wait; RunUntil is asserted true, so a wait that reaches
        /// this limit fails the test.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The artists sort as Abba (Two), Beat Club (Three), Cure (One), which differs from the
        /// list order One, Two, Three, so a sort shows in the item order; only "Beat Club" contains
        /// BEAT.
        /// </summary>
        private readonly PlaylistItem _one = new PlaylistItem { Title = "One", Artist = "Cure" };
        private readonly PlaylistItem _two = new PlaylistItem { Title = "Two", Artist = "Abba" };
        private readonly PlaylistItem _three = new PlaylistItem { Title = "Three", Artist = "Beat Club" };
        private readonly ObservableCollection<PlaylistItem> _items;
        private readonly DataGridPlaylist _grid = new DataGridPlaylist();
        /// <summary>
        /// A target outside the grid where a drag can be released.
        /// </summary>
        private readonly Border _tree = new Border();

        public GridTests()
        {
            Dispatcher.Current.Attach();
            _items = new ObservableCollection<PlaylistItem> { _one, _two, _three };
            var root = new Grid();
            root.Children.Add(_grid);
            root.Children.Add(_tree);
        }

        private DataGridRow Row(PlaylistItem item)
        {
            // Looks only among the data grid's direct visual children; Single throws if the row is
            // missing or appears more than once.
            return Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(_grid.PlaylistDataGrid))
                .Select(i => VisualTreeHelper.GetChild(_grid.PlaylistDataGrid, i)).OfType<DataGridRow>().Single(r => r.DataContext == item);
        }

        private void Show()
        {
            // A fresh view each call rebinds the grid to _items, which the row-state test uses to
            // check that error marks survive a rebind.
            _grid.PCVSource = new PagedCollectionView(_items);
        }

        [Fact]
        public void GridLoadsTheNodesItemsSortsAndFilters()
        {
            LoadPlaylistItemsCompleted done = null;
            var node = new TreeItem { NodeType = TreeItem.Type.Playlist, NodeName = "Mine", PlaylistItems = _items };
            _grid.LoadPlaylistItemsCompleted += (s, e) => done = e;

            // false asks for a foreground load, which also sets PlaylistName from the node.
            _grid.LoadPlaylistItems(node, false);
            Assert.True(Dispatcher.Current.RunUntil(() => done != null, Timeout));
            Assert.Same(node, done.SelectedTreeItem);
            Assert.Same(_items, done.PlaylistItems);
            Assert.False(done.LoadInBackground);
            Assert.Null(done.Error);
            Assert.Equal("Mine", _grid.PlaylistName);

            _grid.PCVSource = new PagedCollectionView(done.PlaylistItems);
            // The data grid's second visual child sorts by artist when clicked: the first click
            // gives ascending order, the second descending.
            var artist = VisualTreeHelper.GetChild(_grid.PlaylistDataGrid, 1);
            ((UIElement)artist).RaiseMouseButton(true, false, new MouseButtonEventArgs());
            Assert.Equal(new[] { _two, _three, _one }, _grid.GetFilteredItems());
            ((UIElement)artist).RaiseMouseButton(true, false, new MouseButtonEventArgs());
            Assert.Equal(new[] { _one, _three, _two }, _grid.GetFilteredItems());

            // The filter ignores case, so BEAT matches only "Beat Club". PlaylistCount still
            // counts all three, and after RemoveFilter the view holds all three again.
            _grid.ApplyFilter("BEAT");
            Assert.Equal(new[] { _three }, _grid.GetFilteredItems());
            Assert.Equal(3, _grid.PlaylistCount);
            _grid.RemoveFilter();
            Assert.Equal(3, _grid.PCVSource.TotalItemCount);
        }

        [Fact]
        public void ABackgroundLoadKeepsTheListNameAndANodeWithoutItemsLoadsEmpty()
        {
            LoadPlaylistItemsCompleted done = null;
            _grid.LoadPlaylistItemsCompleted += (s, e) => done = e;
            _grid.PlaylistName = "Shown";

            // A background load of a node without PlaylistItems yields an empty list rather than
            // null and leaves the shown PlaylistName untouched.
            _grid.LoadPlaylistItems(new TreeItem { NodeName = "Library" }, true);
            Assert.True(Dispatcher.Current.RunUntil(() => done != null, Timeout));
            Assert.True(done.LoadInBackground);
            Assert.Empty(done.PlaylistItems);
            Assert.Equal("Shown", _grid.PlaylistName);
        }

        [Fact]
        public void GridReportsADoubleClickAndADropOutsideIt()
        {
            Show();
            PlaylistItem played = null;
            List<PlaylistItem> started = null, dropped = null;
            _grid.ItemDoubleClicked += (s, e) => played = e.Value;
            _grid.ItemDroppedStarted += (s, e) => started = e.Value;
            _grid.ItemDroppedOnTarget += (s, e) => dropped = e.Value;

            // Two presses in quick succession count as a double click and report the row's item.
            Row(_two).RaiseMouseButton(true, true, new MouseButtonEventArgs());
            Row(_two).RaiseMouseButton(true, true, new MouseButtonEventArgs());
            Assert.Same(_two, played);

            // The 350 ms pause lets the earlier presses age out, so the next press starts a drag
            // instead of pairing with them.
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(350));
            _grid.IsDragAllowed = true;
            Row(_one).RaiseMouseButton(true, true, new MouseButtonEventArgs());
            // The drag start is reported on a later dispatcher pass, hence the wait.
            Assert.True(Dispatcher.Current.RunUntil(() => started != null, Timeout));
            Assert.Equal(new[] { _one }, started);
            // Releasing over the Border outside the grid reports the dragged items as dropped on a
            // target.
            _tree.RaiseMouseButton(true, false, new MouseButtonEventArgs());
            Assert.Equal(new[] { _one }, dropped);
        }

        [Fact]
        public void ADropOnAnotherRowReordersTheListAndADropOnItsOwnRowDoesNothing()
        {
            Show();
            int reordered = 0;
            _grid.ItemsReordered += (s, e) => reordered++;
            _grid.ItemDroppedOnTarget += (s, e) => reordered += 100;
            _grid.IsDragAllowed = true;

            Row(_three).RaiseMouseButton(true, true, new MouseButtonEventArgs());
            // The 50 ms hold keeps the press down across a dispatcher pass before the release.
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(50));
            // Releasing on the row that was pressed neither reorders nor counts as an outside
            // drop, which would have added 100.
            Row(_three).RaiseMouseButton(true, false, new MouseButtonEventArgs());
            Assert.Equal(0, reordered);

            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(350));
            Row(_three).RaiseMouseButton(true, true, new MouseButtonEventArgs());
            Dispatcher.Current.Wait(TimeSpan.FromMilliseconds(50));
            // Dropping Three on One moves Three to One's index in _items itself, giving Three,
            // One, Two, with exactly one ItemsReordered and no outside drop.
            Row(_one).RaiseMouseButton(true, false, new MouseButtonEventArgs());
            Assert.Equal(new[] { _three, _one, _two }, _items);
            Assert.Equal(1, reordered);
        }

        [Fact]
        public void GridMarksTheErroredAndThePlayingRows()
        {
            Show();
            var error = new Exception("File Doesn't Exist");

            // Rows go into the Playing and Error visual states, and the error is also kept in
            // ErrorsPlaylistItems under its item.
            _grid.SetPlayingItem(_one);
            _grid.RaiseErrorOnPlaylistItem(_two, error);
            Assert.Equal("Playing", VisualStateManager.GetStateHistory(Row(_one)).Last());
            Assert.Equal("Error", VisualStateManager.GetStateHistory(Row(_two)).Last());
            Assert.Same(error, _grid.ErrorsPlaylistItems[_two]);

            // Clearing the playing item returns its row to Normal; after the rebind by Show, the
            // errored row is back in Error, restored from the stored errors.
            _grid.SetPlayingItem(null);
            Assert.Equal("Normal", VisualStateManager.GetStateHistory(Row(_one)).Last());
            Show();
            Assert.Equal("Error", VisualStateManager.GetStateHistory(Row(_two)).Last());
        }

        [Fact]
        public void DeleteKeyAsksForADeleteOnlyWhereDeletingIsAllowed()
        {
            Show();
            int deletes = 0;
            _grid.DeleteClicked += (s, e) => deletes++;

            // IsDeleteAllowed starts false, so this first Delete is ignored and only the second
            // raises DeleteClicked.
            _grid.PlaylistDataGrid.RaiseKey(true, new KeyEventArgs(Key.Delete));
            _grid.IsDeleteAllowed = true;
            _grid.PlaylistDataGrid.RaiseKey(true, new KeyEventArgs(Key.Delete));

            Assert.Equal(1, deletes);
        }
    }
}
