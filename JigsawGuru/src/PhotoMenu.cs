/*
 * Lists puzzle pictures, both built-in thumbnails and pictures the user added, and starts a puzzle
 * from the selected one. ResetPhotos rebuilds the shared photos list from the built-in entries
 * plus every "*.thumb.jpg" file in storage. Select, the photo-chooser handling in Update, and
 * DeleteConfirmed all call it. Update watches PhotoChooser for a new picture, saves a full image
 * and a quarter-size thumbnail, then reloads and selects it. Deleting a user picture asks for
 * confirmation, removes every storage file whose name starts with its base name, and reloads. In
 * trial mode only the first four entries are playable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace JigsawGuru {
    public class PhotoMenu : FlickMenu, FairyEngine.IGameScreen {
        const FairyEngine.Photo.Format iconFormat = FairyEngine.Photo.Format.FixedSizeFromFile;
        /// <summary>
        /// Public so other code can build photos with the same storage-backed format used for the
        /// picture entries here.
        /// </summary>
        public const FairyEngine.Photo.Format photoFormat = FairyEngine.Photo.Format.FixedSizeFromStorage;

        List<FairyEngine.Photo> icons;
        /// <summary>
        /// Built once in the constructor and copied into photos on every reset. Their filenames all
        /// start with "photos/thumbnails/", so they never pass the "zzz_" test that enables
        /// deletion.
        /// </summary>
        List<FairyEngine.Photo> predefinedPhotos;
        /// <summary>
        /// The single list instance handed out by InitializePhotos and refilled in place, so the
        /// base class keeps a reference that stays current.
        /// </summary>
        List<FairyEngine.Photo> photos;

        public PhotoMenu()
            : base("Select Picture") {
            icons = new List<FairyEngine.Photo>() {
                new FairyEngine.Photo("textures/mainmenu", null, iconFormat),
                null,
                null,
                null,
                null,
                null,
                null,
                new FairyEngine.Photo("textures/pieces", null, iconFormat)
            }; 
            
            predefinedPhotos = new List<FairyEngine.Photo>() {
                new FairyEngine.Photo("photos/thumbnails/brycecanyon", "Bryce Canyon", new string[]{"Utah, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/centralpark", "Central Park", new string[]{"New York City, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/delicatearch", "Delicate Arch", new string[]{"Arches National Park", "Utah, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/goldengate", "Golden Gate Bridge", new string[]{"San Francisco", "California, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/gordes", "Gordes", new string[]{"Vaucluse, France"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/grandcanyon", "Grand Canyon", new string[]{"Arizona, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/highway1", "Highway 1", new string[]{"California, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/japanesetea", "Japanese Tea Garden", new string[]{"San Francisco", "California, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/manhattan", "Manhattan", new string[]{"New York City, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/missionsb", "Mission Santa Barbara", new string[]{"Santa Barbara", "California, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/monumentvalley", "Monument Valley", new string[]{"Arizona/Utah, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/notredamemontreal", "Notre Dame Basilica", new string[]{"Montreal, Canada"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/notredameparis", "Notre Dame de Paris", new string[]{"Paris, France"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/spiderrock", "Spider Rock", new string[]{"Canyon de Chelly", "Arizona, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/stanleypark", "Stanley Park", new string[]{"Vancouver", "Canada"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/statueofliberty", "Statue of Liberty", new string[]{"New York City, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/vancouver", "Vancouver", new string[]{"Canada"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/venice", "Venice", new string[]{"California, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/venicebeach", "Venice Beach", new string[]{"California, USA"}, photoFormat),
                new FairyEngine.Photo("photos/thumbnails/yellowstone", "Yellowstone", new string[]{"Wyoming, USA"}, photoFormat),
            };

            photos = new List<FairyEngine.Photo>();
        }

        /// <summary>
        /// Outside trial mode nothing is locked. In trial mode indices 0 to 3 are open and every
        /// higher index is locked, including user pictures listed after the built-in ones.
        /// </summary>
        protected override bool IsLocked(int index) {
            if (!FairyEngine.GuideHelpers.IsTrialMode) { return false; }

            switch (index) {
                case 0:
                case 1:
                case 2:
                case 3:
                    return false;
                default:
                    return true;
            } 
        }

        #region IGameScreen Members implementation

        public override string Name {
            get { return "PhotoMenu"; }
        }

        protected override List<FairyEngine.Photo> InitializePhotos() {
            return photos;
        }

        readonly string[] deleteText = {
            "This will also delete",
            "the saved games and best times",
            "matching this picture.",
            "Are you sure?"};
        /// <summary>
        /// One reused array; it carries the photo index through the confirmation request into
        /// DeleteConfirmed.
        /// </summary>
        object[] deleteParams = new object[1];

        #endregion IGameScreen Members implementation

        /// <summary>
        /// The built-in entries are reloaded through contentMgr on every call, and user pictures
        /// are appended after them in the order GetFiles returns.
        /// </summary>
        private void ResetPhotos() {
            photos.Clear();
            photos.AddRange(predefinedPhotos);

            foreach (var photo in photos) {
                photo.Load(contentMgr);
            } 

            // A failure in one file skips that picture only; a failure of the whole scan leaves
            // just the built-in list.
            try {
                var files = FairyEngine.Serializer.Instance.GetFiles(FairyEngine.ApplicationHelpers.ApplicationShortName, "*.thumb.jpg");
                foreach (string file in files) {
                    try {
                        // Example: storage file "zzz_a.thumb.jpg" becomes filename "zzz_a.thumb".
                        // This is the same form that Update passes to SetIndexOnPhoto and that
                        // DeleteConfirmed strips to "zzz_a".
                        FairyEngine.Photo photo = new FairyEngine.Photo(file.Replace(".thumb.jpg", ".thumb"), "User Added Picture", null, photoFormat);
                        photo.LoadCustomPhoto();
                        photos.Add(photo);
                    }
                    catch { }
                }
            }
            catch { }
        }

        #region Base Class Override
        public override void Select(object[] args) {
            // Clearing first means the base Select runs while the list is empty; ResetPhotos then
            // fills it.
            photos.Clear();

            base.Select(args);
            ResetPhotos();

            // Starts with the next-page icon highlighted.
            CurrentIcon = 7;
        }
        #endregion Base Class Override

        #region Overrides of base class (IconsMenu)
        protected override Texture2D TextureMask {
            get { return null; }
        }

        protected override List<FairyEngine.Photo> InitializeIcons() {
            return icons;
        }

        protected override bool IsIconVisible(int icon) {
            return true;
        }

        protected override bool IsIconEnabled(int icon) {
            switch (icon) {
                // Delete is enabled only for entries whose filename starts with "zzz_", which
                // excludes every built-in picture.
                case 1: return photos != null && photos[CurrentPhoto].Filename.StartsWith("zzz_");
                // Choosing a library picture is offered only in the full game.
                case 6: return !FairyEngine.GuideHelpers.IsTrialMode;
                default:
                    return true;
            }   
        }

        protected override void ClickIcon(int icon) {
            switch (icon) {
                case 0: // back to main menu
                    FairyEngine.GameScreenManager.Instance.Select("MainMenu", null);
                    break;
                case 1: // delete
                    DeleteCustomPhoto();
                    break;
                case 6: // choose library picture
                    ChooseLibraryPicture();
                    break;
                case 7: // go to next page
                    NextPage();
                    break;
            }
        }

        /// <summary>
        /// A locked picture opens the marketplace instead of the piece menu.
        /// </summary>
        private void NextPage() {
            if (!IsLocked(CurrentPhoto)) {
                GoToNextScreen();
            }
            else {
                FairyEngine.GuideHelpers.ShowMarketplace();
            }
        }

        #endregion Overrides of base class (IconsMenu)

        #region Overrides of base class (FlickMenu)
        public override FairyEngine.IGameScreen GoToNextScreen() {
            // The piece menu receives the selected entry's filename, such as "zzz_a.thumb" for a
            // user picture.
            return FairyEngine.GameScreenManager.Instance.Select("PieceMenu", photos[CurrentPhoto].Filename);
        }
        #endregion Overrides of base class (FlickMenu)

        private void ChooseLibraryPicture() {
            FairyEngine.PhotoChooser.Instance.Show();
        }

        #region Overrides of base class (GameScreen)
        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState) {
            base.Update(deltaTime, kbState, padState, touchState);

            // A non-null chooser photo means the user picked a picture since the last frame. It is
            // handled once, then cleared by Reset.
            if (FairyEngine.PhotoChooser.Instance.Photo != null) {
                try {
                    string name = FairyEngine.PhotoChooser.Instance.Photo.Name;
                    // Both save callbacks read the chooser photo directly, so Reset must come
                    // after them. The ".thumb.jpg" name is the one ResetPhotos scans for.
                    FairyEngine.Serializer.Instance.Save(FairyEngine.ApplicationHelpers.ApplicationShortName, name + ".jpg", this.SaveCustomPicture);
                    FairyEngine.Serializer.Instance.Save(FairyEngine.ApplicationHelpers.ApplicationShortName, name + ".thumb.jpg", this.SaveCustomThumbnail);
                    ResetPhotos();
                    // Selects the new picture using the filename ResetPhotos derived from the
                    // saved thumbnail; if it is not found, CurrentPhoto is left unchanged.
                    SetIndexOnPhoto(name + ".thumb");
                }
                catch { }

                // Runs even when saving failed, so a failed picture is not retried every frame.
                FairyEngine.PhotoChooser.Instance.Reset();
            }
        }

        private void SaveCustomPicture(Stream stream) {
            var texture = FairyEngine.PhotoChooser.Instance.Photo;
            texture.SaveAsJpeg(stream, texture.Width, texture.Height);
        }

        private void SaveCustomThumbnail(Stream stream) {
            var texture = FairyEngine.PhotoChooser.Instance.Photo;
            // Quarter size in each dimension, so a 1600×1200 pick gives a 400×300 thumbnail.
            texture.SaveAsJpeg(stream, texture.Width / 4, texture.Height / 4);
        }

        /// <summary>
        /// Linear search for the first exact filename match. It returns false and leaves
        /// CurrentPhoto alone when none matches.
        /// </summary>
        private bool SetIndexOnPhoto(string name) {
            int index = 0;
            foreach (var photo in photos) {
                if (photo.Filename == name) {
                    CurrentPhoto = index;
                    return true;
                }

                ++index;
            }

            return false;
        }
        #endregion Overrides of base class (GameScreen)

        /// <summary>
        /// Built-in pictures are silently ignored; the index is captured now because the
        /// confirmation arrives later through a callback.
        /// </summary>
        private void DeleteCustomPhoto() {
            if (!photos[CurrentPhoto].Filename.StartsWith("zzz_")) { return; }

            deleteParams[0] = CurrentPhoto;
            FairyEngine.GameScreenManager.Instance.RequestConfirmation(
                deleteText, null, null,
                this.DeleteConfirmed, this.DeleteCancelled, deleteParams);
        }

        private void DeleteConfirmed(object[] userParams) {
            int index = (int)userParams[0];
            // "zzz_a.thumb" gives "zzz_a", so the full image "zzz_a.jpg", the thumbnail and any
            // other file starting with that name are all deleted.
            string base_filename = Path.GetFileNameWithoutExtension(photos[index].Filename);
            try {
                var files = FairyEngine.Serializer.Instance.GetFiles(FairyEngine.ApplicationHelpers.ApplicationShortName, "*");
                // Matching is a plain prefix test on every file in the application's storage.
                files = files.Where(fileName => fileName.StartsWith(base_filename)).ToArray();

                foreach (string file in files) {
                    try {
                        FairyEngine.Serializer.Instance.Delete(FairyEngine.ApplicationHelpers.ApplicationShortName, file);
                    }
                    catch { }
                }
            }
            catch { }

            // After the reload the list is one shorter. If the deleted entry was last, the index
            // would point past the end, so it wraps to the first picture.
            ResetPhotos();

            if (CurrentPhoto >= photos.Count) {
                CurrentPhoto = 0;
            }

            // When the new current picture is built-in, delete is disabled and the highlight moves
            // to next page.
            if (!IsIconEnabled(1)) {
                CurrentIcon = 7;
            }
        }

        private void DeleteCancelled(object[] userParams) {
        }
    }

}
