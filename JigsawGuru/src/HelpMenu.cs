/*
 * Shows a flickable list of four puzzle aids and applies the chosen one to a puzzle screen before
 * returning to it. Select records the PuzzleScreen passed as the first argument and loads the tap
 * sound. ClickIcon routes the "use" icon to Use, which switches on CurrentPhoto to call one
 * PuzzleScreen method. Icon and PlayIconSound read the same puzzleScreen and CurrentPhoto to pick
 * the use icon's texture and sound. Select must therefore run with a PuzzleScreen argument before
 * either is reached.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace JigsawGuru {
    /// <summary>
    /// The help screen.
    /// </summary>
    public class HelpMenu : FlickMenu, FairyEngine.IGameScreen {
        private const FairyEngine.Photo.Format iconFormat = FairyEngine.Photo.Format.FixedSizeFromFile;
        private const FairyEngine.Photo.Format photoFormat = FairyEngine.Photo.Format.FixedSizeFromFile;

        /// <summary>
        /// Eight slots indexed by icon number; only slot 0 (back) and slot 7 (use) hold textures,
        /// and the null entries keep those two at the indices that ClickIcon, PlayIconSound and
        /// Icon test for.
        /// </summary>
        List<FairyEngine.Photo> icons;
        List<FairyEngine.Photo> photos;

        public HelpMenu()
            : base("Select Help") {
            icons = new List<FairyEngine.Photo>() {
                new FairyEngine.Photo("textures/back", null, iconFormat),
                null,
                null,
                null,
                null,
                null,
                null,
                new FairyEngine.Photo("textures/use", null, iconFormat)
            }; 
            
            // The list order fixes the CurrentPhoto values that Use and Icon switch on: 0 sort
            // borders, 1 show shapes, 2 reorientate, 3 show misplaced.
            photos = new List<FairyEngine.Photo>() {
                new FairyEngine.Photo("textures/sortborders", "Sort Browser", new string[]{"Puts borders", "at the top of the browser"}, photoFormat),
                new FairyEngine.Photo("textures/showshapes", "Show Shapes", new string[]{"Displays the shapes of pieces", "on the board" }, photoFormat),
                new FairyEngine.Photo("textures/reorientate", "Reorientate", new string[]{"Gives pieces in the browser", "their correct orientation"}, photoFormat),
                new FairyEngine.Photo("textures/misplaced", "Show Misplaced", new string[]{"Highlights pieces", "placed incorrectly on the board"}, photoFormat),
            };
        }

        #region Base Class Override
        public override void Select(object[] args) {
            base.Select(args);
            // Starts with the "use" icon highlighted, so the default action is to apply the
            // selected aid.
            CurrentIcon = 7;

            // The "as" cast leaves puzzleScreen null when the first argument is not a
            // PuzzleScreen; with null or empty args the value from the previous Select is kept.
            if (args != null && args.Length >= 1) {
                puzzleScreen = args[0] as PuzzleScreen;
            }

            useSound = FairyEngine.SoundPlayer.Instance.LoadSound(contentMgr, "sounds/tap");
        }
        #endregion Base Class Override

        #region IGameScreen Members implementation

        public override string Name {
            get { return "HelpMenu"; }
        }

        protected override List<FairyEngine.Photo> InitializePhotos() {
            return photos;
        }

        #endregion IGameScreen Members implementation

        #region Overrides of base class (IconsMenu)
        protected override Texture2D TextureMask {
            get { return null; }
        }

        protected override bool IsLocked(int index) {
            return false;
        }

        protected override List<FairyEngine.Photo> InitializeIcons() {
            return icons;
        }

        protected override bool IsIconVisible(int icon) {
            return true;
        }

        protected override bool IsIconEnabled(int icon) {
            return true;
        }

        protected override void ClickIcon(int icon) {
            switch (icon) {
                case 0: // back
                    FairyEngine.GameScreenManager.Instance.Select("InGameMenu", null);
                    break;
                case 7: // use
                    Use();
                    break;
            }
        }

        /// <summary>
        /// Each aid is applied by passing true to the matching PuzzleScreen method; control then
        /// returns to "PuzzleScreen" for any CurrentPhoto value, even one no case matches.
        /// </summary>
        private void Use() {
            switch (CurrentPhoto) {
                case 0: // sort borders
                    puzzleScreen.SortBorders(true);
                    break;

                case 1: // show shapes
                    puzzleScreen.ShowShapes(true);
                    break;

                case 2: // reorientate pieces
                    puzzleScreen.Reorientate(true);
                    break;

                case 3: // show misplaced pieces
                    puzzleScreen.ShowMisplaced(true);
                    break;
            }

            FairyEngine.GameScreenManager.Instance.Select("PuzzleScreen", null);
        }

        /// <summary>
        /// Only the use icon plays the tap sound loaded in Select; every other icon falls through
        /// to the base sound.
        /// </summary>
        protected override void PlayIconSound(int icon) {
            if (icon == 7) {
                useSound.Play();
            }
            else {
                base.PlayIconSound(icon);
            }
        }

        PuzzleScreen puzzleScreen;
        SoundEffect useSound;

        /// <summary>
        /// The use icon is drawn with IconDisable when the selected aid is already active: photo 1
        /// while shapes are showing, photo 3 while misplaced pieces are highlighted. Photos 0 and 2
        /// always keep the normal texture.
        /// </summary>
        protected override Texture2D Icon(int icon) {
            if (icon == 7) {
                if (CurrentPhoto == 1 && puzzleScreen.IsShowingShapes) {
                    return IconDisable;
                }
                if (CurrentPhoto == 3 && puzzleScreen.IsShowingMisplaced) {
                    return IconDisable;
                }
            }

            return base.Icon(icon);
        }
        #endregion Overrides of base class (IconsMenu)
    }
}
