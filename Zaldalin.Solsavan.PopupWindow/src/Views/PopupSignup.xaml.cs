/*
 * Shows a trial message given to the constructor and forwards its sign-up button click to
 * SignUpButtonClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupSignup : UserControl
    {
        public event EventHandler SignUpButtonClick;

        public PopupSignup(string trialText)
        {
            InitializeComponent();
            txtTrialText.Text = trialText;
        }

        private void SignUp_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no handler is attached.
            SignUpButtonClick.IfNotNull(i => i(this, new EventArgs()));
        }
    }
}
