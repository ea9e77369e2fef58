/*
 * Collects a username, a password and a remember-me choice. On click it writes a message to the
 * Error text for the first blank field, checking username before password, or raises
 * SigninButtonClicked with the values packed into SignInData.
 */
using System;
using System.Windows;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.EventArguments;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupSignInDialog
    {
        public event EventHandler<SignInEventArgs> SigninButtonClicked;

        public PopupSignInDialog()
        {
            InitializeComponent();
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            //input validation
            if (String.IsNullOrWhiteSpace(Username.Text))
            {
                Error.Text = ApplicationStrings.EnterUsernameText;

            }
            else if(String.IsNullOrWhiteSpace(Password.Password))
            {
                Error.Text = ApplicationStrings.EnterPasswordText;
            }
            else
                SigninButtonClicked.IfNotNull(i => i(this, new SignInEventArgs(new SignInData() {Password = Password.Password, Username = Username.Text, RememberMe = RememberMe.IsChecked ?? false})));
            
        }
    }
}
