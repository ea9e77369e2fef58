using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    /// <summary>
    /// The first-run language picker: the chosen language is saved in the application settings under
    /// InitializationParameters.LanbevikUserLanguage, then LanguageSet is raised.
    /// </summary>
    public partial class InitialConfiguration : UserControl
    {
        public delegate void LanguageSetDelegate();

        public event LanguageSetDelegate LanguageSet;

        public InitialConfiguration()
        {
            InitializeComponent();
            // Only the languages whose strings the project holds (ApplicationStrings) are offered.
            lstLanguages.ItemsSource = new List<ApplicationLanguage>
            {
                new ApplicationLanguage("English", "en-US")
            };
            lstLanguages.SelectedIndex = 0;
        }

        /// <summary>
        /// Saves the selected language; nothing happens while none is selected.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var language = lstLanguages.SelectedItem as ApplicationLanguage;
            if (language == null)
            {
                return;
            }
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            CommonMethod.AddKeyInIsolatedMemory(settings, InitializationParameters.LanbevikUserLanguage, language);
            settings.Save();
            if (LanguageSet != null)
            {
                LanguageSet();
            }
        }
    }
}
