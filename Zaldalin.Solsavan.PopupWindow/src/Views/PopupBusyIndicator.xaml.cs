/*
 * User control showing a busy message, held in the txtMessage element built from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupBusyIndicator : UserControl
    {
        public PopupBusyIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has no backing field; reads and writes go straight to txtMessage.Text.
        /// </summary>
        public string Message
        {
            get 
            {
                return this.txtMessage.Text;
            }
            set 
            {
                this.txtMessage.Text = value; 
            } 
        }
    }
}
