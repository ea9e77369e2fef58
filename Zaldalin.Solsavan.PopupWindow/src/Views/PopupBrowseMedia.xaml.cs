/*
 * Lets the user pick audio files, copies each into the media library root folder, and reports the
 * result to whoever handles the popup's buttons. Browse fills a map from target path to whether an
 * existing track was overwritten, and lists the chosen names in a text box. Ok then passes that
 * map through OnOkClicked, and Cancel raises OnCancelClicked. Clicking Ok before any browse passes
 * null, since the map is only created in the browse handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupBrowseMedia : UserControl
    {
        public PopupBrowseMedia()
        {
            InitializeComponent();
            btnOk.Content = ApplicationStrings.OkText;
            btnCancel.Content = ApplicationStrings.CancelingText;
        }

        public event Action<Dictionary<string, bool>> OnOkClicked;
        public event EventHandler OnCancelClicked;
        /// <summary>
        /// Keyed by destination path. True means a same-named track existed and the user agreed to
        /// overwrite it; false means a new copy. The map is replaced on every confirmed browse.
        /// </summary>
        Dictionary<string, bool> files;
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = "mp3 files(*.mp3)|*.mp3|Windows Media Audio Files(*.wma)|*.wma|Real Media Files(*.rm)|*.rm";
                dlg.Multiselect = true;
                if (dlg.ShowDialog() == true)
                {
                    files = new Dictionary<string, bool>();
                    foreach (FileInfo file in dlg.Files)
                    {
                        // Only the file name is kept, so files from different folders with the
                        // same name map to the same target.
                        var targetFile = Path.Combine(InitializationParameters.MLRootFolderPath, file.Name);
                        if (File.Exists(targetFile))
                        {
                            MessageBoxResult result_overwrite = MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "The track \"{0}\" already exists. \n Do you want to overwrite it?",
                                                                                   file.Name), "Overwrite Track?", MessageBoxButton.OKCancel);
                            // Declining skips the file entirely: it is neither copied, recorded
                            // nor listed.
                            if (result_overwrite == MessageBoxResult.OK)
                            {
                                files.Add(targetFile, true);
                                txtFile.Text += file.Name + ";";
                                file.CopyTo(targetFile, true);
                            }
                        }
                        else
                        {
                            files.Add(targetFile, false);
                            txtFile.Text += file.Name + ";";
                            file.CopyTo(targetFile, true);
                        }
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                // Files copied before the exception stay in the library.
                MessageBox.Show("Cannot access file.\nTracks can only be added from user's Documents/Music/Videos/Pictures.");
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            OnOkClicked.IfNotNull(i => i(files));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClicked.IfNotNull(i => i(this,EventArgs.Empty));
        }
    }
}
