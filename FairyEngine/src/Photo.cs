using System.IO;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
    /// <summary>
    /// Class for storing and retrieving game photos.
    /// </summary>
    public class Photo
    {
        /// <summary>
        /// Defines the photo storage format.
        /// </summary>
        public enum Format
        {
            xnb,
            jpeg,
            png,
            // The editions' names for these ways, by what the pictures are: icons and menu art
            // come through the content pipeline, photos and thumbnails as raw .jpg files.
            NoModify = xnb,
            Icon = xnb,
            Stretch = xnb,
            FixedSizeFromFile = xnb,
            Thumbnail = jpeg,
            Image = jpeg,
            External = jpeg,
            FixedSizeFromStorage = jpeg
        }

        /// <summary>
        /// The unique filename.
        /// </summary>
        private readonly string filename;

        /// <summary>
        /// The title.
        /// </summary>
        private readonly string title;

        /// <summary>
        /// The description of the photo.
        /// </summary>
        private readonly string[] description;

        /// <summary>
        /// The texture representation.
        /// </summary>
        private Texture2D thumbnail;

        /// <summary>
        /// The format
        /// </summary>
        private readonly Format format;

        /// <summary>
        /// Initializes a new instance of the <see cref="Photo" /> class.
        /// </summary>
        /// <param name="filename">The filename (of thumbnail or custom photo); <c>null</c> for screenshots.</param>
        /// <param name="title">The title.</param>
        /// <param name="format">Format of the file.</param>
        public Photo(string filename, string title, Format format)
        {
            this.filename = filename;
            this.title = title;
            this.format = format;
            // -π/2 is the starting phase of the scale animation.
            this.ScalePhase = -MathHelper.PiOver2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Photo" /> class, loaded through the
        /// content pipeline.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="title">The title.</param>
        public Photo(string filename, string title)
            : this(filename, title, Format.xnb)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Photo" /> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="format">Format of the file.</param>
        public Photo(string filename, string title, string[] description, Format format)
            : this(filename, title, format)
        {
            this.description = description;
        }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        public string Filename
        {
            get
            {
                return filename;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string[] Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        public Texture2D Thumbnail
        {
            get
            {
                return thumbnail;
            }
        }

        /// <summary>
        /// Gets or sets the scale phase.
        /// </summary>
        public float ScalePhase { get; set; }

        /// <summary>
        /// Loads the specified content manager.
        /// </summary>
        /// <param name="contentMgr">The content manager.</param>
        public void Load(ContentManager contentMgr)
        {
            // Screenshots have no file name and are loaded through LoadScreenshot instead.
            if (filename == null)
            {
                return;
            }

            // Each format picks the file extension used to load the texture; xnb passes no
            // extension.
            switch (format)
            {
                case Format.xnb:
                    thumbnail = Renderer.Instance.LoadTexture(contentMgr, filename);
                    break;
                case Format.jpeg:
                    thumbnail = Renderer.Instance.LoadTexture(contentMgr, filename, ".jpg");
                    break;
                case Format.png:
                    thumbnail = Renderer.Instance.LoadTexture(contentMgr, filename, ".png");
                    break;
            }
        }

        /// <summary>
        /// Loads the screenshot file with the specified photo format.
        /// </summary>
        /// <param name="screenshotName">Name of the screenshot file.</param>
        /// <param name="format">The photo format.</param>
        public void LoadScreenshot(string screenshotName, Format format)
        {
            if (screenshotName == null)
            {
                return;
            }

            // Screenshots exist only as jpeg or png; an xnb format loads nothing.
            switch (format)
            {
                case Format.jpeg:
                    // Loading from storage is asynchronous, so Thumbnail stays empty until the
                    // callback runs.
                    Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, screenshotName + ".jpg", LoadScreenshotFromStorage);
                    break;
                case Format.png:
                    Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, screenshotName + ".png", LoadScreenshotFromStorage);
                    break;
            }
        }

        /// <summary>
        /// Loads the screenshot from storage.
        /// </summary>
        /// <param name="stream">The stream.</param>
        private void LoadScreenshotFromStorage(Stream stream)
        {
            // The texture is keyed by filename plus ".shot", which for a screenshot photo means a
            // null filename followed by ".shot".
            thumbnail = Renderer.Instance.LoadTextureFromStream(stream, filename + ".shot", true);
        }

        /// <summary>
        /// Loads a customized photo in JPEG format.
        /// </summary>
        public void LoadCustomPhoto()
        {
            // Custom photos are always loaded as JPEG, whatever the format given to the
            // constructor.
            Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, filename + ".jpg", LoadCustomFromStorage);
        }

        /// <summary>
        /// Loads the custom photo from storage.
        /// </summary>
        /// <param name="stream">The stream.</param>
        private void LoadCustomFromStorage(Stream stream)
        {
            thumbnail = Renderer.Instance.LoadTextureFromStream(stream, filename, true);
        }
    }
}
