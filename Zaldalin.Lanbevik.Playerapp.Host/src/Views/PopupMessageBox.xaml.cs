/*
 * Shows a message with a row of answer buttons and turns a click into a result. The message
 * constructor fills the text and adds two buttons through AddButtonOption, and each button's click
 * handler calls Answer with that button's option. Answer sets ResultType and DialogResult before
 * raising OnOkCancelClicked, so a handler can read both from the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    /// <summary>
    /// The answer a message box button gives.
    /// </summary>
    public enum MessageBoxOptions
    {
        Ok,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// A message with answer buttons. A click on a button sets ResultType and DialogResult (true for
    /// OK and Yes) and raises OnOkCancelClicked with a PopupMessageBoxResult.Yes or .No.
    /// </summary>
    public partial class PopupMessageBox : UserControl
    {
        public event EventHandler OnOkCancelClicked;

        public PopupMessageBox()
        {
            InitializeComponent();
            // ResultType stays None and DialogResult stays false until a button is clicked.
            ResultType = PopupWindowResultType.None;
        }

        public PopupMessageBox(string message, PopupMessageBoxButton.PopupMessageBoxButtons buttons)
            : this()
        {
            txtMessage.Text = message;
            // Yes/Cancel pairs the cancel caption with No, so that button yields ResultType No,
            // not Cancel; any other button set gets OK and Cancel.
            if (buttons == PopupMessageBoxButton.PopupMessageBoxButtons.YesCancel)
            {
                AddButtonOption("Yes", MessageBoxOptions.Yes);
                AddButtonOption(ApplicationStrings.CancelText, MessageBoxOptions.No);
            }
            else
            {
                AddButtonOption(ApplicationStrings.OkText, MessageBoxOptions.Ok);
                AddButtonOption(ApplicationStrings.CancelText, MessageBoxOptions.Cancel);
            }
        }

        public PopupWindowResultType ResultType { get; private set; }

        public bool DialogResult { get; private set; }

        /// <summary>
        /// Adds a button with the caption that answers with the option.
        /// </summary>
        public void AddButtonOption(string caption, MessageBoxOptions option)
        {
            var button = new Button { Content = caption, Margin = new Thickness(5, 0, 0, 0) };
            // The lambda captures option, so each added button answers with its own value.
            button.Click += (s, e) => Answer(option);
            spButtons.Children.Add(button);
        }

        private void Answer(MessageBoxOptions option)
        {
            // Cancel is the fallback: any option other than Ok, Yes or No maps to Cancel.
            ResultType = option == MessageBoxOptions.Ok ? PopupWindowResultType.OK
                : option == MessageBoxOptions.Yes ? PopupWindowResultType.Yes
                : option == MessageBoxOptions.No ? PopupWindowResultType.No : PopupWindowResultType.Cancel;
            DialogResult = option == MessageBoxOptions.Ok || option == MessageBoxOptions.Yes;
            // The args only tell yes from no (Ok and Yes give Yes; No and Cancel give No), so
            // handlers need ResultType to tell them apart.
            EventArgs result = DialogResult ? (EventArgs)new PopupMessageBoxButton.PopupMessageBoxResult.Yes() : new PopupMessageBoxButton.PopupMessageBoxResult.No();
            OnOkCancelClicked.IfNotNull(handler => handler(this, result));
        }
    }
}
