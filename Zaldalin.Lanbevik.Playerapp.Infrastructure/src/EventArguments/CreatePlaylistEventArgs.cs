/*
 * Carries the outcome of creating a playlist back to whoever asked for it: on success the new tree
 * node, on failure the error through BaseEventArgs. Source is set in both cases, so a handler can
 * route either result.
 */
using System;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.CustomTreeView;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A created playlist's tree node and what asked for it, or the error.
    /// </summary>
    public class CreatePlaylistEventArgs : BaseEventArgs
    {
        public PlaylistService.PlaylistSource Source { get; private set; }
        public TreeItem NewItem { get; private set; }

        public CreatePlaylistEventArgs(PlaylistService.PlaylistSource source, TreeItem newItem)
        {
            Source = source;
            NewItem = newItem;
        }

        public CreatePlaylistEventArgs(PlaylistService.PlaylistSource source, Exception error)
            : base(error)
        {
            Source = source;
        }
    }
}
