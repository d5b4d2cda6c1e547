/*
 * Offers three puzzle sizes for the picture chosen on the previous screen and starts the puzzle
 * with the selected one. Select takes the picture file from its first argument and loads it into
 * textureMask. Ordinary names come from content, while names starting "zzz_" come from storage
 * through the LoadCustomPhoto callback. It then rebuilds the three size choices from that
 * texture's shape. Play passes the picture file and the index of the chosen size to the puzzle
 * screen, and the picture icon returns to the photo menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyEngine;
using Format = FairyEngine.Photo.Format;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using EasyStorage;

namespace JigsawGuru
{
    /// <summary>
    /// This screen lets the player choose the number of pieces for a picture.
    /// </summary>
    public class PieceMenu : FlickMenu, IGameScreen
    {
        #region Constants

        private const Format iconFormat = Format.jpeg;

        #endregion

        #region Fields

        private List<Photo> icons;
        private string pictureFile;
        private Texture2D textureMask;
        private List<Photo> photos;

        #endregion

        #region Initialization

        public PieceMenu()
            : base("Select Number of Pieces")
        {
            // Slot 0 is the back-to-photo-menu icon and slot 7 play, matching the cases in
            // ClickIcon.
            this.icons = new List<Photo>
            {
                new Photo("textures/picture", null, iconFormat),
                null,
                null,
                null,
                null,
                null,
                null,
                new Photo("textures/play", null, iconFormat)
            };

            // Capacity for the three size choices that InitializePhotos adds.
            this.photos = new List<Photo>(3);
        }

        #endregion

        /// <summary>
        /// Gets the name of this screen.
        /// </summary>
        public override string Name
        {
            get { return "PieceMenu"; }
        }

        public override void Select(params object[] args)
        {
            base.Select(args);
            if (args.Length > 0)
            {
                this.pictureFile = args[0] as string;
                // Names without the "zzz_" prefix are content assets loaded with a ".jpg"
                // extension; prefixed names are read from storage as name + ".jpg".
                if (! this.pictureFile.StartsWith("zzz_"))
                {
                    this.textureMask = Renderer.Instance.LoadTexture(this.contentMgr, this.pictureFile, ".jpg");
                }
                else
                {
                    try
                    {
                        Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, this.pictureFile + ".jpg", LoadCustomPhoto);
                    }
                    catch
                    {
                        // A failure reading the stored picture falls back to a plain white texture
                        // so the size choices can still be built.
                        this.textureMask = Renderer.Instance.LoadTexture(this.contentMgr, "textures/white");                        
                    }
                }
                // Must run after textureMask is set, since the landscape or portrait choice reads
                // its size.
                this.photos = InitializePhotos();
                foreach (Photo photo in this.photos)
                {
                    photo.Load(this.contentMgr);
                }
            }
        }

        private void LoadCustomPhoto(Stream stream)
        {
            // Callback for Serializer.Load; builds the texture from the stored stream under the
            // picture file's name.
            this.textureMask = Renderer.Instance.LoadTextureFromStream(stream, this.pictureFile, true);
        }

        protected override List<Photo> InitializePhotos()
        {
            // Clears in place so the returned list is the same instance the field holds.
            this.photos.Clear();
            // A null texture, or one at least as wide as tall, gets landscape grids: e.g. 1024x768
            // yields 4x3, 8x6 and 12x9, while 768x1024 yields 3x4, 6x8 and 9x12.
            if ((this.textureMask == null) || (this.textureMask.Width >= this.textureMask.Height))
            {
                this.photos.Add(new Photo("textures/4x3small", "4x3", iconFormat));
                this.photos.Add(new Photo("textures/8x6small", "8x6", iconFormat));
                this.photos.Add(new Photo("textures/12x9small", "12x9", iconFormat));
            }
            else
            {
                this.photos.Add(new Photo("textures/3x4small", "3x4", iconFormat));
                this.photos.Add(new Photo("textures/6x8small", "6x8", iconFormat));
                this.photos.Add(new Photo("textures/9x12small", "9x12", iconFormat));
            }
            return this.photos;
        }

        protected override Texture2D TextureMask
        {
            get 
            {
                return this.textureMask;
            }
        }

        protected override bool IsLocked(int index)
        {
            return false;
        }

        protected override List<Photo> InitializeIcons()
        {
            return this.icons;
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
                // Return to photo menu
                case 0:
                    GameScreenManager.Instance.Select("PhotoMenu", null);
                    break;
                case 7:
                    // CurrentPhoto is the index into the three-entry size list, telling the puzzle
                    // screen which grid from InitializePhotos was picked.
                    GameScreenManager.Instance.Select("PuzzleScreen", pictureFile, this.CurrentPhoto);
                    break;
            }
        }
    }
}
