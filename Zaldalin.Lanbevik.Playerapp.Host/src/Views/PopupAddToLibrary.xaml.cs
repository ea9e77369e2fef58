using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Services;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;
using zaldalin.solsavan.silverlight.MetadataParser;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    /// <summary>
    /// Adds media files to the library: the files chosen in the browse view (copied by it into the
    /// library folder) have their tags read and are added to the media library as offline tracks. A
    /// file whose tags cannot be read is reported (OnErrorReported) and left out. OK and Cancel
    /// raise ClosePopup.
    /// </summary>
    public partial class PopupAddToLibrary : UserControl, ILogReporter
    {
        public event EventHandler<LoggerEventArgs> OnLogReady;
        public event EventHandler ClosePopup;
        public event EventHandler<CustomEventArgs<string>> OnErrorReported;

        public PopupAddToLibrary()
        {
            InitializeComponent();
            ctrlBrowseMedia.OnOkClicked += ctrlBrowseMedia_OnOkClicked;
            ctrlBrowseMedia.OnCancelClicked += (s, e) => ClosePopup.IfNotNull(handler => handler(this, EventArgs.Empty));
        }

        private void ctrlBrowseMedia_OnOkClicked(Dictionary<string, bool> files)
        {
            var items = new ObservableCollection<PlaylistItem>();
            foreach (string file in files == null ? new List<string>() : new List<string>(files.Keys))
            {
                try
                {
                    TagLib.File tags = FileMetadataParser.Parse(file).File;
                    items.Add(new PlaylistItem
                    {
                        Title = tags.Tag.Title,
                        Artist = tags.Tag.FirstPerformer,
                        Album = tags.Tag.Album,
                        Genre = tags.Tag.FirstGenre,
                        Duration = tags.Properties.Duration,
                        MediaSource = new Uri(file),
                        LocalFilePath = file,
                        IsOffline = true
                    });
                }
                catch (Exception ex)
                {
                    OnLogReady.IfNotNull(handler => handler(this, new LoggerEventArgs(new LogInfo(ex, "ctrlBrowseMedia_OnOkClicked", LogInfo.LogType.Error, file))));
                    OnErrorReported.IfNotNull(handler => handler(this, new CustomEventArgs<string>(file + ": " + ex.Message)));
                }
            }
            if (items.Count > 0)
            {
                PlaylistService.Instance.AddPlaylistItemsAsync(PlaylistService.MediaLibrary, items, false);
            }
            ClosePopup.IfNotNull(handler => handler(this, EventArgs.Empty));
        }
    }
}
