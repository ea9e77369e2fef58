/*
 * Each test runs the whole program through ProgramFixture.Run, giving it a machine folder and a
 * script of UI steps, then checks the text it prints, such as element trees and logs. Every radio
 * test first repeats the language choice and the sign-in, because each one starts from a fresh
 * machine folder. The bookmark test writes a bookmark file into that folder before the program
 * starts. The options test runs the program twice on the same folder to show that a setting is
 * read back after a restart.
 */
using System.IO;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Jobs 28, 29 and 33: the artist panel of a created radio, the featured radios, the lyrics
    /// address of the options, from App as the host creates it.
    /// </summary>
    [Collection("Program")]
    public class RadioTests
    {
        /// <summary>
        /// One script argument can hold several steps joined by newlines, so this chooses the
        /// language, confirms it and waits for the screen that follows.
        /// </summary>
        private const string FirstRun = "select lstLanguages English\nclick btnOk\nwait 3";
        /// <summary>
        /// Signs in with fixed test credentials and waits, so the radio steps run against a
        /// signed-in session.
        /// </summary>
        private const string SignIn = "click SignInButton\ntype txtSigninUsername anna@mail.example\ntype txtSigninPassword anna2013\nclick btnSignin\nwait 3";
        private readonly ProgramFixture _program;

        public RadioTests(ProgramFixture program)
        {
            _program = program;
        }

        [Fact]
        public void ACreatedRadioShowsItsArtistPanel()
        {
            // The notify step hands ctrlWebBrowser the radio message as if the page had sent it,
            // and carriage returns are dropped so the "\n" in the checks below match on any
            // platform.
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn,
                "notify ctrlWebBrowser <Radio><Title>Kestrel Drive</Title><TrackId>104</TrackId></Radio>", "wait 3", "tree scrollViewerRadioWidgets").Replace("\r", "");

            Assert.Contains("ScrollViewer #scrollViewerRadioWidgets\n", output);
            Assert.Contains("Border #ArtistImage\n", output);
            Assert.Contains("StackPanel #ArtistBiography\n", output);
        }

        [Fact]
        public void TheFeaturedRadiosAreListedAndOneChosenPlays()
        {
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, "click Radio", "wait 3", "tree ctrlFeaturedRadio",
                "select ctrlFeaturedRadio/lstRadioImages Quartet Velvet", "wait 3", "tree Radio", "tree PlayStateTextElement");

            // The expected text ends in ", " so it pins only the first three names and their
            // order, whatever follows in the list.
            Assert.Contains("ListBox #lstRadioImages Items=[The Amber Lanterns, Quartet Velvet, Lumen Park, ", output);
            // The chosen radio has to appear as a node of the Radio tree with exactly this title
            // once it is playing.
            Assert.Contains("TreeItem Title=\"Quartet Velvet (4)\"", output);
            Assert.Contains("TextBlock #PlayStateTextElement Text=\"Playing\"", output);
        }

        [Fact]
        public void ARadioPlayedFromTheFavoritesKeepsItsBookmarkInTheTree()
        {
            var output = _program.Run(ProgramFixture.NewMachine(), "--oob", FirstRun, SignIn, "click Radio", "wait 3",
                "select ctrlFeaturedRadio/lstRadioImages Quartet Velvet", "wait 3", "click imgAddBookmark", "wait 1",
                "select ctrlFeaturedRadio/lstRadioImages Lumen Park", "wait 3", "click ctrlTreeView/Radio", "wait 2",
                "select ctrlRadioBookmarkImageListBox/lstRadioImages Quartet Velvet", "wait 3", "tree Radio");

            // Only the text after the last "> tree Radio" echo is searched, so nothing printed
            // earlier in the run can satisfy the check.
            Assert.Contains("TreeItem Title=\"Quartet Velvet (4)\"", output.Substring(output.LastIndexOf("> tree Radio")));
        }

        [Fact]
        public void TheBookmarkOfTheCurrentRadioIsAddedAndDeletedBesideOneWhoseTitleHoldsItsTitle()
        {
            var machine = ProgramFixture.NewMachine();
            // The bookmark file is written before the program starts, so it is loaded at startup
            // with a title that contains the title of the radio played later.
            Directory.CreateDirectory(Path.Combine(machine, "Music", "Lanbevik"));
            File.WriteAllText(Path.Combine(machine, "Music", "Lanbevik", "BookmarkRadios.xml"),
                "<Links><Link Title=\"Best of Quartet Velvet\" Url=\"http://portal.example/albumDetail.do?action=getRadioForTrack&amp;trackId=114\" ImageUrl=\"\" /></Links>");
            var output = _program.Run(machine, "--oob", FirstRun, SignIn, "click Radio", "wait 3", "select ctrlFeaturedRadio/lstRadioImages Quartet Velvet", "wait 3",
                "click imgAddBookmark", "wait 1", "tree ctrlRadioBookmarkImageListBox", "click imgDeleteBookmark", "wait 1", "tree Radio").Replace("\r", "");

            // After the add, the seeded bookmark and the new one are both listed, in this order.
            Assert.Contains("Items=[Best of Quartet Velvet, Quartet Velvet]", output);
            // After the delete, the tree still holds the seeded "Best of" bookmark, so deleting
            // the current radio did not also remove the entry whose title contains its title.
            Assert.Contains("TreeItem Title=\"Radio\"\n  TreeItem Title=\"Quartet Velvet (4)\"\n  TreeItem Title=\"Best of Quartet Velvet\"\n", output);
        }

        [Fact]
        public void TheLyricsAddressOfTheOptionsIsKeptAcrossARestart()
        {
            var machine = ProgramFixture.NewMachine();
            // The first run saves the lyrics address through the Settings dialog, and its output
            // is not checked.
            _program.Run(machine, "--oob", FirstRun, "click btnClose", "click Tools_PopupMenuTarget", "click Settings", "type txtLyricsUrl http://lyrics.example/search?q=", "click btnOk");
            // The second run has no language step, because that choice was already stored in the
            // same machine folder.
            var second = _program.Run(machine, "--oob", "wait 3", "click Tools_PopupMenuTarget", "click Settings", "tree txtLyricsUrl");

            Assert.Contains("TextBox #txtLyricsUrl Text=\"http://lyrics.example/search?q=\"", second);
        }
    }
}
