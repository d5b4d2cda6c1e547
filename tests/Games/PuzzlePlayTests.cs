/*
 * Plays inside JigsawGuru's PuzzleScreen with the keyboard, the pad and the mouse. A puzzle is
 * started either by selecting the screen directly or from a saved game written as XML. The game
 * itself is shared by the tests, while the screen is kept per test and read through private fields
 * fetched fresh on every access. Screen and BrowserCell turn board coordinates and browser cells
 * into mouse positions. The mouse helpers feed those positions to the game, and the tests then
 * check where pieces lie, their turns, the browser's state and the camera.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using JigsawGuru;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PuzzleMaster;
using Xunit;
using PieceBrowser = PuzzleMaster.PieceBrowser;

namespace FairyEngine.Tests
{
    // The play inside a puzzle, through the PuzzleScreen of JigsawGuru, by keyboard, pad and mouse.
    [Collection(JigsawGuruCollection.Name)]
    public class PuzzlePlayTests
    {
        // The cut of a real 4x3 game's save, row after row.
        static readonly int[] flags = { 105, 1, 129, 165, 96, 138, 34, 132, 88, 26, 24, 22 };

        readonly GameFixture<JigsawGuru.JigsawGuru> g;
        /// <summary>
        /// Set by Play; the properties below read it, so a test must call Play or SavedGame first.
        /// </summary>
        PuzzleScreen screen;

        /// <summary>
        /// The fixture is shared, so a test may find the game still at StartMenu; PadStart moves
        /// past it.
        /// </summary>
        public PuzzlePlayTests(GameFixture<JigsawGuru.JigsawGuru> game)
        {
            g = game;
            g.Begin();
            if (g.Screen is StartMenu)
                g.PadStart();
        }

        /// <summary>
        /// Each access fetches the private field again, so a value read after an action reflects
        /// the current state.
        /// </summary>
        Board Board { get { return GameFixture.Field<Board>(screen, "board"); } }
        PieceBrowser Browser { get { return GameFixture.Field<PieceBrowser>(screen, "leftBrowser"); } }
        /// <summary>
        /// Each pair's First and Second are passed to Board.GetPiece as its two arguments.
        /// </summary>
        List<Pair<int, int>> Items { get { return GameFixture.Field<List<Pair<int, int>>>(Browser, "items"); } }
        Vector3 Camera { get { return GameFixture.Field<Vector3>(screen, "cameraPosition"); } }

        // Starts the puzzle as PieceMenu (picture, size: 0 is 4x3) or LoadMenu (saved picture) does.
        void Play(params object[] args)
        {
            g.Select("PuzzleScreen", args);
            screen = (PuzzleScreen)g.Screen;
            // Two frames run before any field is read, so that the new screen has been updated.
            g.Frames(2);
        }

        // A saved game, as LoadMenu plays it: the pieces listed (row * 4 + column) lie at their
        // place, the others wait unturned in the open browser.
        void SavedGame(params int[] onBoard)
        {
            Func<float, string> f = v => v.ToString(CultureInfo.InvariantCulture);
            // The pieces keep the order of flags. Only the listed indices are on the board. The
            // position is column - 1.5 and 1 - row, so piece 6 is at 0.5 0 0.
            XElement board = new XElement("board", new XAttribute("rows", 3), new XAttribute("columns", 4), flags.Select((flag, i) => new XElement("piece",
                new XAttribute("onboard", onBoard.Contains(i)), new XAttribute("flags", flag), new XAttribute("pos", f(i % 4 - 1.5f) + " " + f(1 - i / 4) + " 0"))));
            // Lists every piece not on the board in ascending index, so after SavedGame(0) the
            // first item is row 0, column 1.
            XElement browser = new XElement("browser", new XAttribute("thickness", 2), new XAttribute("visibility", "Open"),
                Enumerable.Range(0, 12).Where(i => !onBoard.Contains(i)).Select(i => new XElement("piece", new XAttribute("row", i / 4), new XAttribute("col", i % 4))));
            g.WriteSave("brycecanyon.xml", new XElement("puzzle", new XAttribute("photo", "photos/brycecanyon"), new XElement("piecesize", 256),
                new XElement("cameraposition", "-1.3333334 -0.25 3.2474997"), new XElement("time", "00:01:00"), board, browser).ToString());
            g.WriteSave("brycecanyon.info.xml", "<puzzle photo=\"photos/brycecanyon\" rows=\"3\" columns=\"4\" />");
            // An empty file stands for the screenshot that a save keeps beside its info.
            g.WriteSave("brycecanyon.shot.jpg", "");
            Play("photos/brycecanyon");
        }

        // Where a board point is drawn on screen; or the finger that holds a dragged piece there,
        // as the piece is held above the finger.
        Vector2 Screen(Vector3 world, bool held = false)
        {
            // Projects through the screen's projection with the view moved by the negative camera
            // position and no world transform.
            Vector3 p = new Viewport(0, 0, Renderer.Instance.DeviceWidth, Renderer.Instance.DeviceHeight).Project(world,
                GameFixture.Field<Matrix>(screen, "projection"), Matrix.CreateTranslation(-Camera), Matrix.Identity);
            // Held adds 9% of the device width below the point, 72 pixels on an 800-pixel-wide
            // screen.
            return new Vector2(p.X, p.Y + (held ? Renderer.Instance.DeviceWidth * 0.09f : 0));
        }

        /// <summary>
        /// The cells are two per row: cell 3 is column 1, row 1, centred at the rectangle's corner
        /// plus 1.5 times Size in each direction.
        /// </summary>
        Vector2 BrowserCell(int i) => GameFixture.Field<Rectangle>(Browser, "browserRect").Location.ToVector2() + Browser.Size * new Vector2(i % 2 + 0.5f, i / 2 + 0.5f);

        void Mouse(Vector2 at, bool down)
        {
            g.Mouse((int)at.X, (int)at.Y, down);
        }

        // Presses, moves in steps and releases; a drag to where it started is a click.
        void Drag(Vector2 from, Vector2 to)
        {
            Mouse(from, false);
            // Five pressed samples at 0, 1/4, 1/2, 3/4 and all of the way.
            for (int i = 0; i <= 4; i++)
                Mouse(Vector2.Lerp(from, to, i / 4f), true);
            Mouse(to, false);
        }

        // A key that flicks the browser, and the time its move takes.
        void Flick(Keys key)
        {
            g.Press(key);
            g.Frames(20);
        }

        [Fact]
        public void APieceDraggedFromTheBrowserSnapsIntoTheCellUnderIt_ButNotOverAnother()
        {
            Play("photos/thumbnails/brycecanyon", 0);
            Pair<int, int> first = Items[0];
            Piece piece = Board.GetPiece(first.First, first.Second);
            // Dropped over 0.3, 0.2, the piece snaps to the nearest cell at 0.5, 0 and leaves the
            // browser, which drops from 12 items to 11.
            Drag(BrowserCell(0), Screen(new Vector3(0.3f, 0.2f, 0), true));
            Assert.Equal((true, new Vector3(0.5f, 0, 0), 11), (piece.IsOnBoard, piece.Position, Items.Count));
            Assert.DoesNotContain(first, Items);

            Pair<int, int> next = Items[0];
            // The same cell is now taken, so the next piece stays in the browser as the same first
            // item.
            Drag(BrowserCell(0), Screen(new Vector3(0.5f, 0, 0), true));
            Assert.False(Board.GetPiece(next.First, next.Second).IsOnBoard);
            Assert.Same(next, Items[0]);
        }

        [Fact]
        public void AJoinedGroupIsDraggedTogether_AndDroppedBackIntoTheBrowser()
        {
            SavedGame(0, 1, 11);
            Piece a = Board.GetPiece(0, 0), b = Board.GetPiece(0, 1), c = Board.GetPiece(2, 3);
            // Dragging piece (0, 0) down one row moves the joined piece (0, 1) with it and keeps
            // its offset, while the lone piece (2, 3) stays.
            Drag(Screen(a.Position), Screen(new Vector3(-1.5f, 0, 0), true));
            Assert.Equal(new[] { new Vector3(-1.5f, 0, 0), new Vector3(-0.5f, 0, 0), new Vector3(1.5f, -1, 0) },
                new[] { a.Position, b.Position, c.Position });

            // Dropping one piece of the group in the browser sends both back, so nine items become
            // eleven.
            Drag(Screen(b.Position), BrowserCell(1));
            Assert.Equal(new[] { false, false, true }, new[] { a.IsOnBoard, b.IsOnBoard, c.IsOnBoard });
            Assert.Equal(11, Items.Count);
        }

        [Fact]
        public void KeysAndPadTurnTheSelectedPiece_OnTheBoardAndInTheBrowser()
        {
            SavedGame(0);
            Piece onBoard = Board.GetPiece(0, 0), inBrowser = Board.GetPiece(0, 1);
            // A click on a piece selects it for the turns below.
            Drag(Screen(onBoard.Position), Screen(onBoard.Position));
            g.Press(Keys.NumPad0);
            Assert.Equal(1, onBoard.Rotations);
            g.Press(Buttons.Y);
            Assert.Equal(0, onBoard.Rotations);

            Drag(BrowserCell(0), BrowserCell(0));
            g.Press(Keys.Decimal);
            // From 0, Decimal wraps to 3, the opposite way from NumPad0, and leaves the board
            // piece as it was.
            Assert.Equal((3, 0), (inBrowser.Rotations, onBoard.Rotations));
        }

        [Fact]
        public void TheBrowserClosesOpensPagesAndMovesToTheOtherSide()
        {
            Play("photos/thumbnails/brycecanyon", 0);
            // On the left, LeftControl closes the open browser; RightShoulder opens it again.
            Flick(Keys.LeftControl);
            Assert.Equal(PieceBrowser.VisibilityState.Closed, Browser.Visibility);
            g.Press(Buttons.RightShoulder);
            g.Frames(20);
            Assert.Equal(PieceBrowser.VisibilityState.Open, Browser.Visibility);

            g.Press(Keys.Down);
            // Down moves the first visible item on by one page, the number of visible items; Up
            // goes back to 0.
            Assert.Equal(GameFixture.Field<int>(Browser, "nbVisibleItems"), GameFixture.Field<int>(Browser, "firstVisibleItem"));
            g.Press(Keys.Up);
            Assert.Equal(0, GameFixture.Field<int>(Browser, "firstVisibleItem"));

            // RightControl moves the browser to the right side and LeftControl back to the left,
            // open each time.
            Flick(Keys.RightControl);
            Assert.Equal((PieceBrowser.VisibilityState.Open, PieceBrowser.DrawSide.Right), (Browser.Visibility, Browser.Side));
            Flick(Keys.LeftControl);
            Assert.Equal((PieceBrowser.VisibilityState.Open, PieceBrowser.DrawSide.Left), (Browser.Visibility, Browser.Side));

            // Docked on the right, its navigation bar lies on screen, along its left edge.
            Flick(Keys.RightControl);
            Assert.Equal(GameFixture.Field<Rectangle>(Browser, "browserRect").Left, GameFixture.Field<Rectangle>(Browser, "navigationRect").Right);
        }

        [Fact]
        public void TheViewZoomsAndPansWithinItsLimitsAndCentresAgain()
        {
            Play("photos/thumbnails/brycecanyon", 0);
            Vector3 start = Camera;
            g.Frames(10, new KeyboardState(Keys.PageUp));
            Assert.True(Camera.Z < start.Z);
            // Zooming in stops at a depth of 1.1, and PageDown then moves away again.
            g.Frames(200, new KeyboardState(Keys.PageUp));
            Assert.Equal(1.1f, Camera.Z, 3);
            g.Frames(10, new KeyboardState(Keys.PageDown));
            Assert.True(Camera.Z > 1.1f);

            g.Frames(10, new KeyboardState(Keys.NumPad6, Keys.NumPad8));
            Assert.True(Camera.X > start.X && Camera.Y > start.Y);
            // The right stick held at 1, 1 for 600 frames pans until both axes reach panningLimit.
            g.Frames(600, default(KeyboardState), new GamePadState(Vector2.Zero, Vector2.One, 0, 0, new Buttons[0]));
            Assert.Equal(GameFixture.Field<Vector2>(screen, "panningLimit"), new Vector2(Camera.X, Camera.Y));

            // NumPad5 puts the camera back exactly where the puzzle started.
            g.Press(Keys.NumPad5);
            Assert.Equal(start, Camera);
        }

        [Fact]
        public void EnterAndTheIconShowAndHideThePicture()
        {
            Play("photos/thumbnails/brycecanyon", 0);
            BasicEffect background = GameFixture.Field<BasicEffect>(screen, "board3dEffect");
            Texture2D photo = GameFixture.Field<Texture2D>(screen, "photo");
            Assert.Same(photo, background.Texture);
            // Enter swaps the photo for another texture on the board; clicking the showCheckerRect
            // icon brings the photo back.
            g.Press(Keys.Enter);
            Assert.NotSame(photo, background.Texture);
            Vector2 icon = GameFixture.Field<Rectangle>(screen, "showCheckerRect").Center.ToVector2();
            Drag(icon, icon);
            Assert.Same(photo, background.Texture);
        }

        [Fact]
        public void TheLastPieceFinishesTheSavedGame_RecordsTheTimeAndDeletesTheSave()
        {
            // Only piece 5, row 1 and column 1, is left, so it is the first browser cell and its
            // place is -0.5, 0.
            SavedGame(0, 1, 2, 3, 4, 6, 7, 8, 9, 10, 11);
            Drag(BrowserCell(0), Screen(new Vector3(-0.5f, 0, 0), true));
            Assert.True(GameFixture.Field<bool>(screen, "finished"));
            // The saved minute plus the few seconds played gives a time beginning 00:01:0.
            Assert.StartsWith("Time: 00:01:0", GameFixture.Field<string>(screen, "finalTime"));
            Assert.Equal(new[] { "brycecanyon.times.xml" }, g.Saves());
            XElement best = XDocument.Load(g.SavePath("brycecanyon.times.xml")).Root.Element("besttime");
            Assert.Equal(("3", "4"), (best.Attribute("rows").Value, best.Attribute("columns").Value));
            Assert.True(TimeSpan.Parse(best.Attribute("time").Value) > TimeSpan.FromMinutes(1));
        }
    }
}
