/*
 * Covers TreeViewExtended with a small tree: a media library node and a Playlists node holding the
 * Rock playlist, bound through ItemsSource. Tests select nodes in code and by raised presses, then
 * check the selection, parent expansion, container lookup and which events fire for clicks, mouse
 * entry and property changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Xunit;
using Zaldalin.Solsavan.CustomTreeView;
using Zaldalin.Solsavan.CustomTreeView.Controls;

namespace Player.Tests.TreeGrid
{
    public class TreeTests
    {
        private readonly TreeItem _library = new TreeItem { NodeType = TreeItem.Type.MediaLibrary, NodeName = "Media Library" };
        private readonly TreeItem _playlists = new TreeItem { NodeType = TreeItem.Type.Playlists, NodeName = "Playlists" };
        private readonly TreeItem _rock = new TreeItem { NodeType = TreeItem.Type.Playlist, NodeName = "Rock" };
        private readonly TreeViewExtended _tree = new TreeViewExtended();

        public TreeTests()
        {
            _playlists.Items.Add(_rock);
            // Rock is added to Playlists before the tree is bound, while a later test adds a node
            // after binding.
            _tree.ItemsSource = new ObservableCollection<TreeItem> { _library, _playlists };
        }

        [Fact]
        public void TreeSelectsExpandsAndReportsAContainerClick()
        {
            var changes = new List<RoutedPropertyChangedEventArgs<object>>();
            var expanded = new List<object>();
            var clicked = new List<object>();
            _tree.SelectedItemChanged += (s, e) => changes.Add(e);
            _tree.ContainerExpanded += (s, e) => expanded.Add(s);
            _tree.ContainerMouseLeftButtonUpEventHandler += (s, e) => clicked.Add(((TreeViewItemExtended)s).Header);

            // Selecting a nested item expands its parent, raising ContainerExpanded once with
            // Playlists as sender, and reports the change from no selection to Rock.
            _tree.SelectItem(_rock);

            Assert.Same(_rock, _tree.SelectedItem);
            Assert.True(_playlists.IsExpanded);
            Assert.Equal(new object[] { _playlists }, expanded);
            Assert.Null(changes[0].OldValue);
            Assert.Same(_rock, changes[0].NewValue);
            Assert.Same(_rock, ((TreeViewItemExtended)_tree.ContainerFromItem(_rock)).Header);

            // Mouse events raised on the data item reach its container, whose header is that item.
            _rock.RaiseMouseButton(true, false, new MouseButtonEventArgs());
            Assert.Equal(new object[] { _rock }, clicked);
        }

        [Fact]
        public void PressingANodeMovesTheSelectionAndReportsTheUnselectedOne()
        {
            var unselected = new List<object>();
            _tree.ItemUnselected += (s, e) => unselected.Add(s);
            _tree.SelectItem(_library);

            // A press moves the selection; the previously selected node loses IsSelected and is
            // reported through ItemUnselected as sender.
            _rock.RaiseMouseButton(true, true, new MouseButtonEventArgs());

            Assert.Same(_rock, _tree.SelectedItem);
            Assert.False(_library.IsSelected);
            Assert.Equal(new object[] { _library }, unselected);
            Assert.Same(_rock, _tree.SelectedItemContainer);

            _tree.ClearSelection();
            Assert.Null(_tree.SelectedItem);
        }

        [Fact]
        public void NodesAddedLaterAreFoundAndUnknownItemsChangeNothing()
        {
            var jazz = new TreeItem { NodeType = TreeItem.Type.Playlist, NodeName = "Jazz" };
            // Jazz is added after binding, yet FindContainer still finds its container, and adding
            // it set Parent to Playlists.
            _playlists.Items.Add(jazz);

            Assert.Same(jazz, ((TreeItem)_tree.FindContainer(tv => ((TreeItem)tv.Header).NodeName == "Jazz").Header));
            Assert.Same(_playlists, jazz.Parent);

            _tree.SelectItem(jazz);
            // Selecting an item that isn't in the tree leaves the current selection as it was.
            _tree.SelectItem(new TreeItem());
            Assert.Same(jazz, _tree.SelectedItem);
        }

        [Fact]
        public void ANodeAnnouncesItsTypeAndPlaylistAddressUnderTheirPropertyNames()
        {
            var changed = new List<string>();
            _rock.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Each setter raises PropertyChanged once with its own property name, in the order the
            // properties are set.
            _rock.NodeType = TreeItem.Type.DynamicPlaylist;
            _rock.GetPlaylistUrl = new System.Uri("http://portal.musicservice.example/playlist.do?playlistId=7");

            Assert.Equal(new[] { nameof(TreeItem.NodeType), nameof(TreeItem.GetPlaylistUrl) }, changed);
        }

        [Fact]
        public void OnlyTheNodeUnderThePointerReportsAClickThatBubblesThroughItsParents()
        {
            var clicked = new List<object>();
            _tree.ContainerMouseLeftButtonUpEventHandler += (s, e) => clicked.Add(s);
            _tree.ContainerMouseEnterEventHandler += (s, e) => clicked.Add("enter " + ((TreeItem)s).NodeName);

            // Only Rock is reported, although the release bubbles through its parents; the mouse
            // entry on Playlists is reported with the node as sender.
            _rock.RaiseMouseButton(true, false, new MouseButtonEventArgs());
            _playlists.RaiseMouse("Enter", new MouseEventArgs());

            Assert.Equal(new object[] { _rock, "enter Playlists" }, clicked);
        }
    }
}
