/*
 * Reports a parsed radio play-all command in one of two shapes. The command constructor stores the
 * tracks. The error constructor passes only the exception to the base, which leaves Items null, so
 * handlers must test for the error before reading Items.
 */
using System;
using System.Collections.ObjectModel;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments
{
    /// <summary>
    /// A radio station's tracks (RadioPlaylistItem), or the error that stopped reading them.
    /// </summary>
    public class ParseRadioPlayAllCommandCompletedEventArgs : CommandParseCompletedEventArgs
    {
        public ObservableCollection<PlaylistItem> Items { get; private set; }

        public ParseRadioPlayAllCommandCompletedEventArgs(Exception error)
            : base(error)
        {
        }

        public ParseRadioPlayAllCommandCompletedEventArgs(CommandDescriptor command, ObservableCollection<PlaylistItem> items)
            : base(command)
        {
            Items = items;
        }
    }
}
