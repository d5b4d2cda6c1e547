using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FairyEngine;

namespace JigsawGuru
{
    /// <summary>
    /// A virtual grid, used to detect when a piece can be added to the puzzle.
    /// It is used directly by the board, but it isn't part of it because I wanted
    /// to use it for the completion test sequence.
    /// </summary>
    public class VirtualGrid
    {
        #region Data Members
        /// <summary>
        /// The board's own size, in pieces.
        /// </summary>
        private readonly int boardRows; // Rows on puzzle board
        private readonly int boardColumns; // Columns on puzzle board
        private readonly int gridRows; // Grid rows (3x the puzzle board's)
        private readonly int gridColumns; // Grid columns (3x the puzzle board's)
        /// <summary>
        /// Indexed [row, column]; null means the cell is empty. A piece may be recorded in at most
        /// one cell per snap.
        /// </summary>
        private Piece[,] pieces; // Virtual Grid

        // Render a single cell (not actually used)
        private VertexPositionTexture[] cellVertices; // Cell rectangle vertices
        private Effect cellEffect; // HLSL effect
        #endregion

        /// <summary>
        /// A board of 4 by 5 pieces gives a 12 by 15 grid. The board itself occupies the middle
        /// third, and the surrounding cells let pieces be joined off the board.
        /// </summary>
        public VirtualGrid(int rows, int columns)
        {
            // Remember the number of rows and columns.
            boardRows = rows;
            boardColumns = columns;

            // The virtual grid has 3x as many cells as the game board.
            gridRows = rows * 3;
            gridColumns = columns * 3;

            // Initialise a virtual grid that's 3x bigger
            // than the puzzle we're solving.
            pieces = new Piece[gridRows, gridColumns];

            // Set up the geometry and effect for rendering a single cell.
            cellVertices = new VertexPositionTexture[] {
                new VertexPositionTexture(new Vector3(-0.5f, -0.5f, 0f), new Vector2(0.0f, 1.0f)),
                new VertexPositionTexture(new Vector3(0.5f, -0.5f, 0f), new Vector2(1.0f, 1.0f)),
                new VertexPositionTexture(new Vector3(-0.5f, 0.5f, 0f), new Vector2(0.0f, 0.0f)),
                new VertexPositionTexture(new Vector3(0.5f, 0.5f, 0f), new Vector2(1.0f, 0.0f)) };
            cellEffect = Renderer.Instance.GetEffect("TextureNoLight");
        }

        #region Public Methods

        // Watch for drop positions that don't work out anywhere
        // near the virtual grid.
        private void FindCell(Vector3 position, out int gridRow, out int gridCol)
        {
            // Make sure we're inside the grid!
            gridCol = (int)(position.X + (boardColumns * 0.5f) + boardColumns);
            // World space has its origin at the board centre with y pointing up, so the row comes
            // from -Y. With 4 board columns, x = -2 gives column 4, the first column of the middle
            // third. The cast truncates toward zero.
            gridRow = (int)(-position.Y + (boardRows * 0.5f) + boardRows);

            // Clamp colum.
            gridCol = Math.Max(0, gridCol);
            // After clamping, a drop anywhere, even far away, maps to an edge cell, so the result
            // is always a valid index.
            gridCol = Math.Min(gridCol, gridColumns - 1);

            // Clamp row.
            gridRow = Math.Max(0, gridRow);
            gridRow = Math.Min(gridRow, gridRows - 1);
        }

        // Get a cell position from the rows and columns.
        private Vector2 CellCenter(int gridRow, int gridCol)
        {
            Vector2 v;
            // This is the inverse of FindCell, giving the cell's centre. With 4 board columns,
            // column 4 gives 0.5 - 2 - 4 + 4 = -1.5, the middle of x in [-2, -1].
            v.X = 0.5f - (boardColumns * 0.5f) - boardColumns + gridCol;
            v.Y = -(0.5f - (boardRows * 0.5f) - boardRows + gridRow);
            return v;
        }

        // Test to see if a piece can be dropped.
        public bool DropIsPossible(Piece piece)
        {
            if (piece == null) return false;
            int row;
            int col;
            FindCell(piece.Position, out row, out col);
            return DropIsPossible(row, col, piece);
        }

        // Test to see if a group of pieces can be dropped on the board.
        public bool DropIsPossible(List<Piece> group, Piece piece)
        {
            if (piece == null) return false;

            // If piece's centre is in a space in virtual grid
            // *and* all the surrounding spaces are either blank,
            // or are filled in with the correct neighbour for
            // *all* the flagged sides *and* none of the unflagged
            // sides, *then* we can snap it in and test if we've
            // completed the puzzle.
            int gridRow;
            int gridCol;
            FindCell(piece.Position, out gridRow, out gridCol);
            if (!DropIsPossible(gridRow, gridCol, piece))
                return false;

            // Get out if we're only dropping a single piece.
            if (group == null)
                return true;

            // Get offset to test the rest of the group.
            int offsetRows = gridRow - piece.VirtualRow;
            int offsetCol = gridCol - piece.VirtualColumn;

            // Test all the other pieces.
            foreach (Piece groupPiece in group)
            {
                // Each cell is tested only against its own piece, so group members still recorded
                // at their old cells count as occupants of those cells.
                if (groupPiece != piece &&
                    !DropIsPossible(groupPiece.VirtualRow + offsetRows,
                                    groupPiece.VirtualColumn + offsetCol,
                                    groupPiece))
                {
                    return false;
                }
            }

            // Things are looking promising...all good!
            return true;
        }

        // Test to see if a piece can be dropped at the given row
        // and column.
        private bool DropIsPossible(int gridRow, int gridCol, Piece piece)
        {
            // Make sure the mouse position is over
            // a cell.
            if (gridRow < 0 || gridCol < 0 ||
                gridRow >= gridRows || gridCol >= gridColumns)
                return false;

            // Make sure we're not sitting over someone else.
            if (pieces[gridRow, gridCol] != null && 
                pieces[gridRow, gridCol] != piece)
                return false;

            // Okay, things are probably going to be okay
            // at this stage...just weed out the nosey ones
            // now.
            if (gridRow > 0)
            {
                Piece cell = pieces[gridRow - 1, gridCol];
                if (!SideIsPossible(piece, cell, Piece.BorderFlags.TopBorder))
                    return false;
            }

            if (gridRow + 1 < gridRows)
            {
                Piece cell = pieces[gridRow + 1, gridCol];
                if (!SideIsPossible(piece, cell, Piece.BorderFlags.BottomBorder))
                    return false;
            }

            if (gridCol > 0)
            {
                Piece cell = pieces[gridRow, gridCol - 1];
                if (!SideIsPossible(piece, cell, Piece.BorderFlags.LeftBorder))
                    return false;
            }

            if (gridCol + 1 < gridColumns)
            {
                Piece cell = pieces[gridRow, gridCol + 1];
                if (!SideIsPossible(piece, cell, Piece.BorderFlags.RightBorder))
                    return false;
            }

            return true;
        }

        // Test to see if the border values on the sides of both
        // a cell and a piece are compatible.
        private bool SideIsPossible(Piece piece, Piece cell,
            Piece.BorderFlags pieceBorderFlag)
        {
            // If there's a cell there, check if we're a match.
            // Just make sure we're not a broken border and all
            // that.
            if (cell != null)
            {
                // Get the piece's tab flag and the cell's border and tab flags.
                Piece.BorderFlags pieceTabFlag;
                Piece.BorderFlags cellBorderFlag;
                Piece.BorderFlags cellTabFlag;

                // Switch on the cell border flag.
                switch (pieceBorderFlag)
                {

                    case Piece.BorderFlags.TopBorder:

                        // Match border.
                        pieceTabFlag = Piece.BorderFlags.TopTab;
                        cellBorderFlag = Piece.BorderFlags.BottomBorder;
                        cellTabFlag = Piece.BorderFlags.BottomTab;
                        break;

                    case Piece.BorderFlags.BottomBorder:

                        // Match border.
                        pieceTabFlag = Piece.BorderFlags.BottomTab;
                        cellBorderFlag = Piece.BorderFlags.TopBorder;
                        cellTabFlag = Piece.BorderFlags.TopTab;
                        break;

                    case Piece.BorderFlags.LeftBorder:

                        // Match border.
                        pieceTabFlag = Piece.BorderFlags.LeftTab;
                        cellBorderFlag = Piece.BorderFlags.RightBorder;
                        cellTabFlag = Piece.BorderFlags.RightTab;
                        break;

                    case Piece.BorderFlags.RightBorder:

                        // Match border.
                        pieceTabFlag = Piece.BorderFlags.RightTab;
                        cellBorderFlag = Piece.BorderFlags.LeftBorder;
                        cellTabFlag = Piece.BorderFlags.LeftTab;
                        break;

                    // Any other flag can't be matched.
                    default:
                        // Only the four border flags name a side; any other flag is rejected.
                        return false;
                }

                // Test each side.
                bool cellSideIsBorder =
                    cell.RotatedSideIsFlagged(cellBorderFlag);

                bool cellSideIsTab =
                    cell.RotatedSideIsFlagged(cellTabFlag);

                bool sideIsBorder =
                    piece.RotatedSideIsFlagged(pieceBorderFlag);

                bool sideIsTab =
                    piece.RotatedSideIsFlagged(pieceTabFlag);

                // Neighbour's tab against our border or our tab is a no go.
                if (cellSideIsTab && (sideIsBorder || sideIsTab))
                    return false;

                // Our tab against neighbour's border is no good.
                if (sideIsTab && cellSideIsBorder)
                    return false;

                // If you've survived this far, it's a match.
            }

            return true;
        }

        // Snap a piece to the grid.
        public void SnapPosition(Piece piece, out int row, out int col)
        {
            // Get out now if the piece is null or the given row
            // and column are out of range.
            row = col = -1;
            if (piece == null)
                return;

            // Find the cell we're dropping on, then snap it
            // to the position.
            FindCell(piece.Position, out row, out col);
            Vector2 v = CellCenter(row, col);
            // Z is dropped, so a snapped piece always sits at z = 0.
            piece.Position = v.X * Vector3.UnitX + v.Y * Vector3.UnitY;
        }

        // Snap a piece to the grid.
        public void Snap(Piece piece)
        {
            // Get out now if the piece is null or the given row
            // and column are out of range.
            if (piece == null)
                return;

            // Find the cell we're dropping on, then snap it
            // to the position.
            int row, col;
            // The piece's previous cell is not cleared here, so Remove has to be called before
            // re-snapping or the old cell keeps a reference.
            SnapPosition(piece, out row, out col);
            piece.VirtualRow = row;
            piece.VirtualColumn = col;
            pieces[row, col] = piece;
        }

        // Snap a group to the grid.
        public void Snap(List<Piece> group, Piece piece)
        {
            // Get out now if the piece is null or the given row
            // and column are out of range.
            if (piece == null)
                return;

            // Save the row and column.
            int pieceRow = piece.VirtualRow;
            int pieceCol = piece.VirtualColumn;

            // Snap the central piece.
            Snap(piece);

            // Get out if we don't actually know where we are, or if a single piece is dropped.
            if (pieceRow < 0 || pieceCol < 0 || group == null)
                return;

            int offsetRow;
            int offsetCol;

            // Move all the neighbours this distance away from
            // the central piece.
            foreach (Piece p in group)
            {
                if (p != piece)
                {
                    // Offsets are taken from the old virtual cells, so every member must land
                    // inside the grid. The group should pass DropIsPossible first, or the indexing
                    // will throw.
                    offsetRow = p.VirtualRow - pieceRow;
                    offsetCol = p.VirtualColumn - pieceCol;

                    // Calculate the distance to this piece.
                    p.Position = 
                        piece.Position +
                        offsetCol * Vector3.UnitX -
                        offsetRow * Vector3.UnitY;
                    p.VirtualRow = piece.VirtualRow + offsetRow;
                    p.VirtualColumn = piece.VirtualColumn + offsetCol;

                    // Add the grouped pieces.
                    pieces[p.VirtualRow, p.VirtualColumn] = p;
                }
            }
        }

        // Remove a piece from the grid.
        public void Remove(Piece piece)
        {
            // Get out now if the piece is null.
            if (piece == null)
                return;
            // Pieces never snapped keep -1 and are skipped.
            if (piece.VirtualRow >= 0 && piece.VirtualColumn >= 0)
                pieces[piece.VirtualRow, piece.VirtualColumn] = null;
        }

        // Remove a group from the grid.
        public void Remove(List<Piece> group)
        {
            // Get out now if the piece is null.
            if (group == null)
                return;
            foreach (Piece p in group)
            {
                if (p.VirtualRow >= 0 && p.VirtualColumn >= 0)
                    pieces[p.VirtualRow, p.VirtualColumn] = null;
            }
        }

        // Recursively build a list of pieces attached to the
        // given target piece.
        public void FindGroup(List<Piece> group, Piece piece)
        {
            // Clear the group and add the starting piece.
            group.Clear();
            group.Add(piece);

            // Okay, now we're going to go mad trying to
            // find all the attached pieces. The virtualgrid
            // is used here; it's a huge array that is 3x
            // the rows and columns of the puzzle board.
            // The reason for this is that you might want to
            // make a group of a set of pieces that isn't the
            // same rows and columns in size as the board.
            int row;
            int col;
            FindCell(piece.Position, out row, out col);

            // Look at each piece to the left and right and
            // up and down and see if the tabs link up.
            FindAttachedPiece(group, piece, row-1, col, Piece.BorderFlags.TopBorder);
            FindAttachedPiece(group, piece, row+1, col, Piece.BorderFlags.BottomBorder);
            FindAttachedPiece(group, piece, row, col-1, Piece.BorderFlags.LeftBorder);
            FindAttachedPiece(group, piece, row, col+1, Piece.BorderFlags.RightBorder);
        }

        // Find and process a neighbouring piece to a given piece:
        // this is used to build a group in the FindGroup method.
        private void FindAttachedPiece(List<Piece> group, Piece piece,
            int row, int col, Piece.BorderFlags side)
        {
            // Get out if the row and column are out of range.
            if (row < 0 || col < 0 || row >= gridRows || col >= gridColumns)
                return;

            // Make sure we actually have a neighbouring piece.
            Piece neighbour = pieces[row, col];
            if (neighbour == null)
                return;

            // Get out if the piece is in the group.
            if (group.Contains(neighbour))
                return;

            // Initialize the flags.
            bool pieceBorder = false;
            bool pieceTab = false;
            bool neighbourBorder = false;
            bool neighbourTab = false;

            // Sort out the flags for the piece and its side.
            switch (side)
            {

                case Piece.BorderFlags.TopBorder:

                    pieceBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.TopBorder);
                    pieceTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.TopTab);
                    neighbourBorder = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.BottomBorder);
                    neighbourTab = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.BottomTab);
                    break;

                case Piece.BorderFlags.BottomBorder:

                    pieceBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.BottomBorder);
                    pieceTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.BottomTab);
                    neighbourBorder = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.TopBorder);
                    neighbourTab = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.TopTab);
                    break;

                case Piece.BorderFlags.LeftBorder:

                    pieceBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.LeftBorder);
                    pieceTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.LeftTab);
                    neighbourBorder = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.RightBorder);
                    neighbourTab = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.RightTab);
                    break;

                case Piece.BorderFlags.RightBorder:

                    pieceBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.RightBorder);
                    pieceTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.RightTab);
                    neighbourBorder = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.LeftBorder);
                    neighbourTab = neighbour.RotatedSideIsFlagged(Piece.BorderFlags.LeftTab);
                    break;
            }

            // True when the side is neither border nor tab, that is, a blank.
            bool pieceIsBlank = !pieceBorder && !pieceTab;
            bool neighbourIsBlank = !neighbourBorder && !neighbourTab;

            // Only connect if our tab meets a neighbour's side that
            // is neither border nor tab, or our side that is neither
            // border nor tab meets a neighbour's tab.
            if ((pieceTab && neighbourIsBlank) ||
                (pieceIsBlank && neighbourTab))
            {
                // First, we add the piece to the group.
                group.Add(neighbour);

                // Now we call this method, on the newly connected
                // piece. This is how we recursively process all the
                // neighbours of the first piece; they call this
                // method on their neighbours too.
                FindAttachedPiece(group, neighbour, row - 1, col, Piece.BorderFlags.TopBorder);
                FindAttachedPiece(group, neighbour, row + 1, col, Piece.BorderFlags.BottomBorder);
                FindAttachedPiece(group, neighbour, row, col - 1, Piece.BorderFlags.LeftBorder);
                FindAttachedPiece(group, neighbour, row, col + 1, Piece.BorderFlags.RightBorder);
            }
        }

        // Move all the pieces not under the mouse by
        // the same distance and direction as the piece
        // under the mouse.
        public void MovePieces(List<Piece> group, Piece piece)
        {
            // Get out of jail now if we don't have a group
            if (group == null)
                return;

            // Get the position and row and column.
            Vector3 dragPosition = piece.Position;
            // Members move by their virtual offsets from the dragged piece. Their grid cells are
            // not updated here.
            int pieceRow = piece.VirtualRow;
            int pieceCol = piece.VirtualColumn;

            int offsetRow;
            int offsetCol;

            // Move the neighbours.
            foreach (Piece p in group)
            {
                if (p != piece)
                {
                    offsetRow = p.VirtualRow - pieceRow;
                    offsetCol = p.VirtualColumn - pieceCol;

                    // Calculate the distance to this piece.
                    p.Position = dragPosition +
                        offsetCol * Vector3.UnitX -
                        offsetRow * Vector3.UnitY;
                }
            }
        }

        // Locate a known piece in the top-left corner of the virtual grid, then test each grid
        // position to see if its occupying neighbour completes a solution. Return the start
        // row and column that contains the start piece. Also return false if the bounding
        // rectangle found exceeds the original grid bounds.
        public bool TestForSuccess(out int startRow, out int startCol)
        {
            // Find start.
            startRow = startCol = -1;
            // Scans row by row, so the start is the leftmost piece in the topmost occupied row. It
            // must be the piece whose Row and Column are 0.
            for (int y = 0; y < gridRows; y++)
            {
                for (int x = 0; x < gridColumns; x++)
                {
                    Piece piece = pieces[y, x];
                    if (piece != null)
                    {
                        startRow = y;
                        startCol = x;
                        break;
                    }
                }
                if (startRow > -1)
                    break;
            }

            // Get out if there's no start!
            if (startRow < 0 || startCol < 0)
                return false;

            // Get out if the bounds exceed the original grid size.
            if (startRow + boardRows > gridRows || startCol + boardColumns > gridColumns)
                return false;

            // Compare neighbours.
            for (int y = startRow; y < startRow + boardRows; y++)
            {
                for (int x = startCol; x < startCol + boardColumns; x++)
                {
                    Piece current = pieces[y, x];
                    if (current == null)
                        return false;
                    // Get out if the piece is  not on the board (is off screen
                    // or not snapped in) or hasn't 
                    // been rotated to the right position.
                    if (!current.IsOnBoard || current.Rotations != 0)
                        return false;
                    if (current.Row != y - startRow || current.Column != x - startCol)
                        return false;
                }
            }

            // We must have succeeded!
            return true;
        }
        #endregion
    }
}
