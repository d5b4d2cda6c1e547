/*
 * Checks the jigsaw Board in two ways, first with no graphics device and then through a projected
 * screen. BoardTests cuts a board of 3 rows and 4 columns from a seed, drops pieces into cells,
 * tests for a finished picture and writes the board to XML and reads it back. BoardDragTests turns
 * board points into screen pixels, so Select, MovePiece, DragComplete and RotatePiece are driven
 * as a pointer would drive them. Every test starts from NewBoard, and a piece is on the board only
 * after Drop accepts it.
 */
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using JigsawGuru;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PuzzleMaster;
using Xunit;

namespace FairyEngine.Tests
{
    /// <summary>Board's rules that need no graphics device: the cut, drops, the finish, the save.</summary>
    public class BoardTests
    {
        // A 4x3 board cut from the seed, every piece off it, unturned, at its own place.
        internal static Board NewBoard(int seed = 7)
        {
            // Rows come first: Row runs 0 to 2 and Column 0 to 3, as the border checks below show.
            Board board = new Board(3, 4);
            board.GeneratePieces(seed);
            board.CreateMesh(true);
            return board;
        }

        /// <summary>
        /// Index i maps to row i / 4 and column i % 4 in reading order: i = 5 is row 1, column 1,
        /// and i = 11 is the bottom-right piece.
        /// </summary>
        static Piece[] Pieces(Board board) => Enumerable.Range(0, 12).Select(i => board.GetPiece(i / 4, i % 4)).ToArray();

        /// <summary>
        /// Joins the eight side flags into one string, so two pieces or two whole cuts compare as
        /// text.
        /// </summary>
        static string Sides(Piece p) => string.Join(",", p.TopIsBorder, p.TopIsTab, p.RightIsBorder, p.RightIsTab, p.BottomIsBorder, p.BottomIsTab, p.LeftIsBorder, p.LeftIsTab);

        [Fact]
        public void GeneratePieces_PutsBordersOutsideAndATabAgainstABlankOnEveryInnerSide()
        {
            string[] cuts = Enumerable.Range(0, 10).Select(seed =>
            {
                Board board = NewBoard(seed);
                foreach (Piece p in Pieces(board))
                {
                    // A side is a border exactly when it lies on the edge (top row 0, right column
                    // 3, bottom row 2, left column 0), and no border side is also a tab, hence the
                    // trailing false.
                    Assert.Equal(new[] { p.Row == 0, p.Column == 3, p.Row == 2, p.Column == 0, false },
                        new[] { p.TopIsBorder, p.RightIsBorder, p.BottomIsBorder, p.LeftIsBorder,
                            p.TopIsBorder && p.TopIsTab || p.RightIsBorder && p.RightIsTab || p.BottomIsBorder && p.BottomIsTab || p.LeftIsBorder && p.LeftIsTab });
                    // Across each inner edge the two facing flags differ, so exactly one side is a
                    // tab; the last column and the last row have no neighbour to check.
                    Assert.True(p.Column == 3 || p.RightIsTab != board.GetPiece(p.Row, p.Column + 1).LeftIsTab);
                    Assert.True(p.Row == 2 || p.BottomIsTab != board.GetPiece(p.Row + 1, p.Column).TopIsTab);
                }
                return string.Join(";", Pieces(board).Select(Sides));
            }).ToArray();
            // At least two of the ten seeds cut differently, so the seed does change the shapes.
            Assert.True(cuts.Distinct().Count() > 1);
        }

        [Fact]
        public void Drop_SnapsToTheCellUnderThePiece_AndRefusesAFullCellOrSidesThatClash()
        {
            Board board = NewBoard();
            // a's right tab against b's left blank makes the pair fit, whatever the seed cut.
            Piece a = board.GetPiece(1, 1), b = board.GetPiece(1, 2);
            a.RightIsTab = true;
            b.LeftIsTab = false;
            // Cells are one unit apart, with column 1 at x -0.5 and row 1 at y 0, so a nudge of
            // (0.3, -0.4) still snaps back to a's own cell, virtual cell 4, 5.
            a.Position += new Vector3(0.3f, -0.4f, 0);
            Assert.True(board.Drop(a) && a.IsOnBoard);
            Assert.Equal((new Vector3(-0.5f, 0, 0), 4, 5), (a.Position, a.VirtualRow, a.VirtualColumn));

            // A second piece on a taken cell is refused and stays off the board.
            b.Position = a.Position;
            Assert.False(board.Drop(b) || b.IsOnBoard);
            // This is b's own cell, where its left blank meets a's right tab.
            b.Position = new Vector3(0.5f, 0, 0);
            Assert.True(board.DropIsPossible(b));
            b.LeftIsTab = true;
            Assert.False(board.DropIsPossible(b));
            b.LeftIsTab = false;
            // A border side that faces a neighbour clashes as well.
            b.LeftIsBorder = true;
            Assert.False(board.DropIsPossible(b));
            b.LeftIsBorder = false;
            // Turned half round, b shows its right side to a, and that side is now a tab like a's.
            b.RightIsTab = true;
            b.Rotations = 2;
            Assert.False(board.DropIsPossible(b));
        }

        [Fact]
        public void TestForSuccess_OnlyWithEveryPieceUnturnedNextToItsNeighbours()
        {
            Board board = NewBoard();
            Piece[] pieces = Pieces(board);
            int row, col;
            foreach (Piece p in pieces.Take(11))
                Assert.True(board.Drop(p));
            Assert.False(board.TestForSuccess(out row, out col));
            Assert.True(board.Drop(pieces[11]));
            // row and col give the virtual cell of piece 0, 0: here 3, 4, one row up and one
            // column left of a's 4, 5.
            Assert.True(board.TestForSuccess(out row, out col) && row == 3 && col == 4);
            // A quarter turn of piece 1, 1 undoes the success, even though every cell stays
            // filled.
            pieces[5].Rotations = 1;
            Assert.False(board.TestForSuccess(out row, out col));

            Board moved = NewBoard();
            foreach (Piece p in Pieces(moved))
            {
                // The whole picture shifted two cells right and one up still counts, and the
                // reported cell moves from 3, 4 to 2, 6.
                p.Position += new Vector3(2, 1, 0);
                Assert.True(moved.Drop(p));
            }
            Assert.True(moved.TestForSuccess(out row, out col) && row == 2 && col == 6);
        }

        [Fact]
        public void WriteXml_IsReadBackAsPuzzleScreenReadsTheBoard()
        {
            Board board = NewBoard();
            Piece on = board.GetPiece(0, 0);
            // One turned piece is on the board and one is off it, so both kinds of state get
            // written.
            on.Rotations = board.GetPiece(2, 3).Rotations = 3;
            Assert.True(board.Drop(on));
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
                board.WriteXml(writer);

            XElement node = XElement.Parse(text.ToString());
            // Sizes the Board from the root's rows and columns attributes before ReadXml fills it.
            Board read = new Board(int.Parse(node.Attribute("rows").Value), int.Parse(node.Attribute("columns").Value));
            read.ReadXml(node);
            foreach (Piece p in Pieces(board))
            {
                Piece q = read.GetPiece(p.Row, p.Column);
                Assert.Equal(Sides(p), Sides(q));
                Assert.Equal((p.IsOnBoard, p.Position, p.Rotations, p.VirtualRow, p.VirtualColumn),
                    (q.IsOnBoard, q.Position, q.Rotations, q.VirtualRow, q.VirtualColumn));
            }
            // The read board knows the dropped piece's cell is taken, and not just its position.
            read.GetPiece(1, 1).Position = on.Position;
            Assert.False(read.DropIsPossible(read.GetPiece(1, 1)));
        }
    }

    /// <summary>Picking and dragging turn screen points into board points: they need the screen size.</summary>
    [Collection(GraphicsCollection.Name)]
    public class BoardDragTests
    {
        static readonly Vector3 camera = new Vector3(0, 0, 4);

        public BoardDragTests(GraphicsFixture graphics) { }

        // Where a board point shows on screen, through PuzzleScreen's projection.
        static Vector2 Screen(Vector3 world)
        {
            // The view subtracts the camera's position and the projection follows the device's
            // aspect ratio; Viewport.Project then maps the point to pixels.
            int w = Renderer.Instance.DeviceWidth, h = Renderer.Instance.DeviceHeight;
            Matrix projection = Matrix.CreatePerspective(0.577f * w / h * 2, 1.154f, 1, 1000f);
            Vector3 p = new Viewport(0, 0, w, h).Project(world, projection, Matrix.CreateTranslation(-camera), Matrix.Identity);
            return new Vector2(p.X, p.Y);
        }

        static void Drag(Board board, Vector3 from, Vector3 to)
        {
            // Both screen arguments of MovePiece get the target, so each drag is a single jump.
            board.Select(Screen(from), camera);
            board.MovePiece(Screen(to), Screen(to), camera, false);
        }

        [Fact]
        public void AJoinedGroupMovesTogether_AndGoesBackWhereItDoesNotFit()
        {
            Board board = BoardTests.NewBoard();
            Piece a = board.GetPiece(0, 0), b = board.GetPiece(0, 1), c = board.GetPiece(2, 3);
            // down is one row lower: a moves from (-1.5, 1) to (-1.5, 0), and from virtual row 3
            // to 4.
            Vector3 down = new Vector3(0, -1, 0), aHome = a.Position, bHome = b.Position;
            Assert.True(board.Drop(a) && board.Drop(b) && board.Drop(c));

            // Picking a drags b too, because b was dropped beside it; snapping absorbs the extra
            // (0.2, 0.3).
            Drag(board, a.Position, a.Position + down + new Vector3(0.2f, 0.3f, 0));
            Assert.Equal(new[] { a, b }, board.DragComplete(false));
            Assert.Equal((aHome + down, bHome + down, 4, 4), (a.Position, b.Position, a.VirtualRow, b.VirtualRow));
            c.Position = bHome;
            Assert.True(board.DropIsPossible(c));

            // Pointing b at (1.5, -1), c's home cell at row 2, column 3, would put the pair where
            // it does not fit, so both go back.
            Drag(board, b.Position, new Vector3(1.5f, -1, 0));
            board.DragComplete(false);
            Assert.Equal((aHome + down, bHome + down, 4, 4), (a.Position, b.Position, a.VirtualRow, b.VirtualRow));
            // With true, DragComplete still names the group but leaves both pieces where they were
            // before the drag.
            Drag(board, a.Position, aHome);
            Assert.Equal(new[] { a, b }, board.DragComplete(true));
            Assert.Equal((aHome + down, bHome + down, 4, 4), (a.Position, b.Position, a.VirtualRow, b.VirtualRow));
        }

        [Fact]
        public void RotatePiece_TurnsALonePiece_ButNotOneThatWouldNoLongerFit()
        {
            Board board = BoardTests.NewBoard();
            Piece a = board.GetPiece(0, 0), b = board.GetPiece(0, 1);
            a.RightIsTab = true;
            b.LeftIsTab = false;
            Assert.True(board.Drop(b));
            board.Select(Screen(b.Position), camera);
            // Alone on the board, b turns a quarter and back.
            Assert.True(board.RotatePiece(1) && b.Rotations == 1);
            Assert.True(board.RotatePiece(-1));

            Assert.True(board.Drop(a));
            board.Select(Screen(b.Position), camera);
            // Once a sits beside b, the quarter turn is refused and Rotations stays 0.
            Assert.False(board.RotatePiece(1));
            Assert.Equal(0, b.Rotations);
        }
    }
}
