/*
 * Shows the version string passed to the constructor in a text box once the XAML loads.
 */
using System.Windows.Controls;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupAboutLanbevik : UserControl
    {
        public PopupAboutLanbevik(string version)
        {
            InitializeComponent();
            txtVersion.Text = version;
        }
    }
}
