/*
 * A templated control that shows one download entry and sends its template's cancel, delete and
 * retry button clicks to the DownloadableContent held in its DataContext. Each time a template is
 * applied outside design mode, it detaches its handlers from the buttons found last time, looks
 * the named parts up again and attaches handlers to the new ones. A template that lacks a part, or
 * names a non-button element with that name, leaves that field null, because the lookup uses `as
 * ButtonBase`. The click handlers act only through the DataContext, so the control keeps no
 * download state of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zaldalin.Solsavan.baseplayer.infrastructure;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.DownloadManager.Controls
{
    /// <summary>
    /// These attributes declare the named parts a template for this control is expected to supply;
    /// the names match the constants in FileListItemControlTemplateParts.
    /// </summary>
    [TemplatePart(Name = "DeleteButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "RetryButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "CancelButton", Type = typeof(ButtonBase))] 
    public class FileListItemControl : Control
    {
        #region FileListItemControlTemplateParts

        /// <summary>
        /// Part names passed to GetTemplateChild; they must equal the x:Name values used in the
        /// control template, or that button is never wired.
        /// </summary>
        private class FileListItemControlTemplateParts
        {
            public const string CancelButton = "CancelButton";
            public const string DeleteButton = "DeleteButton";
            public const string RetryButton = "RetryButton";
            public const string AlbumUrlButton = "AlbumUrlButton";
        }

       #endregion

        #region Fields

        private ButtonBase _cancelButton;
        private ButtonBase _deleteButton;
        private ButtonBase _retryButton;

        #endregion

        #region Properties

        /// <summary>
        /// Casts DataContext on every read: a DataContext of any other type throws
        /// InvalidCastException, and a null one makes the click handlers throw when they call a
        /// member on it.
        /// </summary>
        private DownloadableContent DownloadableContent
        {
            get
            {
                return (DownloadableContent)DataContext;
            }
        }

        #endregion

        #region Consturctor

        /// <summary>   
        /// Initializes a new instance of the DownloadableFileContainer class.   
        /// </summary>   
        public FileListItemControl()
        {
            // Makes WPF look up the default style, and with it the template, that is keyed by this
            // control's type.
            DefaultStyleKey = typeof(FileListItemControl);
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // In design mode, neither the base call nor any part lookup or wiring runs.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                base.OnApplyTemplate();


                // The order matters: the fields still refer to the previous template's buttons, so
                // the handlers come off those first, then the fields are refilled, then handlers
                // go onto the new buttons. Without this, a reapplied template would leave handlers
                // on old buttons.
                UninitializeTemplateChildren();
                GetTemplateChildren();
                InitializeTemplateChildren();
            }
        }

        #endregion

        #region Methods

        private void InitializeTemplateChildren()
        {
            _cancelButton.IfNotNull(i => i.Click += _cancelButton_Click);
            _deleteButton.IfNotNull(i => i.Click += _deleteButton_Click);
            _retryButton.IfNotNull(i => i.Click += _retryButton_Click);
        }

        private void GetTemplateChildren()
        {
            _cancelButton = GetTemplateChild(FileListItemControlTemplateParts.CancelButton) as ButtonBase;
            _deleteButton = GetTemplateChild(FileListItemControlTemplateParts.DeleteButton) as ButtonBase;
            _retryButton = GetTemplateChild(FileListItemControlTemplateParts.RetryButton) as ButtonBase;
        }

        private void UninitializeTemplateChildren()
        {
            _cancelButton.IfNotNull(i => i.Click -= _cancelButton_Click);
            _deleteButton.IfNotNull(i => i.Click -= _deleteButton_Click);
            _retryButton.IfNotNull(i => i.Click -= _retryButton_Click);
        }

        /// <summary>
        /// The error handler retries automatically only while RetryCount &lt; MaximumRetryCount, so
        /// resetting the count to 0 gives a manual retry the full allowance again.
        /// </summary>
        void _retryButton_Click(object sender, RoutedEventArgs e)
        {
            DownloadableContent.RetryCount = 0;
            this.DownloadableContent.RetryDownload();
        }

        void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.DownloadableContent.DeleteDownload();
        }

        void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DownloadableContent.CancelDownload();
        }

        #endregion

    }

}
