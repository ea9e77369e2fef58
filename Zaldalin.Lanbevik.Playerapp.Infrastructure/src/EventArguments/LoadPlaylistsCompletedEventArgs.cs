/*
 * Carries the result of loading playlists to event listeners: either the tree items built from
 * them or, through the base class constructor, the exception that stopped the load.
 */
using Zaldalin.Solsavan.CustomTreeView;
using System;
using System.Collections.ObjectModel;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    public class LoadPlaylistsCompletedEventArgs : BaseEventArgs
    {
        public ObservableCollection<TreeItem> TreeItems { get; private set; }

        public LoadPlaylistsCompletedEventArgs(ObservableCollection<TreeItem> items)
        {
            this.TreeItems = items;
        }

        public LoadPlaylistsCompletedEventArgs(Exception error)
            : base(error)
        {
        }
    }
}
