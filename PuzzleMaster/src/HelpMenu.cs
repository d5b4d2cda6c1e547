/*
 * Shows a flickable menu of four puzzle aids and, when the use icon is pressed, switches the
 * chosen aid on in the puzzle screen and returns to it. Select receives that puzzle screen as its
 * first argument, so it must run before Use or Icon read the puzzleScreen field. Icon and
 * IsIconEnabled work as a pair: Icon draws slot 7 with IconDisable when the chosen aid is already
 * showing, and IsIconEnabled treats that texture as disabled. Slot 0 goes back to the in-game
 * menu.
 */
using FairyEngine;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace PuzzleMaster
{
    public class HelpMenu : FlickMenu, IGameScreen
    {
        /// <summary>
        /// Format applied to every help photo below.
        /// </summary>
        private const FairyEngine.Photo.Format format = FairyEngine.Photo.Format.Icon;
        private List<Photo> icons;
        private List<Photo> photos;
        private PuzzleScreen puzzleScreen;
        private SoundEffect useSound;

        public HelpMenu()
            : base("Select Help")
        {
            // Eight icon slots matched by index in ClickIcon and PlayIconSound: slot 0 is back,
            // slot 7 is use, and slots 1 to 6 hold null.
            icons = new List<Photo>
                {
                new Photo("textures/back", null, Photo.Format.NoModify),
                null,
                null,
                null,
                null,
                null,
                null,
                new Photo("textures/use", null, Photo.Format.NoModify)
                };

            // Order matters: Use maps CurrentPhoto 0 to 3 onto these entries in the same order, so
            // inserting a photo shifts which aid each one turns on.
            photos = new List<Photo>
                {
                new Photo("textures/sortborders", "Sort Browser", new string[] {"Puts borders", "at the top of the browser"}, format),
                new Photo("textures/showshapes", "Show Shapes", new string[] {"Displays the shapes of pieces", "on the board"}, format),
                new Photo("textures/reorientate", "Reorientate", new string[] {"Gives pieces in the browser", "their correct orientation"}, format),
                new Photo("textures/misplaced", "Show Misplaced", new string[] {"Highlights pieces", "placed incorrectly on the board"}, format),
                };
        }

        public override void Select(object[] args)
        {
            base.Select(args);

            // The highlight is reset to slot 0 each time the menu is entered.
            CurrentIcon = 0;

            // Without an argument the puzzle screen from the previous selection is kept; an
            // argument of another type sets the field to null.
            if (args != null && args.Length >= 1)
            {
                puzzleScreen = args[0] as PuzzleScreen;
            }

            // The tap sound is loaded on every selection and is played only by PlayIconSound for
            // slot 7.
            useSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/tap");
        }

        public override string Name
        {
            get { return "HelpMenu"; }
        }

        protected override List<Photo> InitializePhotos()
        {
            return photos;
        }

        protected override Texture2D TextureMask
        {
            get
            {
                return null;
            }
        }

        protected override bool IsLocked(int index)
        {
            return false;
        }

        protected override List<Photo> InitializeIcons()
        {
            return icons;
        }

        protected override bool IsIconVisible(int icon)
        {
            return true;
        }

        protected override bool IsIconEnabled(int icon)
        {
            // The use icon is disabled while it is drawn so.
            return Icon(icon) != IconDisable;
        }

        protected override void ClickIcon(int icon)
        {
            switch (icon)
            {
                case 0:
                    GameScreenManager.Instance.Select("InGameMenu");
                    break;
                case 7:
                    Use();
                    break;
            }
        }

        private void Use()
        {
            // Each aid is called with true; for CurrentPhoto 1 and 3, Icon and IsIconEnabled keep
            // this from running while that aid is already on.
            switch (CurrentPhoto)
            {
                case 0:
                    puzzleScreen.SortBorders(true);
                    break;
                case 1:
                    puzzleScreen.ShowShapes(true);
                    break;
                case 2:
                    puzzleScreen.Reorientate(true);
                    break;
                case 3:
                    puzzleScreen.ShowMisplaced(true);
                    break;
            }
            // The puzzle screen is reselected even when CurrentPhoto matches no case.
            GameScreenManager.Instance.Select("PuzzleScreen");
        }

        protected override void PlayIconSound(int icon)
        {
            // Slot 7 plays the tap sound; every other slot keeps the base sound.
            if (icon == 7)
                useSound.Play();
            else
                base.PlayIconSound(icon);
        }

        /// <summary>
        /// The use icon appears disabled while Show Shapes or Show Misplaced is already active,
        /// and IsIconEnabled then keeps Use from running.
        /// </summary>
        protected override Texture2D Icon(int icon)
        {
            if (icon == 7)
            {
                if (CurrentPhoto == 1 && puzzleScreen.IsShowingShapes)
                    return IconDisable;
                if (CurrentPhoto == 3 && puzzleScreen.IsShowingMisplaced)
                    return IconDisable;
            }
            return base.Icon(icon);
        }
    }
}
