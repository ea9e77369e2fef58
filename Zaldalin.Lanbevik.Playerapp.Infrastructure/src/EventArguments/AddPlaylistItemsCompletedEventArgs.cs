/*
 * Carries the result of adding tracks to a playlist. The success constructor fills the name, the
 * count after the add and the added tracks. The error constructor passes the exception to
 * BaseEventArgs and sets only the name, which leaves TotalItemsAfterAdd at 0 and AddedItems null,
 * so handlers need to check for the error before reading them.
 */
using System;
using System.Collections.Generic;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// Tracks added to a playlist and its count after, or the error.
    /// </summary>
    public class AddPlaylistItemsCompletedEventArgs : BaseEventArgs
    {
        public string PlaylistName { get; private set; }
        public int TotalItemsAfterAdd { get; private set; }
        public IEnumerable<PlaylistItem> AddedItems { get; private set; }

        public AddPlaylistItemsCompletedEventArgs(string playlistName, int totalItemsAfterAdd, IEnumerable<PlaylistItem> addedItems)
        {
            PlaylistName = playlistName;
            TotalItemsAfterAdd = totalItemsAfterAdd;
            AddedItems = addedItems;
        }

        public AddPlaylistItemsCompletedEventArgs(string playlistName, Exception error)
            : base(error)
        {
            PlaylistName = playlistName;
        }
    }
}
