/*
 * Keeps the jigsaw pieces that are not on the board in an ordered list of board (row, column)
 * pairs and shows them as a scrollable strip docked to one screen edge, Thickness slots across.
 * Touch and gamepad input scroll the strip, move a selection index, rotate the selected piece or
 * drag it; EndDrag either hands the dragged piece to the board or reorders it in the list, and
 * Drop takes a group of pieces back from the board. Update animates opening, closing and sliding
 * to the opposite edge, while Resize recomputes the screen rectangle, slot count and orthographic
 * projection that Draw and the hit tests share. Flick acts only after TouchToOpen or TouchToFlick
 * has recorded where the touch began, and LoadContent must run before Draw. The list order and
 * layout options round-trip through WriteXml and ReadXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using FairyEngine;

namespace JigsawGuru
{
    /// <summary>
    /// Browser holding the pieces that are not yet placed on the board
    /// </summary>
    public class PieceBrowser
    {
        /// <summary>
        /// Vertical docks the strip to the left or right edge with lines stacked downward;
        /// Horizontal docks it to the top or bottom with lines running across, and the layout,
        /// hit-test and selection methods all branch on it.
        /// </summary>
        public enum DrawOrientation
        {
            Vertical,
            Horizontal
        }
        /// <summary>
        /// Top and Bottom share the values of Left and Right, so horizontal-layout code tests
        /// DrawSide.Left to mean top and DrawSide.Right to mean bottom; ToString on such a value
        /// may give either name, which is why ReadSide accepts all four.
        /// </summary>
        public enum DrawSide
        {
            Left,
            Right,
            Top = Left,
            Bottom = Right
        }
        /// <summary>
        /// Only Open accepts scrolling, selection moves and hit tests; Opening and Closing are
        /// animated by Update through openingAmount, and MovingRight and MovingLeft slide the strip
        /// to the opposite edge, where for a horizontal browser right means down and left means up.
        /// </summary>
        public enum VisibilityState
        {
            Closed,
            Opening,
            Open,
            Closing,
            MovingRight,
            MovingLeft
        }
        #region fields
        /// <summary>
        /// Index into items of the selected piece, or -1 for none; the selection moves treat it as
        /// line selectedItem / thickness, position selectedItem % thickness.
        /// </summary>
        private int selectedItem = -1;
        private readonly Board board;
        private int pieceSize;
        /// <summary>
        /// Board (row, column) pairs of the pieces still in the browser, in display order; slot k
        /// after firstVisibleItem is drawn on line k / Thickness.
        /// </summary>
        private List<Pair<int, int>> items;
        /// <summary>
        /// Piece count kept beside items and adjusted wherever pieces enter or leave; Draw uses it
        /// for the page total.
        /// </summary>
        private int itemsInBrowser;
        /// <summary>
        /// Index of the item drawn in the first slot; scrolling moves it by Thickness for a line or
        /// by nbVisibleItems for a page.
        /// </summary>
        private int firstVisibleItem = 0;
        /// <summary>
        /// Number of slots on screen, set by Resize to whole pieces along the strip times
        /// Thickness.
        /// </summary>
        private int nbVisibleItems = 0;

        // Options
        private DrawSide side = DrawSide.Left;
        private DrawOrientation orientation = DrawOrientation.Vertical;
        private int thickness = 1;
        private VisibilityState visibility = VisibilityState.Open;
        /// <summary>
        /// When closed it rests at piecePercentageVisibleWhenClosed / Thickness, so a quarter of
        /// one piece width stays on screen whatever the thickness.
        /// </summary>
        private float openingAmount = 1f; // between 0 = closed and 1 = fully open
        /// <summary>
        /// Set by TouchToOpen and TouchToFlick at the start of a touch and read by Flick, which
        /// ignores a gesture unless the matching flag is set.
        /// </summary>
        private bool touchedToOpen = false;
        private bool touchedToFlick = false;
        /// <summary>
        /// Screen position in pixels of the browser's top-left corner when fully open;
        /// CalcSafeAreaPosition sets it from the side, except while sliding, when Update moves it
        /// directly.
        /// </summary>
        private Vector2 browserPosition = Vector2.Zero;

        // drag n drop info
        private bool dragInProgress = false;
        /// <summary>
        /// Latest screen point given to MovePiece; EndDrag, Draw and DrawMovingPiece read it to
        /// choose between the board and the browser.
        /// </summary>
        private Vector2 dragPosition;

        // graphics for the browser
        private SpriteBatch spriteBatch;
        private DualTextureEffect fx;
        private Texture2D white;
        private Texture2D browserbkgd;
        private Color browserColor;
        private Color checkerColor;
        /// <summary>
        /// Screen rectangle of the fully open browser, rebuilt by Resize; Draw shifts it by the
        /// opening amount during drawing and restores it before returning.
        /// </summary>
        private Rectangle browserRect;
        /// <summary>
        /// Browser length along the strip measured in piece sizes; its integer part times Thickness
        /// gives nbVisibleItems.
        /// </summary>
        private float browserRatio;
        /// <summary>
        /// Orthographic projection in which each slot spans 2 * scalePiece units, so one slot maps
        /// onto PieceSize pixels of the browser viewport.
        /// </summary>
        private Matrix projection;        
        private float scalePiece;
        private Rectangle selectionRect;
        private Texture2D emptySquare;

        // text for pages
        private SpriteFont font;
        private Vector2 textPos;
        /// <summary>
        /// The cached page numbers start at -1 so Draw builds pagesText on the first frame and
        /// afterwards only when either number changes.
        /// </summary>
        private int currentPage;
        private int totalPages;
        private string pagesText;

        // Sounds
        private SoundEffect flickSound;
        private SoundEffect errorSound;
        private SoundEffect dropSound;
        private SoundEffect rotateSound;
        #endregion

        #region properties
        public bool HasSelection
        {
            // Turns false when Select misses, a drop leaves the browser empty, or Drop lands
            // outside the open browser.
            get { return selectedItem >= 0; }
        }
        /// <summary>
        /// Size of the pieces in the browser, in pixels
        /// </summary>
        public int PieceSize
        {
            // Setting PieceSize does not call Resize, so browserRect, the projection and
            // nbVisibleItems keep their old values until the next Resize.
            set;
            get;
        }
        public DrawSide Side
        {
            get { return side; }
            // Each layout setter calls Resize, which, unless the browser is sliding, also moves
            // browserPosition to the safe-area corner for the new side.
            set
            {
                side = value;
                Resize();
            }
        }
        public DrawOrientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                Resize();
            }
        }
        public bool IsVertical
        {
            get { return orientation == DrawOrientation.Vertical; }
        }
        public int Thickness
        {
            get { return thickness; }
            // The list itself is untouched, so the same order is regrouped into lines of the new
            // width.
            set
            {
                thickness = value;
                Resize();
            }
        }
        public VisibilityState Visibility
        {
            get { return visibility; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Reads the board size only to reserve list capacity; the list stays empty until
        /// SetAllPieces or ReadXml fills it.
        /// </summary>
        public PieceBrowser(Board board)
        {
            this.board = board;
            items = new List<Pair<int, int>>(board.NbRows * board.NbColumns);
            // Three pieces fill 80 percent of the screen height; a 480-pixel-high device gives
            // (int)(480 * 0.8 / 3) = 128 pixels.
            PieceSize = (int)(Renderer.Instance.DeviceHeight * 0.8f / 3);
            selectedItem = 0;
            currentPage = totalPages = -1;
            // Computed with the default Left side and Vertical orientation; LoadContent calls
            // Resize again once content is loaded.
            browserPosition = CalcSafeAreaPosition();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Load all the content needed by this game screen.
        /// </summary>
        public void LoadContent(ContentManager contentMgr)
        {
            font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");

            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            browserbkgd = Renderer.Instance.LoadTexture(contentMgr, "textures/browserbkgd", ".png");
            emptySquare = Renderer.Instance.LoadTexture(contentMgr, "textures/emptysquare", ".png");
            fx = Renderer.Instance.GetEffect("DualTextureNoLight") as DualTextureEffect;
            spriteBatch = Renderer.Instance.CreateSpriteBatch();

            browserRect = new Rectangle();
            // Backgrounds are drawn with BlendState.NonPremultiplied, so these straight alpha
            // values of 0.75 give a translucent fill.
            browserColor = new Color(0, 0, 0, 0.75f);
            checkerColor = new Color(0.05f, 0.05f, 0.05f, 0.75f);
            selectionRect = new Rectangle();


            // load sounds
            flickSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/flick");
            errorSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/error");
            dropSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/drop");
            rotateSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
            
            // Resize runs last so browserRect, the projection and nbVisibleItems hold valid values
            // before the first Draw or hit test.
            Resize();
        }

        /// <summary>
        /// Refills the list with every board position in row-major order, so a 2 x 3 board gives
        /// (0,0), (0,1), (0,2), (1,0), (1,1), (1,2); any previous order is discarded.
        /// </summary>
        public void SetAllPieces()
        {
            items.Clear();
            for (int i = 0; i < board.NbRows; ++i)
                for (int j = 0; j < board.NbColumns; ++j)
                    items.Add(new Pair<int, int>(i, j));


            // Taken from the board size rather than items.Count; both agree here because the list
            // was just filled.
            itemsInBrowser = board.NbRows * board.NbColumns;
        }

        /// <summary>
        /// Shuffle the pieces in the browser
        /// </summary>
        /// <param name="seed">RNG seed</param>
        public void ShufflePieces(int seed)
        {
            // A fixed seed makes both the rotations and the order reproducible, since both passes
            // draw from the same generator in a fixed sequence.
            Random rand = new Random(seed);   

            // shuffle rotations
            foreach(Pair<int, int> item in items)
            {
                Piece p = board.GetPiece(item.First, item.Second);
                // set the rotation
                p.Rotations = rand.Next(4);
                // rand.Next(4) yields 0 to 3 quarter turns, and the current angle is aligned with
                // the resulting RotationAngle straight away so the two agree.
                p.CurrentRotationAngle = p.RotationAngle;
            }

            // Shuffle index
            for (int i = 0; i < items.Count; ++i)
            {
                // Each position swaps with any index of the whole list, possibly itself; with 3
                // items and i = 0, other can be 0, 1 or 2.
                int other = rand.Next(items.Count);
                Pair<int, int> tmp = items[i];
                items[i] = items[other];
                items[other] = tmp;
            }
        }
        /// <summary>
        /// Toggles the visibility of the browser
        /// </summary>
        public VisibilityState ToggleVisibility()
        {
            // change state
            switch (visibility)
            {
                // Closed and Closing turn into Opening, Open and Opening into Closing, so a toggle
                // in mid-animation reverses it from the current openingAmount; a slide in progress
                // has its direction reversed instead.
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
            return visibility;
        }
        /// <summary>
        /// Reveals the top piece of the browser
        /// </summary>
        public bool MoveUp()
        {
            // Scrolls one line toward the start, clamping at 0 when fewer than Thickness items
            // precede the first slot; returns false without moving when not Open or already at the
            // top.
            if (visibility != VisibilityState.Open)
                return false;
            if (firstVisibleItem > 0)
            {
                firstVisibleItem -= Thickness;
                firstVisibleItem = Math.Max(0, firstVisibleItem);
                return true;
            }
            return false;            
        }
        /// <summary>
        /// Moves towards the bottom of the stack
        /// </summary>
        public bool MoveDown()
        {
            if (visibility != VisibilityState.Open)
                return false;
            // No scrolling once the last item already falls within the visible slots; with 10
            // items, 6 visible and Thickness 2, first 3 gives 9 < 10 so it moves to 5, then 11 >=
            // 10 stops further moves.
            if (firstVisibleItem + nbVisibleItems >= items.Count)
                return false;
            firstVisibleItem += Thickness;
            // The clamp keeps firstVisibleItem a valid index even when the step would pass the
            // last item.
            firstVisibleItem = Math.Min(items.Count - 1, firstVisibleItem);
            return true;
        }

        /// <summary>
        /// Scrolls back by a whole screen of slots, clamping at 0; with 6 visible and first 4 it
        /// goes to 0, not -2.
        /// </summary>
        public bool MoveOnePageUp()
        {
            if (visibility != VisibilityState.Open)
                return false;
            if (firstVisibleItem > 0)
            {
                firstVisibleItem -= nbVisibleItems;
                firstVisibleItem = Math.Max(0, firstVisibleItem);
                return true;
            }
            return false;
        }

        public bool MoveOnePageDown()
        {
            if (visibility != VisibilityState.Open)
                return false;
            if (firstVisibleItem + nbVisibleItems >= items.Count)
                return false;
            // Pages forward without clamping: with 10 items, 6 visible and first 0 it moves to 6,
            // and the two slots past the end are drawn as empty backgrounds.
            firstVisibleItem += nbVisibleItems;
            return true;
        }

        /// <summary>
        /// The four internal moves treat the list as lines of thickness items: up and down step a
        /// whole line, left and right step one item without leaving the line. Each returns false,
        /// without changing the selection, when not Open or when the move would leave the list or
        /// the line.
        /// </summary>
        private bool MoveSelectionUpInternal()
        {
            if (visibility != VisibilityState.Open)
                return false;

            if (selectedItem - thickness >= 0)
            {
                selectedItem -= thickness;
                return true;
            }
            return false;
        }
        private bool MoveSelectionDownInternal()
        {
            if (visibility != VisibilityState.Open)
                return false;

            if (selectedItem + thickness < items.Count)
            {
                selectedItem += thickness;
                return true;
            }
            return false;
        }
        private bool MoveSelectionLeftInternal()
        {
            if (visibility != VisibilityState.Open)
                return false;

            // The position in the line is selectedItem % thickness; with thickness 3, item 4 moves
            // left to 3, but item 3 sits at position 0 and cannot move.
            if (selectedItem % thickness > 0)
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

            if (selectedItem + 1 >= items.Count)
                return false;
            // With thickness 3, item 4 can move to 5, but 5 cannot move right because 6 % 3 == 0
            // would start the next line; a thickness of 1 blocks every sideways move.
            if ((selectedItem + 1) % thickness != 0)
            {
                selectedItem++;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Move the current selection left
        /// </summary>
        public bool MoveSelectionLeft()
        {
            // In a horizontal browser the lines run across the screen, so screen left and right
            // step whole lines and screen up and down move within a line; the other three public
            // moves map the same way.
            if (orientation == DrawOrientation.Vertical)
                return MoveSelectionLeftInternal();
            else
                return MoveSelectionUpInternal();
        }
        /// <summary>
        /// Move the current selection right
        /// </summary>
        public bool MoveSelectionRight()
        {
            if (orientation == DrawOrientation.Vertical)
                return MoveSelectionRightInternal();
            else
                return MoveSelectionDownInternal();
        }
        /// <summary>
        /// Moves the current selection up
        /// </summary>
        public bool MoveSelectionUp()
        {
            if ( orientation == DrawOrientation.Vertical)
                return MoveSelectionUpInternal();
            else
                return MoveSelectionLeftInternal();
        }
        /// <summary>
        /// Moves the current selection down
        /// </summary>
        public bool MoveSelectionDown()
        {
            if (orientation == DrawOrientation.Vertical)
                return MoveSelectionDownInternal();
            else
                return MoveSelectionRightInternal();
        }
        /// <summary>
        /// When browsing with the gamepad, this function
        /// ensures the selected piece remains visible
        /// </summary>
        public void EnsureSelectionVisible()
        {
            // Scrolls one line at a time until the selection lies in [firstVisibleItem,
            // firstVisibleItem + nbVisibleItems); call it only while Open, since the loops repeat
            // until MoveUp or MoveDown bring the selection into view.
            if (selectedItem < 0)
                return;
            while (selectedItem < firstVisibleItem)
            {
                MoveUp();
            }
            while (selectedItem >= firstVisibleItem + nbVisibleItems)
            {
                MoveDown();
            }
        }
        /// <summary>
        /// Calculates the width of a selectable item
        /// </summary>
        /// <returns>width, in pixels</returns>
        private int SelectionWidth(float margin)
        {
            // margin is a fraction of the slot on each side: 0.1 with PieceSize 128 gives
            // (int)(128 * 0.8) = 102 pixels; width and height are equal because slots are square.
            return (int)(PieceSize * (1f - margin*2f));
        }
        /// <summary>
        /// Calculates the height of a selectable item
        /// </summary>
        /// <returns>height, in pixels</returns>
        private int SelectionHeight(float margin)
        {
            return (int)(PieceSize * (1f - margin*2f));
        }
        /// <summary>
        /// Returns the drawing rectangle of a single element
        /// </summary>
        /// <param name="line">which line (0 or 1)</param>
        /// <param name="sibling">which element among others in this line (0 to thickness - 1)</param>
        /// <param name="margin">a margin around the element [0 to 0.5]</param>
        /// <returns></returns>
        private Rectangle SelectionRect(int line, int sibling, float margin)
        {
            // Gives the slot rectangle relative to the browser viewport; browserRect.X -
            // browserPosition.X is the offset Draw applies while the strip is partly closed, and
            // line and sibling swap axes for a horizontal browser.
            Rectangle rect = Rectangle.Empty;

            if (IsVertical)
            {
                rect.X = (int)(browserRect.X - browserPosition.X + PieceSize * (sibling + margin));
                rect.Y = (int)(browserRect.Y - browserPosition.Y + PieceSize * (line + margin));
                rect.Width = SelectionWidth(margin);
                rect.Height = SelectionHeight(margin);
            }
            else
            {
                rect.X = (int)(browserRect.X - browserPosition.X + PieceSize * (line + margin));
                rect.Y = (int)(browserRect.Y - browserPosition.Y + PieceSize * (sibling + margin));
                rect.Width = SelectionWidth(margin);
                rect.Height = SelectionHeight(margin);
            }
            return rect;
        }
        /// <summary>
        /// Finds the position of the piece, in indexes relative to the top piece
        /// </summary>
        /// <param name="position">Screen position</param>
        /// <returns>-1 if position is outside, index otherwise</returns>
        private int IndexFromPosition(Vector2 position)
        {
            // check if point is inside the element
            if (visibility != VisibilityState.Open)
                return -1;
            // Only a point inside the open browser maps to a slot; the result counts from the
            // start of the list and may point past the last item, which callers check.
            if (!browserRect.Contains((int)position.X, (int)position.Y))
                return -1;
            // Slot coordinates are measured from browserPosition with unpadded slot sizes;
            // browserPosition (48, 48), PieceSize 128, Thickness 2, vertical and a touch at (200,
            // 330) give column 152 / 128 = 1, row 282 / 128 = 2, so firstVisibleItem + 5.
            int column = (int)((position.X - browserPosition.X) / SelectionWidth(0));
            int row = (int)((position.Y - browserPosition.Y) / SelectionHeight(0));
            if (IsVertical)
                return firstVisibleItem + row * thickness + column;
            else
                return firstVisibleItem + column * thickness + row;
        }
        /// <summary>
        /// Selects a pieces which can then be dragged and dropped
        /// </summary>
        /// <param name="position"></param>
        public bool Select(Vector2 position)
        {
            // A tap on an empty slot or outside the open browser leaves no selection, so later
            // drags are ignored.
            selectedItem = IndexFromPosition(position);
            if (selectedItem < 0)
                return false;
            if (selectedItem >= items.Count)
            {
                selectedItem = -1;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Detect if a flick might open or close the browser
        /// </summary>
        /// <param name="position"></param>
        /// <returns>True if the point touched is at the edge</returns>
        public bool TouchToFlick(Vector2 position)
        {
            touchedToFlick = false;
            if (visibility != VisibilityState.Open)
                return touchedToFlick;

            // The flag is cleared first so a touch that starts while the browser is not Open
            // cannot trigger a later flick; the extended rectangle reaches to the screen edge, so
            // touches in the margin beside the strip count too.
            touchedToFlick = ExtendedBrowserRect().Contains((int)position.X, (int)position.Y);
            return touchedToFlick;
        }
        /// <summary>
        /// Detect if a tap might open the browser
        /// </summary>
        /// <param name="position"></param>
        /// <returns>True if the point touched is at the edge</returns>
        public bool TouchToOpen(Vector2 position)
        {
            // Only a closed browser can be opened this way; the test uses the visible strip depth,
            // browser width or height times openingAmount, measured from the docked screen edge.
            touchedToOpen = false;
            if (visibility != VisibilityState.Closed)
                return touchedToOpen;
            if (IsVertical)
            {
                if (side == DrawSide.Left)
                {
                    // With Thickness 1, PieceSize 128 and the browser closed, 128 * 0.25 = 32, so
                    // a touch with X below 32 pixels qualifies.
                    touchedToOpen = position.X < browserRect.Width * openingAmount;
                }
                else
                {
                    touchedToOpen = position.X > Renderer.Instance.DeviceWidth - browserRect.Width * openingAmount;
                }
            }
            else
            {
                if (side == DrawSide.Top)
                {
                    touchedToOpen = position.Y < browserRect.Height * openingAmount;
                }
                else
                {
                    touchedToOpen = position.Y > Renderer.Instance.DeviceHeight - browserRect.Height * openingAmount;
                }
            }
            return touchedToOpen;
        }



        /// <summary>
        /// Moves through pages using flick gestures
        /// </summary>
        public bool Flick(Vector2 gestureDelta)
        {
            // A gesture is vertical only when its Y movement exceeds twice its X movement, and the
            // other way round for horizontal; delta (10, -50) is vertical, while (30, 40) is
            // neither.
            bool vertFlick = Math.Abs(gestureDelta.Y) > 2*Math.Abs(gestureDelta.X);
            bool horzFlick = Math.Abs(gestureDelta.X) > 2*Math.Abs(gestureDelta.Y);
            // Flicks while in browser visible
            if (visibility == VisibilityState.Open)
            {
                // Flicks on an open browser act only when TouchToFlick found the touch on the
                // browser.
                if (!touchedToFlick)
                    return false;
                // Browser is vertical
                if (orientation == DrawOrientation.Vertical)
                {
                    // Flicks along the strip page through the items: a downward flick shows the
                    // previous page and an upward one the next.
                    if (vertFlick)
                    {
                        if (gestureDelta.Y > 0)
                        {
                            FlickDown();
                        }
                        else
                        {
                            FlickUp();
                        }
                    }
                    // Flicks across the strip either close it, when they point at its own edge, or
                    // start sliding it to the opposite edge; the flick sound plays in both cases.
                    if (horzFlick)
                    {
                        if (gestureDelta.X < 0)
                        {
                            if (Side == DrawSide.Left)
                                ToggleVisibility();
                            else
                                visibility = VisibilityState.MovingLeft;
                        }
                        else
                        {
                            if (Side == DrawSide.Left)
                                visibility = VisibilityState.MovingRight;
                            else
                                ToggleVisibility();
                        }
                        flickSound.Play();
                    }
                }
                // Horizontal Browser
                else
                {
                    // In a horizontal browser a rightward flick shows the previous page and a
                    // leftward one the next.
                    if (horzFlick)
                    {
                        if (gestureDelta.X > 0)
                        {
                            FlickRight();
                        }
                        else
                        {
                            FlickLeft();
                        }
                    }
                    // Here DrawSide.Left stands for Top: an upward flick closes a top browser and
                    // a downward one slides it to the bottom, and the reverse holds for a bottom
                    // browser.
                    if (vertFlick)
                    {
                        if (gestureDelta.Y < 0)
                        {
                            if (Side == DrawSide.Left)
                                ToggleVisibility();
                            else
                                visibility = VisibilityState.MovingLeft;
                        }
                        else
                        {
                            if (Side == DrawSide.Left)
                                visibility = VisibilityState.MovingRight;
                            else
                                ToggleVisibility();
                        }
                        flickSound.Play();
                    }
                }
            }
            // Flicks while in browser closed
            else if (visibility == VisibilityState.Closed)
            {
                // A closed browser opens only from a flick that points away from its edge and
                // started on the visible strip, as recorded by TouchToOpen; a left strip needs a
                // rightward flick, a right strip a leftward one.
                if (!touchedToOpen)
                    return false;
                if (orientation == DrawOrientation.Vertical)
                {
                    // open with horizontal flick
                    if (horzFlick)
                    {
                        if (gestureDelta.X > 0 && Side == DrawSide.Left)
                        {
                            ToggleVisibility();
                            flickSound.Play();
                        }
                        if (gestureDelta.X < 0 && Side == DrawSide.Right)
                        {
                            ToggleVisibility();
                            flickSound.Play();
                        }
                    }
                }
                else
                {
                    // open with vertical flick
                    if (vertFlick)
                    {
                        // Left means Top here, so a top browser opens with a downward flick and a
                        // bottom one with an upward flick.
                        if (gestureDelta.Y > 0 && Side == DrawSide.Left)
                        {
                            ToggleVisibility();
                            flickSound.Play();
                        }
                        if (gestureDelta.Y < 0 && Side == DrawSide.Right)
                        {
                            ToggleVisibility();
                            flickSound.Play();
                        }
                    }
                }
            }
            // Once the touch-flag checks pass, reports whether the gesture had a clear direction
            // even if nothing changed; in Opening, Closing or sliding states the gesture is
            // measured and nothing else happens.
            return horzFlick || vertFlick;
        }

        /// <summary>
        /// Each flick helper pairs a page move with feedback: the flick sound on success, the error
        /// sound at either end of the list or when not Open.
        /// </summary>
        private void FlickDown()
        {
            if (MoveOnePageUp())
                flickSound.Play();
            else
                errorSound.Play();
        }
        private void FlickUp()
        {
            if (MoveOnePageDown())
                flickSound.Play();
            else
                errorSound.Play();
        }
        private void FlickLeft()
        {
            if (MoveOnePageDown())
                flickSound.Play();
            else
                errorSound.Play();
        }
        private void FlickRight()
        {
            if (MoveOnePageUp())
                flickSound.Play();
            else
                errorSound.Play();
        }

        /// <summary>
        /// Rotates the current selectd piuece in its desired position
        /// </summary>
        /// <param name="increments">How much will the piece pivot, in 90 degrees steps</param>
        public bool RotatePiece(int increments)
        {
            // Works only while Open with a selection; increments may be negative and the sum is
            // stored in Rotations with no wrapping here.
            if (visibility != VisibilityState.Open)
                return false;
            if (selectedItem < 0)
            {
                return false; // nothing selected
            }
            Pair<int, int> item = items[selectedItem];
            Piece piece = board.GetPiece(item.First, item.Second);
            piece.Rotations = piece.Rotations + increments;
            rotateSound.Play();
            return true;
        }
        /// <summary>
        /// Drags a piece outside the browser area
        /// </summary>
        public void MovePiece(Vector2 position)
        {
            // Starts or continues a drag by recording the touch point; without a selection the
            // call is ignored, so Select must succeed first, and the piece itself is positioned
            // only in DrawMovingPiece.
            if (selectedItem < 0)
                return;
            dragInProgress = true;
            dragPosition = position;
        }
        /// <summary>
        /// Removes the piece at the given index from the browser
        /// </summary>
        private void RemovePiece(int index)
        {
            // For thickness 1 this is a plain RemoveAt; otherwise items further along the same
            // stride move back one line before the final RemoveAt.
            if (thickness == 1)
            {
                // fast deletion of 1D array
                items.RemoveAt(index);
                return;
            }
            // move down elements; and then delete
            while (index + thickness < items.Count)
            {
                // For example, thickness 2, items [a b c d e], index 1: d moves into slot 1, then
                // 3 + 2 is past the end, so RemoveAt(3) gives [a d c e].
                items[index] = items[index + thickness];
                index += thickness;
            }
            items.RemoveAt(index);            
        }
        private void InsertPiece(int index, Pair<int, int> pieceIndices)
        {
            if (thickness == 1)
            {
                // fast insertion of a single piece
                items.Insert(index, pieceIndices);
                return;                
            }
            // Inserting walks the same stride, each slot taking the carried item and handing its
            // old one on; thickness 2, [a b c d], x at index 1: x replaces b, b replaces d, and d
            // is appended, giving [a x c b d].
            Pair<int, int> carried = pieceIndices;
            while (index < items.Count)
            {
                // move up the elements
                Pair<int, int> displaced = items[index];
                items[index] = carried;
                carried = displaced;
                index += thickness;
            }
            // Insert at items.Count appends, so the last carried item, or the new one when index
            // already lay at the end, goes to the end of the list.
            items.Insert(items.Count, carried);                        
        }
        /// <summary>
        /// Ends a drag started by MovePiece using the last recorded point: outside the browser's
        /// extended area the piece is offered to the board, inside it the piece moves to the slot
        /// under the point.
        /// </summary>
        public void EndDrag()
        {
            dragInProgress = false;
            if (selectedItem < 0)
            {
                return; // no piece selected
            }
            int dropX = (int)dragPosition.X;
            int dropY = (int)dragPosition.Y;
            if (!ExtendedBrowserRect().Contains(dropX, dropY))
            {
                Pair<int, int> item = items[selectedItem];
                Piece p = board.GetPiece(item.First, item.Second);
                // The board decides whether the piece may be placed; only on success does the
                // browser give it up, otherwise it stays listed and the error sound plays.
                bool ok = board.Drop(p);
                if (ok)
                {
                    // remove it from the browser
                    RemovePiece(selectedItem);
                    itemsInBrowser--;
                    // The selection passes to the following item, or to the new last one when the
                    // removed item was last; removing the only item leaves -1.
                    if (selectedItem >= items.Count)
                    {
                        selectedItem--;
                    }
                    // If the first visible slot is now past the end, scroll back a page but not
                    // below 0; 7 items, 6 visible and first 6 leave 6 items after the drop, so
                    // first becomes 0.
                    if (firstVisibleItem >= items.Count)
                    {
                        firstVisibleItem -= nbVisibleItems;
                        if (firstVisibleItem < 0)
                            firstVisibleItem = 0;
                    }
                    dropSound.Play();
                }
                else
                {
                    errorSound.Play();
                }
                return;
            }
            // newIndex is measured before the removal, so with thickness 1, dragging item 2 of 8
            // onto slot 5 takes it out and inserts it at 5 among the remaining 7; a closed browser
            // gives -1 and nothing moves.
            int newIndex = IndexFromPosition(dragPosition);
            if (newIndex >= 0 && newIndex != selectedItem)
            {
                Pair<int, int> item = items[selectedItem];
                RemovePiece(selectedItem);
                // A drop on an empty slot past the end can give an index beyond the shortened
                // list; clamping to Count appends the piece instead.
                if (newIndex > items.Count)
                {
                    newIndex = items.Count;
                }
                InsertPiece(newIndex, item);
                // The selection follows the moved piece to its new slot.
                selectedItem = newIndex;
                dropSound.Play();
            }
        }

        /// <summary>
        /// Takes pieces off the board into the browser at the slot under position; outside the open
        /// browser nothing is inserted and the selection is cleared to -1.
        /// </summary>
        public void Drop(Vector2 position, List<Piece> group)
        {
            if (group.Count < 1)
                return;

            selectedItem = IndexFromPosition(position);
            if (selectedItem >= 0)
            {
                if (selectedItem > items.Count)
                {
                    selectedItem = items.Count;
                }
                // Every piece is inserted at the same index, so each pushes the previous one
                // along; with thickness 1 and group [p, q] at index 2, q ends at 2 and p at 3, and
                // the selection stays on that index.
                foreach (Piece p in group)
                {
                    InsertPiece(selectedItem, new Pair<int, int>(p.Row, p.Column));
                    board.Remove(p);
                    itemsInBrowser++;
                }
                dropSound.Play();
            }
        }
        /// <summary>
        /// Taps on a piece in the browser, including the space where to drop pieces.
        /// </summary>
        /// <param name="position">Screen position of the tap</param>
        public void Tap(Vector2 position)
        {
            switch (visibility)
            {
                case VisibilityState.Open:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks if the browser, when opened, contains this position
        /// </summary>
        /// <returns></returns>
        public bool Contains(Vector2 position)
        {
            // Uses the extended rectangle, so the margin to the screen edge counts as inside, and
            // nothing is contained unless Open.
            int pieceX = (int)position.X;
            int pieceY = (int)position.Y;
            if (visibility == VisibilityState.Open)
                return ExtendedBrowserRect().Contains(pieceX, pieceY);
            return false;
        }

        public Vector2 LimitPosition(Vector2 position)
        {
            return position;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="deltaTime">Time elapsed since the last update, in seconds.</param>
        public void Update(float deltaTime)
        {
            // Move the visibility percentage
            if (visibility == VisibilityState.Opening)
            {
                // openingSpeed is the fraction of full travel per second, so opening from 0 takes
                // 0.25 s, which at 50 frames per second is 0.08 per frame.
                openingAmount += deltaTime * openingSpeed;
                if (openingAmount >= 1)
                {
                    visibility = VisibilityState.Open;
                    openingAmount = 1;
                }
            }
            // move to non visible state
            if (visibility == VisibilityState.Closing)
            {
                openingAmount -= deltaTime * openingSpeed;
                // Closing stops at the resting amount; with Thickness 2 that is 0.25 / 2 = 0.125,
                // reached from 1 after (1 - 0.125) / 4, about 0.22 s.
                if (openingAmount <= piecePercentageVisibleWhenClosed / Thickness)
                {
                    visibility = VisibilityState.Closed;
                    openingAmount = piecePercentageVisibleWhenClosed / Thickness;
                }
            }
            // slide the browser
            int deviceWidth = Renderer.Instance.DeviceWidth;
            int deviceHeight = Renderer.Instance.DeviceHeight;
            // The strip slides between insets of 10 percent of the screen at each end; the far
            // stop subtracts the strip's own depth so the strip ends on the 90 percent line.
            float basicX = deviceWidth * 0.1f;
            float otherWayX = deviceWidth * 0.9f;
            float basicY = deviceHeight * 0.1f;
            float otherWayY = deviceHeight * 0.9f;
            if (visibility == VisibilityState.MovingRight)
            {
                if (IsVertical)
                {
                    // movingSpeed counts screen widths per second, so an 800-pixel-wide screen
                    // moves the strip 3200 pixels per second; with PieceSize 128 and Thickness 1
                    // it stops at 720 - 128 = 592 and becomes Open on the Right side.
                    browserPosition.X += movingSpeed * deltaTime * deviceWidth;
                    if (browserPosition.X >= otherWayX - PieceSize * Thickness)
                    {
                        visibility = VisibilityState.Open;
                        browserPosition.X = otherWayX - PieceSize * Thickness;
                        side = DrawSide.Right;
                    }
                }
                else
                {
                    browserPosition.Y += movingSpeed * deltaTime * deviceHeight;
                    if (browserPosition.Y >= otherWayY - PieceSize * Thickness)
                    {
                        visibility = VisibilityState.Open;
                        browserPosition.Y = otherWayY - PieceSize * Thickness;
                        side = DrawSide.Right;
                    }
                }
                // adjust size
                Resize();
            }
            // Sliding back clamps at the 10 percent inset and docks on Left, which is Top for a
            // horizontal strip; Resize keeps browserPosition during each sliding frame, so
            // browserRect follows the animation.
            if (visibility == VisibilityState.MovingLeft)
            {
                if (IsVertical)
                {
                    browserPosition.X -= movingSpeed * deltaTime * deviceWidth;
                    if (browserPosition.X < basicX )
                    {
                        visibility = VisibilityState.Open;
                        browserPosition.X = basicX;
                        side = DrawSide.Left;
                    }
                }
                else
                {
                    browserPosition.Y -= movingSpeed * deltaTime * deviceHeight;
                    if (browserPosition.Y < basicY)
                    {
                        visibility = VisibilityState.Open;
                        browserPosition.Y = basicY;
                        side = DrawSide.Left;
                    }
                }
                // adjust size
                Resize();
            }
            return;
        }
        /// <summary>
        /// Recalculates the browser position, without breaking any animation
        /// </summary>
        private Vector2 CalcSafeAreaPosition()
        {
            // Left and top browsers sit at the 10 percent corner; right ones sit 10 percent in
            // from the right edge and bottom ones 10 percent up from the bottom, each minus the
            // strip's depth.
            Vector2 ret = Vector2.Zero;
            int deviceWidth = Renderer.Instance.DeviceWidth;
            int deviceHeight = Renderer.Instance.DeviceHeight;
            if (side == DrawSide.Left)
            {
                ret.X = deviceWidth * 0.1f;
                ret.Y = deviceHeight * 0.1f;
            }
            else
            {
                // For example, vertical on an 800 x 480 screen with PieceSize 128 and Thickness 2:
                // X = 720 - 256 = 464 and Y = 48.
                ret.X = IsVertical ? deviceWidth * 0.9f - PieceSize * Thickness: deviceWidth * 0.1f;
                ret.Y = IsVertical? deviceHeight * 0.1f : deviceHeight*0.9f - PieceSize*Thickness;
            }
            return ret;
        }
        /// <summary>
        /// Retrieves the extended rectangle of the browser
        /// </summary>
        private Rectangle ExtendedBrowserRect()
        {
            // Widens the browser rectangle to the screen edge it is docked to and across the whole
            // screen on the other axis, so margin touches count as hits; while sliding it covers
            // only the strip's own band across the screen.
            Rectangle extBrowserRect = browserRect;
            int deviceWidth = Renderer.Instance.DeviceWidth;
            int deviceHeight = Renderer.Instance.DeviceHeight;
            if (visibility != VisibilityState.MovingLeft && visibility != VisibilityState.MovingRight)
            {
                if (side == DrawSide.Left)
                {
                    // A left vertical browser at (48, 48), 128 wide, on an 800 x 480 screen gives
                    // (0, 0, 176, 480).
                    extBrowserRect.X = 0;
                    extBrowserRect.Y = 0;
                    extBrowserRect.Width = IsVertical ? browserRect.Width + browserRect.X : deviceWidth;
                    extBrowserRect.Height = IsVertical ? deviceHeight : browserRect.Height + browserRect.Y;
                }
                else
                {
                    // Right and bottom browsers extend from their near edge to the far screen
                    // edge.
                    extBrowserRect.X = IsVertical ? browserRect.X : 0;
                    extBrowserRect.Y = IsVertical ? 0 : browserRect.Y;
                    extBrowserRect.Width = IsVertical ? deviceWidth - browserRect.X : deviceWidth;
                    extBrowserRect.Height = IsVertical ? deviceHeight : deviceHeight - browserRect.Y;
                }
            }
            else
            {
                extBrowserRect.X = IsVertical ? browserRect.X : 0;
                extBrowserRect.Y = IsVertical ? 0: browserRect.Y;
                extBrowserRect.Width = IsVertical ? browserRect.Width: deviceWidth;
                extBrowserRect.Height = IsVertical ? deviceHeight : browserRect.Height;
            }
            return extBrowserRect;
        }
        /// <summary>
        /// Resize the browser when the screen format changes (PC application)
        /// </summary>
        private void Resize()
        {
            // While sliding, browserPosition is driven by Update and must not be snapped back to
            // the safe-area corner.
            if(visibility != VisibilityState.MovingLeft && visibility != VisibilityState.MovingRight)
                browserPosition = CalcSafeAreaPosition();
            browserRect.X = (int)browserPosition.X;
            browserRect.Y = (int)browserPosition.Y;
            // scalePiece scales both the projection bounds and the per-slot translation in Draw,
            // so slot spacing still matches PieceSize pixels.
            scalePiece = 0.9f;

            if (IsVertical)
            {
                browserRect.Width = PieceSize * Thickness;
                // Vertical strips run between the 10 percent top and bottom insets, so their
                // height is 80 percent of the screen, for example 480 - 96 = 384.
                browserRect.Height = Renderer.Instance.DeviceHeight - 2 * browserRect.Y;

                // With PieceSize set to 80 percent of the height over three, this ratio is about
                // 3, for example 384 / 128 = 3.
                browserRatio = (float)browserRect.Height / (float)PieceSize;

                // Horizontally the view spans 2 * Thickness slot units starting at -scalePiece,
                // vertically 2 * browserRatio units down from scalePiece, so slot (0, 0) is
                // centred on the origin.
                projection = Matrix.CreateOrthographicOffCenter(-1 * scalePiece, (2 * Thickness - 1) * scalePiece,
                    (1f - 1f * browserRatio * 2) * scalePiece, 1f * scalePiece,
                    0f, 1f);
            }
            else
            {
                // Horizontal strips fill 80 percent of the width; an 800-pixel screen gives 800 -
                // 160 = 640, which with PieceSize 128 is a ratio of 5.
                browserRect.Width = Renderer.Instance.DeviceWidth - 2 * browserRect.X;
                browserRect.Height = PieceSize * Thickness;
               
                browserRatio = (float)browserRect.Width / (float)PieceSize;
                // The axes swap roles: along X the view covers 2 * browserRatio units and along Y
                // 2 * Thickness units downward, again centring slot (0, 0) on the origin.
                projection = Matrix.CreateOrthographicOffCenter(-1 * scalePiece, (-1f + 1f * browserRatio * 2) * scalePiece,
                     (-2 * Thickness+1) * scalePiece, 1f * scalePiece,
                0f, 1f);
            }
            // The cast applies to browserRatio before the multiply, so partial pieces are dropped:
            // a ratio of 5.6 with Thickness 2 gives 5 * 2 = 10 slots.
            nbVisibleItems = (int)browserRatio*Thickness;
        }
        const float pieceWidthPercentage = 0.2f;
        const float openingSpeed = 4f; // time to move completely from one state to the next
        /// <summary>
        /// Divided by Thickness wherever it is used, because openingAmount scales the whole strip
        /// rather than one piece.
        /// </summary>
        const float piecePercentageVisibleWhenClosed = 0.25f;
        /// <summary>
        /// Slide speed in screen widths per second, or screen heights for a horizontal strip.
        /// </summary>
        const float movingSpeed = 4.0f;
        #endregion

        /// <summary>
        /// Draws the browser, its pieces and the page numbers.
        /// </summary>
        public void Draw(Matrix camProjection,
            Vector3 cameraPosition, 
            double timeSinceLastTouch,
            Effect linesFx,
            Vector3 outlineColor,
            Vector3 selColor)
        {
            // opening amount
            Rectangle backup = browserRect;
            // Pushes the rectangle toward its docked edge by the unopened fraction: width 128 at
            // openingAmount 0.25 moves it 96 pixels, leaving 32 on screen; backup keeps the
            // unshifted rectangle for restoring at the end.
            if (IsVertical)
            {
                if (side == DrawSide.Left)
                    browserRect.X -= (int)(browserRect.Width * (1 - openingAmount));
                else
                    browserRect.X += (int)(browserRect.Width * (1 - openingAmount));
            }
            else
            {
                if (side == DrawSide.Left) // top
                    browserRect.Y -= (int)(browserRect.Height * (1 - openingAmount));
                else
                    browserRect.Y += (int)(browserRect.Height * (1 - openingAmount));
            }
            // When the drag point is over the browser the moving piece is drawn after the browser
            // so it appears on top; elsewhere it is drawn first and the browser covers it.
            bool dragging = Contains(dragPosition);
            if (!dragging)
            {
                DrawMovingPiece(camProjection, 
                    cameraPosition,
                    linesFx,
                    outlineColor,
                    selColor);
            }


            // fill the whole browser with the background colour


            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

            // The fill uses the extended rectangle of the shifted browserRect, so the margin to
            // the screen edge is darkened as well.
            spriteBatch.Draw(white, ExtendedBrowserRect(), checkerColor);

            spriteBatch.End();
            
            bool prevWireframe = Renderer.Instance.Wireframe;

            // draw the set of pieces (backgrounds and pieces)
            if (browserRect.Width > 0 && browserRect.Height > 0)
            {
                // Pieces are drawn inside a viewport set to the unshifted rectangle; the opening
                // offset is applied through the translation below, in projection units.
                Renderer.Instance.Wireframe = prevWireframe;
                Renderer.Instance.SetViewport(backup);


                Matrix setTransform = Matrix.Identity;
                // One slot spans 2 * scalePiece units, so an offset of (1 - openingAmount) *
                // Thickness slots matches the pixel shift of browserRect: toward -X for a left
                // strip, +Y for a top one, and the opposite for right and bottom.
                Vector3 increment = IsVertical ? Vector3.UnitX * -2* scalePiece : Vector3.UnitY * 2* scalePiece;
                increment *= (1-openingAmount) * Thickness;
                if (side == DrawSide.Right)
                    increment = -increment;
                setTransform.Translation = increment;
                int currentIndex = firstVisibleItem;
                int line = 0;
                int current = 0;
                // Walks the visible slots line by line, Thickness per line; slots with no item get
                // the empty background and do not advance currentIndex.
                while (current < nbVisibleItems)
                {

                    for (int sibling = 0; sibling < Thickness; ++sibling)
                    {
                        if (currentIndex >= 0 && currentIndex < items.Count)
                        {
                            // Box panel piece
                            Pair<int,int> index = items[currentIndex];
                            // The selected piece is drawn in the selection colour, then the
                            // outline colour is restored; while it is dragged its slot shows the
                            // empty background instead, since DrawMovingPiece draws the piece.
                            if (!dragInProgress || selectedItem != currentIndex)
                            {
                                if (selectedItem == currentIndex)
                                {
                                    SetLinesColor(linesFx, selColor);
                                    board.DrawPiece2D(fx, setTransform * projection, index.First, index.Second, linesFx);
                                    SetLinesColor(linesFx, outlineColor);
                                }
                                else
                                    board.DrawPiece2D(fx, setTransform * projection, index.First, index.Second, linesFx);
                            }
                            else
                            {
                                selectionRect = SelectionRect(line, sibling, 0);

                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                                    SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

                                spriteBatch.Draw(browserbkgd, selectionRect, Color.White);

                                spriteBatch.End();
                                Renderer.Instance.Wireframe = prevWireframe;
                            }

                            currentIndex++;
                        }
                        else
                        {
                            // instead draw the empty slot background

                            selectionRect = SelectionRect(line, sibling, 0);

                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                                SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

                            spriteBatch.Draw(browserbkgd, selectionRect, Color.White);

                            spriteBatch.End();
                        }
                        current++;
                        // Advance one slot along the line: right for vertical strips, down for
                        // horizontal ones.
                        setTransform.Translation += IsVertical ? Vector3.UnitX * 2 * scalePiece : Vector3.UnitY * -2 * scalePiece;
                    }
                    // move down
                    if (IsVertical)
                    {
                        // Start the next line: clear the along-line offset, add back the opening
                        // offset that the clearing removed, and step one slot down (vertical) or
                        // right (horizontal).
                        setTransform.Translation -= setTransform.Translation.X * Vector3.UnitX;
                        setTransform.Translation += increment;
                        setTransform.Translation += Vector3.UnitY * -2 * scalePiece;
                    }
                    else
                    {
                        setTransform.Translation -= setTransform.Translation.Y * Vector3.UnitY;
                        setTransform.Translation += increment;
                        setTransform.Translation += Vector3.UnitX * 2 * scalePiece;
                    }
                    line++;
                }
                // measure page information
                int newPage = (firstVisibleItem - 1 + nbVisibleItems - 1) / nbVisibleItems + 1;
                // With 6 visible slots the page line above gives page 1 for firstVisibleItem 0 and
                // page 2 for 6; the total rounds itemsInBrowser up to whole pages, so 7 items make
                // 2.
                int newTotal = (itemsInBrowser + nbVisibleItems - 1) / nbVisibleItems;
                // Formatting only on change avoids building a new string every frame.
                if (newPage != currentPage || newTotal != totalPages)
                {
                    currentPage = newPage;
                    totalPages = newTotal;
                    pagesText = string.Format("{0}/{1}", currentPage, totalPages);
                }

                // draw page numbers
                float scale = Renderer.Instance.DeviceWidth/ 800f;
                // Text is scaled relative to an 800-pixel-wide screen and centred along the bottom
                // of the browser in viewport coordinates, following its opening offset.
                Vector2 textSizes = font.MeasureString(pagesText);
                textPos.X = browserRect.X - browserPosition.X + browserRect.Width * 0.5f - textSizes.X * 0.5f * scale;
                textPos.Y = browserRect.Y - browserPosition.Y + browserRect.Height - textSizes.Y * 1 * scale;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                spriteBatch.DrawString(font, pagesText,
                    textPos, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);

                spriteBatch.End();
            }
            // Restores the full-screen viewport and the unshifted rectangle so hit tests between
            // frames use the fully open geometry.
            Renderer.Instance.SetViewportPercentage(0, 0, 1, 1);
            browserRect = backup;

            Renderer.Instance.Wireframe = prevWireframe;

            if (dragging)
            {
                DrawMovingPiece(camProjection,
                    cameraPosition,
                    linesFx,
                    outlineColor,
                    selColor);
            }
        }

        void DrawMovingPiece(Matrix camProjection,
            Vector3 cameraPosition,
            Effect linesFx,
            Vector3 outlineColor,
            Vector3 selColor)
        {
            // Places the dragged piece at the 3D board point under dragPosition; the position is
            // written on the piece itself, so it persists after drawing.
            if (dragInProgress && selectedItem > -1)
            {
                // set the piece to right position
                Vector3 pos = board.Convert2dTo3d(dragPosition, cameraPosition);

                Pair<int, int> item = items[selectedItem];
                Piece currentp = board.GetPiece(item.First, item.Second);
                currentp.Position = pos;
                // set view to which piece it goes
                if (!Contains(dragPosition) && board.DropIsPossible(currentp))
                {
                    // Outside the browser, and where the board reports that a drop is possible,
                    // the piece is snapped before drawing so it is shown at the snapped position.
                    board.SnapPosition(currentp);
                }
                // The selection colour applies to this draw only; the outline colour is set back
                // for the pieces drawn afterwards.
                SetLinesColor(linesFx, selColor);
                board.DrawMovingPiece(fx, camProjection, null, currentp, !Contains(dragPosition), linesFx);
                SetLinesColor(linesFx, outlineColor);
            }
        }

        void SetLinesColor(Effect linesEffect, Vector3 color)
        {
            // BasicEffect takes the colour as DiffuseColor; any other effect receives it through
            // its FixedColor parameter as an opaque (r, g, b, 1).
            if (linesEffect is BasicEffect)
            {
                (linesEffect as BasicEffect).DiffuseColor = color;
            }
            else
                linesEffect.Parameters["FixedColor"].SetValue(color.X * Vector4.UnitX +
                    color.Y * Vector4.UnitY +
                    color.Z * Vector4.UnitZ +
                    Vector4.UnitW);

        }


        /// <summary>
        /// Serialize into an XML
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Writes layout options, scroll and selection state as attributes and one piece
            // element per item in list order, which ReadXml reads back.
            writer.WriteStartElement("browser");
            writer.WriteAttributeString("orientation", orientation.ToString());
            writer.WriteAttributeString("side", side.ToString());
            writer.WriteAttributeString("thickness", thickness.ToString());
            writer.WriteAttributeString("visibility", visibility.ToString());
            writer.WriteAttributeString("pieces", items.Count.ToString());
            writer.WriteAttributeString("firstvisible", firstVisibleItem.ToString());
            writer.WriteAttributeString("selecteditem", selectedItem.ToString());
            foreach (Pair<int, int> item in items)
            {
                writer.WriteStartElement("piece");
                writer.WriteAttributeString("row", item.First.ToString());
                writer.WriteAttributeString("col", item.Second.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Deserialize from an XML body
        /// </summary>
        /// <param name="xmlNode"></param>
        public void ReadXml(XElement xmlNode)
        {
            // Each attribute falls back to a default when missing; int.Parse throws on text that
            // is not a number.
            XAttribute attr = xmlNode.Attribute("orientation");
            orientation = attr != null ? ReadOrientation(attr.Value) : DrawOrientation.Vertical;
            attr = xmlNode.Attribute("side");
            side = attr != null ? ReadSide(attr.Value) : DrawSide.Left;
            attr = xmlNode.Attribute("thickness");
            // thickness is read before visibility because ReadVisibility divides by Thickness when
            // it sets openingAmount.
            thickness = attr != null ? int.Parse(attr.Value) : 1;
            attr = xmlNode.Attribute("visibility");
            visibility = attr != null ? ReadVisibility(attr.Value) : VisibilityState.Open;
            attr = xmlNode.Attribute("pieces");
            if (attr != null)
                int.Parse(attr.Value);
            attr = xmlNode.Attribute("firstvisible");
            firstVisibleItem = attr != null ? int.Parse(attr.Value) : 0;
            attr = xmlNode.Attribute("selecteditem");
            // Without a stored selection the first visible item becomes selected.
            selectedItem = attr != null ? int.Parse(attr.Value) : firstVisibleItem;

            // Pieces are appended to the current list and counter, so this expects a browser whose
            // list is still empty, as after construction; child elements other than piece are
            // skipped.
            if (xmlNode.HasElements)
            {
                // check the child nodes
                foreach (XElement pieceNode in xmlNode.Elements())
                {
                    switch (pieceNode.Name.ToString())
                    {
                        case "piece":
                            ReadPiece(pieceNode);
                            break;
                    }
                }
            }
            // Fields are assigned directly, bypassing the property setters, so Resize is called
            // here to rebuild the rectangle, projection and slot count for the loaded layout.
            openingAmount = visibility == VisibilityState.Open ? 1 : piecePercentageVisibleWhenClosed/Thickness;
            Resize();
        }

        /// <summary>
        /// Unrecognised text falls back to Vertical.
        /// </summary>
        private DrawOrientation ReadOrientation(string value)
        {
            switch (value)
            {
                case "Horizontal":
                    return DrawOrientation.Horizontal;
                case "Vertical":
                default:
                    return DrawOrientation.Vertical;
            }
        }
        /// <summary>
        /// Top and Bottom map to the same values as Left and Right; unrecognised text gives Left.
        /// </summary>
        private DrawSide ReadSide(string value)
        {
            switch (value)
            {
                case "Right":
                    return DrawSide.Right;
                case "Left":
                default:
                    return DrawSide.Left;
                case "Top":
                    return DrawSide.Top;
                case "Bottom":
                    return DrawSide.Bottom;
            }
        }
        private VisibilityState ReadVisibility(string value)
        {
            // Transitional states load as their end states, so a browser saved mid-animation comes
            // back Closed or Open; the sliding states and unrecognised text load as Open.
            switch (value)
            {
                case "Closed":
                case "Closing":
                    openingAmount = piecePercentageVisibleWhenClosed/Thickness;
                    return VisibilityState.Closed;
                case "Open":
                case "Opening":
                default:
                    openingAmount = 1;
                    return VisibilityState.Open;
            }
        }
        private void ReadPiece(XElement xmlNode)
        {
            XAttribute attr = xmlNode.Attribute("row");
            int pieceRow = attr != null ? int.Parse(attr.Value) : -1;
            attr = xmlNode.Attribute("col");
            int pieceCol = attr != null ? int.Parse(attr.Value) : -1;
            // Entries with a missing or negative row or column add neither an item nor a count.
            if (pieceRow >= 0 && pieceCol >= 0)
            {
                items.Add(new Pair<int, int>(pieceRow, pieceCol));
                itemsInBrowser++;
            }
        }

        /// <summary>
        /// Sorts the corners first, then the borders
        /// </summary>
        public void SortBorders()
        {
            // Sort corners first
            int cornersLast = 0;
            // Moves corner pieces to the front, ahead of cornersLast; i is not advanced after a
            // move, so the slot, which now holds another item, is examined again.
            for (int i = 0; i < items.Count; )
            {
                Pair<int, int> item = items[i];
                Piece p = board.GetPiece(item.First, item.Second);
                if (p.IsCorner)
                {
                    if (i != cornersLast)
                    {
                        RemovePiece(i);
                        InsertPiece(cornersLast, item);
                        cornersLast++;
                    }
                    else
                    {
                        i++;
                        cornersLast++;
                    }
                }
                else
                {
                    i++;
                }
            }
            // Sort borders last
            for (int i = cornersLast; i < items.Count; )
            {
                // The second pass starts after the corners and gathers border pieces right behind
                // them with the same remove-and-insert step; cornersLast keeps growing, so it
                // marks the end of corners and borders together.
                Pair<int, int> item = items[i];
                Piece p = board.GetPiece(item.First, item.Second);
                if (p.IsBorder)
                {
                    if (i != cornersLast)
                    {
                        RemovePiece(i);
                        InsertPiece(cornersLast, item);
                        cornersLast++;
                    }
                    else
                    {
                        i++;
                        cornersLast++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }
        /// <summary>
        /// Sets all the piece rotations to 0
        /// </summary>
        public void Reorientate()
        {
            // Only pieces still in the browser are reset; pieces on the board keep their
            // rotations.
            foreach (Pair<int, int> item in items)
            {
                Piece p = board.GetPiece(item.First, item.Second);
                p.Rotations = 0;
            }
        }

    }
}
