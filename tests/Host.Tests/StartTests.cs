/*
 * The program is started through ProgramFixture.Run with command-line switches and a step script,
 * and the tests check what it prints and what the test portal recorded. Some tests run the program
 * once to set up a machine folder, then run it again on that folder to see how a later start
 * behaves. Switches choose between running in the browser and running out of it (--oob), and
 * --originversion makes a newer version appear at the origin.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Jobs 1-6: the start and the shell, from App as the host creates it.
    /// </summary>
    [Collection("Program")]
    public class StartTests
    {
        private const string FirstRun = "select lstLanguages English\nclick btnOk\nwait 3";
        private readonly ProgramFixture _program;

        public StartTests(ProgramFixture program)
        {
            _program = program;
        }

        [Fact]
        public void InTheBrowserTheInstallPageInstallsOutOfTheBrowser()
        {
            // Without --oob the program starts in the browser, and initparams provides the image
            // that the install page is expected to show.
            var output = _program.Run(ProgramFixture.NewMachine(), "--initparams downloadimageurl=http://cdn.musicplayer.example/images/install.png",
                "tree", "click btnInstall", "wait 0.2");

            Assert.Contains("InstallPage", output);
            Assert.Contains("Button #btnInstall", output);
            Assert.Contains("Source=\"http://cdn.musicplayer.example/images/install.png\"", output);
            Assert.Contains("[Install] installed out of the browser", output);
        }

        [Fact]
        public void OutOfTheBrowserTheFirstRunPicksTheLanguageThenTheNextRunGoesStraightToTheMainScreen()
        {
            var machine = ProgramFixture.NewMachine();

            // The first run shows the language list, and the second run, on the same folder, must
            // skip it.
            var first = _program.Run(machine, "--oob", "tree", "select lstLanguages English", "click btnOk", "wait 3", "tree ctrlTreeView");
            var second = _program.Run(machine, "--oob", "wait 3", "tree ctrlTreeView");

            Assert.Contains("ListBox #lstLanguages SelectedItem=\"English\" Items=[English]", first);
            Assert.Contains("TreeItem Title=\"Media Library\"", first);
            Assert.DoesNotContain("lstLanguages", second);
            Assert.Contains("TreeItem Title=\"Media Library\"", second);
            Assert.DoesNotContain("[Unhandled]", first + second);
            // The fixture's portal keeps the requests it received, and these queries read back the
            // usage report and the session check made during the runs.
            Assert.Contains("isnotificationinstalled=false", _program.Portal("/_recorded?kind=usage"));
            Assert.Contains("isSessionExist", _program.Portal("/_recorded?kind=session"));
        }

        [Fact]
        public void TheUpdateCheckFindsNoUpdateAndTheRightClickMenuIsSuppressed()
        {
            var machine = ProgramFixture.NewMachine();
            _program.Run(machine, "--oob", FirstRun);

            // Setup already happened in an earlier run, so this run only right-clicks two
            // elements, and its output must hold neither an update message box nor a context menu.
            var output = _program.Run(machine, "--oob", "wait 3", "rclick txtPlaylistHeader", "rclick SignInButton");

            Assert.DoesNotContain("[MessageBox]", output);
            Assert.DoesNotContain("context menu", output);
        }

        [Fact]
        public void ANewerVersionAtTheOriginIsOfferedOnceCancelKeepsTheProgramRunningAndOkClosesIt()
        {
            var machine = ProgramFixture.NewMachine();
            _program.Run(machine, "--oob", FirstRun);

            // "answer Cancel" supplies the reply to the update prompt, and the second run gives no
            // answer, so its prompt ends in OK, which the checks below confirm.
            var cancelled = _program.Run(machine, "--oob --originversion 2.0", "answer Cancel", "wait 3", "tree txtPlaylistHeader");
            var closed = _program.Run(machine, "--oob --originversion 2.0", "wait 3", "tree txtPlaylistHeader");

            // Splitting on the prompt text and skipping the first piece leaves one piece for each
            // prompt shown, and there must be exactly one.
            Assert.Single(cancelled.Split("[MessageBox] Application Updated:").Skip(1));
            Assert.Contains("-> Cancel", cancelled);
            Assert.Contains("TextBlock #txtPlaylistHeader", cancelled);
            Assert.Contains("-> OK", closed);
            // With OK the program closes before the tree step runs, so that step's echo never
            // appears.
            Assert.DoesNotContain("> tree txtPlaylistHeader", closed);
        }

        [Fact]
        public void TheWindowIsResizedFromItsEdgesAndKeptToItsMinimumSize()
        {
            var machine = ProgramFixture.NewMachine();

            // The script asks for 800x500, and the check below expects the window to end at
            // 1024x640, maximized.
            var output = _program.Run(machine, "--oob", FirstRun, "click rectResizeLeft", "click bottomRightCorner", "size 800 500", "wait 1", "window");

            Assert.Contains("[Window] resized by the mouse from the Left edge", output);
            Assert.Contains("[Window] resized by the mouse from the BottomRight edge", output);
            Assert.Contains("[Window] 1024x640 Maximized", output);
        }
    }
}
