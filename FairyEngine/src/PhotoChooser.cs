/*
 * Holds one shared photo texture through a single instance. Photo is assigned and read directly.
 * Reset drops the reference by setting it to null and does not dispose the texture.
 */
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
    public sealed class PhotoChooser
    {
        private PhotoChooser()
        {
        }

        public static PhotoChooser Instance
        {
            get { return instance; }
        }

        private static readonly PhotoChooser instance = new PhotoChooser();
        private Texture2D photo;

        public Texture2D Photo
        {
            get { return photo; }
            set { photo = value; }
        }

        public void Initialize()
        {
        }

        public void Reset()
        {
            photo = null;
        }

        public void Show()
        {
        }
    }
}
