/*
 * Backs a playlist rename popup: the host sets CurrentName, calls SetFocus and listens for the
 * three events. The rename button and the Enter key run the same validation, which either reports
 * an error message or passes the accepted name to OnRenameClicked. Cancel only raises its own
 * event.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Zaldalin.Solsavan.PopupWindow.Views
{
    public partial class PopupPlaylistRename
    {
        /// <summary>
        /// Raised only after validation passes, with the trimmed name and no sender.
        /// </summary>
        public event Action<string> OnRenameClicked;
        public event EventHandler OnCancelClicked;
        public event EventHandler<Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<string>> OnErrorReported;

        public PopupPlaylistRename()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the name of the playlist to rename.
        /// </summary>
        public string CurrentName
        {
            get { return newName.Text; }

            set
            {
                // The name is trimmed on set, so surrounding spaces never show in the box; a null
                // value throws here.
                newName.Text = value.Trim();
            }
        }

        private void ButtonRename_Click(object sender, RoutedEventArgs e)
        {
            RenamePlaylist();
        }

        private void RenamePlaylist()
        {
            // Matches a backslash, slash, colon, asterisk, question mark, double quote, angle
            // bracket, pipe or parenthesis anywhere in the name, so "Mix (2)" is reported invalid.
            var rgx = new Regex("[\\\\/\\:\\*?\"\\<\\>\\|\\(\\)]");

            // Whitespace-only counts as empty and is checked first, so each attempt raises one
            // error at most. A valid name is passed on trimmed, as Create does.
            if (CurrentName.Trim() == string.Empty)
            {
                OnErrorReported.IfNotNull(i => i(this, new Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<string>(ApplicationStrings.EmptyplaylistnameText)));
            }
            else if (rgx.IsMatch(CurrentName))
            {
                OnErrorReported.IfNotNull(i => i(this, new Zaldalin.Solsavan.baseplayer.infrastructure.eventargs.CustomEventArgs<string>(ApplicationStrings.InvalidplaylistnameText)));
            }
            else OnRenameClicked.IfNotNull(i =>  i(CurrentName.Trim()));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancelClicked.IfNotNull(i => i(this, EventArgs.Empty));
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // e.Handled is never set, so Enter still routes on to parent elements after validation
            // runs.
            if (e.Key == Key.Enter)
            {
                RenamePlaylist();
            }
        }

        public void SetFocus()
        {
            // A layout pass runs before focusing, then the caret goes after the last character so
            // typing extends the current name.
            UpdateLayout();
            newName.Focus();
            newName.SelectionStart = newName.Text.Length;
        }
    }
}
