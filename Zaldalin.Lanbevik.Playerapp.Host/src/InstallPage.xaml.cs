/*
 * Offers out-of-browser installation. The install button alerts when the app is already installed.
 * Otherwise it wipes application settings and deletes the machine-level firstRun.xml marker before
 * requesting install. Any later install state change deletes that marker again.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.isostore;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using System.Windows.Browser;

namespace Zaldalin.Lanbevik.Playerapp.Host
{
    public partial class InstallPage : UserControl
    {
        /// <summary>
        /// The application-wide settings store, cleared entirely before installing.
        /// </summary>
        IsolatedStorageSettings Settings = IsolatedStorageSettings.ApplicationSettings;
        public InstallPage(StartupEventArgs e)
        {
            InitializeComponent();
            Loaded += InstallPage_Loaded;
            // The handler is attached to the application and never detached, so it stays
            // subscribed for the application's lifetime.
            Application.Current.InstallStateChanged += new EventHandler(Current_InstallStateChanged);
            // The one-argument Uri constructor throws if the startup value is null or not an
            // absolute URI.
            imgDownload.Source = new BitmapImage(new Uri(InitializationParameters.DownloadImageUrl));
        }

        void Current_InstallStateChanged(object sender, EventArgs e)
        {
            if (IsoStoreManager.FileExists("firstRun.xml", IsoStoreManager.StoreType.Machine))
            {
                IsoStoreManager.DeleteFile("firstRun.xml", IsoStoreManager.StoreType.Machine);
            }
        }

        private void InstallPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            if (App.Current.InstallState == InstallState.Installed)
            {
                HtmlPage.Window.Alert(ApplicationStrings.AlreadyInstalledText);
            }
            else
            {
                // Settings and the marker are reset before Install is called, so they are gone
                // whether or not the install then completes.
                Settings.Clear();

                if (IsoStoreManager.FileExists("firstRun.xml", IsoStoreManager.StoreType.Machine))
                {
                    IsoStoreManager.DeleteFile("firstRun.xml", IsoStoreManager.StoreType.Machine);
                }
                App.Current.Install();
            }
        }
    }
}
