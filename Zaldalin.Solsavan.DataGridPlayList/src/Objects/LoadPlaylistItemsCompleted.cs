/*
 * Immutable event data for a finished playlist-item load: the constructor stores the tree node,
 * its items, the background flag and the exception as given, and the private setters keep handlers
 * from changing them.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Solsavan.DataGridPlayList.Objects
{
    /// <summary>
    /// Result of DataGridPlaylist.LoadPlaylistItems: the node loaded, its items, and whether the load ran in the background.
    /// </summary>
    public class LoadPlaylistItemsCompleted : EventArgs
    {
        public LoadPlaylistItemsCompleted(TreeItem selectedTreeItem, ObservableCollection<PlaylistItem> playlistItems, bool loadInBackground, Exception error)
        {
            SelectedTreeItem = selectedTreeItem;
            PlaylistItems = playlistItems;
            LoadInBackground = loadInBackground;
            // Nothing ties Error to PlaylistItems here; the constructor accepts both set, both
            // null, or any mix.
            Error = error;
        }

        public TreeItem SelectedTreeItem { get; private set; }

        public ObservableCollection<PlaylistItem> PlaylistItems { get; private set; }

        public bool LoadInBackground { get; private set; }

        public Exception Error { get; private set; }
    }
}
