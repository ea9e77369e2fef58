/*
 * Bundles a parsed download command with the track it names and the target playlist's name and
 * path. The command goes to the CommandParseCompletedEventArgs base, and the other three values
 * are stored unchanged; their private setters make them read-only to consumers.
 */
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A track the portal asks to download, and the playlist it goes to.
    /// </summary>
    public class ParseDownloadCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public PlaylistItem PlayItem { get; private set; }
        public string PlaylistName { get; private set; }
        public string PlaylistPath { get; private set; }

        public ParseDownloadCommandCompletedEventArgs(CommandDescriptor command, PlaylistItem playItem, string playlistName, string playlistPath)
            : base(command)
        {
            PlayItem = playItem;
            PlaylistName = playlistName;
            PlaylistPath = playlistPath;
        }
    }
}
