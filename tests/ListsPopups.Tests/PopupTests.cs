/*
 * Exercises the popup host and the views it shows. The window opens a view, blocks the screen, and
 * reports the result it was closed with. The name, sign-in, message, user guide and media browse
 * views are each checked by driving their template parts through Ui and catching the events they
 * raise. Name views are fed text in newName and must either trim it or report an
 * ApplicationStrings message instead of raising the create event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xunit;
using Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects;
using Zaldalin.Solsavan.PopupWindow.Controls;
using Zaldalin.Solsavan.PopupWindow.Views;
using Zaldalin.Solsavan.Resource.LanguageResources;

namespace Player.Tests.ListsPopups
{
    public class PopupTests
    {
        [Fact]
        public void PopupWindowShowsTheViewAndClosesWithTheResultChosen()
        {
            var window = Ui.Show(new PopupWindow());
            var closeButton = Ui.Part<Button>(window, "PopupWindowCloseButton");
            var results = new List<string>();
            // Each close is recorded as title:result so the two closes can be checked in order.
            window.PopupWindowClosed += (s, e) => results.Add(e.PopupWindowTitle + ":" + e.PopupWindowResult);
            var about = new PopupAboutLanbevik("VS.2013.08.07.002");

            // isCloseable false hides the window's own close button.
            window.Show(about, "About", 500, 320, isCloseable: false);
            Assert.True(window.IsPopupOpen);
            Assert.Same(about, window.PopupWindowContent);
            Assert.Equal("VS.2013.08.07.002", Ui.Part<TextBlock>(about, "txtVersion").Text);
            Assert.Equal(Visibility.Collapsed, closeButton.Visibility);
            // Closing with Done empties the content and returns the window to the ScreenUnblocked
            // visual state.
            window.Close(PopupWindowResultType.Done);
            Assert.False(window.IsPopupOpen);
            Assert.Null(window.PopupWindowContent);
            Assert.Equal("ScreenUnblocked", VisualStateManager.GetStateHistory(window).Last());

            // Shown with default options, the close button is visible; closing through it gives
            // the result None.
            window.Show(new PopupCountry("VS.2013.08.07.002", "India", "10.1.2.3"), "Country");
            Ui.Click(closeButton);
            Assert.Equal(new[] { "About:" + PopupWindowResultType.Done, "Country:None" }, results);
        }

        /// <summary>
        /// Whitespace only gives the empty-name message, a name with parentheses gives the
        /// invalid-name message, and surrounding spaces are trimmed before create.
        /// </summary>
        [Theory]
        [InlineData("   ", null, "EmptyplaylistnameText")]
        [InlineData("Rock (live)", null, "InvalidplaylistnameText")]
        [InlineData(" Rock ", "Rock", null)]
        public void PlaylistCreateRefusesAnEmptyOrInvalidName(string typed, string created, string error)
        {
            var view = new PopupPlaylistCreate();
            string gotName = null, gotError = null;
            view.OnCreateClicked += name => gotName = name;
            view.OnErrorReported += (s, e) => gotError = e.Value;
            Ui.Part<TextBox>(view, "newName").Text = typed;

            // Enter in the view acts like the create button.
            Ui.Press(view, Key.Enter);
            Assert.Equal(created, gotName);
            // The expected message is read by name from the static ApplicationStrings property; a
            // null error means no message is expected.
            Assert.Equal(error == null ? null : typeof(ApplicationStrings).GetProperty(error).GetValue(null), gotError);
        }

        [Fact]
        public void PlaylistRenameHandsOnTheNameTrimmedOrCancels()
        {
            // CurrentName is set, but the typed text, trimmed, is what is handed on.
            var view = new PopupPlaylistRename { CurrentName = "Old" };
            var got = new List<string>();
            view.OnRenameClicked += name => got.Add(name);
            view.OnCancelClicked += (s, e) => got.Add("cancel");
            Ui.Part<TextBox>(view, "newName").Text = " Rock ";

            Ui.Click(Ui.Part<Button>(view, "ButtonRename"));
            Ui.Click(Ui.Part<Button>(view, "ButtonCancel"));
            Assert.Equal(new[] { "Rock", "cancel" }, got);
        }

        [Fact]
        public void SharelistCreateRefusesANameOverFiftyCharacters()
        {
            var view = new PopupSharelistCreate();
            var got = new List<string>();
            view.OnCreateClicked += name => got.Add(name);
            view.OnErrorReported += (s, e) => got.Add(e.Value);
            var name = Ui.Part<TextBox>(view, "newName");

            // 51 characters, one over the limit, gives the length error and no create; a short
            // name then goes through.
            name.Text = new string('a', 51);
            Ui.Click(Ui.Part<Button>(view, "ButtonCreate"));
            name.Text = "Party";
            Ui.Click(Ui.Part<Button>(view, "ButtonCreate"));
            Assert.Equal(new[] { ApplicationStrings.SharelistnameLengthErrorText, "Party" }, got);
        }

        [Fact]
        public void ButtonsOfTheMessageViewsRaiseTheirEvents()
        {
            var got = new List<string>();
            var error = new PopupError { ErrorMessage = "Cannot rename" };
            error.OnReportBugButtonClicked += (s, e) => got.Add("bug");
            error.OnOkButtonClicked += (s, e) => got.Add("ok");
            var streaming = new PopupStreamingPlaylistCreate { TotalDownloads = "3 tracks" };
            streaming.OnOkClicked += (s, e) => got.Add("create");
            streaming.OnCancelClicked += (s, e) => got.Add("cancel");
            var signup = new PopupSignup("Trial ends in 3 days");
            signup.SignUpButtonClick += (s, e) => got.Add("signup");

            Ui.Click(Ui.Part<UIElement>(error, "ReportBug"));
            Ui.Click(Ui.Part<UIElement>(error, "btnOk"));
            // Enter on the streaming view raises OnOkClicked even though the cancel button takes
            // the key press; the click on cancel then raises cancel.
            Ui.Press(Ui.Part<UIElement>(streaming, "ButtonCancel"), Key.Enter);
            Ui.Click(Ui.Part<UIElement>(streaming, "ButtonCancel"));
            // The signup view's close button raises SignUpButtonClick.
            Ui.Click(Ui.Part<UIElement>(signup, "btnClose"));
            Assert.Equal(new[] { "bug", "ok", "create", "cancel", "signup" }, got);
        }

        [Fact]
        public void SignInNeedsAUserNameThenHandsOnTheFields()
        {
            var view = new PopupSignInDialog();
            SignInData fields = null;
            view.SigninButtonClicked += (s, e) => fields = e.Fields;
            var signIn = Ui.Part<Button>(view, "SignInButton");

            // A password without a user name is refused with the EnterUsernameText message and no
            // event.
            Ui.Part<PasswordBox>(view, "Password").Password = "secret";
            Ui.Click(signIn);
            Assert.Null(fields);
            Assert.Equal(ApplicationStrings.EnterUsernameText, Ui.Part<TextBlock>(view, "Error").Text);

            Ui.Part<TextBox>(view, "Username").Text = "anna";
            // RememberMe is ticked by clicking it, so the fields carry true.
            Ui.Click(Ui.Part<CheckBox>(view, "RememberMe"));
            Ui.Click(signIn);
            Assert.Equal(("anna", "secret", true), (fields.Username, fields.Password, fields.RememberMe));
        }

        [Fact]
        public void UserGuideShowsTheGuideKeepsDontShowAgainAndCloses()
        {
            var view = new PopupUserGuide();
            var closed = false;
            view.ClosePopup += (s, e) => closed = true;

            // The hyperlink shows the embedded browser.
            Ui.Click(Ui.Part<UIElement>(view, "Naviagtetobrowserhyperlink"));
            Assert.Equal(Visibility.Visible, Ui.Part<WebBrowser>(view, "ctrlWebBrowser").Visibility);
            // Ticking the check box stores false under ShowUserGuidePopup in the application's
            // isolated storage settings.
            Ui.Click(Ui.Part<CheckBox>(view, "chkBoxShowSetting"));
            Assert.Equal(false, IsolatedStorageSettings.ApplicationSettings["ShowUserGuidePopup"]);
            Ui.Click(Ui.Part<Button>(view, "btnClose"));
            Assert.True(closed);
        }

        [Fact]
        public void BrowseCopiesTheChosenTracksIntoTheLibraryAndOkReportsThem()
        {
            // A temporary folder holds the source track, with the library as a subfolder set as
            // MLRootFolderPath.
            var folder = Directory.CreateTempSubdirectory();
            InitializationParameters.MLRootFolderPath = folder.CreateSubdirectory("library").FullName;
            var track = Path.Combine(folder.FullName, "song.mp3");
            File.WriteAllText(track, "ID3");
            var view = new PopupBrowseMedia();
            Dictionary<string, bool> reported = null;
            // OnOkClicked hands over each copied path together with whether it was already in the
            // library.
            view.OnOkClicked += files => reported = files;
            var target = Path.Combine(InitializationParameters.MLRootFolderPath, "song.mp3");

            // QueueAnswer sets the files the next open-file dialog returns, so btnBrowse gets this
            // track without a user.
            OpenFileDialog.QueueAnswer(new[] { track });
            Ui.Click(Ui.Part<Button>(view, "btnBrowse"));
            Ui.Click(Ui.Part<Button>(view, "btnOk"));
            Assert.True(File.Exists(target));
            // The first time, the track is copied to the library root under the same name and
            // reported as not already present.
            Assert.Equal(new Dictionary<string, bool> { { target, false } }, reported);

            // Chosen again, the track is already there: the user agrees to overwrite it.
            OpenFileDialog.QueueAnswer(new[] { track });
            Ui.Click(Ui.Part<Button>(view, "btnBrowse"));
            Ui.Click(Ui.Part<Button>(view, "btnOk"));
            // The second time, the same target is reported true.
            Assert.Equal(new Dictionary<string, bool> { { target, true } }, reported);
            // The file box keeps every name chosen, each followed by a semicolon, across both
            // browses.
            Assert.Equal("song.mp3;song.mp3;", Ui.Part<TextBox>(view, "txtFile").Text);
            folder.Delete(true);
        }
    }
}
