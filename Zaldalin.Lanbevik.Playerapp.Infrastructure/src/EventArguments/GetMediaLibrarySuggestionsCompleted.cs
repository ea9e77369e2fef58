/*
 * Wraps the tracks found for a suggestion lookup. Only a tracks constructor exists, and the
 * sequence is stored as given, so it may be empty or null.
 */
using System.Collections.Generic;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// The library's tracks matching a typed term.
    /// </summary>
    public class GetMediaLibrarySuggestionsCompleted : BaseEventArgs
    {
        public IEnumerable<PlaylistItem> PlaylistItems { get; private set; }

        public GetMediaLibrarySuggestionsCompleted(IEnumerable<PlaylistItem> playlistItems)
        {
            PlaylistItems = playlistItems;
        }
    }
}
