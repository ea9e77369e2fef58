/*
 * Edits two user options in a popup: the download-song checkbox and a lyrics address. The
 * constructor fills the controls from the options saved in
 * IsolatedStorageSettings.ApplicationSettings, falling back to
 * InitializationParameters.LanbevikUserOptions, and from ApplicationCore.ManualLinkTerm. OK builds
 * a new options object, stores it and the trimmed address, saves the settings and raises
 * ClosePopup. Cancel only raises ClosePopup and leaves storage and ManualLinkTerm untouched.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    /// <summary>
    /// The user's options (whether streamed tracks are downloaded silently): OK saves them in the
    /// application settings under InitializationParameters.LanbevikUserOptionsSaved, and the lyrics
    /// address under "UserSuppliedLyricsUrl" (read back into ApplicationCore.ManualLinkTerm when
    /// MainPage starts); both buttons raise ClosePopup.
    /// </summary>
    public partial class PopupOptions : UserControl
    {
        public event EventHandler ClosePopup;

        public PopupOptions()
        {
            InitializeComponent();
            btnOk.Content = ApplicationStrings.OkText;
            btnCancel.Content = ApplicationStrings.CancelText;
            // The as cast yields null when nothing is stored under the key or the stored value has
            // another type; the next line then falls back to the defaults.
            var saved = CommonMethod.GetValueFromIsolatedMemory(InitializationParameters.LanbevikUserOptionsSaved, IsolatedStorageSettings.ApplicationSettings) as InitializationParameters.LanbevikOptions;
            chkAllowDownloadSong.IsChecked = (saved ?? InitializationParameters.LanbevikUserOptions).LanbevikUserSettings.AllowDownloadSong;
            txtLyricsUrl.Text = ApplicationCore.ManualLinkTerm ?? string.Empty;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var options = new InitializationParameters.LanbevikOptions();
            // IsChecked is a nullable bool, so an indeterminate (null) state is saved as false.
            options.LanbevikUserSettings.AllowDownloadSong = chkAllowDownloadSong.IsChecked == true;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            CommonMethod.AddKeyInIsolatedMemory(settings, InitializationParameters.LanbevikUserOptionsSaved, options);
            // ManualLinkTerm changes for the running session before the writes below, so other
            // readers see the trimmed address at once; input made only of spaces becomes an empty
            // string.
            ApplicationCore.ManualLinkTerm = txtLyricsUrl.Text.Trim();
            CommonMethod.AddKeyInIsolatedMemory(settings, "UserSuppliedLyricsUrl", ApplicationCore.ManualLinkTerm);
            // Save writes both keys to storage together; without it the two writes above stay only
            // in the in-memory settings dictionary.
            settings.Save();
            ClosePopup.IfNotNull(handler => handler(this, EventArgs.Empty));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup.IfNotNull(handler => handler(this, EventArgs.Empty));
        }
    }
}
