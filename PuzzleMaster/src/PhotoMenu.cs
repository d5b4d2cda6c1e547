/*
 * Lets the player flick through twenty thumbnail pictures and pick one to build as a puzzle. In
 * trial mode only the first four pictures can be used, and choosing a locked one with the pieces
 * icon opens the marketplace instead of going on. The chosen picture's Filename is passed to the
 * piece menu through GoToNextScreen, and slot 0 returns to the main menu.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using FairyEngine;

namespace PuzzleMaster
{
    public class PhotoMenu : FlickMenu, IGameScreen
    {
        /// <summary>
        /// Thumbnail format used for every photo in the list.
        /// </summary>
        private const Photo.Format format = Photo.Format.Thumbnail;
        private List<Photo> icons;
        private List<Photo> photos;
        public PhotoMenu()
            : base("Select Picture")
        {
            // Eight icon slots indexed by ClickIcon: slot 0 returns to the main menu, slot 7 goes
            // on to piece selection, and slots 1 to 6 are null.
            icons = new List<Photo>
                {
                new Photo("textures/mainmenu", null, Photo.Format.NoModify),
                null,
                null,
                null,
                null,
                null,
                null,
                new Photo("textures/pieces", null, Photo.Format.NoModify)
                };

            // List index is the CurrentPhoto value used by IsLocked and GoToNextScreen, so the
            // first four entries are the ones playable in trial mode.
            photos = new List<Photo>
            {
                new Photo("photos/thumbnails/brycecanyon", "Bryce Canyon", new string[] {"Utah, USA"}, format),
                new Photo("photos/thumbnails/centralpark", "Central Park", new string[] {"New York City, USA"}, format),
                new Photo("photos/thumbnails/delicatearch", "Delicate Arch", new string[] {"Arches National Park", "Utah, USA"}, format),
                new Photo("photos/thumbnails/goldengate", "Golden Gate Bridge", new string[] {"San Francisco", "California, USA"}, format),
                new Photo("photos/thumbnails/gordes", "Gordes", new string[] {"Vaucluse, France"}, format),
                new Photo("photos/thumbnails/grandcanyon", "Grand Canyon", new string[] {"Arizona, USA"}, format),
                new Photo("photos/thumbnails/highway1", "Highway 1", new string[] {"California, USA"}, format),
                new Photo("photos/thumbnails/japanesetea", "Japanese Tea Garden", new string[] {"San Francisco", "California, USA"}, format),
                new Photo("photos/thumbnails/manhattan", "Manhattan", new string[] {"New York City, USA"}, format),
                new Photo("photos/thumbnails/missionsb", "Mission Santa Barbara", new string[] {"Santa Barbara", "California, USA"}, format),
                new Photo("photos/thumbnails/monumentvalley", "Monument Valley", new string[] {"Arizona/Utah, USA"}, format),
                new Photo("photos/thumbnails/notredamemontreal", "Notre Dame Basilica", new string[] {"Montreal, Canada"}, format),
                new Photo("photos/thumbnails/notredameparis", "Notre Dame de Paris", new string[] {"Paris, France"}, format),
                new Photo("photos/thumbnails/spiderrock", "Spider Rock", new string[] {"Canyon de Chelly", "Arizona, USA"}, format),
                new Photo("photos/thumbnails/stanleypark", "Stanley Park", new string[] {"Vancouver", "Canada"}, format),
                new Photo("photos/thumbnails/statueofliberty", "Statue of Liberty", new string[] {"New York City, USA"}, format),
                new Photo("photos/thumbnails/vancouver", "Vancouver", new string[] {"Canada"}, format),
                new Photo("photos/thumbnails/venice", "Venice", new string[] {"California, USA"}, format),
                new Photo("photos/thumbnails/venicebeach", "Venice Beach", new string[] {"California, USA"}, format),
                new Photo("photos/thumbnails/yellowstone", "Yellowstone", new string[] {"Wyoming, USA"}, format),
                };
        }

        protected override bool IsLocked(int index)
        {
            // If in trial mode then lock all photos except the first four.
            if (!GuideHelpers.IsTrialMode)
                return false;

            // Example: in trial mode index 3 returns false while index 4 or 19 returns true;
            // outside trial mode every index returns false.
            switch (index)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return false;

                default:
                    return true;
            }
        }

        public override string Name
        {
            get { return "PhotoMenu"; }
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
            return true;
        }

        protected override void ClickIcon(int icon)
        {
            switch (icon)
            {
                case 0:
                    GameScreenManager.Instance.Select("MainMenu");
                    break;
                case 7:
                    NextPage();
                    break;
            }
        }

        private void NextPage()
        {
            // The lock is rechecked at click time, so in trial mode a locked picture does not
            // reach the piece menu through this path.
            if (!IsLocked(CurrentPhoto))
                GoToNextScreen();
            else
                GuideHelpers.ShowMarketplace();
        }

        public override IGameScreen GoToNextScreen()
        {
            // The selected photo's Filename is the argument the piece menu receives, and the
            // screen returned by Select is passed back to the caller.
            return GameScreenManager.Instance.Select("PieceMenu", photos[CurrentPhoto].Filename);
        }
    }
}
