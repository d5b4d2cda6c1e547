/*
 * Drives the PuzzleMaster game through one collection fixture that every test shares, so each
 * test's constructor first puts the game back at MainMenu with the mouse released at the screen
 * centre. Helpers turn each action into mouse samples that each last one frame: Drag presses along
 * a line, Click is a drag of zero length, Icon clicks a slot of the bottom bar, and Flick clicks
 * beside the middle picture. Non-public Game methods and fields are reached by reflection, so a
 * test can run the start, the close and Update by hand. It then checks the screen, private fields
 * and the files the fixture saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace FairyEngine.Tests
{
    /// <summary>
    /// xUnit creates the fixture once for this collection and shares it, so the game and its state
    /// persist from one test to the next and the tests in it do not run in parallel.
    /// </summary>
    [CollectionDefinition("PuzzleMaster")]
    public class PuzzleMasterCollection : ICollectionFixture<GameFixture<PuzzleMaster.PuzzleMaster>> { }

    /// <summary>
    /// PuzzleMaster's jobs, driven with the mouse as a player does: clicks at the 800x480 layout
    /// (icon slot i is centred at x = 50 + 100 i, y = 437), the game's own start and close.
    /// </summary>
    [Collection("PuzzleMaster")]
    public class PuzzleMasterTests
    {
        /// <summary>
        /// Reaches Game's non-public instance members by name: LoadContent, OnExiting, Update and
        /// the _shouldExit field.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Given in order as the flags attribute of the twelve pieces written into the save of the
        /// finishing test.
        /// </summary>
        private static readonly int[] flags = { 73, 9, 41, 37, 74, 2, 160, 164, 82, 146, 144, 148 };
        private readonly GameFixture<PuzzleMaster.PuzzleMaster> g;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test; the
        /// released mouse at the centre keeps a button from carrying over into the first click.
        /// </summary>
        public PuzzleMasterTests(GameFixture<PuzzleMaster.PuzzleMaster> g)
        {
            this.g = g;
            g.Begin();
            Mouse(400, 240, false);
            g.Select("MainMenu");
        }

        /// <summary>
        /// Each mouse state is held for exactly one frame, so the game sees every change in its own
        /// update.
        /// </summary>
        private void Mouse(int x, int y, bool down)
        {
            g.Mouse(x, y, down);
            g.Frames(1);
        }

        // Moves to the first point, presses, moves on to the last point in steps and releases.
        private void Drag(int x1, int y1, int x2, int y2)
        {
            Mouse(x1, y1, false);
            // Nine pressed samples, i = 0 to 8, so the first pressed frame is at the start and the
            // last at the end; with integer division, going from x 80 to 550, i = 4 gives 80 + 470
            // * 4 / 8 = 315.
            for (int i = 0; i <= 8; i++)
                Mouse(x1 + (x2 - x1) * i / 8, y1 + (y2 - y1) * i / 8, true);
            Mouse(x2, y2, false);
        }

        private void Click(int x, int y) { Drag(x, y, x, y); }
        /// <summary>
        /// Slot 0 is centred at x 50 and slot 7 at x 750, all on the row at y 437.
        /// </summary>
        private void Icon(int slot) { Click(50 + 100 * slot, 437); }
        private void Call(string method, params object[] args) { g.Run(() => typeof(Game).GetMethod(method, Hidden).Invoke(g.Game, args)); }
        // The game's start after Initialize, and its close (the window's close button, Exit).
        private void Start() { Call("LoadContent"); }
        private void Close() { Call("OnExiting", g.Game, EventArgs.Empty); }
        /// <summary>
        /// Assert.IsType needs the exact type, not a subclass, and returns the screen cast to it.
        /// </summary>
        private T Screen<T>() { return Assert.IsType<T>(g.Screen); }
        private static T Field<T>(object o, string name) { return GameFixture.Field<T>(o, name); }

        // Clicks the picture beside the middle one until the given one is in the middle.
        private void Flick(int to)
        {
            // Waits first so that the chooser is ready. Then it reads currentPhoto again after
            // each click and a further 15 frames. From 0 to 2, for example, it makes two clicks at
            // x 656; a target below the current picture is reached by clicks at x 144.
            g.Frames(15);
            for (int at; (at = Field<int>(g.Screen, "currentPhoto")) != to; g.Frames(15))
                Click(at < to ? 656 : 144, 216);
        }

        private void NewPuzzle(int picture, int size)
        {
            // Slot 0 of MainMenu opens the picture chooser. Slot 7 takes the picture to PieceMenu,
            // and slot 7 again starts the chosen size.
            Icon(0);
            Flick(picture);
            Icon(7);
            Flick(size);
            Icon(7);
            Screen<PuzzleMaster.PuzzleScreen>();
        }

        [Fact]
        public void StartsAtTheMainMenuWhenNothingIsSaved()
        {
            // Leaving CreditsScreen selected first means a MainMenu afterwards can only come from
            // the start.
            g.Select("CreditsScreen");
            Start();
            Screen<PuzzleMaster.MainMenu>();
        }

        [Fact]
        public void ClosingDuringAPuzzleAndStartingAgainBringsThePuzzleBack()
        {
            NewPuzzle(2, 1);
            // Moves a piece so that the saved puzzle has something on the board to check.
            Drag(80, 80, 550, 200);
            Close();
            Assert.Contains("tombstone.xml", g.Saves());
            Assert.Contains("tombstone.puzzle.xml", g.Saves());
            // Another puzzle and then MainMenu are selected, so the puzzle checked after the start
            // must come from the saved files and not from the screen left running.
            g.Select("PuzzleScreen", "photos/thumbnails/brycecanyon", 0);
            g.Select("MainMenu");
            Start();
            var puzzle = Screen<PuzzleMaster.PuzzleScreen>();
            Assert.Equal("photos/delicatearch", Field<string>(puzzle, "photoFile"));
            // Picture 2 and size 1 as chosen in NewPuzzle come back as this photo and this
            // selection.
            Assert.Equal(1, Field<int>(puzzle, "piecesSelection"));
            Assert.Contains("onboard=\"True\"", File.ReadAllText(g.SavePath("tombstone.puzzle.xml")));
            // The start accepts the music twice, from the saved state and on its own: one handler
            // still moves on to the next song.
            Delegate songEnds = (Delegate)typeof(MediaPlayer).GetField("MediaStateChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Reads the private static event field behind MediaPlayer.MediaStateChanged; exactly
            // one subscriber must remain after the second start.
            Assert.Single(songEnds.GetInvocationList());
        }

        [Fact]
        public void ClosingDuringTheSettingsOfThePuzzleMenuComesBackToThem()
        {
            NewPuzzle(0, 0);
            // A click at the lower right corner of the puzzle opens its InGameMenu, where slot 3
            // opens the settings.
            Click(760, 440);
            Icon(3);
            Screen<JigsawGuru.SettingsScreen>();
            Close();
            g.Select("MainMenu");
            Start();
            // The restored settings remember InGameMenu as their parent, so slot 0 returns there
            // and not to MainMenu.
            Assert.Equal("InGameMenu", Screen<JigsawGuru.SettingsScreen>().ParentName);
            Icon(0);
            Screen<PuzzleMaster.InGameMenu>();
        }

        [Fact]
        public void QuitAsksFirstAndAConfirmedQuitEndsTheGame()
        {
            // On MainMenu, slot 7 raises the quit question. In that question, slot 7 declines and
            // slot 0 confirms.
            Icon(7);
            Assert.Equal("Are you sure you want to quit the application?", g.ConfirmText);
            Icon(7);
            Assert.False(g.Confirming);
            Screen<PuzzleMaster.MainMenu>();
            Icon(7);
            Icon(0);
            Assert.True(GameScreenManager.Instance.ExitRequested);
            FieldInfo exit = typeof(Game).GetField("_shouldExit", Hidden);
            // ExitRequested only takes effect in Update, which is run by hand here so the test can
            // read _shouldExit.
            Call("Update", new GameTime());
            Assert.True((bool)exit.GetValue(g.Game));
            // Cleared so that the shared game keeps running for later tests.
            exit.SetValue(g.Game, false);

            // The pad's Back ends the game from the main menu, but not from a screen it leaves.
            GameScreenManager.Instance.ExitRequested = false;
            foreach (string screen in new[] { "CreditsScreen", "MainMenu" })
            {
                g.Select(screen);
                // An Update before the press lets the game see the button go down as a new change.
                Call("Update", new GameTime());
                g.PadButton(4, true);
                Call("Update", new GameTime());
                g.PadButton(4, false);
                // Only MainMenu sets the exit flag; CreditsScreen is run first, so a stray true
                // there would fail too.
                Assert.Equal(screen == "MainMenu", (bool)exit.GetValue(g.Game));
            }
            exit.SetValue(g.Game, false);
        }

        [Fact]
        public void SupportHandsAMailLinkToTheDesktop()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binaries until a directory holds the stub xdg-open.
            while (!File.Exists(Path.Combine(dir, "stubs", "bin", "xdg-open")))
                dir = Path.GetDirectoryName(dir);
            string log = Path.Combine(g.SaveRoot, "mail.log"), path = Environment.GetEnvironmentVariable("PATH");
            // Putting the stub directory ahead of the rest of PATH makes the link the game opens
            // reach the stub, which writes it to the file named by XDG_OPEN_LOG.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "bin") + ":" + path);
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            try
            {
                Icon(5);
                // Waits up to 100 times 50 ms for the log to appear, then another 100 ms so its
                // write can finish before it is read.
                for (int i = 0; i < 100 && !File.Exists(log); i++)
                    Thread.Sleep(50);
                Thread.Sleep(100);
                Assert.Equal("mailto:support@jigsawgame.example?subject=Jigsaw%20Guru%201.0\n", File.ReadAllText(log));
            }
            finally
            {
                // Restores the environment even when the assertion fails, since other tests share
                // the process.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
            }
        }

        [Fact]
        public void TheTrialLocksThePicturesPastTheFourthAndBuyShowsWhyItCannotBuy()
        {
            // In trial mode slot 6, Buy, answers with the login message; slot 0 dismisses it.
            Icon(6);
            Assert.StartsWith("You need to be logged in", g.ConfirmText);
            Icon(0);
            Icon(0);
            // Picture 4 is refused in the trial with the same message, while picture 3 still
            // reaches PieceMenu.
            Flick(4);
            Icon(7);
            Assert.StartsWith("You need to be logged in", g.ConfirmText);
            Icon(0);
            Flick(3);
            Icon(7);
            Screen<PuzzleMaster.PieceMenu>();
            // Leaving the trial and checking it again must unlock picture 4 and quiet Buy.
            Guide.IsTrialMode = false;
            GuideHelpers.CheckTrialMode();
            g.Select("MainMenu");
            Icon(6);
            Assert.False(g.Confirming);
            Icon(0);
            Flick(4);
            Icon(7);
            Screen<PuzzleMaster.PieceMenu>();
        }

        [Fact]
        public void ThePuzzleMenuResumesSavesUsesTheFourHintsAndGoesBackToTheMainMenu()
        {
            NewPuzzle(0, 0);
            // Kept so later steps can check that hints return to this same PuzzleScreen instance.
            var puzzle = (PuzzleMaster.PuzzleScreen)g.Screen;
            Click(760, 440);
            Icon(0);
            Screen<PuzzleMaster.PuzzleScreen>();
            Click(760, 440);
            // Slot 1 of InGameMenu saves the game; slot 0 dismisses the notice.
            Icon(1);
            Assert.Equal("Game saved", g.ConfirmText);
            Icon(0);
            Assert.Equal(new[] { "brycecanyon.info.xml", "brycecanyon.shot.jpg", "brycecanyon.xml" },
                g.Saves().Where(f => f.StartsWith("brycecanyon")));
            // A save info with no time shows a blank line for it.
            g.WriteSave("brycecanyon.info.xml", "<puzzle photo=\"photos/brycecanyon\" rows=\"3\" columns=\"4\" date=\"today\" />");
            // A second save of the same picture warns first; slot 7 answers that warning and
            // leaves the InGameMenu open for the hints.
            Icon(1);
            Assert.Equal("There is already a saved game for this picture:", g.ConfirmText);
            Icon(7);
            string[] uses = { "sortBordersUses", "showShapesUses", "reorientateUses", "showMisplacedUses" };
            // For each hint, slot 2 opens HelpMenu, Flick picks the hint, and slot 7 uses it. Each
            // use raises its counter to 1 and returns to the puzzle. A click at the corner then
            // reopens InGameMenu for the next one.
            for (int hint = 0; hint < 4; hint++)
            {
                Icon(2);
                Flick(hint);
                Icon(7);
                Assert.Same(puzzle, g.Screen);
                Assert.Equal(1, Field<int>(puzzle, uses[hint]));
                Click(760, 440);
            }
            // A hint already shown can't be used again, by tap or by Space.
            Icon(2);
            Flick(1);
            Icon(7);
            g.Press(Keys.Space);
            Assert.Equal((1, "HelpMenu"), (Field<int>(puzzle, "showShapesUses"), g.Screen.Name));
            // Slot 0 leaves HelpMenu, and slot 7 then warns about unsaved progress before slot 0
            // confirms the way to MainMenu.
            Icon(0);
            Icon(7);
            Assert.StartsWith("Any unsaved progress will be lost.", g.ConfirmText);
            Icon(0);
            Screen<PuzzleMaster.MainMenu>();
            Icon(1);
            Screen<PuzzleMaster.LoadMenu>();
        }

        [Fact]
        public void TheLoadMenuPlaysAndDeletesASavedGame()
        {
            // Picture 1 is saved under the centralpark name that is checked for deletion below.
            NewPuzzle(1, 0);
            Click(760, 440);
            Icon(1);
            Icon(0);
            g.Select("MainMenu");
            // Slot 1 of MainMenu opens LoadMenu, and slot 7 there plays the selected save.
            Icon(1);
            Icon(7);
            Assert.True(Field<bool>(Screen<PuzzleMaster.PuzzleScreen>(), "playingSavedGame"));
            g.Select("LoadMenu");
            // Slot 1 of LoadMenu asks to delete, and slot 0 confirms it.
            Icon(1);
            Assert.Equal("Are you sure you want to delete this saved game?", g.ConfirmText);
            Icon(0);
            Assert.DoesNotContain(g.Saves(), f => f.StartsWith("centralpark"));
            // With no game left, Space has nothing to play.
            g.Press(Keys.Space);
            Screen<PuzzleMaster.LoadMenu>();
            Icon(0);
            Screen<PuzzleMaster.MainMenu>();
        }

        [Fact]
        public void FinishingAPuzzleRecordsABestTimeThatTheMainMenuShows()
        {
            // Pieces 0 to 10 lie on the board and piece 11 waits in the browser. The invariant
            // culture keeps the decimal point, and i / 4 is integer division, so piece 5 is at
            // -0.5 0 0 and piece 11 at 1.5 -1 0.
            string pieces = string.Concat(flags.Select((f, i) => string.Format(
                "<piece onboard=\"{0}\" flags=\"{1}\" pos=\"{2} {3} 0\" rot=\"0\" />", i < 11 ? "True" : "False",
                f, (i % 4 - 1.5f).ToString(System.Globalization.CultureInfo.InvariantCulture), 1 - i / 4)));
            // The save directory may not exist yet in a fresh fixture.
            Directory.CreateDirectory(Path.GetDirectoryName(g.SavePath("x")));
            File.WriteAllText(g.SavePath("delicatearch.xml"), "<puzzle photo=\"photos/delicatearch\"><piecesselection>0</piecesselection>" +
                "<piecesize>256</piecesize><cameraposition>-1.3333334 -0.25 3.4639997</cameraposition><time>00:01:30</time>" +
                "<showmisplaced>0</showmisplaced><showshapes>0</showshapes><sortborders>0</sortborders><reorientate>0</reorientate>" +
                "<horizontalicons>True</horizontalicons><board rows=\"3\" columns=\"4\">" + pieces + "</board>" +
                "<browser orientation=\"Vertical\" side=\"Left\" thickness=\"2\" visibility=\"Open\" pieces=\"1\" firstvisible=\"0\">" +
                "<piece row=\"2\" col=\"3\" /></browser></puzzle>");
            // The info file is what lets LoadMenu list this picture.
            File.WriteAllText(g.SavePath("delicatearch.info.xml"),
                "<puzzle photo=\"photos/delicatearch\" rows=\"3\" columns=\"4\" time=\"00:01:30\" date=\"12/14/2026 03:06:13\" />");
            g.Select("MainMenu");
            Icon(1);
            Icon(7);
            Screen<PuzzleMaster.PuzzleScreen>();
            // Drags the one browser piece toward its cell at the lower right, which completes the
            // board.
            Drag(80, 80, 740, 400);
            g.Frames(10);
            Assert.True(Field<bool>(g.Screen, "finished"));
            // Finishing leaves only the best-time file for this picture.
            Assert.Equal(new[] { "delicatearch.times.xml" }, g.Saves().Where(f => f.StartsWith("delicatearch")));
            Icon(0);
            Screen<PuzzleMaster.MainMenu>();
            Icon(2);
            Screen<JigsawGuru.TimeScreen>();
        }

        [Fact]
        public void CreditsAndSettingsOpenFromTheMainMenuAndComeBackToIt()
        {
            Icon(3);
            Screen<PuzzleMaster.CreditsScreen>();
            Icon(0);
            Screen<PuzzleMaster.MainMenu>();
            Icon(4);
            // Drags the slider handle left before slot 7 leaves; the settings are then saved and
            // the music volume reads 0.5.
            Drag(680, 288, 540, 288);
            Icon(7);
            Screen<PuzzleMaster.MainMenu>();
            Assert.Contains("settings.xml", g.Saves());
            Assert.Equal(0.5f, SoundPlayer.Instance.MusicVolume, 2);
        }
    }
}
