/*
 * Keeps an ordered list of board coordinates (row, column pairs) for the pieces not yet placed,
 * and shows them in a panel that slides in from one screen edge, with Thickness cells across each
 * line. A touch gesture first goes through TouchToOpen or TouchToFlick, which record whether it
 * began on the panel. Flick, Tap, Select, MovePiece and EndDrag then change the visibility state,
 * scroll by pages, reorder the list, or hand a piece to the board through Board.Drop, and Drop
 * takes pieces back from the board. Update animates openingAmount and browserPosition every frame,
 * Resize recomputes the rectangles, projection and visible count, and Draw temporarily shifts the
 * panel by the opening amount. LoadContent must run before Draw or any gesture that plays a sound,
 * because it creates the sprite batch, font and sound effects those paths use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FairyEngine;

namespace PuzzleMaster
{
        public class PieceBrowser
        {
                /// <summary>
                /// Vertical makes the panel a column along the left or right edge whose lines run
                /// downward, and Horizontal makes it a row along the top or bottom edge whose lines
                /// run rightward.
                /// </summary>
                public enum DrawOrientation { Vertical, Horizontal }
                /// <summary>
                /// Top shares Left's value and Bottom shares Right's, so there are only two
                /// distinct sides, and a test against Top is the same test as one against Left.
                /// ReadSide accepts either name, so any name ToString produces for a side reads
                /// back to the same value.
                /// </summary>
                public enum DrawSide { Left, Top = Left, Right, Bottom = Right }
                /// <summary>
                /// Opening and Closing animate openingAmount in Update, and MovingLeft and
                /// MovingRight slide browserPosition toward the opposite edge. Each of the four
                /// ends in Open or Closed.
                /// </summary>
                public enum VisibilityState { Closed, Opening, Open, Closing, MovingRight, MovingLeft }

                /// <summary>
                /// The default Size is this fraction of the device width, so an 800 pixel wide
                /// device gives 160 pixel cells.
                /// </summary>
                const float pieceWidthPercentage = 0.2f;
                /// <summary>
                /// openingAmount changes by this much per unit of deltaTime, so going from the
                /// closed 0.25 to 1 takes 0.75 / 4 = 0.1875 time units.
                /// </summary>
                const float openingSpeed = 4.0f;
                /// <summary>
                /// Closed openingAmount is this value divided by Thickness, so a quarter of one
                /// cell stays on screen whatever the thickness. For example, Thickness 2 gives
                /// 0.125 of a two-cell panel, which is still a quarter cell.
                /// </summary>
                const float piecePercentageVisibleWhenClosed = 0.25f;
                /// <summary>
                /// Multiplied by the device width or height, so the panel travels four screen
                /// lengths per unit of deltaTime when it moves to the other side.
                /// </summary>
                const float movingSpeed = 4.0f;
                /// <summary>
                /// Fraction of the navigation bar's narrow dimension that RemoveNavigationBorders
                /// trims from each side of a rectangle.
                /// </summary>
                const float navButtonBorder = 0.1f;

                /// <summary>
                /// Every pair in items is resolved to a Piece through this board's GetPiece, and
                /// pieces dropped out of the browser go back to it.
                /// </summary>
                readonly Board board;

                /// <summary>
                /// Ordered contents of the browser as (row, column) coordinates into board. Order
                /// is the display order, and it is the only thing the shuffle, sort and drag
                /// operations change.
                /// </summary>
                List<Pair<int, int>> items;
                /// <summary>
                /// Counter kept alongside items by SetAllPieces, EndDrag, Drop and ReadPiece. Draw
                /// reads it only to compute the total page count.
                /// </summary>
                int itemsInBrowser;
                /// <summary>
                /// Index of the item drawn in the first cell. Line scrolling moves it by Thickness
                /// and page scrolling moves it by nbVisibleItems.
                /// </summary>
                int firstVisibleItem;
                /// <summary>
                /// Number of cells that fit, set by Resize as whole lines times Thickness. Page
                /// scrolling and the page label both depend on it.
                /// </summary>
                int nbVisibleItems;
                /// <summary>
                /// Index into items of the selected piece, or -1 for no selection. Select and
                /// EndDrag keep it below items.Count.
                /// </summary>
                int selectedItem = -1;
                /// <summary>
                /// Number of cells across each line of the panel, which is columns when vertical
                /// and rows when horizontal. The setter of the Thickness property triggers Resize.
                /// </summary>
                int thickness = 1;

                /// <summary>
                /// Top-left corner of the fully open panel in device pixels. Resize recomputes it
                /// from Side unless the panel is moving, and in that case Update advances it.
                /// </summary>
                Vector2 browserPosition = Vector2.Zero;
                DrawSide side;
                DrawOrientation orientation;
                VisibilityState visibility;
                /// <summary>
                /// Fraction of the panel currently slid onto the screen. It is 1 when open and 0.25
                /// / Thickness when closed, and Draw, TouchToOpen and the piece offset scale by it.
                /// </summary>
                float openingAmount;
                /// <summary>
                /// Set by TouchToOpen at the start of a gesture and read by Flick, so a flick can
                /// open a closed panel only if it began on the visible sliver.
                /// </summary>
                bool touchedToOpen;
                /// <summary>
                /// Set by TouchToFlick at the start of a gesture, so a flick only scrolls or closes
                /// an open panel when it began inside it.
                /// </summary>
                bool touchedToFlick;

                SpriteBatch spriteBatch;
                DualTextureEffect fx;
                Texture2D white;
                /// <summary>
                /// Drawn in empty cells past the end of the list and in the cell of the item being
                /// dragged.
                /// </summary>
                Texture2D browserbkgd;
                Texture2D checker;
                Color browserColor;
                Color checkerColor;
                /// <summary>
                /// Screen rectangle of the fully open panel. Draw shifts it by the closed portion
                /// while rendering and puts it back at the end.
                /// </summary>
                Rectangle browserRect;

                /// <summary>
                /// Panel length measured in cells. For example, a height of 480 with Size 160 gives
                /// 3.
                /// </summary>
                float browserRatio;
                /// <summary>
                /// Orthographic projection in which each cell is 2 * scalePiece units wide,
                /// matching the translation steps Draw applies between pieces.
                /// </summary>
                Matrix projection;
                float scalePiece;

                /// <summary>
                /// Scratch rectangle reused by Draw for the selection box, dragged-item background
                /// and empty-cell background.
                /// </summary>
                Rectangle selectionRect;
                Texture2D emptySquare;
                /// <summary>
                /// Strip half a cell thick beside the panel that holds the scroll and open/close
                /// buttons. Draw moves it with the panel and does not move it back.
                /// </summary>
                Rectangle navigationRect;
                /// <summary>
                /// Scratch rectangle reused by Tap for each button hit test.
                /// </summary>
                Rectangle chevronRect;
                Color navigationColor;

                /// <summary>
                /// True from the first MovePiece with a selection until EndDrag, and while it is
                /// set Draw renders the dragged piece instead of its cell.
                /// </summary>
                bool dragInProgress;
                /// <summary>
                /// Last drag point in device pixels. EndDrag reads it to decide between dropping on
                /// the board and reordering inside the browser.
                /// </summary>
                Vector2 dragPosition;
                SpriteFont font;
                /// <summary>
                /// Position of the page label, relative to the panel viewport.
                /// </summary>
                Vector2 textPos;
                string pagesText;
                /// <summary>
                /// Last page numbers used to build pagesText, starting at -1 so the first Draw
                /// always builds the label.
                /// </summary>
                int currentPage;
                int totalPages;

                SoundEffect flickSound;
                SoundEffect errorSound;
                SoundEffect dropSound;
                SoundEffect rotateSound;
                SoundEffect selectSound;


                /// <summary>
                /// A selection exists whenever selectedItem is not -1, including one made on a
                /// panel that has since closed.
                /// </summary>
                public bool HasSelection { get { return selectedItem >= 0; } }

                /// <summary>
                /// Side length of one cell in pixels. Unlike Side, Orientation and Thickness,
                /// setting it does not call Resize, so the new value shows only after the next
                /// Resize.
                /// </summary>
                public int Size { get; set; }

                /// <summary>
                /// Assigning a side re-runs Resize, which moves the panel to that edge unless it is
                /// currently moving.
                /// </summary>
                public DrawSide Side
                {
                        get { return side; }
                        set
                        {
                                side = value;
                                Resize();
                        }
                }

                /// <summary>
                /// Switching orientation re-runs Resize, so the rectangles, projection and
                /// nbVisibleItems match the new direction at once.
                /// </summary>
                public DrawOrientation Orientation
                {
                        get { return orientation; }
                        set
                        {
                                orientation = value;
                                Resize();
                        }
                }

                public bool IsVertical { get { return orientation == DrawOrientation.Vertical; } }

                /// <summary>
                /// Re-runs Resize because the panel's thickness in pixels and nbVisibleItems both
                /// scale with this value. The closed openingAmount follows it only at the next
                /// Closing or ReadXml.
                /// </summary>
                public int Thickness
                {
                        get { return thickness; }
                        set
                        {
                                thickness = value;
                                Resize();
                        }
                }

                /// <summary>
                /// Gates hit tests of the navigation bar in Tap, Contains, LimitPosition and
                /// EndDrag.
                /// </summary>
                public bool NavigationBarVisible { get; set; }

                /// <summary>
                /// Narrow side of the navigation bar, Size / 2 as set by Resize. The button
                /// rectangles use it as the side of their squares.
                /// </summary>
                private int NavigationBarDimension
                {
                        get
                        {
                                if (Orientation == DrawOrientation.Vertical)
                                        return navigationRect.Width;
                                else return navigationRect.Height;
                        }
                }

                /// <summary>
                /// The state of the visibility of the piece browser: open, closing, etc.
                /// </summary>
                public VisibilityState Visibility { get { return visibility; } }


                /// <summary>
                /// Aggregates the pieces of a board to show them to the player.
                /// </summary>
                /// <param name="board">Board to aggregate the pieces of.</param>
                public PieceBrowser(Board board)
                {
                        // Only the reference is kept, so later changes to the board's pieces are
                        // seen through GetPiece.
                        this.board = board;
                        // Capacity for every piece of the board, which is the most the browser can
                        // ever hold.
                        items = new List<Pair<int, int>>(board.NbRows * board.NbColumns);
                        // Uses the device width even for a horizontal panel, so cells are square
                        // and sized by the screen width either way.
                        Size = (int)(pieceWidthPercentage * Renderer.Instance.DeviceWidth);
                        NavigationBarVisible = true;
                        // Starting at -1 makes the cached values differ from any computed page, so
                        // Draw builds pagesText on its first pass.
                        currentPage = totalPages = -1;
                }



                /// <summary>
                /// Loads the graphics necessary for drawing the browser.
                /// </summary>
                /// <param name="contentMgr"></param>
                public void LoadContent(ContentManager contentMgr)
                {
                        // Screens at most 600 pixels wide get the 10 point font and wider ones the
                        // 20 point font.
                        if (Renderer.Instance.DeviceWidth <= 600)
                                font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold10");
                        else font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
                        white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
                        checker = Renderer.Instance.LoadTexture(contentMgr, "textures/checker");
                        browserbkgd = Renderer.Instance.LoadTexture(contentMgr, "textures/browserbkgd", ".png");
                        emptySquare = Renderer.Instance.LoadTexture(contentMgr, "textures/emptysquare", ".png");
                        // The as cast gives null if the named effect is not a DualTextureEffect.
                        fx = Renderer.Instance.GetEffect("DualTextureNoLight") as DualTextureEffect;
                        spriteBatch = Renderer.Instance.CreateSpriteBatch();
                        browserRect = new Rectangle();
                        // Alpha 0.75 colors are meant for the NonPremultiplied blend state Draw
                        // uses, so the board shows through the panel.
                        browserColor = new Color(0.0f, 0.0f, 0.0f, 0.75f);
                        checkerColor = new Color(.05f, .05f, .05f, 0.75f);
                        selectionRect = new Rectangle();
                        navigationRect = new Rectangle();
                        chevronRect = new Rectangle();
                        navigationColor = new Color(0.125f, 0.06f, 0.0f, 0.75f);
                        flickSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/flick");
                        errorSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/error");
                        dropSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/drop");
                        rotateSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
                        selectSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/select");

                        // Computes the first layout for the current Size, Side, Orientation and
                        // Thickness. The constructor does not do this.
                        Resize();
                }



                /// <summary>
                /// Creates a list of all the pieces of the board without changing their position or rotation angle.
                /// </summary>
                public void SetAllPieces()
                {
                        // Rebuilds the list in row-major order. For example, a 2 by 3 board yields
                        // (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
                        items.Clear();
                        for (int i = 0; i < board.NbRows; i++)
                                for (int j = 0; j < board.NbColumns; j++)
                                        items.Add(new Pair<int, int>(i, j));
                        // Resets the counter to match the rebuilt list.
                        itemsInBrowser = board.NbRows * board.NbColumns;
                }

                /// <summary>
                /// Shuffles the browser by changing the rotation of all the pieces and shuffling the order in which they are presented.
                /// </summary>
                /// <param name="seed">Seed to use to generate pseudo-random numbers.</param>
                public void ShufflePieces(int seed)
                {
                        // A fixed seed reproduces the same rotations and the same order, so a
                        // saved game can replay its shuffle.
                        Random random = new Random(seed);
                        Piece piece;

                        foreach (Pair<int, int> pair in items)
                        {
                                piece = board.GetPiece(pair.First, pair.Second);
                                // Next(4) gives 0 to 3, and each piece gets its value before the
                                // list order is changed.
                                piece.Rotations = random.Next(4);
                                // Assigned right after Rotations so that CurrentRotationAngle
                                // takes the value RotationAngle has for the new rotation count.
                                piece.CurrentRotationAngle = piece.RotationAngle;
                        }

                        // Each position is swapped with a random position anywhere in the list,
                        // which may be itself. Rotations were already set, so the swap order does
                        // not affect them.
                        for (int i = 0; i < items.Count; i++)
                        {
                                int j = random.Next(items.Count);
                                Pair<int, int> pair = items[i];
                                items[i] = items[j];
                                items[j] = pair;
                        }
                }



                /// <summary>
                /// Opens or closes the piece browser depending on its current state.
                /// </summary>
                /// <returns>VisibilityState describes if the browser has closed or opened.</returns>
                public VisibilityState ToggleVisibility()
                {
                        // An animation in progress is reversed from its current openingAmount, so
                        // Opening becomes Closing without a jump. A moving panel switches its
                        // direction of travel.
                        switch (visibility)
                        {
                                case VisibilityState.Closed:
                                        visibility = VisibilityState.Opening;
                                        break;
                                case VisibilityState.Closing:
                                        visibility = VisibilityState.Opening;
                                        break;
                                case VisibilityState.Open:
                                        visibility = VisibilityState.Closing;
                                        break;
                                case VisibilityState.Opening:
                                        visibility = VisibilityState.Closing;
                                        break;
                                case VisibilityState.MovingLeft:
                                        visibility = VisibilityState.MovingRight;
                                        break;
                                case VisibilityState.MovingRight:
                                        visibility = VisibilityState.MovingLeft;
                                        break;
                        }
                        // The returned state is the new one, typically Opening or Closing, and not
                        // the state the animation will end in.
                        return visibility;
                }



                /// <summary>
                /// Scrolls one row up the pieces.
                /// </summary>
                /// <returns>True if scrolling was possible, false otherwise.</returns>
                public bool MoveUp()
                {
                        // Scrolling is refused during animations and while closed, as in every
                        // other scroll and selection method.
                        if (visibility != VisibilityState.Open)
                                return false;
                        if (firstVisibleItem > 0)
                        {
                                // Moves back one line and clamps at 0. For example, with Thickness
                                // 3 and firstVisibleItem 2 the result is -1, which becomes 0.
                                firstVisibleItem -= Thickness;
                                firstVisibleItem = Math.Max(0, firstVisibleItem);
                                return true;
                        }
                        return false;
                }

                /// <summary>
                /// Scroll one row down the pieces.
                /// </summary>
                /// <returns>True if scrolling was possible, false otherwise.</returns>
                public bool MoveDown()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        // Stops once the last item is already on screen. For example, 10 items
                        // with 6 visible and firstVisibleItem 4 cannot scroll further.
                        if (firstVisibleItem + nbVisibleItems >= items.Count)
                                return false;
                        firstVisibleItem += Thickness;
                        // Clamps to the last index so the first cell always refers to an existing
                        // item.
                        firstVisibleItem = Math.Min(items.Count - 1, firstVisibleItem);
                        return true;
                }

                /// <summary>
                /// Scrolls one page up the pieces.
                /// </summary>
                /// <returns>True if scrolling was possible, false otherwise.</returns>
                public bool MoveOnePageUp()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        if (firstVisibleItem > 0)
                        {
                                // Moves back a full page and clamps at 0. For example,
                                // firstVisibleItem 4 with 6 visible gives -2, which becomes 0.
                                firstVisibleItem -= nbVisibleItems;
                                firstVisibleItem = Math.Max(0, firstVisibleItem);
                                return true;
                        }
                        return false;
                }

                /// <summary>
                /// Scrolls one page down the pieces.
                /// </summary>
                /// <returns>True if scrolling was possible, false otherwise.</returns>
                public bool MoveOnePageDown()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        // Same end test as MoveDown, so a page is allowed whenever some items are
                        // still below the visible cells.
                        if (firstVisibleItem + nbVisibleItems >= items.Count)
                                return false;
                        // No clamp here, so the last page can be partly empty. For example, 10
                        // items with 6 visible go from 0 to 6, showing 4 items and 2 empty cells.
                        firstVisibleItem += nbVisibleItems;
                        return true;
                }

                /// <summary>
                /// Moves to the same slot on the previous line, only when that index is not
                /// negative.
                /// </summary>
                private bool MoveSelectionUpInternal()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        // For example, with Thickness 3, index 4 moves to 1, while index 2 stays
                        // put.
                        if (selectedItem - Thickness >= 0)
                        {
                                selectedItem -= Thickness;
                                return true;
                        }
                        return false;
                }

                /// <summary>
                /// Moves to the same slot on the next line, but only onto an existing item.
                /// </summary>
                private bool MoveSelectionDownInternal()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        if (selectedItem + Thickness < items.Count)
                        {
                                selectedItem += Thickness;
                                return true;
                        }
                        return false;
                }

                /// <summary>
                /// Moves within the current line. An index whose remainder by Thickness is 0 is
                /// already at the first slot and cannot move left.
                /// </summary>
                private bool MoveSelectionLeftInternal()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        // For example, with Thickness 3, index 4 has remainder 1 and moves to 3,
                        // while index 3 has remainder 0 and stays.
                        if (selectedItem % Thickness > 0)
                        {
                                selectedItem--;
                                return true;
                        }
                        return false;
                }

                private bool MoveSelectionRightInternal()
                {
                        if (visibility != VisibilityState.Open)
                                return false;
                        // The next index must exist before the line-boundary test is made.
                        if (selectedItem + 1 >= items.Count)
                                return false;
                        // (index + 1) % Thickness == 0 means the index is the last slot of its
                        // line. For example, with Thickness 3, index 2 stays and index 1 moves to
                        // 2.
                        if ((selectedItem + 1) % Thickness != 0)
                        {
                                selectedItem++;
                                return true;
                        }
                        return false;
                }

                /// <summary>
                /// Lines run across the screen in horizontal orientation, so a screen move to the
                /// left is a move to the previous line there.
                /// </summary>
                public bool MoveSelectionLeft()
                {
                        if (Orientation == DrawOrientation.Vertical)
                                return MoveSelectionLeftInternal();
                        else return MoveSelectionUpInternal();
                }

                /// <summary>
                /// In horizontal orientation, screen right means the next line, which the internal
                /// down-move handles.
                /// </summary>
                public bool MoveSelectionRight()
                {
                        if (Orientation == DrawOrientation.Vertical)
                                return MoveSelectionRightInternal();
                        else return MoveSelectionDownInternal();
                }

                /// <summary>
                /// In horizontal orientation, slots stack downward across the strip, so screen up
                /// selects the previous slot.
                /// </summary>
                public bool MoveSelectionUp()
                {
                        if (Orientation == DrawOrientation.Vertical)
                                return MoveSelectionUpInternal();
                        else return MoveSelectionLeftInternal();
                }

                /// <summary>
                /// In horizontal orientation, screen down selects the next slot within the line.
                /// </summary>
                public bool MoveSelectionDown()
                {
                        if (Orientation == DrawOrientation.Vertical)
                                return MoveSelectionDownInternal();
                        else return MoveSelectionRightInternal();
                }

                /// <summary>
                /// Scrolls one line at a time until selectedItem falls in the visible range. For
                /// example, with Thickness 2, 6 visible, firstVisibleItem 0 and selection 7, a
                /// single MoveDown gives the range 2 to 7.
                /// </summary>
                public void EnsureSelectionVisible()
                {
                        if (selectedItem < 0)
                                return;
                        while (selectedItem < firstVisibleItem)
                                MoveUp();
                        while (selectedItem >= firstVisibleItem + nbVisibleItems)
                                MoveDown();
                }



                /// <summary>
                /// Width of the selection relative to its container (see Size).
                /// </summary>
                private int SelectionWidth(float margin)
                {
                        // Cell size minus the margin on both sides. For example, Size 160 with
                        // margin 0.05 gives 144.
                        return (int)(Size * (1.0f - margin * 2.0f));
                }

                /// <summary>
                /// Height of the selection relative to its container (see Size).
                /// </summary>
                private int SelectionHeight(float margin)
                {
                        return (int)(Size * (1.0f - margin * 2.0f));
                }

                private Rectangle SelectionRect(int line, int sibling, float margin)
                {
                        Rectangle selectionRectangle = Rectangle.Empty;
                        if (IsVertical)
                        {
                                // In vertical orientation the slot runs along X and the line along
                                // Y. The horizontal branch below swaps them.
                                selectionRectangle.X = (int)(browserRect.X - browserPosition.X + Size * (sibling + margin));
                                selectionRectangle.Y = (int)(browserRect.Y - browserPosition.Y + Size * (line + margin));
                                selectionRectangle.Width = SelectionWidth(margin);
                                selectionRectangle.Height = SelectionHeight(margin);
                        }
                        else
                        {
                                selectionRectangle.X = (int)(browserRect.X - browserPosition.X + Size * (line + margin));
                                selectionRectangle.Y = (int)(browserRect.Y - browserPosition.Y + Size * (sibling + margin));
                                selectionRectangle.Width = SelectionWidth(margin);
                                selectionRectangle.Height = SelectionHeight(margin);
                        }
                        return selectionRectangle;
                }

                /// <summary>
                /// Turns a device point into an item index, or returns -1 when the panel is not
                /// fully open or the point is outside it. The result can be at or past items.Count
                /// for empty cells, so callers clamp or reject it.
                /// </summary>
                private int IndexFromPosition(Vector2 position)
                {
                        if (visibility != VisibilityState.Open)
                                return -1;

                        // The closed browser is not usable.
                        if (!browserRect.Contains((int)position.X, (int)position.Y))
                                return -1;

                        // Convert the position into indices.
                        int x = (int)((position.X - browserPosition.X) / SelectionWidth(0.0f));
                        int y = (int)((position.Y - browserPosition.Y) / SelectionHeight(0.0f));
                        // For example, a vertical panel at the origin with Thickness 2, Size 160
                        // and firstVisibleItem 4, touched at (200, 350), gives x 1 and y 2, so the
                        // index is 4 + 2 * 2 + 1 = 9.
                        if (IsVertical)
                                return firstVisibleItem + y * Thickness + x;
                        else return firstVisibleItem + x * Thickness + y;
                }



                /// <summary>
                /// Selects a piece in the panel if its position is within the displayed boundaries.
                /// </summary>
                /// <param name="position">Point where the touch was detected.</param>
                /// <returns>True if a piece was selected, false otherwise.</returns>
                public bool Select(Vector2 position)
                {
                        // The selection is replaced even when the result is -1, so a tap outside
                        // the open panel clears it.
                        selectedItem = IndexFromPosition(position);
                        if (selectedItem < 0)
                                return false;
                        // A tap on an empty cell past the end of the list clears the selection and
                        // reports failure.
                        if (selectedItem >= items.Count)
                        {
                                selectedItem = -1;
                                return false;
                        }
                        return true;
                }



                /// <summary>
                /// Figures out if the touch started where the browser was open.
                /// </summary>
                /// <param name="position"></param>
                /// <returns></returns>
                public bool TouchToFlick(Vector2 position)
                {
                        // Reset at every gesture start so a flag from an earlier gesture cannot
                        // carry over.
                        touchedToFlick = false;

                        if (visibility == VisibilityState.Open)
                                touchedToFlick = browserRect.Contains((int)position.X, (int)position.Y);
                        return touchedToFlick;
                }

                /// <summary>
                /// Figures out if the touch started where the browser was closed.
                /// </summary>
                /// <param name="position"></param>
                /// <returns></returns>
                public bool TouchToOpen(Vector2 position)
                {
                        // Reset first so that a touch while the panel is not closed leaves the
                        // flag false for Flick.
                        touchedToOpen = false;

                        if (visibility != VisibilityState.Closed)
                                return false;

                        // The hit zone is the sliver still on screen. For example, with width 160
                        // and openingAmount 0.25, a left panel accepts X below 40 and a right
                        // panel accepts X above DeviceWidth minus 40.
                        if (IsVertical)
                        {
                                if (Side == DrawSide.Right)
                                        touchedToOpen = position.X > Renderer.Instance.DeviceWidth - browserRect.Width * openingAmount;
                                else touchedToOpen = (position.X < browserRect.Width * openingAmount);
                        }
                        else
                        {
                                if (Side == DrawSide.Top)
                                        touchedToOpen = (position.Y < browserRect.Height * openingAmount);
                                else touchedToOpen = position.Y > Renderer.Instance.DeviceHeight - browserRect.Height * openingAmount;
                        }
                        return touchedToOpen;
                }



                /// <summary>
                /// Initiates the opening of the browser or scrolls if it is already opened.
                /// </summary>
                /// <param name="gestureDelta"></param>
                /// <returns>True if the requested flick operation was possible, false otherwise.</returns>
                public bool Flick(Vector2 gestureDelta)
                {
                        // A flick counts on an axis only when that component is more than twice
                        // the other, so at most one of the two flags is set. For example, (10, 30)
                        // is vertical, while (20, 30) is neither and changes nothing.
                        bool verticalFlick = Math.Abs(gestureDelta.Y) > 2.0f * Math.Abs(gestureDelta.X);
                        bool horizontalFlick = Math.Abs(gestureDelta.X) > 2.0f * Math.Abs(gestureDelta.Y);

                        if (visibility == VisibilityState.Open)
                        {
                                // A flick that began off the panel, as recorded by TouchToFlick,
                                // is ignored.
                                if (!touchedToFlick)
                                        return false;
                                if (Orientation == DrawOrientation.Vertical)
                                {
                                        // In a vertical panel, a flick along the panel pages
                                        // through the list, and a flick across it closes the panel
                                        // or sends it to the other edge.
                                        if (verticalFlick)
                                        {
                                                // Go down the list of pieces
                                                if (gestureDelta.Y > 0.0f)
                                                        FlickDown(); // reality
                                                else FlickUp(); // reality
                                        }
                                        // A flick toward the panel's own edge starts closing it,
                                        // and a flick toward the far edge starts the move across
                                        // the screen. For example, on the left side a leftward
                                        // flick closes and a rightward flick sets MovingRight.
                                        if (horizontalFlick)
                                        {
                                                if (gestureDelta.X < 0.0f)
                                                {
                                                        // close the browser (and maybe move)
                                                        if (Side == DrawSide.Left)
                                                                ToggleVisibility();
                                                        else visibility = VisibilityState.MovingLeft;
                                                }
                                                else
                                                {
                                                        if (Side == DrawSide.Left)
                                                                visibility = VisibilityState.MovingRight;
                                                        else ToggleVisibility();
                                                }
                                                // The flick sound plays for both closing and moving.
                                                flickSound.Play();
                                        }
                                }
                                else
                                {
                                        // In a horizontal panel the axes swap roles: horizontal
                                        // flicks page through the list and vertical flicks close
                                        // or move the panel.
                                        if (horizontalFlick)
                                        {
                                                // Go down the list of pieces
                                                if (gestureDelta.X > 0.0f)
                                                        FlickRight(); // reality
                                                else FlickLeft(); // reality
                                        }
                                        // Top equals Left, so an upward flick on a top panel
                                        // closes it and a downward flick sends it to the bottom.
                                        if (verticalFlick)
                                        {
                                                if (gestureDelta.Y < 0.0f)
                                                {
                                                        // close the browser (and maybe move)
                                                        if (side == DrawSide.Left)
                                                                ToggleVisibility();
                                                        else visibility = VisibilityState.MovingLeft;
                                                }
                                                else
                                                {
                                                        if (Side == DrawSide.Left)
                                                                visibility = VisibilityState.MovingRight;
                                                        else ToggleVisibility();
                                                }
                                                flickSound.Play();
                                        }
                                }
                                // The selection is cleared whenever a flick on the open panel
                                // passes the start check, even a diagonal one that changed nothing
                                // else.
                                selectedItem = -1;
                        }
                        else if (visibility == VisibilityState.Closed)
                        {
                                // A closed panel only opens when the flick began on its sliver and
                                // points away from its edge. For example, a left-side vertical
                                // panel opens on a rightward flick.
                                if (!touchedToOpen)
                                        return false;
                                if (Orientation == DrawOrientation.Vertical)
                                {
                                        if (horizontalFlick)
                                        {
                                                if (gestureDelta.X > 0.0f && Side == DrawSide.Left)
                                                {
                                                        ToggleVisibility();
                                                        flickSound.Play();
                                                }
                                                if (gestureDelta.X < 0.0f && Side == DrawSide.Right)
                                                {
                                                        ToggleVisibility();
                                                        flickSound.Play();
                                                }
                                        }
                                }
                                else
                                {
                                        if (verticalFlick)
                                        {
                                                if (gestureDelta.Y > 0.0f && Side == DrawSide.Left)
                                                {
                                                        ToggleVisibility();
                                                        flickSound.Play();
                                                }
                                                if (gestureDelta.Y < 0.0f && Side == DrawSide.Right)
                                                {
                                                        ToggleVisibility();
                                                        flickSound.Play();
                                                }
                                        }
                                }
                        }
                        // The result only tells whether the gesture was dominant on one axis, not
                        // whether any scroll or visibility change took place.
                        return verticalFlick || horizontalFlick;
                }

                /// <summary>
                /// Plays the error sound when the page move is refused, either at the start of the
                /// list or because the panel is not fully open.
                /// </summary>
                void FlickDown()
                {
                        if (MoveOnePageUp()) // reality: move towards the beginning of the list
                                flickSound.Play();
                        else errorSound.Play();
                }

                /// <summary>
                /// Plays the error sound at the end of the list or when the panel is not fully
                /// open.
                /// </summary>
                void FlickUp()
                {
                        if (MoveOnePageDown()) // reality: move towards the end of the list
                                flickSound.Play();
                        else errorSound.Play();
                }

                /// <summary>
                /// Horizontal counterpart of FlickUp: a leftward finger movement brings later items
                /// into view.
                /// </summary>
                void FlickLeft()
                {
                        if (MoveOnePageDown()) // reality: move towards the end of the list
                                flickSound.Play();
                        else errorSound.Play();
                }

                /// <summary>
                /// Horizontal counterpart of FlickDown: a rightward finger movement brings earlier
                /// items into view.
                /// </summary>
                void FlickRight()
                {
                        if (MoveOnePageUp()) // reality: move towards the beginning of the list
                                flickSound.Play();
                        else errorSound.Play();
                }



                /// <summary>
                /// Rotates the currently selected piece clock-wise (+1) or counter-clock-wise (-1).
                /// </summary>
                /// <returns>True if rotation was possible, false otherwise.</returns>
                public bool RotatePiece(int increments)
                {
                        // Rotation only applies to a selected item while the panel is fully open.
                        if (visibility != VisibilityState.Open)
                                return false;
                        if (selectedItem < 0)
                                return false;

                        Pair<int, int> pair = items[selectedItem];
                        Piece piece = board.GetPiece(pair.First, pair.Second);
                        // The increment is added as given, and no range check on the rotation
                        // count is done here.
                        piece.Rotations += increments;
                        rotateSound.Play();
                        return true;
                }



                /// <summary>
                /// Enable the drawing of a piece being dragged so it can be seen where it would fit.
                /// </summary>
                /// <param name="position"></param>
                public void MovePiece(Vector2 position)
                {
                        // Called repeatedly while dragging. Without a selection nothing is
                        // recorded, so Draw and EndDrag see no drag.
                        if (selectedItem < 0)
                                return;

                        dragInProgress = true;
                        dragPosition = position;
                }

                /// <summary>
                /// Removes an item while keeping later items in the same slot. Each item in that
                /// slot moves back one line, and the last visited index is removed. For example,
                /// with Thickness 2, removing index 1 from A B C D E F copies D to 1 and F to 3,
                /// then removes index 5, leaving A D C F E.
                /// </summary>
                private void RemovePiece(int index)
                {
                        // With one cell per line every item is in the same slot, so a plain
                        // RemoveAt gives the same result.
                        if (Thickness == 1)
                        {
                                items.RemoveAt(index);
                                return;
                        }
                        while (index + Thickness < items.Count)
                        {
                                items[index] = items[index + Thickness];
                                index += Thickness;
                        }
                        items.RemoveAt(index);
                }

                /// <summary>
                /// Inverse of RemovePiece: each item in the target slot is pushed one line on,
                /// carrying the displaced pair forward. For example, inserting B at 1 into A D C F
                /// E with Thickness 2 places B at 1 and D at 3, then appends F, giving A B C D E F.
                /// </summary>
                private void InsertPiece(int index, Pair<int, int> pieceIndices)
                {
                        if (Thickness == 1)
                        {
                                items.Insert(index, pieceIndices);
                                return;
                        }
                        Pair<int, int> pair;
                        while (index < items.Count)
                        {
                                pair = items[index];
                                items[index] = pieceIndices;
                                pieceIndices = pair;
                                index += Thickness;
                        }
                        // The last displaced pair is appended at the end of the list.
                        items.Insert(items.Count, pieceIndices);
                }

                public void EndDrag()
                {
                        // Cleared before any other check, so the dragged image stops being drawn
                        // even when there is no selection.
                        dragInProgress = false;

                        if (selectedItem < 0)
                                return;

                        // Put the piece back inside the popup or depopulate the browser and move the piece inside the closed board.
                        // Note: we use touch here because drag position is in terms of device coordinates, whereas the board is in terms of world coordinates.
                        // Cannot use TouchToOpen(position) because we don't need to check the state of the browser for this.
                        int x = (int)dragPosition.X;
                        int y = (int)dragPosition.Y;
                        // A release outside the panel and off the navigation bar is a drop onto
                        // the board. A release on the bar does nothing.
                        if (!browserRect.Contains(x, y))
                        {
                                if (!NavigationBarVisible || !navigationRect.Contains(x, y))
                                {
                                        Pair<int, int> pair = items[selectedItem];
                                        Piece piece = board.GetPiece(pair.First, pair.Second);
                                        // The board decides whether the piece fits, using the
                                        // position DrawMovingPiece gave it during the drag. On
                                        // failure the piece stays in the list and the error sound
                                        // plays.
                                        if (board.Drop(piece))
                                        {
                                                RemovePiece(selectedItem);
                                                itemsInBrowser--;
                                                // Removing the last item leaves the selection on the
                                                // new last one.
                                                if (selectedItem >= items.Count)
                                                        selectedItem--;
                                                // If we are at the last page, move one page back.
                                                if (firstVisibleItem >= items.Count)
                                                {
                                                        // For example, if 7 items with 6 visible showed only
                                                        // item 6 and it was dropped, firstVisibleItem goes
                                                        // from 6 to 0.
                                                        firstVisibleItem -= nbVisibleItems;
                                                        if (firstVisibleItem < 0)
                                                                firstVisibleItem = 0;
                                                }
                                                dropSound.Play();
                                        }
                                        else errorSound.Play();
                                }
                        }
                        else // move the already selected item where we would drop it, if the new spot is empty (not previous neighbor)
                        {
                                // A release inside the panel moves the dragged item to the cell
                                // under the finger.
                                int otherSelected = IndexFromPosition(dragPosition);
                                // dragging over the selected spot, nothing changes
                                if (otherSelected >= 0 && otherSelected != selectedItem)
                                {
                                        Pair<int, int> pair = items[selectedItem];
                                        RemovePiece(selectedItem);
                                        // The target may be an empty cell past the end, and the
                                        // list is already one shorter after the removal, so the
                                        // index is clamped to append instead.
                                        if (otherSelected > items.Count)
                                                otherSelected = items.Count;
                                        InsertPiece(otherSelected, pair);
                                        selectedItem = otherSelected;
                                        dropSound.Play();
                                }
                        }
                }

                /// <summary>
                /// Takes a group of pieces back from the board at the cell under position. An empty
                /// group or a point outside the fully open panel is ignored.
                /// </summary>
                public void Drop(Vector2 position, List<Piece> group)
                {
                        if (group.Count < 1)
                                return;
                        selectedItem = IndexFromPosition(position);
                        if (selectedItem >= 0)
                        {
                                // Clamped like the reorder in EndDrag, so a drop on an empty cell
                                // appends.
                                if (selectedItem > items.Count)
                                        selectedItem = items.Count;
                                foreach (Piece piece in group)
                                {
                                        // Every piece is inserted at the same index and pushes the
                                        // one before it along the slot, so the group ends up in
                                        // reverse order there. For example, with Thickness 1,
                                        // pieces P then Q dropped at index 2 end as Q at 2 and P
                                        // at 3.
                                        InsertPiece(selectedItem, new Pair<int, int>(piece.Row, piece.Column));
                                        // Row and Column are read before the piece is removed from
                                        // the board.
                                        board.Remove(piece);
                                        itemsInBrowser++;
                                }
                                dropSound.Play();
                        }
                }



                /// <summary>
                /// Selects an action to perform on the basis of a simple tap on the screen.
                /// </summary>
                /// <param name="position"></param>
                public void Tap(Vector2 position)
                {
                        // Taps during opening, closing or moving animations are ignored.
                        int x = (int)position.X;
                        int y = (int)position.Y;
                     
                        // While closed, the scroll buttons only play the error sound, because the
                        // paging methods require Open. The open/close strip still works.
                        if (visibility == VisibilityState.Open || visibility == VisibilityState.Closed)
                        {
                                if (NavigationBarVisible && navigationRect.Contains(x, y))
                                {
                                        bool isVertical = this.IsVertical;
                                        // The scroll-up square sits at the start of the bar, at
                                        // its top when vertical and at its left when horizontal.
                                        chevronRect = ScrollUpRect();
                                        if (chevronRect.Contains(x, y))
                                        {
                                                if (isVertical)
                                                        FlickDown();
                                                else FlickRight();
                                        }

                                        // The scroll-down square sits at the far end of the bar.
                                        chevronRect = ScrollDownRect();
                                        if (chevronRect.Contains(x, y))
                                        {
                                                if (isVertical)
                                                        FlickUp();
                                                else FlickLeft();
                                        }

                                        // The open/close strip is everything between the two
                                        // squares, so only one of the three tests can match a
                                        // given point.
                                        chevronRect = OpenCloseRect();
                                        if (chevronRect.Contains(x, y))
                                                ToggleVisibility();
                                }
                        }
                }



                /// <summary>
                /// Tells is the position is within the posibly visible panel.
                /// </summary>
                /// <param name="position"></param>
                /// <returns>True if position is inside the panel.</returns>
                public bool Contains(Vector2 position)
                {
                        // The navigation bar counts as inside even when the panel is closed, so a
                        // drag held over the bar is drawn as hovering over the browser.
                        int x = (int)position.X, y = (int)position.Y;
                        return (visibility == VisibilityState.Open && browserRect.Contains(x, y)) ||
                               (NavigationBarVisible && navigationRect.Contains(x, y));
                }



                /// <summary>
                /// Offsets the current mouse position to a location outside the navigation area.
                /// Useful for allowing dragging and dropping to both the browser and the main board.
                /// </summary>
                /// <param name="position">The position to limit.</param>
                /// <returns></returns>
                public Vector2 LimitPosition(Vector2 position)
                {
                        // Keeps drag positions off the bar while the panel is not open, by
                        // clamping against the bar's thickness measured from the screen's left or
                        // top edge. For example, with a vertical bar 80 wide, X 30 becomes 80.
                        Vector2 newPosition = position;
                        if (visibility != VisibilityState.Open && NavigationBarVisible)
                        {
                                if (IsVertical)
                                {
                                        if (newPosition.X < navigationRect.Width)
                                                newPosition.X = navigationRect.Width;
                                }
                                else if (newPosition.Y < navigationRect.Height)
                                        newPosition.Y = navigationRect.Height;
                        }
                        return newPosition;
                }


                /// <summary>
                /// Advances whichever animation the visibility state names. For example, Opening
                /// with deltaTime 0.05 raises openingAmount by 0.2.
                /// </summary>
                public void Update(float deltaTime)
                {
                        if (visibility == VisibilityState.Opening)
                        {
                                openingAmount += openingSpeed * deltaTime;
                                // Reaching 1 ends the animation at exactly fully open.
                                if (openingAmount >= 1.0f)
                                {
                                        visibility = VisibilityState.Open;
                                        openingAmount = 1.0f;
                                }
                        }
                        // These are separate ifs rather than else-ifs, but each state changes only
                        // to Open or Closed, so no second animation step runs in the same frame.
                        if (visibility == VisibilityState.Closing)
                        {
                                openingAmount -= openingSpeed * deltaTime;
                                // The floor depends on Thickness, so one quarter of a cell stays
                                // visible.
                                if (openingAmount <= piecePercentageVisibleWhenClosed / Thickness)
                                {
                                        visibility = VisibilityState.Closed;
                                        openingAmount = piecePercentageVisibleWhenClosed / Thickness;
                                }
                        }
                        // For example, on an 800 pixel wide device with deltaTime 0.05, the panel
                        // moves 160 pixels per frame until its right edge meets the screen edge.
                        // At that point Side becomes Right and the panel is open.
                        if (visibility == VisibilityState.MovingRight)
                        {
                                if (IsVertical)
                                {
                                        browserPosition.X += movingSpeed * deltaTime * Renderer.Instance.DeviceWidth;
                                        if (browserPosition.X >= Renderer.Instance.DeviceWidth - Size * Thickness)
                                        {
                                                visibility = VisibilityState.Open;
                                                browserPosition.X = Renderer.Instance.DeviceWidth - Size * Thickness;
                                                side = DrawSide.Right;
                                        }
                                }
                                else
                                {
                                        browserPosition.Y += movingSpeed * deltaTime * Renderer.Instance.DeviceHeight;
                                        if (browserPosition.Y >= Renderer.Instance.DeviceHeight - Size * Thickness)
                                        {
                                                visibility = VisibilityState.Open;
                                                browserPosition.Y = Renderer.Instance.DeviceHeight - Size * Thickness;
                                                side = DrawSide.Right;
                                        }
                                }
                                // Resize keeps browserPosition while moving, so this call only
                                // moves browserRect and the navigation bar to follow it.
                                Resize();
                        }
                        if (visibility == VisibilityState.MovingLeft)
                        {
                                if (IsVertical)
                                {
                                        browserPosition.X -= movingSpeed * deltaTime * Renderer.Instance.DeviceWidth;
                                        // Overshooting past 0 snaps the panel to the left or top
                                        // edge, and Side becomes Left.
                                        if (browserPosition.X < 0)
                                        {
                                                visibility = VisibilityState.Open;
                                                browserPosition.X = 0;
                                                side = DrawSide.Left;
                                        }
                                }
                                else
                                {
                                        browserPosition.Y -= movingSpeed * deltaTime * Renderer.Instance.DeviceHeight;
                                        if (browserPosition.Y < 0)
                                        {
                                                visibility = VisibilityState.Open;
                                                browserPosition.Y = 0;
                                                side = DrawSide.Left;
                                        }
                                }
                                Resize();
                        }
                }

                /// <summary>
                /// Recomputes the layout from Size, Side, Orientation and Thickness. The panel's
                /// position is reset to its side's edge unless a move animation owns
                /// browserPosition. For example, a vertical right panel on an 800 pixel device with
                /// Size 160 and Thickness 2 starts at X 480.
                /// </summary>
                private void Resize()
                {
                        if (visibility != VisibilityState.MovingLeft && visibility != VisibilityState.MovingRight)
                        {
                                browserPosition = Vector2.Zero;
                                if (Side == DrawSide.Right)
                                {
                                        browserPosition.X = IsVertical ? Renderer.Instance.DeviceWidth - Size * Thickness : 0;
                                        browserPosition.Y = IsVertical ? 0 : Renderer.Instance.DeviceHeight - Size * Thickness;
                                }
                        }
                        browserRect.X = (int)browserPosition.X;
                        browserRect.Y = (int)browserPosition.Y;
                        // The projection and the piece translations in Draw both use this 0.9
                        // factor.
                        scalePiece = 0.9f;
                        if (IsVertical)
                        {
                                // A vertical panel is Size * Thickness wide and runs from its top
                                // to the bottom of the screen.
                                browserRect.Width = Size * Thickness;
                                browserRect.Height = Renderer.Instance.DeviceHeight - browserRect.Y;
                                browserRatio = (float)browserRect.Height / Size;
                                // X spans one cell per slot. Y runs from 0.9 at the top down by
                                // 1.8 units per cell, so a ratio of 3 gives a bottom of (1 - 6) *
                                // 0.9 = -4.5.
                                projection = Matrix.CreateOrthographicOffCenter(-1.0f * scalePiece, (2 * Thickness - 1) * scalePiece, (1.0f - 1.0f * browserRatio * 2.0f) * scalePiece, 1.0f * scalePiece, 0, 1);
                        }
                        else
                        {
                                // A horizontal panel runs from its left edge to the right of the
                                // screen and is Size * Thickness tall.
                                browserRect.Width = Renderer.Instance.DeviceWidth - browserRect.X;
                                browserRect.Height = Size * Thickness;
                                browserRatio = (float)browserRect.Width / Size;
                                projection = Matrix.CreateOrthographicOffCenter(-1.0f * scalePiece, (-1.0f + 1.0f * browserRatio * 2.0f) * scalePiece, (-2 * Thickness + 1) * scalePiece, 1.0f * scalePiece, 0, 1);
                        }
                        // The cast binds before the multiplication, so partial lines are dropped
                        // first. For example, a height of 500 with Size 160 gives 3.125, so 3
                        // lines, and 6 cells with Thickness 2.
                        nbVisibleItems = (int)browserRatio * Thickness;

                        // Navigation bar is located on the outside of the browser rectangle: on
                        // its screen-facing side, which is the left or top one on the far side.
                        if (IsVertical)
                        {
                                // A right panel gets its bar on its left side and a left panel on
                                // its right side, half a cell thick. For example, a panel at X 480
                                // with Size 160 gets a bar from X 400, 80 wide.
                                navigationRect.X = Side == DrawSide.Right ? browserRect.X - Size / 2 : browserRect.X + browserRect.Width;
                                navigationRect.Y = browserRect.Y;
                                navigationRect.Width = Size / 2;
                                navigationRect.Height = browserRect.Height;
                        }
                        else
                        {
                                navigationRect.X = browserRect.X;
                                navigationRect.Y = Side == DrawSide.Right ? browserRect.Y - Size / 2 : browserRect.Y + browserRect.Height;
                                navigationRect.Width = browserRect.Width;
                                navigationRect.Height = Size / 2;
                        }
                }

                /// <summary>
                /// Insets a rectangle by 10 percent of the bar thickness on each side. For example,
                /// with a thickness of 80, each edge moves in by 8 and the width shrinks by 16.
                /// </summary>
                private Rectangle RemoveNavigationBorders(Rectangle input)
                {
                        Rectangle output = Rectangle.Empty;
                        int dimension = NavigationBarDimension;
                        output.X = (int)(input.X + dimension * navButtonBorder);
                        output.Y = (int)(input.Y + dimension * navButtonBorder);
                        output.Width = (int)(input.Width - 2.0f * dimension * navButtonBorder);
                        output.Height = (int)(input.Height - 2.0f * dimension * navButtonBorder);
                        return output;
                }

                /// <summary>
                /// A square with the bar's thickness as its side, placed at the bar's start corner.
                /// </summary>
                private Rectangle ScrollUpRect()
                {
                        Rectangle output = Rectangle.Empty;
                        int dimension = NavigationBarDimension;
                        output.X = navigationRect.X;
                        output.Y = navigationRect.Y;
                        output.Width = dimension;
                        output.Height = output.Width;
                        return output;
                }

                /// <summary>
                /// The same square placed at the bar's far end, which is the bottom when vertical
                /// and the right when horizontal.
                /// </summary>
                private Rectangle ScrollDownRect()
                {
                        Rectangle output = Rectangle.Empty;
                        int dimension = NavigationBarDimension;
                        output.X = navigationRect.X + navigationRect.Width - dimension;
                        output.Y = navigationRect.Y + navigationRect.Height - dimension;
                        output.Width = dimension;
                        output.Height = output.Width;
                        return output;
                }

                /// <summary>
                /// Covers the first half of the bar, minus the scroll-up square.
                /// </summary>
                private Rectangle OpenBackgroundRect()
                {
                        Rectangle output = Rectangle.Empty;
                        int dimension = NavigationBarDimension;
                        if (IsVertical)
                        {
                                output.X = navigationRect.X;
                                output.Y = navigationRect.Y + dimension;
                                output.Width = dimension;
                                output.Height = navigationRect.Height / 2 - dimension;
                        }
                        else
                        {
                                output.X = navigationRect.X + dimension;
                                output.Y = navigationRect.Y;
                                output.Width = navigationRect.Width / 2 - dimension;
                                output.Height = dimension;
                        }
                        return output;
                }

                /// <summary>
                /// Covers the second half of the bar, minus the scroll-down square.
                /// </summary>
                private Rectangle CloseBackgroundRect()
                {
                        Rectangle output = Rectangle.Empty;
                        int dimension = NavigationBarDimension;
                        if (IsVertical)
                        {
                                output.X = navigationRect.X;
                                output.Y = navigationRect.Y + navigationRect.Height / 2;
                                output.Width = dimension;
                                output.Height = navigationRect.Height / 2 - dimension;
                        }
                        else
                        {
                                output.X = navigationRect.X + navigationRect.Width / 2;
                                output.Y = navigationRect.Y;
                                output.Width = navigationRect.Width / 2 - dimension;
                                output.Height = dimension;
                        }
                        return output;
                }

                /// <summary>
                /// The whole bar between the two scroll squares. Tap uses it as the open/close
                /// button.
                /// </summary>
                private Rectangle OpenCloseRect()
                {
                        Rectangle output = Rectangle.Empty;
                        int dimension = NavigationBarDimension;
                        if (IsVertical)
                        {
                                output.X = navigationRect.X;
                                output.Y = navigationRect.Y + dimension;
                                output.Width = dimension;
                                output.Height = navigationRect.Height - 2 * dimension;
                        }
                        else
                        {
                                output.X = navigationRect.X + dimension;
                                output.Y = navigationRect.Y;
                                output.Width = navigationRect.Width - 2 * dimension;
                                output.Height = dimension;
                        }
                        return output;
                }



                /// <summary>
                /// Draws the piece browser.
                /// </summary>
                public void Draw(Matrix camProjection, Vector3 cameraPosition, double timeSinceLastTouch, Effect linesFx, Vector3 outlineColor, Vector3 selColor)
                {
                        // Shifts the panel by the hidden fraction, draws it, then restores
                        // browserRect. For example, a 160 wide left panel with openingAmount 0.25
                        // moves to X -120 and shows 40 pixels, and its bar follows to X 40.
                        Rectangle cachedBrowserRect = browserRect;
                        bool vert = IsVertical;
                        if (vert)
                        {
                                if (Side == DrawSide.Left)
                                {
                                        browserRect.X -= (int)(browserRect.Width * (1.0f - openingAmount));
                                        // navigationRect is not restored at the end, so Tap and
                                        // Contains test the bar where it was last drawn.
                                        navigationRect.X = browserRect.X + browserRect.Width;
                                }
                                else
                                {
                                        browserRect.X += (int)(browserRect.Width * (1.0f - openingAmount));
                                        navigationRect.X = browserRect.X - navigationRect.Width;
                                }
                        }
                        else
                        {
                                if (Side == DrawSide.Top)
                                {
                                        browserRect.Y -= (int)(browserRect.Height * (1.0f - openingAmount));
                                        navigationRect.Y = browserRect.Y + browserRect.Height;
                                }
                                else
                                {
                                        browserRect.Y += (int)(browserRect.Height * (1.0f - openingAmount));
                                        navigationRect.Y = browserRect.Y - navigationRect.Height;
                                }
                        }

                        // A dragged piece outside the browser is drawn before the panel, and one
                        // over the panel is drawn after it, so the panel and the piece each appear
                        // on top where expected.
                        bool hovering = Contains(dragPosition);
                        if (!hovering)
                                DrawMovingPiece(camProjection, cameraPosition, linesFx, outlineColor, selColor);

                        // Background texture + semi-transparent black color.
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
                        Rectangle emptyPortion = browserRect;
                        emptyPortion.X = emptyPortion.Y = 0;
                        emptyPortion.Width = emptyPortion.Width / 2;
                        emptyPortion.Height = emptyPortion.Height / 2;
                        spriteBatch.Draw(white, browserRect, emptyPortion, checkerColor);
                        spriteBatch.End();

                        // Save previous states to restore them after drawing the pieces.
                        Renderer.Instance.Wrap(false);
                        // Saved so that every sprite batch pass below can put the 3D wireframe
                        // setting back before the next piece is drawn.
                        bool isWireframe = Renderer.Instance.Wireframe;

                        // Only draw pieces if the viewport is not empty.
                        if (browserRect.Width > 0 && browserRect.Height > 0)
                        {
                                Renderer.Instance.Wireframe = isWireframe;
                                // The viewport is the unshifted panel, so sprite positions are
                                // relative to the fully open panel. SelectionRect and closeZone
                                // add the slide offset.
                                Renderer.Instance.SetViewport(cachedBrowserRect);
                                Matrix position = Matrix.Identity;

                                // Offset of the pieces while the browser is partially closed.
                                Vector3 closeZone = vert ? Vector3.UnitX * -2.0f * scalePiece : Vector3.UnitY * 2.0f * scalePiece;
                                closeZone *= (1.0f - openingAmount) * Thickness;
                                if (Side == DrawSide.Right)
                                        closeZone *= -1.0f;

                                position.Translation = closeZone;
                                int index = firstVisibleItem;
                                int line = 0;
                                // i counts visited cells, up to nbVisibleItems. index only
                                // advances on real items, and cells past the end get the empty
                                // background.
                                for (int i = 0; i < nbVisibleItems; )
                                {
                                        for (int j = 0; j < Thickness; j++)
                                        {
                                                if (index >= 0 && index < items.Count)
                                                {
                                                        Pair<int, int> pair = items[index];
                                                        // Draw the white square around the selected item.
                                                        // We want the focus on the center piece so we wait until the last touch happened more than 0.25 seconds.
                                                        // No box around the dragged item.
                                                        if (visibility != VisibilityState.Closed && selectedItem == index && timeSinceLastTouch > 0.25)
                                                        {
                                                                selectionRect = SelectionRect(line, j, 0.05f);
                                                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                                                                // During a drag the selected cell is filled solid,
                                                                // and otherwise it gets the outline texture.
                                                                spriteBatch.Draw(dragInProgress ? white : emptySquare, selectionRect, Color.Red);
                                                                spriteBatch.End();

                                                                // Restore states for 3D.
                                                                Renderer.Instance.Wireframe = isWireframe;
                                                        }
                                                        // No piece under the dragged item.
                                                        if (dragInProgress && selectedItem == index)
                                                        {
                                                                selectionRect = SelectionRect(line, j, 0.0f);
                                                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                                                                spriteBatch.Draw(browserbkgd, selectionRect, Color.White);
                                                                spriteBatch.End();

                                                                // Restore states for 3D.
                                                                Renderer.Instance.Wireframe = isWireframe;
                                                        }
                                                        else if (selectedItem == index)
                                                        {
                                                                // The selected piece is outlined in selColor, and
                                                                // the outline color is reset so the remaining pieces
                                                                // use outlineColor.
                                                                SetLinesColor(linesFx, selColor);
                                                                board.DrawPiece2D(fx, position * projection, pair.First, pair.Second, linesFx);
                                                                SetLinesColor(linesFx, outlineColor);
                                                        }
                                                        else board.DrawPiece2D(fx, position * projection, pair.First, pair.Second, linesFx);

                                                        index++;
                                                }
                                                else
                                                {
                                                        // Background for empty pieces.
                                                        selectionRect = SelectionRect(line, j, 0.0f);
                                                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                                                        spriteBatch.Draw(browserbkgd, selectionRect, Color.White);
                                                        spriteBatch.End();
                                                }

                                                i++;
                                                // Steps to the next slot across the line: right in a
                                                // vertical panel, down in a horizontal one.
                                                position.Translation += vert ? Vector3.UnitX * 2.0f * scalePiece : Vector3.UnitY * -2.0f * scalePiece;
                                        }
                                        if (vert)
                                        {
                                                // Clears the across-line offset back to closeZone
                                                // and advances one line: down in a vertical panel,
                                                // right in a horizontal one.
                                                position.Translation -= position.Translation.X * Vector3.UnitX;
                                                position.Translation += closeZone;
                                                position.Translation += Vector3.UnitY * -2.0f * scalePiece;
                                        }
                                        else
                                        {
                                                position.Translation -= position.Translation.Y * Vector3.UnitY;
                                                position.Translation += closeZone;
                                                position.Translation += Vector3.UnitX * 2.0f * scalePiece;
                                        }
                                        line++;
                                }   

                                // Calculate and draw the text "page x of y".
                                int currentPage = (firstVisibleItem - 1 + nbVisibleItems - 1) / nbVisibleItems + 1;
                                // Rounds up. For example, 13 items with 6 per page gives 18 / 6 =
                                // 3 pages.
                                int totalPages = (itemsInBrowser + nbVisibleItems - 1) / nbVisibleItems;
                                // The label string is only rebuilt when either number changes, not
                                // every frame.
                                if (currentPage != this.currentPage || totalPages != this.totalPages)
                                {
                                        this.currentPage = currentPage;
                                        this.totalPages = totalPages;
                                        pagesText = string.Format("{0}/{1}", this.currentPage, this.totalPages);
                                }
                                Vector2 textSize = font.MeasureString(pagesText);
                                // Centers the label horizontally at the bottom of the panel, in
                                // viewport coordinates that include the slide offset.
                                textPos.X = browserRect.X - browserPosition.X + browserRect.Width * 0.5f - textSize.X * 0.5f;
                                textPos.Y = browserRect.Y - browserPosition.Y + browserRect.Height - textSize.Y;
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                                spriteBatch.DrawString(font, pagesText, textPos, Color.White);
                                spriteBatch.End();
                        }

                        // Restore values to what they were before.
                        Renderer.Instance.SetViewport(Renderer.Instance.DeviceWidth, Renderer.Instance.DeviceHeight);
                        browserRect = cachedBrowserRect;
                        Renderer.Instance.Wireframe = isWireframe;
                        if (hovering)
                                DrawMovingPiece(camProjection, cameraPosition, linesFx, outlineColor, selColor);
                }

                /// <summary>
                /// Places the selected piece under the drag point, converted to 3D by the board,
                /// and draws it.
                /// </summary>
                private void DrawMovingPiece(Matrix camProjection, Vector3 cameraPosition, Effect linesFx, Vector3 outlineColor, Vector3 selColor)
                {
                        // If a drag is in progress with a selected item (which always happens)
                        if (dragInProgress && selectedItem > -1)
                        {
                                // where is the mouse?
                                Vector3 pos = board.Convert2dTo3d(dragPosition, cameraPosition);
                                Pair<int, int> pair = items[selectedItem];
                                Piece piece = board.GetPiece(pair.First, pair.Second);
                                piece.Position = pos;

                                // Snap to the board position when the piece is outside the browser and could be dropped there.
                                if (!Contains(dragPosition) && board.DropIsPossible(piece))
                                        board.SnapPosition(piece);
                                                
                                // Draw the dragged piece outlined with the selection color.
                                SetLinesColor(linesFx, selColor);
                                // The last flag tells the board whether the piece is outside the
                                // browser.
                                board.DrawMovingPiece(fx, camProjection, null, piece, !Contains(dragPosition), linesFx);
                                SetLinesColor(linesFx, outlineColor);
                        }
                }

                /// <summary>
                /// A BasicEffect takes the color as its diffuse color. Any other effect must expose
                /// a FixedColor parameter, which gets the color with alpha 1.
                /// </summary>
                private void SetLinesColor(Effect linesEffect, Vector3 color)
                {
                        if (linesEffect is BasicEffect)
                                (linesEffect as BasicEffect).DiffuseColor = color;
                        else linesEffect.Parameters["FixedColor"].SetValue(color.X * Vector4.UnitX + color.Y * Vector4.UnitY + color.Z * Vector4.UnitZ + Vector4.UnitW);
                }


                
                /// <summary>
                /// Saves the state of the browser.
                /// </summary>
                /// <param name="writer"></param>
                public void WriteXml(XmlWriter writer)
                {
                        // Writes the layout attributes and then one piece element per item in list
                        // order, so ReadXml restores the same display order.
                        writer.WriteStartElement("browser");

                        writer.WriteAttributeString("orientation", orientation.ToString());
                        writer.WriteAttributeString("side", side.ToString());
                        writer.WriteAttributeString("thickness", thickness.ToString());
                        // A transition state may be written here. ReadVisibility turns it into
                        // Open or Closed.
                        writer.WriteAttributeString("visibility", visibility.ToString());
                        writer.WriteAttributeString("pieces", items.Count.ToString());
                        writer.WriteAttributeString("firstvisible", firstVisibleItem.ToString());

                        foreach (Pair<int, int> pair in items)
                        {
                                writer.WriteStartElement("piece");
                                writer.WriteAttributeString("row", pair.First.ToString());
                                writer.WriteAttributeString("col", pair.Second.ToString());
                                writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                }



                /// <summary>
                /// Loads a pieces browser state.
                /// </summary>
                /// <param name="xmlNode"></param>
                public void ReadXml(XElement xmlNode)
                {
                        // Fields are assigned directly instead of through the properties, so
                        // Resize runs once at the end instead of after each attribute. A missing
                        // attribute gets the default shown, and a malformed number makes int.Parse
                        // throw.
                        XAttribute attr = xmlNode.Attribute("orientation");
                        orientation = attr != null ? ReadOrientation(attr.Value) : DrawOrientation.Vertical;
                        attr = xmlNode.Attribute("side");
                        side = attr != null ? ReadSide(attr.Value) : DrawSide.Left;
                        // Thickness must be read before visibility, because ReadVisibility
                        // computes the closed openingAmount from it.
                        attr = xmlNode.Attribute("thickness");
                        thickness = attr != null ? int.Parse(attr.Value) : 1;
                        attr = xmlNode.Attribute("visibility");
                        visibility = attr != null ? ReadVisibility(attr.Value) : VisibilityState.Open;
                        attr = xmlNode.Attribute("pieces");
                        if (attr != null)
                                int.Parse(attr.Value);
                        attr = xmlNode.Attribute("firstvisible");
                        // firstVisibleItem is taken as stored and is not checked against the
                        // number of pieces read.
                        firstVisibleItem = attr != null ? int.Parse(attr.Value) : 0;
                        if (xmlNode.HasElements)
                        {
                                // Only piece children are read, and each is appended to whatever
                                // items already holds. Other elements are ignored.
                                foreach (XElement node in xmlNode.Elements())
                                {
                                        switch (node.Name.ToString())
                                        {
                                                case "piece": ReadPiece(node); break;
                                        }
                                }
                        }
                        // After ReadVisibility the state is only Open or Closed, so one of these
                        // two amounts always applies.
                        openingAmount = visibility == VisibilityState.Open ? 1.0f : piecePercentageVisibleWhenClosed / Thickness;
                        // The state is not a moving one, so Resize puts browserPosition back at
                        // the saved side's edge.
                        Resize();
                }

                /// <summary>
                /// Unknown text falls through to Vertical through the default label.
                /// </summary>
                DrawOrientation ReadOrientation(string value)
                {
                        switch (value)
                        {
                                default:
                                case "Vertical": return DrawOrientation.Vertical;
                                case "Horizontal": return DrawOrientation.Horizontal;
                        }
                }

                /// <summary>
                /// Top and Bottom map to the same values as Left and Right, and unknown text gives
                /// Left.
                /// </summary>
                DrawSide ReadSide(string value)
                {
                        switch (value)
                        {
                                default:
                                case "Left":
                                case "Top": return DrawSide.Left;
                                case "Right":
                                case "Bottom": return DrawSide.Right;
                        }
                }

                /// <summary>
                /// Determines the opened or closed state while reading
                /// </summary>
                /// <param name="value">either Open or Closed</param>
                /// <remarks>
                /// Should never be opening or closing since those are transition states.
                /// </remarks>
                VisibilityState ReadVisibility(string value)
                {
                        // MovingLeft, MovingRight and any unknown text reach the default label and
                        // load as Open.
                        switch (value)
                        {
                                default:
                                case "Open":
                                case "Opening": openingAmount = 1.0f; return VisibilityState.Open;
                                case "Closed":
                                case "Closing": openingAmount = piecePercentageVisibleWhenClosed / Thickness; return VisibilityState.Closed;
                        }
                }

                /// <summary>
                /// Adds one saved coordinate pair. A missing or negative row or column gets -1 and
                /// the element is skipped without changing the counter.
                /// </summary>
                void ReadPiece(XElement xmlNode)
                {
                        XAttribute attr = xmlNode.Attribute("row");
                        int row = attr != null ? int.Parse(attr.Value) : -1;
                        attr = xmlNode.Attribute("col");
                        int col = attr != null ? int.Parse(attr.Value) : -1;
                        if (row >= 0 && col >= 0)
                        {
                                items.Add(new Pair<int, int>(row, col));
                                itemsInBrowser++;
                        }
                }



                /// <summary>
                /// Sorts the browser so that border and corner pieces are at the beginning of the list.
                /// </summary>
                public void SortBorders()
                {
                        int currentLocation = 0;

                        for (int i = 0; i < items.Count; )
                        {
                                Pair<int, int> pair = items[i];
                                Piece piece = board.GetPiece(pair.First, pair.Second);
                                if (piece.IsCorner)
                                {
                                        // After a move, i is not incremented, because the item now
                                        // at i is a different one shifted in by the move, and it
                                        // still has to be checked.
                                        if (i != currentLocation)
                                        {
                                                RemovePiece(i);
                                                InsertPiece(currentLocation++, pair);
                                        }
                                        else
                                        {
                                                // A corner already at the next front position just
                                                // extends the front block.
                                                i++;
                                                currentLocation++;
                                        }
                                }
                                else i++;
                        }

                        for (int i = currentLocation; i < items.Count; )
                        {
                                Pair<int, int> pair = items[i];
                                Piece piece = board.GetPiece(pair.First, pair.Second);
                                if (piece.IsBorder)
                                {
                                        if (i != currentLocation)
                                        {
                                                RemovePiece(i);
                                                InsertPiece(currentLocation++, pair);
                                        }
                                        else
                                        {
                                                i++;
                                                currentLocation++;
                                        }
                                }
                                else i++;
                        }
                }

                /// <summary>
                /// Rotates all pieces to 0.
                /// </summary>
                public void Reorientate()
                {
                        Piece piece;
                        foreach (Pair<int, int> pair in items)
                        {
                                piece = board.GetPiece(pair.First, pair.Second);
                                piece.Rotations = 0;
                        }
                }
        }
}
