/*
 * Shows a FileCollection of downloads as a templated control and sits in front of it. The
 * constructor creates the collection once and subscribes to its events, re-raising each from this
 * control. The public download, pause, resume and remove methods pass straight through to the
 * collection. OnApplyTemplate binds the template's list box to that same collection, so the box
 * lists what Files holds, and turns its selection changes into ItemSelected. Files exists from
 * construction, so the commands work before any template is applied; only selection needs the
 * template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Logger;

namespace Zaldalin.Solsavan.DownloadManager.Controls
{
    /// <summary>
    /// The download list: holds the FileCollection (Files), shows it in the template's FilesListBox
    /// (one FileListItemControl per download) and passes the collection's events on as its own.
    /// </summary>
    [TemplatePart(Name = "FilesListBox", Type = typeof(ListBox))]
    public class DownloaderControl : Control, ILogReporter
    {
        private ListBox _filesListBox;

        public event EventHandler<ActiveDownloadCountChangedEventArgs> ActiveDownloadCountChanged;
        public event EventHandler<DownloadedContentEventArgs> SingleFileDownloadFinished;
        public event EventHandler<DownloadableContentInfoEventArgs> DownloadCanceled;
        public event EventHandler<DownloadableContentInfoEventArgs> DownloadDeleted;
        public event EventHandler<DownloadedContentEventArgs> IsFileDownloadSilentChanged;
        public event EventHandler<LoggerEventArgs> OnLogReady;
        public event EventHandler<DownloaderEventArgs> OnDownloadCompleted;
        public event EventHandler<DownloaderEventArgs> OnDownloadDeleted;
        public event EventHandler<DownloadableContentInfoEventArgs> ItemSelected;

        /// <summary>
        /// The downloads, manual ones before silent ones.
        /// </summary>
        public FileCollection Files { get; private set; }

        public DownloaderControl()
        {
            DefaultStyleKey = typeof(DownloaderControl);
            Files = new FileCollection();
            // Each handler reads the control's event at the moment the collection raises it, and
            // IfNotNull skips the call when nobody has subscribed; the args pass on unchanged, but
            // the sender becomes this control.
            Files.ActiveDownloadCountChanged += (s, e) => ActiveDownloadCountChanged.IfNotNull(i => i(this, e));
            Files.SingleFileDownloadFinished += (s, e) =>
            {
                SingleFileDownloadFinished.IfNotNull(i => i(this, e));
                // A finished download raises two events: SingleFileDownloadFinished first with the
                // full args, then OnDownloadCompleted with only e.Content wrapped in
                // DownloaderEventArgs. Deletions below raise the same kind of pair.
                OnDownloadCompleted.IfNotNull(i => i(this, new DownloaderEventArgs(e.Content)));
            };
            Files.DownloadCanceled += (s, e) => DownloadCanceled.IfNotNull(i => i(this, e));
            Files.DownloadDeleted += (s, e) =>
            {
                DownloadDeleted.IfNotNull(i => i(this, e));
                OnDownloadDeleted.IfNotNull(i => i(this, new DownloaderEventArgs(e.Content)));
            };
            Files.IsFileDownloadSilentChanged += (s, e) => IsFileDownloadSilentChanged.IfNotNull(i => i(this, e));
            // Unlike the other forwards, this one keeps the original sender s, so log handlers see
            // the collection's sender rather than this control.
            Files.OnLogReady += (s, e) => OnLogReady.IfNotNull(i => i(s, e));
        }

        public void DownloadFiles()
        {
            Files.DownloadFiles();
        }

        public void DownloadSilentFiles()
        {
            Files.DownloadSilentFiles();
        }

        public void PauseAllDownloadFiles(DownloadableContent.DownloadPauseType downloadPauseType)
        {
            Files.PauseAllDownloadFiles(downloadPauseType);
        }

        public void ResumeAllDownloadFiles(DownloadableContent.DownloadPauseType downloadPauseType)
        {
            Files.ResumeAllDownloadFiles(downloadPauseType);
        }

        public void RemoveAllDownloadFiles(DownloadableContent.DownloadPauseType downloadPauseType)
        {
            Files.RemoveAllDownloadFiles(Files, downloadPauseType);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The previous list box is unhooked first, so applying a template again leaves only
            // the new box raising ItemSelected. A template without FilesListBox leaves
            // _filesListBox null, and the binding steps are skipped.
            _filesListBox.IfNotNull(i => i.SelectionChanged -= FilesListBox_SelectionChanged);
            _filesListBox = GetTemplateChild("FilesListBox") as ListBox;
            _filesListBox.IfNotNull(i =>
            {
                i.ItemsSource = Files;
                i.SelectionChanged += FilesListBox_SelectionChanged;
            });
        }

        private void FilesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, or an item that isn't DownloadableContent, raises nothing.
            var content = _filesListBox.SelectedItem as DownloadableContent;
            if (content != null)
            {
                ItemSelected.IfNotNull(i => i(this, new DownloadableContentInfoEventArgs(content)));
            }
        }
    }
}
