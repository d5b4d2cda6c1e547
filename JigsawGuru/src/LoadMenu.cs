/*
 * Builds the load screen's list of saved games from storage and lets the player resume or delete
 * one. On each selection, ResetPhotos scans storage for "*.info.xml" files. For each file,
 * LoadInfo parses it into the shared savedGameInfo field, and CreatePhoto turns that into a Photo,
 * preferring a stored screenshot over the content image. The icon row offers main menu, delete and
 * play. Delete goes through a confirmation whose callback removes the game's files and rescans,
 * and play hands the selected photo's Filename to the puzzle screen.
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
    /// This screen lists the saved games to load or delete.
    /// </summary>
    public class LoadMenu : FlickMenu, IGameScreen
    {
        #region Constants

        /// <summary>
        /// Format passed to each icon Photo built in the constructor.
        /// </summary>
        private const Format iconFormat = Format.jpeg;

        #endregion

        #region Fields

        private List<Photo> icons;
        private List<Photo> photos;
        private readonly string[] deleteText;
        /// <summary>
        /// One-element argument array reused for each confirmation request; slot 0 holds the index
        /// of the photo the delete applies to.
        /// </summary>
        private object[] deleteParams;
        /// <summary>
        /// Set by LoadInfo during Serializer.Load and read right after by CreatePhoto; it only
        /// carries data between those two calls for one file.
        /// </summary>
        private SavedGameInfo savedGameInfo;

        #endregion

        #region Initialization

        public LoadMenu()
            : base("Select Game to Load")
        {
            // Eight icon slots whose positions are the numbers used by IsIconEnabled and
            // ClickIcon: 0 main menu, 1 delete, 7 play, with nulls filling slots 2 to 6.
            this.icons = new List<Photo>
            {
                new Photo("textures/mainmenu", null, iconFormat),
                new Photo("textures/delete", null, iconFormat),
                null,
                null,
                null,
                null,
                null,
                new Photo("textures/play", null, iconFormat)
            };

            this.photos = new List<Photo>();
            this.deleteParams = new object[1];
            this.deleteText = new string[] { "Are you sure", "you want to delete", "this saved game?" };
        }

        #endregion

        /// <summary>
        /// Gets the name of this screen.
        /// </summary>
        public override string Name
        {
            get { return "LoadMenu"; }
        }

        protected override List<Photo> InitializePhotos()
        {
            // Returns the same list instance that ResetPhotos clears and refills, so later refills
            // show through this reference.
            return this.photos;
        }

        private void ResetPhotos()
        {
            this.photos.Clear();
            try
            {
                // If listing the files throws, the outer catch leaves the list empty, which
                // disables delete and play.
                string[] gameFiles = Serializer.Instance.GetFiles(ApplicationHelpers.ApplicationShortName, "*.info.xml");
                foreach (string file in gameFiles)
                {
                    // Cleared per file so that if loading does not set it, CreatePhoto hits a null
                    // and that file is skipped instead of reusing the previous game's info.
                    this.savedGameInfo = null;
                    try
                    {
                        // Any exception from loading or building this entry is swallowed by the
                        // inner catch, so one unreadable file drops only that game from the list.
                        Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, file, this.LoadInfo);
                        CreatePhoto();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private void LoadInfo(Stream stream)
        {
            this.savedGameInfo = SavedGameInfo.Load(stream);
        }

        private void CreatePhoto()
        {
            Photo photo = this.savedGameInfo.CreatePhoto();
            if (photo != null)
            {
                // A PhotoName of "photos/beach" gives "beach.shot", and the screenshot looked for
                // is "beach.shot.jpg".
                string path = this.savedGameInfo.PhotoName.Replace("photos/", "") + ".shot";

                try
                {
                    // Falls back to photo.Load from content when no screenshot exists, when
                    // reading it throws, or when the existence check itself throws; in each case
                    // the photo is still added.
                    if (Serializer.Instance.FileExists(ApplicationHelpers.ApplicationShortName, path + ".jpg"))
                    {
                        try
                        {
                            photo.LoadScreenshot(path, Format.jpeg);
                        }
                        catch
                        {
                            photo.Load(this.contentMgr);
                        }
                    }
                    else
                    {
                        photo.Load(this.contentMgr);
                    }
                }
                catch
                {
                    photo.Load(this.contentMgr);
                }

                this.photos.Add(photo);
            }
        }

        protected override Texture2D TextureMask
        {
            get { return null; }
        }

        public override void Select(params object[] args)
        {
            // Emptied before base.Select and refilled after it by ResetPhotos.
            this.photos.Clear();
            base.Select(args);
            ResetPhotos();
            // Puts focus on the play icon in slot 7 after the rescan.
            this.CurrentIcon = 7;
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
            switch (icon)
            {
                case 1:
                case 7:
                    // Delete and play stay disabled until at least one saved game was found.
                    return ((this.photos != null) && (this.photos.Count > 0));
            }
            return true;
        }

        protected override void ClickIcon(int icon)
        {
            switch (icon)
            {
                // Return to main menu
                case 0:
                    GameScreenManager.Instance.Select("MainMenu", null);
                    break;
                case 1:       // Delete game
                    // Captures the current index now, so the callback deletes the photo that was
                    // selected when the icon was clicked.
                    this.deleteParams[0] = this.CurrentPhoto;
                    GameScreenManager.Instance.RequestConfirmation(this.deleteText, null, null, DeleteConfirmed, DeleteCancelled, this.deleteParams);
                    break;
                case 7:         // Play
                    try
                    {
                        // If this throws, for example when CurrentPhoto is outside the list, the
                        // handler rescans, jumps back to the first photo and moves focus to the
                        // main menu icon when no game remains.
                        GameScreenManager.Instance.Select("PuzzleScreen", this.photos[this.CurrentPhoto].Filename);
                    }
                    catch
                    {
                        this.ResetPhotos();
                        this.CurrentPhoto = 0;
                        if (! this.IsIconEnabled(1))
                        {
                            this.CurrentIcon = 0;
                        }
                    }
                    break;
            }
        }

        private void DeleteConfirmed(object[] userParams)
        {
            // The index stored by ClickIcon case 1, boxed by the object array.
            int photoToDelete = (int) userParams[0];

            // Strips directory and last extension from the photo's Filename, e.g. "dir/game1.dat"
            // gives "game1"; the three deletes append their own suffixes to this stem.
            string filePath = System.IO.Path.GetFileNameWithoutExtension(this.photos[photoToDelete].Filename);
            try
            {
                Serializer.Instance.Delete(ApplicationHelpers.ApplicationShortName, filePath + ".xml");
                Serializer.Instance.Delete(ApplicationHelpers.ApplicationShortName, filePath + ".info.xml");
                Serializer.Instance.Delete(ApplicationHelpers.ApplicationShortName, filePath + ".shot.jpg");
            }
            catch 
            {
            }

            // Rescans storage after deleting, resets to the first entry and, if the list is now
            // empty, moves focus from the disabled delete icon to the main menu icon.
            this.ResetPhotos();
            this.CurrentPhoto = 0;
            if (!this.IsIconEnabled(1))
            {
                this.CurrentIcon = 0;
            }
        }

        /// <summary>
        /// Cancelling leaves the list and selection unchanged.
        /// </summary>
        private void DeleteCancelled(object[] userParams)
        {
        }
    }
}
