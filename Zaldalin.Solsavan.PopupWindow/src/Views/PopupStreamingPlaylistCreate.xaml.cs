/*
 * Code-behind for a popup with a download-count text and OK and Cancel actions, each raised as an
 * event with the control as sender and empty event data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupStreamingPlaylistCreate : UserControl
    {
        public event EventHandler OnCancelClicked;

        public event EventHandler OnOkClicked;

        public string TotalDownloads
        {
            get
            {
                return tbTotalDownloads.Text;
            }
            set
            {
                tbTotalDownloads.Text = value;
            }
        }

        public PopupStreamingPlaylistCreate()
        {
            InitializeComponent();

            // Starts empty, and callers fill in the count text through this property.
            TotalDownloads = string.Empty;
        }

        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            OnOkClicked.IfNotNull(i => i.Invoke(this, EventArgs.Empty));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClicked.IfNotNull(i => i.Invoke(this, EventArgs.Empty));
        }

        private void userControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter raises the same OK event as the Create button, so listeners cannot tell
                // which one confirmed.
                OnOkClicked.IfNotNull(i => i.Invoke(this, EventArgs.Empty));
            }
        }
    }
}
