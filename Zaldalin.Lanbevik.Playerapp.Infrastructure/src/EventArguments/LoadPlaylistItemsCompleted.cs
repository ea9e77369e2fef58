using System;
using System.Collections.ObjectModel;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A tree node's tracks loaded for the grid (in the background when it is not shown), or the error.
    /// </summary>
    public class LoadPlaylistItemsCompleted : BaseEventArgs
    {
        public TreeItem SelectedTreeItem { get; private set; }
        public ObservableCollection<PlaylistItem> PlaylistItems { get; private set; }
        public bool LoadInBackground { get; private set; }

        public LoadPlaylistItemsCompleted(TreeItem selectedTreeItem, ObservableCollection<PlaylistItem> playlistItems, bool loadInBackground)
        {
            SelectedTreeItem = selectedTreeItem;
            PlaylistItems = playlistItems;
            LoadInBackground = loadInBackground;
        }

        public LoadPlaylistItemsCompleted(Exception error)
            : base(error)
        {
        }
    }
}
