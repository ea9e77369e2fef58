/*
 * Displays the country and IP address passed to the constructor in their text boxes after the XAML
 * loads.
 */
using System.Windows.Controls;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupCountry : UserControl
    {
        public PopupCountry(string appVersion,string country, string ip)
        {
            InitializeComponent();
            txtCountry.Text = country;
            txtIP.Text = ip;
        }
    }
}
