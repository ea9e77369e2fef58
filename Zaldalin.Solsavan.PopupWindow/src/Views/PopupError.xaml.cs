/*
 * Code-behind for an error popup that shows a message in its error text element and reports its OK
 * and Report Bug buttons to listeners as events, each with the control as sender and empty event
 * data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupError : UserControl
    {
        /// <summary>
        /// Reads and writes the text element directly, so the message is held only by the control.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return error.Text;
            }
            set
            {
                error.Text = value;
            }
        }

        public PopupError()
        {
            InitializeComponent();

            // Cleared at construction so the popup shows no message until a caller sets one.
            ErrorMessage = string.Empty;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            OnOkButtonClicked.IfNotNull(i => i.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler OnOkButtonClicked;

        public event EventHandler OnReportBugButtonClicked;

        private void ReportBug_Click(object sender, RoutedEventArgs e)
        {
            OnReportBugButtonClicked.IfNotNull(i => i.Invoke(this, EventArgs.Empty));
        }
    }
}
