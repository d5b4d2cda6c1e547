using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FairyEngine;

namespace PuzzleMaster
{
    /// <summary>
    /// The puzzle board: it holds every piece of the picture, cuts their shapes, draws them and
    /// lets the player pick, drag, turn and drop them. One world unit is one piece and the board
    /// is centred on the origin with Y up, so row 0 is the top row, as the VirtualGrid that places
    /// the pieces expects.
    /// </summary>
    public class Board
    {
        #region Constants

        /// <summary>
        /// Half the height of PuzzleScreen's perspective view at unit distance (1.154 / 2, about
        /// tan 30 degrees). It turns a screen position into a board position.
        /// </summary>
        private const float viewHalfHeight = 0.577f;

        /// <summary>
        /// How fast a piece turns to its new orientation, in radians per second: a quarter turn
        /// takes an eighth of a second.
        /// </summary>
        private const float rotationSpeed = 4f * MathHelper.Pi;

        #endregion

        #region Fields

        private readonly int nbRows;
        private readonly int nbColumns;

        /// <summary>
        /// Indexed [row, column] by the piece's place in the finished picture.
        /// </summary>
        private readonly Piece[,] pieces;
        private readonly VirtualGrid grid;

        private List<VertexPositionDualTexture> meshVertices;
        private List<VertexPositionColor> outlineVertices;
        private VertexBuffer meshBuffer;
        private VertexBuffer outlineBuffer;

        /// <summary>
        /// The piece picked by the player and the pieces joined to it, the piece included.
        /// </summary>
        private Piece selectedPiece;
        private readonly List<Piece> group = new List<Piece>();

        /// <summary>
        /// True once the selected group is lifted off the grid by a drag. dragStart is where the
        /// selected piece was picked up, so a refused drop puts the group back.
        /// </summary>
        private bool pieceDragged;
        private Vector3 dragStart;
        private Vector2 dragPosition;

        /// <summary>
        /// True while a hold shows where the selected piece belongs.
        /// </summary>
        private bool holding;

        /// <summary>
        /// True while the player drags the board itself (scroll icon).
        /// </summary>
        private bool scrolling;
        private Vector2 scrollPosition;

        #endregion

        #region Properties

        public int NbRows { get { return nbRows; } }

        public int NbColumns { get { return nbColumns; } }

        /// <summary>
        /// How far the board may be scrolled from the centre on each axis, in world units.
        /// </summary>
        public Vector2 PanningLimit { get; set; }

        /// <summary>
        /// Scroll offset of the board; PuzzleScreen keeps its camera at minus this position.
        /// </summary>
        public Vector3 BoardPosition { get; set; }

        /// <summary>
        /// Hint: draws the outline of every piece at its place on the board.
        /// </summary>
        public bool ShowShapes { get; set; }

        /// <summary>
        /// Hint: outlines the pieces on the board that are not at their place or are turned.
        /// </summary>
        public bool ShowMisplaced { get; set; }

        public bool HasSelection { get { return selectedPiece != null; } }

        /// <summary>
        /// Screen position of the finger during the last drag.
        /// </summary>
        public Vector2 DragPosition { get { return dragPosition; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a board of plain pieces, none of them on the board yet. GeneratePieces cuts
        /// their shapes, or ReadXml restores a saved board.
        /// </summary>
        public Board(int rows, int columns)
        {
            nbRows = rows;
            nbColumns = columns;
            pieces = new Piece[rows, columns];
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < columns; col++)
                {
                    pieces[row, col] = new Piece(row, col);
                }
            }
            grid = new VirtualGrid(rows, columns);
        }

        #endregion

        #region Pieces and Meshes

        /// <summary>
        /// Cuts the pieces: the outer sides are borders and every inner side gets a tab on one
        /// piece and a blank on its neighbour, picked at random from the seed.
        /// </summary>
        public void GeneratePieces(int seed)
        {
            Random random = new Random(seed);
            foreach (Piece piece in pieces)
            {
                piece.TopIsBorder = piece.Row == 0;
                piece.BottomIsBorder = piece.Row == nbRows - 1;
                piece.LeftIsBorder = piece.Column == 0;
                piece.RightIsBorder = piece.Column == nbColumns - 1;
                piece.TopIsTab = piece.BottomIsTab = piece.LeftIsTab = piece.RightIsTab = false;
            }
            for (int row = 0; row < nbRows; row++)
            {
                for (int col = 0; col < nbColumns; col++)
                {
                    if (col + 1 < nbColumns)
                    {
                        bool tab = random.Next(2) == 0;
                        pieces[row, col].RightIsTab = tab;
                        pieces[row, col + 1].LeftIsTab = !tab;
                    }
                    if (row + 1 < nbRows)
                    {
                        bool tab = random.Next(2) == 0;
                        pieces[row, col].BottomIsTab = tab;
                        pieces[row + 1, col].TopIsTab = !tab;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the triangles of all the pieces. With resetPieces (a new game) every piece is
        /// taken off the board, unturned, at its own place; otherwise the pieces keep what ReadXml
        /// gave them.
        /// </summary>
        public void CreateMesh(bool resetPieces)
        {
            if (resetPieces)
            {
                Unselect();
                foreach (Piece piece in pieces)
                {
                    grid.Remove(piece);
                    piece.IsOnBoard = false;
                    piece.VirtualRow = piece.VirtualColumn = -1;
                    piece.Rotations = 0;
                    piece.CurrentRotationAngle = 0;
                    piece.Position = HomePosition(piece);
                    piece.UpdateTransform();
                }
            }
            meshVertices = new List<VertexPositionDualTexture>();
            foreach (Piece piece in pieces)
            {
                piece.CreateVertices(meshVertices, nbRows, nbColumns);
            }
        }

        /// <summary>
        /// Builds the outlines of all the pieces.
        /// </summary>
        public void CreateOutline()
        {
            outlineVertices = new List<VertexPositionColor>();
            foreach (Piece piece in pieces)
            {
                piece.CreateOutline(outlineVertices);
            }
        }

        /// <summary>
        /// Puts the triangles and outlines built by CreateMesh and CreateOutline in vertex buffers.
        /// </summary>
        public void LoadContent(ContentManager contentMgr)
        {
            meshBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionDualTexture>(meshVertices.Count);
            meshBuffer.SetData(meshVertices.ToArray());
            outlineBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionColor>(outlineVertices.Count);
            outlineBuffer.SetData(outlineVertices.ToArray());
        }

        public Piece GetPiece(int row, int col)
        {
            return pieces[row, col];
        }

        /// <summary>
        /// Centre of the piece's cell in the finished picture.
        /// </summary>
        private Vector3 HomePosition(Piece piece)
        {
            return new Vector3(piece.Column + 0.5f - nbColumns * 0.5f,
                nbRows * 0.5f - piece.Row - 0.5f, 0);
        }

        #endregion

        #region Update

        /// <summary>
        /// Turns every piece toward its orientation, the short way round.
        /// </summary>
        public void Update(float deltaTime)
        {
            float step = rotationSpeed * deltaTime;
            foreach (Piece piece in pieces)
            {
                float delta = MathHelper.WrapAngle(piece.RotationAngle - piece.CurrentRotationAngle);
                if (Math.Abs(delta) <= step)
                {
                    piece.CurrentRotationAngle = piece.RotationAngle;
                }
                else
                {
                    piece.CurrentRotationAngle = MathHelper.WrapAngle(
                        piece.CurrentRotationAngle + Math.Sign(delta) * step);
                }
                piece.UpdateTransform();
            }
        }

        #endregion

        #region Selection and Drag

        /// <summary>
        /// Turns a screen position into the point of the board plane (z = 0) under it, for a
        /// camera at cameraPosition looking down with PuzzleScreen's field of view.
        /// </summary>
        public Vector3 Convert2dTo3d(Vector2 position, Vector3 cameraPosition)
        {
            float width = Renderer.Instance.DeviceWidth;
            float height = Renderer.Instance.DeviceHeight;
            float halfHeight = viewHalfHeight * cameraPosition.Z;
            Vector3 result = Vector3.Zero;
            result.X = cameraPosition.X + (2f * position.X / width - 1f) * halfHeight * width / height;
            result.Y = cameraPosition.Y + (1f - 2f * position.Y / height) * halfHeight;
            return result;
        }

        /// <summary>
        /// Selects the board piece under the screen position, with the pieces joined to it.
        /// </summary>
        public void Select(Vector2 position, Vector3 cameraPosition)
        {
            Unselect();
            Vector3 point = Convert2dTo3d(position, cameraPosition);
            foreach (Piece piece in pieces)
            {
                if (piece.IsOnBoard && Math.Abs(point.X - piece.Position.X) <= 0.5f &&
                    Math.Abs(point.Y - piece.Position.Y) <= 0.5f)
                {
                    selectedPiece = piece;
                    grid.FindGroup(group, piece);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows where the piece under the position belongs, until it is unselected or moved.
        /// </summary>
        public void Hold(Vector2 position, Vector3 cameraPosition)
        {
            if (selectedPiece == null)
            {
                Select(position, cameraPosition);
            }
            holding = selectedPiece != null && !pieceDragged;
        }

        /// <summary>
        /// Starts dragging the board itself from the screen position.
        /// </summary>
        public void StartDrag(Vector2 position)
        {
            scrolling = true;
            scrollPosition = position;
        }

        public void EndDrag()
        {
            scrolling = false;
        }

        /// <summary>
        /// Drops the selection. A group still being dragged goes back where it was picked up.
        /// </summary>
        public void Unselect()
        {
            if (pieceDragged)
            {
                PutBack();
            }
            selectedPiece = null;
            group.Clear();
            holding = false;
        }

        private void PutBack()
        {
            selectedPiece.Position = dragStart;
            grid.Snap(group, selectedPiece);
            pieceDragged = false;
        }

        /// <summary>
        /// Follows a drag: scrolls the board when StartDrag began one, otherwise carries the
        /// selected group under touchPoint (lifted off the grid on the first move). Outside the
        /// browser the group shows snapped where it could be dropped.
        /// </summary>
        public void MovePiece(Vector2 position, Vector2 touchPoint, Vector3 cameraPosition, bool overBrowser)
        {
            dragPosition = position;
            if (scrolling)
            {
                // The board follows the finger: the world distance it moved is added to the scroll.
                Vector3 delta = Convert2dTo3d(position, cameraPosition) -
                    Convert2dTo3d(scrollPosition, cameraPosition);
                scrollPosition = position;
                Vector3 p = BoardPosition;
                p.X = MathHelper.Clamp(p.X + delta.X, -PanningLimit.X, PanningLimit.X);
                p.Y = MathHelper.Clamp(p.Y + delta.Y, -PanningLimit.Y, PanningLimit.Y);
                BoardPosition = p;
                return;
            }
            if (selectedPiece == null)
            {
                return;
            }
            if (!pieceDragged)
            {
                // Lifting the group frees its cells, so it may be dropped over its old place.
                dragStart = selectedPiece.Position;
                grid.Remove(group);
                pieceDragged = true;
                holding = false;
            }
            selectedPiece.Position = Convert2dTo3d(touchPoint, cameraPosition);
            if (!overBrowser && grid.DropIsPossible(group, selectedPiece))
            {
                SnapPosition(selectedPiece);
            }
            grid.MovePieces(group, selectedPiece);
        }

        /// <summary>
        /// Ends a drag. Outside the browser the group is dropped where it is, or put back if it
        /// does not fit there. Over the browser it is put back too, and the browser takes the
        /// returned pieces off the board with Remove.
        /// </summary>
        /// <returns>The dragged pieces; empty when no piece was dragged.</returns>
        public List<Piece> DragComplete(bool overBrowser)
        {
            scrolling = false;
            List<Piece> dragged = new List<Piece>();
            if (!pieceDragged)
            {
                return dragged;
            }
            dragged.AddRange(group);
            if (!overBrowser && grid.DropIsPossible(group, selectedPiece))
            {
                grid.Snap(group, selectedPiece);
                pieceDragged = false;
            }
            else
            {
                PutBack();
            }
            return dragged;
        }

        /// <summary>
        /// Turns the selected piece by quarter turns. A piece lying on the grid only turns if it
        /// still fits its neighbours; a dragged group of several pieces does not turn.
        /// </summary>
        public bool RotatePiece(int increments)
        {
            if (selectedPiece == null)
            {
                return false;
            }
            if (pieceDragged)
            {
                if (group.Count > 1)
                {
                    return false;
                }
                selectedPiece.Rotations += increments;
                return true;
            }
            selectedPiece.Rotations += increments;
            if (!grid.DropIsPossible(selectedPiece))
            {
                selectedPiece.Rotations -= increments;
                return false;
            }
            grid.FindGroup(group, selectedPiece);
            return true;
        }

        #endregion

        #region Drop and Snap

        /// <summary>
        /// Puts a piece from the browser on the board where it is, if it fits there.
        /// </summary>
        public bool Drop(Piece piece)
        {
            if (piece == null || !grid.DropIsPossible(piece))
            {
                return false;
            }
            grid.Snap(piece);
            piece.IsOnBoard = true;
            return true;
        }

        /// <summary>
        /// Takes a piece off the board (it goes back to the browser).
        /// </summary>
        public void Remove(Piece piece)
        {
            if (piece == null)
            {
                return;
            }
            if (group.Contains(piece))
            {
                Unselect();
            }
            grid.Remove(piece);
            piece.IsOnBoard = false;
            piece.VirtualRow = piece.VirtualColumn = -1;
        }

        public bool DropIsPossible(Piece piece)
        {
            return grid.DropIsPossible(piece);
        }

        /// <summary>
        /// Moves the piece to the centre of the cell under it, without placing it in the grid.
        /// </summary>
        public void SnapPosition(Piece piece)
        {
            int row, col;
            grid.SnapPosition(piece, out row, out col);
        }

        /// <summary>
        /// True when every piece is on the board, unturned, next to its right neighbours.
        /// row and col give the grid cell of the top-left piece (the board's own top-left
        /// cell is NbRows, NbColumns).
        /// </summary>
        public bool TestForSuccess(out int row, out int col)
        {
            return grid.TestForSuccess(out row, out col);
        }

        private bool IsMisplaced(Piece piece)
        {
            return piece.Rotations != 0 || piece.VirtualRow != nbRows + piece.Row ||
                piece.VirtualColumn != nbColumns + piece.Column;
        }

        private bool IsLifted(Piece piece)
        {
            return pieceDragged && group.Contains(piece);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws the pieces lying on the board, outlined, except a group being dragged.
        /// </summary>
        public void Draw(Effect fx, Matrix viewProjection, Effect linesFx)
        {
            foreach (Piece piece in pieces)
            {
                if (piece.IsOnBoard && !IsLifted(piece))
                {
                    piece.UpdateTransform();
                    DrawPiece(fx, piece.Transform, viewProjection, piece, linesFx);
                }
            }
        }

        /// <summary>
        /// With ShowShapes, outlines every piece's shape at its place on the board.
        /// </summary>
        public void DrawShapes(Matrix viewProjection, Effect linesFx)
        {
            if (!ShowShapes)
            {
                return;
            }
            foreach (Piece piece in pieces)
            {
                DrawOutline(linesFx, Matrix.CreateTranslation(HomePosition(piece)), viewProjection, piece);
            }
        }

        /// <summary>
        /// With ShowMisplaced, outlines the pieces on the board that are not at their place.
        /// </summary>
        public void DrawMisplaced(Matrix viewProjection, Effect linesFx)
        {
            if (!ShowMisplaced)
            {
                return;
            }
            foreach (Piece piece in pieces)
            {
                if (piece.IsOnBoard && !IsLifted(piece) && IsMisplaced(piece))
                {
                    DrawOutline(linesFx, piece.Transform, viewProjection, piece);
                }
            }
        }

        /// <summary>
        /// Outlines the selected group, or draws it while dragged with the drop cell when showCell
        /// is set. A hold also outlines the selected piece at its place.
        /// </summary>
        public void DrawSelection(Effect fx, Matrix viewProjection, bool showCell, Effect linesFx)
        {
            if (selectedPiece == null)
            {
                return;
            }
            if (pieceDragged)
            {
                DrawMovingPiece(fx, viewProjection, group, selectedPiece, showCell, linesFx);
                return;
            }
            foreach (Piece piece in group)
            {
                DrawOutline(linesFx, piece.Transform, viewProjection, piece);
            }
            if (holding)
            {
                DrawOutline(linesFx, Matrix.CreateTranslation(HomePosition(selectedPiece)),
                    viewProjection, selectedPiece);
            }
        }

        /// <summary>
        /// Draws a moving piece (or its whole group) where it is, above the cell it would drop in
        /// when showCell is set.
        /// </summary>
        public void DrawMovingPiece(Effect fx, Matrix viewProjection, List<Piece> pieceGroup, Piece piece,
            bool showCell, Effect linesFx)
        {
            if (piece == null)
            {
                return;
            }
            if (showCell)
            {
                grid.DrawCell(viewProjection, pieceGroup, piece);
            }
            if (pieceGroup == null)
            {
                piece.UpdateTransform();
                DrawPiece(fx, piece.Transform, viewProjection, piece, linesFx);
                return;
            }
            foreach (Piece peer in pieceGroup)
            {
                peer.UpdateTransform();
                DrawPiece(fx, peer.Transform, viewProjection, peer, linesFx);
            }
        }

        /// <summary>
        /// Draws a piece centred on the origin with its current turn, for the browser.
        /// </summary>
        public void DrawPiece2D(Effect fx, Matrix worldViewProjection, int row, int col, Effect linesFx)
        {
            Piece piece = pieces[row, col];
            DrawPiece(fx, Matrix.CreateRotationZ(piece.CurrentRotationAngle), worldViewProjection,
                piece, linesFx);
        }

        private void DrawPiece(Effect fx, Matrix world, Matrix viewProjection, Piece piece, Effect linesFx)
        {
            SetWorldViewProj(fx, world * viewProjection);
            // The second texture's alpha cuts the piece's shape out of its square.
            fx.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Renderer.Instance.DrawPrimitives(PrimitiveType.TriangleList, meshBuffer,
                piece.FirstVertex, piece.VertexCount / 3, fx);
            DrawOutline(linesFx, world, viewProjection, piece);
        }

        private void DrawOutline(Effect linesFx, Matrix world, Matrix viewProjection, Piece piece)
        {
            SetWorldViewProj(linesFx, world * viewProjection);
            // OutlineVertexCount is the number of vertices of the piece's line strip.
            Renderer.Instance.DrawPrimitives(PrimitiveType.LineStrip, outlineBuffer,
                piece.FirstOutlineVertex, piece.OutlineVertexCount - 1, linesFx);
        }

        /// <summary>
        /// Built-in effects compute WorldViewProj from their matrices when applied, so the matrix
        /// goes there; other effects take the "WorldViewProj" parameter.
        /// </summary>
        private static void SetWorldViewProj(Effect fx, Matrix worldViewProjection)
        {
            IEffectMatrices matrices = fx as IEffectMatrices;
            if (matrices != null)
            {
                matrices.World = worldViewProjection;
                matrices.View = Matrix.Identity;
                matrices.Projection = Matrix.Identity;
            }
            else
            {
                fx.Parameters["WorldViewProj"].SetValue(worldViewProjection);
            }
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes &lt;board rows= columns=&gt; holding each piece's element, row after row. A group
        /// still being dragged is put back first.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (pieceDragged)
            {
                PutBack();
            }
            writer.WriteStartElement("board");
            writer.WriteAttributeString("rows", nbRows.ToString());
            writer.WriteAttributeString("columns", nbColumns.ToString());
            foreach (Piece piece in pieces)
            {
                piece.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the pieces of a &lt;board&gt; element in the order WriteXml wrote them and puts
        /// those on the board back in the grid. The size comes from the constructor.
        /// </summary>
        public void ReadXml(XElement xmlNode)
        {
            int index = 0;
            foreach (XElement node in xmlNode.Elements("piece"))
            {
                if (index >= nbRows * nbColumns)
                {
                    break;
                }
                Piece piece = pieces[index / nbColumns, index % nbColumns];
                piece.ReadXml(node);
                if (piece.IsOnBoard)
                {
                    grid.Snap(piece);
                }
                piece.UpdateTransform();
                index++;
            }
        }

        #endregion
    }
}
