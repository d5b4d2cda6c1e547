/*
 * Drives the real JigsawGuru game through GameFixture, pressing pad buttons and keys frame by
 * frame. It reads the screens' private fields to check where each menu leads and what lands in the
 * save folder. The collection shares one game among these tests, and xunit runs them one after
 * another. So the constructor resets the selections that screens keep between tests, then goes to
 * the main menu. Choose, Flick and NewGame turn menu indices into presses. The tests then check
 * screen names, confirmation texts, volumes and save files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JigsawGuru;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Board = PuzzleMaster.Board;
using PuzzleScreen = PuzzleMaster.PuzzleScreen;
using Xunit;

namespace FairyEngine.Tests
{
    /// <summary>
    /// Tests that name this collection share its single game fixture, and xunit never runs tests of
    /// one collection in parallel.
    /// </summary>
    [CollectionDefinition(Name)]
    public class JigsawGuruCollection : ICollectionFixture<GameFixture<JigsawGuru.JigsawGuru>>
    {
        public const string Name = "JigsawGuru";
    }

    /// <summary>
    /// The menu jobs of JigsawGuru, driven through its real screens by pad and keyboard. Each
    /// test starts at the main menu, reached from the start screen by the pad's Start.
    /// </summary>
    [Collection(JigsawGuruCollection.Name)]
    public class JigsawGuruTests
    {
        /// <summary>
        /// The right stick pushed fully left with no button. Held on the settings screen, it lowers
        /// the sound-effects volume, while music stays at 1.
        /// </summary>
        private static readonly GamePadState RightStickLeft = new GamePadState(Vector2.Zero, -Vector2.UnitX, 0, 0, new Buttons[0]);
        private readonly GameFixture<JigsawGuru.JigsawGuru> g;

        public JigsawGuruTests(GameFixture<JigsawGuru.JigsawGuru> g)
        {
            this.g = g;
            g.Begin();
            // Registered screens outlive a test, so their selections go back to the first item.
            // Otherwise NewGame's picture and Choose's starting icon would depend on the test that
            // ran before.
            GameFixture.SetField(g.Find<PhotoMenu>(), "currentPhoto", 0);
            GameFixture.SetField(g.Find<PieceMenu>(), "currentPhoto", 0);
            GameFixture.SetField(g.Find<MainMenu>(), "currentIcon", 0);
            // The start screen takes the game object as its argument, and it reads the pad itself,
            // hence PadStart rather than Press.
            g.Select("StartMenu", g.Game);
            g.PadStart();
            Assert.Equal("MainMenu", g.Screen.Name);
        }

        // Moves the selection with the pad's d-pad to the icon (of a menu or of the dialog), then A.
        private void Choose(int icon)
        {
            // While a dialog is up, presses go to the dialog, so its selection is the one to move.
            object menu = g.Confirming ? GameScreenManager.Instance.ConfirmationDlg : g.Screen;
            // Presses right at most eight times, stopping once the icon is selected; A then picks
            // whatever is selected. Menus skip icons that cannot be chosen, so reaching one can
            // take fewer presses than the index gap.
            for (int i = 0; i < 8 && GameFixture.Field<int>(menu, "currentIcon") != icon; i++)
                g.Press(Buttons.DPadRight);
            g.Press(Buttons.A);
        }

        private void Flick(int times)
        {
            for (int i = 0; i < times; i++)
            {
                g.Press(Keys.Right);
                // Each press is followed by 20 frames before the next one.
                g.Frames(20);
            }
        }

        // New game on Bryce Canyon, from the main menu; choice 0, 1, 2 is 4x3, 8x6, 12x9.
        private PuzzleScreen NewGame(int choice)
        {
            // Main menu icon 0 opens the picture menu, and icon 7 takes the current picture (index
            // 0 after the reset). Flick then picks the piece count, and icon 7 starts the puzzle.
            Choose(0);
            Choose(7);
            Flick(choice);
            Choose(7);
            return Assert.IsType<PuzzleScreen>(g.Screen);
        }

        private Board BoardOf(PuzzleScreen puzzle)
        {
            return GameFixture.Field<Board>(puzzle, "board");
        }

        [Fact]
        public void StartGoesToTheMainMenuWithTheSavedVolumes()
        {
            // The file is written before the start screen shows, so the volumes it loads come from
            // here.
            g.WriteSave("settings.xml", "<settings music=\"0.25\" sfx=\"0.5\" />");
            g.Select("StartMenu", g.Game);
            g.Frames(5);
            Assert.Equal("StartMenu", g.Screen.Name);

            g.PadStart();

            Assert.Equal("MainMenu", g.Screen.Name);
            Assert.Equal(0.25f, SoundPlayer.Instance.MusicVolume, 3);
            Assert.Equal(0.5f, SoundPlayer.Instance.SfxVolume, 3);
        }

        [Fact]
        public void AnUnreadableSettingsFileLeavesFullVolumesAndStartStillWorks()
        {
            g.WriteSave("settings.xml", "<settings music=\"loud\" sfx=\"0.5\" />");
            // The volumes are set away from 1 first, to show that the unreadable file resets them
            // rather than leaving them as they were.
            SoundPlayer.Instance.MusicVolume = SoundPlayer.Instance.SfxVolume = 0.1f;
            g.Select("StartMenu", g.Game);

            g.PadStart();

            Assert.Equal("MainMenu", g.Screen.Name);
            Assert.Equal(1f, SoundPlayer.Instance.MusicVolume, 3);
            Assert.Equal(1f, SoundPlayer.Instance.SfxVolume, 3);
        }

        [Fact]
        public void NewGameStartsThePuzzleOfThePictureAndPiecesChosen()
        {
            // Choice 1 is 8x6: 8 columns and 6 rows.
            PuzzleScreen puzzle = NewGame(1);

            Assert.Equal("brycecanyon", puzzle.PhotoFileName());
            Assert.Equal(6, BoardOf(puzzle).NbRows);
            Assert.Equal(8, BoardOf(puzzle).NbColumns);
        }

        [Fact]
        public void PadStartPausesThePuzzleAndResumesIt()
        {
            PuzzleScreen puzzle = NewGame(0);

            g.Frames(1);
            // One released frame comes first; then Start held for ten frames opens the in-game
            // menu, and Press(Start) closes it again.
            g.Frames(10, default(KeyboardState), new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Start));
            Assert.Equal("InGameMenu", g.Screen.Name);
            g.Press(Buttons.Start);

            // Resuming returns the same puzzle object with its board untouched.
            Assert.Same(puzzle, g.Screen);
            Assert.Equal(3, BoardOf(puzzle).NbRows);
        }

        [Fact]
        public void SaveWritesTheGameItsInfoAndAScreenshot()
        {
            NewGame(0);
            g.Press(Buttons.Start);

            // In the in-game menu icon 1 saves, and dialog icon 0 dismisses the message.
            Choose(1);

            Assert.Equal("Game saved", g.ConfirmText);
            Choose(0);
            Assert.Equal("InGameMenu", g.Screen.Name);
            // Saves sorts the names, so the info file, the screenshot and the game file come in
            // that order.
            Assert.Equal(new[] { "brycecanyon.info.xml", "brycecanyon.shot.jpg", "brycecanyon.xml" }, g.Saves());
            Assert.Contains("rows=\"3\" columns=\"4\"", File.ReadAllText(g.SavePath("brycecanyon.info.xml")));
        }

        [Fact]
        public void SavingOverASaveAsksFirstWithThePictureOfTheOldOne()
        {
            NewGame(0);
            g.Press(Buttons.Start);
            Choose(1);
            Choose(0);
            DateTime first = File.GetLastWriteTimeUtc(g.SavePath("brycecanyon.xml"));

            Choose(1);
            Assert.Equal("There is already a saved game for this picture:", g.ConfirmText);
            // The dialog carries the old save's picture: its title is the saved size and its
            // thumbnail the screenshot.
            Photo old = GameFixture.Field<Photo>(GameScreenManager.Instance.ConfirmationDlg, "photo");
            Assert.Equal("4x3", old.Title);
            Assert.NotNull(old.Thumbnail);
            // Icon 1 of the dialog answers no: the dialog closes and the save keeps its first
            // write time.
            Choose(1);

            Assert.False(g.Confirming);
            Assert.Equal(first, File.GetLastWriteTimeUtc(g.SavePath("brycecanyon.xml")));

            // An unreadable info file still asks, in words only.
            g.WriteSave("brycecanyon.info.xml", "<puzzle");
            // With the info file cut short, the dialog falls back to a question with no picture.
            Choose(1);
            Assert.Equal("There is already a saved game for this picture. Are you sure you want to overwrite it?", g.ConfirmText);
        }

        [Fact]
        public void LoadMenuPlaysASavedGame()
        {
            PuzzleScreen puzzle = NewGame(2);
            // A set play time shows that loading restores the saved clock. Later frames can only
            // add to it, hence the lower bound.
            GameFixture.SetField(puzzle, "completionTime", TimeSpan.FromMinutes(5));
            // Saves straight on the game's thread, without going through the in-game menu.
            g.Run(() => puzzle.SaveGame());
            g.Select("MainMenu");

            Choose(1);
            Assert.Equal("LoadMenu", g.Screen.Name);
            // Icon 7 of the load menu plays the selected save. The registered PuzzleScreen is
            // reused, so the same object comes back, now holding 12x9's nine rows.
            Choose(7);

            Assert.Same(puzzle, g.Screen);
            Assert.Equal(9, BoardOf(puzzle).NbRows);
            Assert.True(GameFixture.Field<TimeSpan>(puzzle, "completionTime") >= TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void LoadMenuDeletesASavedGameAfterAskingAndListsTheRest()
        {
            // NewGame runs on the game's thread here; its presses find they are already on it and
            // run in place.
            g.Run(() => NewGame(0).SaveGame());
            // An info file that cannot be read is left out of the load menu's list, which holds
            // one photo.
            g.WriteSave("broken.info.xml", "<puzzle");
            g.Select("MainMenu");
            Choose(1);
            Assert.Single(GameFixture.Field<List<Photo>>(g.Screen, "photos"));

            Choose(1);
            Assert.Equal("Are you sure you want to delete this saved game?", g.ConfirmText);
            // Yes removes only the three files of the saved game. The broken info file stays, the
            // list empties and the selection returns to 0.
            Choose(0);

            Assert.Equal(new[] { "broken.info.xml" }, g.Saves());
            Assert.Empty(GameFixture.Field<List<Photo>>(g.Screen, "photos"));
            Assert.Equal(0, GameFixture.Field<int>(g.Screen, "currentIcon"));
        }

        [Fact]
        public void EachHelpOfTheHelpMenuIsUsedOnThePuzzle()
        {
            PuzzleScreen puzzle = NewGame(0);
            GameFixture.SetField(g.Find<HelpMenu>(), "currentPhoto", 0);
            // The help menu keeps currentPhoto between visits, so one flick on each later visit
            // moves to the next of the four helps.
            for (int help = 0; help < 4; help++)
            {
                g.Press(Buttons.Start);
                Choose(2);
                Assert.Equal("HelpMenu", g.Screen.Name);
                Flick(help == 0 ? 0 : 1);
                Choose(7);
                Assert.Same(puzzle, g.Screen);
            }

            // Each help was used exactly once, and both display helps are left on.
            foreach (string uses in new[] { "sortBordersUses", "showShapesUses", "reorientateUses", "showMisplacedUses" })
                Assert.Equal(1, GameFixture.Field<int>(puzzle, uses));
            Assert.True(puzzle.IsShowingShapes && puzzle.IsShowingMisplaced);
        }

        [Fact]
        public void SettingsOkSavesTheVolumesSetWithTheStick()
        {
            Choose(4);
            Assert.Equal("SettingsScreen", g.Screen.Name);
            g.Frames(20, default(KeyboardState), RightStickLeft);
            // One neutral frame after the stick lets the release be seen before Choose presses.
            g.Frames(1);
            Choose(7);

            Assert.Equal("MainMenu", g.Screen.Name);
            Settings saved = new Settings();
            // A fresh Settings, loaded on the game's thread, reads back what OK wrote.
            g.Run(() => saved.Load());
            // The stick lowered only the effects volume, to somewhere between 0.3 and 0.7.
            Assert.InRange(saved.SfxVolume, 0.3f, 0.7f);
            Assert.Equal(1f, saved.MusicVolume);
            Assert.Equal(saved.SfxVolume, SoundPlayer.Instance.SfxVolume, 3);
        }

        [Fact]
        public void SettingsBackRestoresTheVolumesAndSavesNothing()
        {
            Choose(4);
            g.Frames(20, default(KeyboardState), RightStickLeft);
            // B leaves without saving: the effects volume returns to 1 and the save folder stays
            // empty.
            g.Press(Buttons.B);

            Assert.Equal("MainMenu", g.Screen.Name);
            Assert.Equal(1f, SoundPlayer.Instance.SfxVolume);
            Assert.Empty(g.Saves());
        }

        [Fact]
        public void BestTimesShowsTheTimesOfEachSizeWithAndWithoutHelp()
        {
            // A best-times file on its own is enough to make the best-times icon selectable.
            g.WriteSave("brycecanyon.times.xml", "<puzzle photo=\"photos/brycecanyon\">" +
                "<besttime rows=\"3\" columns=\"4\" time=\"00:01:05\" date=\"2024-01-01\" help=\"False\" />" +
                "<besttime rows=\"6\" columns=\"8\" time=\"00:10:30\" date=\"2024-01-01\" help=\"True\" /></puzzle>");
            g.Select("MainMenu");

            Choose(2);

            Assert.Equal("TimeScreen", g.Screen.Name);
            Photo times = Assert.Single(GameFixture.Field<List<Photo>>(g.Screen, "photos"));
            // Six entries, one per size without help and then with help: 4x3 without help comes
            // first, 8x6 with help fifth, and the rest are null.
            Assert.Equal(new[] { "4x3 - 00:01:05", null, null, null, "8x6 - 00:10:30", null }, times.Description);
            Assert.NotNull(times.Thumbnail);
        }

        [Fact]
        public void CreditsAndControlsOpenAndGoBack()
        {
            // Icon 3 is credits and icon 5 is controls, and B returns from each.
            Choose(3);
            Assert.Equal("CreditsScreen", g.Screen.Name);
            g.Press(Buttons.B);
            Assert.Equal("MainMenu", g.Screen.Name);
            Choose(5);
            Assert.Equal("ControlsScreen", g.Screen.Name);
            g.Press(Buttons.B);
            Assert.Equal("MainMenu", g.Screen.Name);
        }

        [Fact]
        public void InGameSettingsAndControlsGoBackToTheInGameMenu()
        {
            NewGame(0);
            g.Press(Buttons.Start);
            // From the in-game menu, settings is icon 3 and controls icon 4, and both return there
            // rather than to the main menu.
            Choose(3);
            Assert.Equal("SettingsScreen", g.Screen.Name);
            Choose(7);
            Assert.Equal("InGameMenu", g.Screen.Name);
            Choose(4);
            Assert.Equal("ControlsScreen", g.Screen.Name);
            g.Press(Buttons.B);
            Assert.Equal("InGameMenu", g.Screen.Name);
        }

        [Fact]
        public void BuyingInTrialShowsTheGamesMessageAndLockedPicturesStayLocked()
        {
            // In trial mode icon 6 answers with the game's sign-in message, and dialog icon 0
            // closes it.
            Choose(6);
            Assert.StartsWith("You need to be logged in", g.ConfirmText);
            Choose(0);
            Assert.Equal("MainMenu", g.Screen.Name);

            Choose(0);
            // Four flicks reach the fifth picture, which trial mode keeps locked: choosing it
            // shows the same message and stays on the picture menu.
            Flick(4);
            Assert.Equal("Gordes", GameFixture.Field<List<Photo>>(g.Screen, "photos")[GameFixture.Field<int>(g.Screen, "currentPhoto")].Title);
            Choose(7);

            Assert.StartsWith("You need to be logged in", g.ConfirmText);
            Assert.Equal("PhotoMenu", g.Screen.Name);
        }

        [Fact]
        public void BoughtTheBuyIconsAreGoneAndEveryPictureCanBePlayed()
        {
            Guide.IsTrialMode = false;
            // CheckTrialMode follows the flag change, as in Begin.
            GuideHelpers.CheckTrialMode();
            // A click where Buy was picks nothing.
            Point buy = ButtonHelper.IconRect(6).Center;
            g.Mouse(buy.X, buy.Y, true);
            g.Mouse(buy.X, buy.Y, false);
            Assert.Equal(0, GameFixture.Field<int>(g.Screen, "currentIcon"));

            // Left from icon 0 wraps to 7, then skips the removed Buy icon, so two presses land on
            // 5.
            g.Press(Buttons.DPadLeft);
            g.Press(Buttons.DPadLeft);
            Assert.Equal(5, GameFixture.Field<int>(g.Screen, "currentIcon"));
            Choose(0);
            Flick(4);
            Choose(7);

            // Once bought, the same locked picture leads to the piece menu with no dialog.
            Assert.Equal("PieceMenu", g.Screen.Name);
            Assert.False(g.Confirming);
        }

        [Fact]
        public void WithoutSavesLoadAndBestTimesCannotBeChosen()
        {
            // With no saves, Load (1) and Best times (2) are skipped, so one press right from 0
            // lands on 3.
            g.Press(Buttons.DPadRight);

            Assert.Equal(3, GameFixture.Field<int>(g.Screen, "currentIcon"));
        }

        [Fact]
        public void QuitAsksAndOnlyYesEndsTheGame()
        {
            Choose(7);
            Assert.Equal("Are you sure you want to quit the game?", g.ConfirmText);
            // A on the dialog's first selection declines: the dialog closes and no exit is asked
            // for.
            g.Press(Buttons.A);
            Assert.False(g.Confirming);
            Assert.False(GameScreenManager.Instance.ExitRequested);

            Choose(7);
            // Icon 0 of the quit dialog means yes and sets ExitRequested.
            Choose(0);

            Assert.True(GameScreenManager.Instance.ExitRequested);
        }

        [Fact]
        public void MainMenuFromTheInGameMenuAsksFirst()
        {
            NewGame(0);
            g.Press(Buttons.Start);

            // Icon 7 of the in-game menu warns first and stays on that menu until answered; yes
            // then leads to the main menu.
            Choose(7);
            Assert.StartsWith("Any unsaved progress will be lost.", g.ConfirmText);
            Assert.Equal("InGameMenu", g.Screen.Name);
            Choose(0);

            Assert.Equal("MainMenu", g.Screen.Name);
        }
    }
}
