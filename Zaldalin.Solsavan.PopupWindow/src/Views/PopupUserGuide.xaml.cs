/*
 * Shows a user guide whose web browser control gets its source at construction and is made visible
 * when Naviagtetobrowserhyperlink raises LinkClick. A check box writes the ShowUserGuidePopup
 * application setting. The close button only raises ClosePopup, leaving removal of the popup to
 * the subscriber.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.LinkTextBlock;
using Zaldalin.Solsavan.PopupWindow.Controls;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupUserGuide : UserControl
    {
        public event EventHandler ClosePopup;

        public PopupUserGuide()
        {
            InitializeComponent();
            Naviagtetobrowserhyperlink.LinkClick += new EventHandler<LinkClickEventArgs>(Naviagtetobrowserhyperlink_LinkClick);
            ctrlWebBrowser.Source = new Uri("http://cdn.musicplayer.example/User_Guide/UserGuide.html");
        }

        void Naviagtetobrowserhyperlink_LinkClick(object sender, LinkClickEventArgs e)
        {
            ShowBrowser(true);
        }

        /// <summary>
        /// Changes only visibility; the Source set in the constructor stays as it is.
        /// </summary>
        public void ShowBrowser(bool IsShow)
        {
            if (IsShow)
            {
                ctrlWebBrowser.Visibility = Visibility.Visible;
            }
            else
            {
                ctrlWebBrowser.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checked stores false and unchecked stores true, so the setting is always the inverse of
        /// the box.
        /// </summary>
        private void chkBoxShowSetting_Checked(object sender, RoutedEventArgs e)
        {
            CommonMethod.AddKeyInIsolatedMemory(IsolatedStorageSettings.ApplicationSettings, "ShowUserGuidePopup", false);
        }

        private void chkBoxShowSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            CommonMethod.AddKeyInIsolatedMemory(IsolatedStorageSettings.ApplicationSettings, "ShowUserGuidePopup", true);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {            
            // Passes the clicked element as sender and null event args, so handlers must not
            // dereference the args.
            ClosePopup.IfNotNull(i => i.Invoke(sender, null));
        }      
    }
}
