/*
 * User control built entirely from its markup; construction only runs InitializeComponent to load
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
 
namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class ucSpinnerSwirl : UserControl
    {
        public ucSpinnerSwirl()
        {
            InitializeComponent();
        }
    }
}
