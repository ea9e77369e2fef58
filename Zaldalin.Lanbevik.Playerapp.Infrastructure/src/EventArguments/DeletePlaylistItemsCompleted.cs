/*
 * Reports deleted tracks or a failure. The list constructor stores the tracks, while the exception
 * constructor hands the error to the base class and leaves DeletedItems null.
 */
using System;
using System.Collections.Generic;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// Tracks deleted from a playlist, or the error.
    /// </summary>
    public class DeletePlaylistItemsCompleted : BaseEventArgs
    {
        public IEnumerable<PlaylistItem> DeletedItems { get; private set; }

        public DeletePlaylistItemsCompleted(IEnumerable<PlaylistItem> deletedItems)
        {
            DeletedItems = deletedItems;
        }

        public DeletePlaylistItemsCompleted(Exception error)
            : base(error)
        {
        }
    }
}
