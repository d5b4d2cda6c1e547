/*
 * Maps positions in board space, one unit per piece and centred on the origin, to cells of an
 * occupancy array that covers the board plus a board-sized margin on every side. Snap moves a
 * piece to its cell centre and records it in the shared pieces array and in the piece's VirtualRow
 * and VirtualColumn, which must stay consistent with each other. Drops are judged by comparing
 * rotated borders and tabs with the four neighbouring cells. Groups of fitted neighbours are
 * collected by a recursive search and moved as one. The success test looks for a board-sized block
 * of correctly placed, unrotated pieces.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FairyEngine;

namespace PuzzleMaster
{
	/// <summary>
	/// VirtualGrid works like a spreadsheet over the puzzle board.  It positions
	/// pieces on the board, determines if a drop is allowed, and even draws a 
	/// cell where the piece would be placed.  The board is logically divided into
	/// a grid that is three times larger than the number of pieces that can be
	/// placed on the board.
	/// </summary>
	public class VirtualGrid
	{
		/// <summary>
		/// Board size in pieces; the grid dimensions below are three times these, so a 4x3 board
		/// gets a 12x9 grid.
		/// </summary>
		readonly int boardRows;
		readonly int boardColumns;
		readonly int gridRows;
		readonly int gridColumns;
		/// <summary>
		/// Occupancy indexed [gridRow, gridCol]; null means empty. Snap writes a cell but never
		/// clears the previous one, so a piece must be removed before it is snapped elsewhere.
		/// </summary>
		Piece[,] pieces;
		
		/// <summary>
		/// Unit quad drawn as a triangle strip in the order bottom-left, bottom-right, top-left,
		/// top-right; DrawCell rewrites the positions on every call.
		/// </summary>
		VertexPositionTexture[] cellVertices = {
			new VertexPositionTexture(new Vector3(-0.5f, -0.5f, 0), new Vector2(0,1)),
			new VertexPositionTexture(new Vector3( 0.5f, -0.5f, 0), new Vector2(1,1)),
			new VertexPositionTexture(new Vector3(-0.5f,  0.5f, 0), new Vector2(0,0)),
			new VertexPositionTexture(new Vector3( 0.5f,  0.5f, 0), new Vector2(1,0)),
		};

		Effect cellEffect;
		Texture2D approved;
		Texture2D refused;
		
		/// <summary>
		/// The Renderer singleton must be ready before construction, because the effect and both
		/// cell textures are fetched here.
		/// </summary>
		public VirtualGrid(int rows, int columns)
		{
			this.boardRows = rows;
			this.boardColumns = columns;
			this.gridRows = rows * 3;
			this.gridColumns = columns * 3;
			this.pieces = new Piece[gridRows, gridColumns];
			cellEffect = Renderer.Instance.GetEffect("TextureNoLight");
			approved = Renderer.Instance.LoadTexture(null, "textures/approved");
			refused = Renderer.Instance.LoadTexture(null, "textures/refused");
		}

		/// <summary>
		/// Adds one and a half board widths to shift the board's centre into the middle of the
		/// grid, and negates Y so that rows grow downward. With 4 columns, X=0.5 gives 0.5+2+4=6.5,
		/// so the column is 6. Out-of-range results are clamped, so a position off the grid snaps
		/// to an edge cell.
		/// </summary>
		void FindCell(Vector3 position, out int gridRow, out int gridCol)
		{
			gridCol = (int)(position.X + boardColumns * 0.5f + boardColumns);
			gridRow = (int)(-position.Y + boardRows * 0.5f + boardRows);
			gridCol = Math.Max(0, gridCol);
			gridCol = Math.Min(gridCol, gridColumns-1);
			gridRow = Math.Max(0, gridRow);
			gridRow = Math.Min(gridRow, gridRows-1);
		}
		
		/// <summary>
		/// Inverse of FindCell that returns the centre of the cell. With 4 columns, column 6 gives
		/// 0.5-2-4+6=0.5, the middle of the span 0..1 that FindCell maps back to 6.
		/// </summary>
		Vector2 CellCenter(int gridRow, int gridCol)
		{
			Vector2 center = Vector2.Zero;
			center.X = 0.5f - boardColumns*0.5f - boardColumns + gridCol;
			center.Y = -(0.5f - boardRows*0.5f - boardRows + gridRow);
			return center;
		}
		
		public void DrawCell(Matrix viewProjection, List<Piece> group, Piece piece)
		{
			bool droppable = DropIsPossible(group, piece);
			int gridRow, gridCol;
			FindCell(piece.Position, out gridRow, out gridCol);
			Vector2 center = CellCenter(gridRow, gridCol);
			
			// Each corner is half a unit from the centre, so the highlight exactly covers one
			// cell.
			cellVertices[2].Position = (center.X-0.5f) * Vector3.UnitX + (center.Y+0.5f) * Vector3.UnitY;
			cellVertices[0].Position = (center.X-0.5f) * Vector3.UnitX + (center.Y-0.5f) * Vector3.UnitY;
			cellVertices[1].Position = (center.X+0.5f) * Vector3.UnitX + (center.Y-0.5f) * Vector3.UnitY;
			cellVertices[3].Position = (center.X+0.5f) * Vector3.UnitX + (center.Y+0.5f) * Vector3.UnitY;
	
			cellEffect.Parameters["WorldViewProj"].SetValue(viewProjection);
			BasicEffect basic = cellEffect as BasicEffect;
			if(basic != null)
			{
				basic.VertexColorEnabled = false;
				basic.TextureEnabled = true;
				basic.Texture = droppable ? approved : refused;
			}
			else
			{
				cellEffect.Parameters["WorldViewProj"].SetValue(viewProjection);
				cellEffect.Parameters["Texture"].SetValue(droppable ? approved : refused);
			}
			Renderer.Instance.Wireframe = false;
			Renderer.Instance.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, cellVertices, 2, cellEffect);
		}

		/// <summary>
		/// Tests only the cell under the piece's current position; group members are ignored.
		/// </summary>
		public bool DropIsPossible(Piece piece)
		{
			if(piece == null)
				return false;
			int row, col;
			FindCell(piece.Position, out row, out col);
			return DropIsPossible(row, col, piece);
		}
		
		public bool DropIsPossible(List<Piece> group, Piece piece)
		{
			if(piece == null)
				return false;
			int row, col;
			FindCell(piece.Position, out row, out col);
			if(!DropIsPossible(row, col, piece))
			   return false;
			if(group == null)
				return true;
			
			// The offset from the piece's recorded cell to its target cell is applied to every
			// peer, so the whole group must fit at its shifted cells. Peers that land outside the
			// grid are rejected by the range check in the private overload.
			int rowDelta = row - piece.VirtualRow;
			int colDelta = col - piece.VirtualColumn;
			foreach(Piece peer in group)
			{
				if(peer == piece)
					continue;
				if(!DropIsPossible(peer.VirtualRow + rowDelta, peer.VirtualColumn + colDelta, peer))
					return false;
			}
			return true;
		}
		
		bool DropIsPossible(int gridRow, int gridCol, Piece piece)
		{
			// The border of the grid is not visible and is therefore not droppable.
			if(gridRow < 0 || gridCol < 0 || gridRow >= gridRows || gridCol >= gridColumns)
				return false;
			// If somebody already in the cell then only it is practical to drop.
			if(pieces[gridRow, gridCol] != null && pieces[gridRow, gridCol] != piece)
			   	return false;

			// Pieces must fit together according to their 
			// borders once those borders are rotated.
			
			if(gridRow > 0)
			{
				// Each neighbour that exists is checked; SideIsPossible accepts an empty
				// neighbour, so only occupied cells can block a drop.
				Piece cell = pieces[gridRow-1, gridCol];
				if(!SideIsPossible(piece, cell, Piece.BorderFlags.TopBorder))
					return false;
			}
			
			if(gridRow+1 < gridRows)
			{
				Piece cell = pieces[gridRow+1, gridCol];
				if(!SideIsPossible(piece, cell, Piece.BorderFlags.BottomBorder))
					return false;
			}
			
			if(gridCol > 0)
			{
				Piece cell = pieces[gridRow, gridCol-1];
				if(!SideIsPossible(piece, cell, Piece.BorderFlags.LeftBorder))
					return false;
			}
			
			if(gridCol+1 < gridColumns)
			{
				Piece cell = pieces[gridRow, gridCol+1];
				if(!SideIsPossible(piece, cell, Piece.BorderFlags.RightBorder))
					return false;
			}
			
			return true;			
		}

		/// <summary>
		/// pieceBorderFlag names the side of piece that faces cell. The facing sides are rejected
		/// when they pair border with tab, tab with tab, or tab with border. Border with border,
		/// flat with flat, and any pairing that involves a flat side are allowed.
		/// </summary>
		bool SideIsPossible(Piece piece, Piece cell, Piece.BorderFlags pieceBorderFlag)
		{
			if(cell != null)
			{
				Piece.BorderFlags pieceTabFlag, oppositeBorderFlag, oppositeTabFlag;
				switch(pieceBorderFlag)
				{
					case Piece.BorderFlags.TopBorder:
						pieceTabFlag = Piece.BorderFlags.TopTab;
						oppositeBorderFlag = Piece.BorderFlags.BottomBorder;
						oppositeTabFlag = Piece.BorderFlags.BottomTab;
						break;
					case Piece.BorderFlags.BottomBorder:
						pieceTabFlag = Piece.BorderFlags.BottomTab;
						oppositeBorderFlag = Piece.BorderFlags.TopBorder;
						oppositeTabFlag = Piece.BorderFlags.TopTab;
						break;
					case Piece.BorderFlags.LeftBorder:
						pieceTabFlag = Piece.BorderFlags.LeftTab;
						oppositeBorderFlag = Piece.BorderFlags.RightBorder;
						oppositeTabFlag = Piece.BorderFlags.RightTab;
						break;
					case Piece.BorderFlags.RightBorder:
						pieceTabFlag = Piece.BorderFlags.RightTab;
						oppositeBorderFlag = Piece.BorderFlags.LeftBorder;
						oppositeTabFlag = Piece.BorderFlags.LeftTab;
						break;
					default:
						return false;
				}
			
				bool cellHasBorder = cell.RotatedSideIsFlagged(oppositeBorderFlag);
				bool cellHasTab = cell.RotatedSideIsFlagged(oppositeTabFlag);
				bool pieceHasBorder = piece.RotatedSideIsFlagged(pieceBorderFlag);
				bool pieceHasTab = piece.RotatedSideIsFlagged(pieceTabFlag);
				
				if(cellHasBorder && pieceHasTab || cellHasTab && pieceHasTab || cellHasTab && pieceHasBorder)
					return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Row and column stay -1 only for a null piece. Otherwise the clamped cell is always
		/// returned and the piece is moved to its centre.
		/// </summary>
		public void SnapPosition(Piece piece, out int row, out int col)
		{
			row = col = -1;
			if(piece == null)
			   return;

			FindCell(piece.Position, out row, out col);

			Vector2 center = CellCenter(row, col);
			
			piece.Position = center.X * Vector3.UnitX + center.Y * Vector3.UnitY;
		}
		
		/// <summary>
		/// The piece's previous cell is left as it is.
		/// </summary>
		public void Snap(Piece piece)
		{
			if(piece == null)
				return;
			
			int row, col;
			SnapPosition(piece, out row, out col);

			piece.VirtualRow = row;
			piece.VirtualColumn = col;
			pieces[row, col] = piece;
		}
		
		public void Snap(List<Piece> group, Piece piece)
		{
			if(piece == null)
				return;
			
			// The anchor's old cell is read before Snap overwrites it, because each peer's offset
			// is measured from that old cell.
			int prevRow = piece.VirtualRow;
			int prevCol = piece.VirtualColumn;
			Snap(piece);
			
			// An anchor that had never been placed gives no reference cell, so the peers are left
			// where they are.
			if(prevRow < 0 || prevCol < 0)
				return;

			foreach(Piece peer in group)
			{
				if(peer == piece)
					continue;
					
				int rowDelta = peer.VirtualRow - prevRow;
				int colDelta = peer.VirtualColumn - prevCol;
				
				// A one-cell offset equals one unit of position, with rows running down the
				// negative Y axis. There is no bounds check here, so an offset that falls outside
				// the grid throws; DropIsPossible(group, piece) tests these same cells.
				peer.Position = piece.Position + colDelta * Vector3.UnitX - rowDelta * Vector3.UnitY;
				peer.VirtualRow = piece.VirtualRow + rowDelta;
				peer.VirtualColumn = piece.VirtualColumn + colDelta;
				pieces[peer.VirtualRow, peer.VirtualColumn] = peer;
			}
		}
		
		/// <summary>
		/// Clears only the grid cell. VirtualRow and VirtualColumn keep their old values, which
		/// Snap(group, piece) relies on to compute offsets.
		/// </summary>
		public void Remove(Piece piece)
		{
			if(piece == null)
				return;
			if(piece.VirtualRow < 0 || piece.VirtualColumn < 0)
				return;
			
			pieces[piece.VirtualRow, piece.VirtualColumn] = null;
		}
		
		public void Remove(List<Piece> group)
		{
			if(group == null)
				return;

			foreach(Piece piece in group)
			{
				if(piece.VirtualRow < 0 || piece.VirtualColumn < 0)
					continue;
				pieces[piece.VirtualRow, piece.VirtualColumn] = null;
			}
		}
		
		/// <summary>
		/// Starts from the cell under the piece's current position rather than from its recorded
		/// cell, then recursively adds every occupied neighbour that interlocks.
		/// </summary>
		public void FindGroup(List<Piece> group, Piece piece)
		{
			group.Clear();
			group.Add(piece);
			
			int row, col;
			FindCell(piece.Position, out row, out col);
			FindAttachedPiece(group, piece, row-1, col, Piece.BorderFlags.TopBorder);
			FindAttachedPiece(group, piece, row+1, col, Piece.BorderFlags.BottomBorder);
			FindAttachedPiece(group, piece, row, col-1, Piece.BorderFlags.LeftBorder);
			FindAttachedPiece(group, piece, row, col+1, Piece.BorderFlags.RightBorder);
		}

		void FindAttachedPiece(List<Piece> group, Piece piece, int row, int col, Piece.BorderFlags side)
		{
			if(row < 0 || col < 0 || row >= gridRows || col >= gridColumns)
				return;
			Piece cell = pieces[row, col];
			// The Contains check keeps the search from revisiting pieces, so each piece is added
			// at most once and the recursion stops.
			if(cell == null || group.Contains(cell))
				return;
			
			bool pieceHasBorder = false;
			bool pieceHasTab = false;
			bool cellHasBorder = false;
			bool cellHasTab = false;
			
			switch(side)
			{
				case Piece.BorderFlags.TopBorder:
					pieceHasBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.TopBorder);
					pieceHasTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.TopTab);
					cellHasBorder = cell.RotatedSideIsFlagged(Piece.BorderFlags.BottomBorder);
					cellHasTab = cell.RotatedSideIsFlagged(Piece.BorderFlags.BottomTab);
					break;
				case Piece.BorderFlags.BottomBorder:
					pieceHasBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.BottomBorder);
					pieceHasTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.BottomTab);
					cellHasBorder = cell.RotatedSideIsFlagged(Piece.BorderFlags.TopBorder);
					cellHasTab = cell.RotatedSideIsFlagged(Piece.BorderFlags.TopTab);
					break;
				case Piece.BorderFlags.LeftBorder:
					pieceHasBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.LeftBorder);
					pieceHasTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.LeftTab);
					cellHasBorder = cell.RotatedSideIsFlagged(Piece.BorderFlags.RightBorder);
					cellHasTab = cell.RotatedSideIsFlagged(Piece.BorderFlags.RightTab);
					break;
				case Piece.BorderFlags.RightBorder:
					pieceHasBorder = piece.RotatedSideIsFlagged(Piece.BorderFlags.RightBorder);
					pieceHasTab = piece.RotatedSideIsFlagged(Piece.BorderFlags.RightTab);
					cellHasBorder = cell.RotatedSideIsFlagged(Piece.BorderFlags.LeftBorder);
					cellHasTab = cell.RotatedSideIsFlagged(Piece.BorderFlags.LeftTab);
					break;
			}
			
			// A side is flat when it has neither flag. Neighbours join the group only when one
			// facing side has a tab and the other is flat; border-to-border and flat-to-flat
			// contacts do not join.
			bool pieceIsFlat = !pieceHasBorder && !pieceHasTab;
			bool cellIsFlat = !cellHasBorder && !cellHasTab;
			
			if(pieceHasTab && cellIsFlat || pieceIsFlat && cellHasTab)
			{
				group.Add(cell);

				FindAttachedPiece(group, cell, row-1, col, Piece.BorderFlags.TopBorder);
				FindAttachedPiece(group, cell, row+1, col, Piece.BorderFlags.BottomBorder);
				FindAttachedPiece(group, cell, row, col-1, Piece.BorderFlags.LeftBorder);
				FindAttachedPiece(group, cell, row, col+1, Piece.BorderFlags.RightBorder);
			}
		}
		
		/// <summary>
		/// Moves the peers to follow the anchor's current Position, using their recorded cell
		/// offsets. The anchor itself and the grid array are not changed.
		/// </summary>
		public void MovePieces(List<Piece> group, Piece piece)
		{
			if(group == null)
				return;
			Vector3 position = piece.Position;
			int row = piece.VirtualRow;
			int col = piece.VirtualColumn;
			foreach(Piece peer in group)
			{
				if(peer == piece)
					continue;
				
				int rowDelta = peer.VirtualRow - row;
				int colDelta = peer.VirtualColumn - col;
				
				peer.Position = position + colDelta * Vector3.UnitX - rowDelta * Vector3.UnitY;
			}
		}
		
		public bool TestForSuccess(out int startRow, out int startCol)
		{
			startRow = -1;
			startCol = -1;
			
			// A row-major scan finds the first occupied cell, which is the top-left of the
			// candidate solved block. With a 3x4 board, a first hit at (2,5) gives the block rows
			// 2..4 and columns 5..8.
			for(int row=0; row<gridRows; ++row)
			{
				for(int col=0; col<gridColumns; ++col)
				{
					Piece piece = pieces[row, col];
					if(piece != null)
					{
						startRow = row;
						startCol = col;
						break;
					}
				}
				if(startRow > -1)
					break;
			}
			if(startRow < 0 || startCol < 0)
				return false;

			// A block that would run past the grid edge cannot hold the whole puzzle.
			if(startRow + boardRows > gridRows || startCol + boardColumns > gridColumns)
				return false;
			
			// Every cell of the block must hold a piece that is on the board, unrotated and at its
			// own Row and Column offset from the block's corner; cells outside the block are not
			// examined.
			for(int row=startRow; row<startRow+boardRows; ++row)
			{
				for(int col=startCol; col<startCol+boardColumns; ++col)
				{
					Piece piece = pieces[row, col];
					if(piece == null)
						return false;
					if(!piece.IsOnBoard || piece.Rotations != 0)
						return false;
					if(piece.Row != row-startRow || piece.Column != col-startCol)
						return false;
				}
			}
			return true;
		}
	}
}
