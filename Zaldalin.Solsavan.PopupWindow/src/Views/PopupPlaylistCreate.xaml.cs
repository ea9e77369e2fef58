/*
 * Collects a playlist name, validates it and reports the outcome through events instead of
 * creating anything itself. Clicking Create and pressing Enter run the same check. A blank name,
 * or one containing a reserved character, raises OnErrorReported with a localized message.
 * Otherwise OnCreateClicked receives the trimmed name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zaldalin.Solsavan.Resource.LanguageResources;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.Resource;
using System.Text.RegularExpressions;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using System.IO.IsolatedStorage;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupPlaylistCreate : UserControl
    {
        public event Action<string> OnCreateClicked;
        public event EventHandler OnCancelClicked;
        public event EventHandler<CustomEventArgs<string>> OnErrorReported;
        public PopupPlaylistCreate()
        {
            InitializeComponent();
            CurrentName = string.Empty;
        }

        /// <summary>
        /// The setter trims but the getter returns the text as typed, so callers trim again; a null
        /// value throws in the setter.
        /// </summary>
        public string CurrentName
        {
            get
            {
                return newName.Text;
            }
            set
            {
                newName.Text = value.Trim();
            }
        }

        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            CreatePlaylist();
        }

        private void CreatePlaylist()
        {
            // Matches backslash, slash, colon, asterisk, question mark, double quote, angle
            // brackets, pipe and parentheses anywhere in the name. For example, "  Road Trip "
            // passes and is sent as "Road Trip", while "Rock/Pop" is reported as invalid.
            Regex badCharacters = new Regex(@"[\\\/\:\*\?\""\<\>\|\(\)]");
            // validate for empty playlist name
            if (CurrentName.Trim() == string.Empty)
            {
                
                OnErrorReported.IfNotNull(i => i.Invoke(this, new CustomEventArgs<string>(ApplicationStrings.EmptyplaylistnameText)));
            }
            else if (badCharacters.IsMatch(CurrentName.Trim()))
            {
                OnErrorReported.IfNotNull(i => i.Invoke(this, new CustomEventArgs<string>(ApplicationStrings.InvalidplaylistnameText)));
            }
            else
                OnCreateClicked.IfNotNull(i => i(CurrentName.Trim()));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClicked.IfNotNull(i => i(this, new EventArgs()));
        }

        /// <summary>
        /// Enter goes through the same validation as the Create button, so the two paths give the
        /// same result.
        /// </summary>
        private void userControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CreatePlaylist();
            }
        }

        /// <summary>
        /// Sets focus to the name box and puts the caret at the end of its text.
        /// </summary>
        public void SetFocus()
        {
            // Forces a layout pass before focusing so a freshly shown control is measured first;
            // the caret is then placed after the last character.
            this.UpdateLayout();
            newName.Focus();
            newName.SelectionStart = newName.Text.Length;
        }
    }
}
