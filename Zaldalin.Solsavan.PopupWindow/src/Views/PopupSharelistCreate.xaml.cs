/*
 * Code-behind for a popup that collects a sharelist name, checks it and then either reports a
 * localized error string or passes on the trimmed name. The Create button and the Enter key both
 * run the same check. The Cancel button only raises its own event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupSharelistCreate : UserControl
    {
        public event Action<string> OnCreateClicked;

        public event EventHandler OnCancelClicked;

        public event EventHandler<CustomEventArgs<string>> OnErrorReported;

        public string CurrentName
        {
            get
            {
                return newName.Text;
            }
            set
            {
                // The setter trims, but typed text reaches the box untrimmed, which is why the
                // checks trim again. Setting null throws because Trim is called on it.
                newName.Text = value.Trim();
            }
        }

        public PopupSharelistCreate()
        {
            InitializeComponent();

            CurrentName = string.Empty;
        }

        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            CreateSharelist();
        }

        private void CreateSharelist()
        {
            // Matches any single backslash, slash, colon, asterisk, question mark, double quote,
            // angle bracket, pipe or parenthesis.
            var regexItem = new System.Text.RegularExpressions.Regex("[\\\\/\\:\\*?\"\\<\\>\\|\\(\\)]");

            // Checks run in order and only the first failure is reported: empty, then over 50
            // characters (50 passes, 51 fails), then forbidden characters.
            if (string.IsNullOrEmpty(CurrentName.Trim()))
            {
                OnErrorReported.IfNotNull(i => i.Invoke(this, new CustomEventArgs<string>(Resource.LanguageResources.ApplicationStrings.EmptysharelistnameText)));
            }
            else if (CurrentName.Trim().Length > 50)
            {
                OnErrorReported.IfNotNull(i => i.Invoke(this, new CustomEventArgs<string>(Resource.LanguageResources.ApplicationStrings.SharelistnameLengthErrorText)));
            }
            else if (regexItem.IsMatch(CurrentName.Trim()))
            {
                OnErrorReported.IfNotNull(i => i.Invoke(this, new CustomEventArgs<string>(Resource.LanguageResources.ApplicationStrings.InvalidsharelistnameText)));
            }
            else
            {
                OnCreateClicked.IfNotNull(i => i.Invoke(CurrentName.Trim()));
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClicked.IfNotNull(i => i.Invoke(this, EventArgs.Empty));
        }

        private void userControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                CreateSharelist();
            }
        }

        public void SetFocus()
        {
            this.UpdateLayout();
            newName.Focus();
            // Puts the caret after the last character, for example at position 3 for "Mix".
            newName.SelectionStart = newName.Text.Length;
        }
    }
}
