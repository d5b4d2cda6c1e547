using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace FairyEngine
{
    /// <summary>
    /// The player's settings, kept in the game's storage container through the Serializer.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The settings file in the storage container.
        /// </summary>
        private const string FileName = "settings.xml";

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings" /> class, at full volumes.
        /// </summary>
        public Settings()
        {
            MusicVolume = 1f;
            SfxVolume = 1f;
        }

        /// <summary>
        /// Gets or sets the music volume, from 0 to 1.
        /// </summary>
        public float MusicVolume { get; set; }

        /// <summary>
        /// Gets or sets the sound effects volume, from 0 to 1.
        /// </summary>
        public float SfxVolume { get; set; }

        /// <summary>
        /// Reads the saved settings; throws when there are none or they can't be read.
        /// </summary>
        public void Load()
        {
            Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, FileName, stream =>
            {
                XElement settings = XDocument.Load(stream).Root;
                MusicVolume = float.Parse(settings.Attribute("music").Value, CultureInfo.InvariantCulture);
                SfxVolume = float.Parse(settings.Attribute("sfx").Value, CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        public void Save()
        {
            Serializer.Instance.Save(ApplicationHelpers.ApplicationShortName, FileName, stream =>
            {
                new XDocument(new XElement("settings",
                    new XAttribute("music", MusicVolume.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("sfx", SfxVolume.ToString(CultureInfo.InvariantCulture)))).Save(stream);
            });
        }
    }
}
