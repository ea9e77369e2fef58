/*
 * Holds the result of parsing a playlist download command. The command goes to the base class, and
 * the name, path and tracks are stored as given. Items is the caller's ObservableCollection
 * itself, so a handler that adds or removes tracks changes the same collection the parser built.
 */
using System.Collections.ObjectModel;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A playlist the portal asks to download: its name, its file and its tracks.
    /// </summary>
    public class ParseDownloadPlaylistCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public string PlaylistName { get; private set; }
        public string PlaylistPath { get; private set; }
        public ObservableCollection<PlaylistItem> Items { get; private set; }

        public ParseDownloadPlaylistCommandCompletedEventArgs(CommandDescriptor command, string playlistName, string playlistPath, ObservableCollection<PlaylistItem> items)
            : base(command)
        {
            PlaylistName = playlistName;
            PlaylistPath = playlistPath;
            Items = items;
        }
    }
}
