/*
 * Plays background music from a list of song asset names and caches loaded songs and sound effects
 * by name behind a single instance. SetSongNames and then PlayFirstSong must be called before
 * songs can load, because PlayFirstSong stores the content manager. If the game does not control
 * the media player, the user is asked first, and music starts only when the user accepts.
 * Accepting hooks MediaStateChanged so that each stop or pause moves on to the next song in a
 * cycle. SaveState and LoadState keep the song index and the permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
    public sealed class SoundPlayer
    {
        /// <summary>The array with the song names</summary>
        private string[] songNames;
        private IDictionary<string, Song> songs = new Dictionary<string, Song>();
        private int currentSong;
        private ContentManager contentMgr;

        /// <summary>
        /// The prompt lines shown by RequestConfirmation when asking to replace the user's music.
        /// </summary>
        private readonly string[] allowMusicText = new string[]
        {
            "Do you want to allow", ApplicationHelpers.ApplicationLongName, "to stop your music", " and play its own?",
        };
        private bool allowMusic;

        private IDictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();

        /// <summary>This is a singleton class. This member holds the 
        /// unique object per application</summary>
        private static readonly SoundPlayer instance = new SoundPlayer();

        private SoundPlayer()
        { }

        /// <summary>Get the only instance of this class</summary>
        public static SoundPlayer Instance
        {
            get { return instance; }
        }

        public void Initialize()
        { }

        /// <summary>
        /// Returns the cached song when there is one. With a null content manager an uncached name
        /// gives null, and only non-null songs are cached.
        /// </summary>
        public Song LoadSong(ContentManager contentMgr, string name)
        {
            Song song;
            songs.TryGetValue(name, out song);
            if ((song == null) && (contentMgr != null))
            {
                song = contentMgr.Load<Song>(name);
                if (song != null)
                {
                    songs[name] = song;
                }
            }
            return song;
        }

        /// <summary>
        /// Set the song names.
        /// </summary>
        public void SetSongNames(string[] names)
        {
            this.songNames = names;
            // Starts at -1 so that the first PlayNextSong moves to index 0.
            this.currentSong = -1;
        }

        public bool PlayFirstSong(ContentManager contentMgr, bool activate)
        {
            this.contentMgr = contentMgr;
            if (activate)
            {
                // When activate is true, only the content manager is stored; no start index is
                // chosen and no music starts.
                return false;
            }

            // use this to start choosing songs randomly
            try
            {
                int ticks = (int)DateTime.Now.Ticks;
                ticks = (ticks < 0) ? -ticks : ticks;
                Random r = new Random(ticks);
                // The result is -1, 0 or 1, so the first song played is index 0, 1 or 2, wrapping
                // to 0 when the list is shorter. For example, Next returning 7 gives 7 % 3 - 1 =
                // 0, so index 1 plays. If Next throws, for instance on a negative seed value, the
                // catch keeps the previous index.
                this.currentSong = r.Next(ticks) % 3 - 1;
            }
            catch
            { }

            this.allowMusic = false;
            // When the game lacks control of the media player, the method returns false and
            // playback waits for the confirmation callbacks.
            if (!MediaPlayer.GameHasControl)
            {
                GameScreenManager.Instance.RequestConfirmation(this.allowMusicText,
                    null, null,
                    new ConfirmationCallback(this.AllowMusicAccepted),
                    new ConfirmationCallback(this.AllowMusicRefused),
                    null);
                return false;
            }
            this.AllowMusicAccepted(null);
            return true;
        }

        private void AllowMusicAccepted(object[] userParams)
        {
            this.allowMusic = true;
            // Turning repeat off lets a finished song stop, which raises MediaStateChanged and
            // advances to the next song.
            MediaPlayer.IsRepeating = false;
            // The handler is removed first, so accepting twice (for example, start and then
            // LoadState) still leaves one.
            MediaPlayer.MediaStateChanged -= new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
            this.PlayNextSong();
        }

        private void AllowMusicRefused(object[] userParams)
        {
            this.allowMusic = false;
        }

        /// <summary>
        /// Plays the next song in the list (from the songs array property).
        /// </summary>
        public bool PlayNextSong()
        {
            if ((this.songNames == null) || (this.songNames.Length < 1))
            {
                return false;
            }

            this.currentSong++;

            // Wraps around to the start; for example, with three songs, index 2 is followed by 0.
            if (this.currentSong >= this.songNames.Length)
                this.currentSong = 0;

            // The song can be null if no content manager was stored. Playback errors are swallowed
            // and the method still returns true.
            Song song = this.LoadSong(this.contentMgr, this.songNames[this.currentSong]);
            try
            {
                MediaPlayer.Play(song);
            }
            catch
            { }
            return true;
        }

        public bool DontStartNextSong { get; set; }

        private void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            if (this.DontStartNextSong) { return; }

            // Pausing also advances to the next song.
            if (MediaPlayer.State == MediaState.Stopped || MediaPlayer.State == MediaState.Paused)
                this.PlayNextSong();
        }

        public void SaveState(XmlWriter writer)
        {
            writer.WriteStartElement("soundplayer");
            writer.WriteAttributeString("music", this.currentSong.ToString());
            writer.WriteAttributeString("allowmusic", this.allowMusic.ToString());
            writer.WriteEndElement();
        }

        public void LoadState(XElement xmlNode)
        {
            XAttribute musicAttribute = xmlNode.Attribute("music");
            // One is subtracted so that the PlayNextSong run by AllowMusicAccepted replays the
            // saved song; for example, saved 2 becomes 1 and then plays 2. A saved -1 becomes -2
            // and is clamped back to -1.
            this.currentSong = (musicAttribute == null) ? -1 : Int32.Parse(musicAttribute.Value) - 1;
            if (this.currentSong < -1) { this.currentSong = -1; }
            XAttribute allowMusicAttribute = xmlNode.Attribute("allowmusic");
            this.allowMusic = (allowMusicAttribute == null) ? this.allowMusic : Boolean.Parse(allowMusicAttribute.Value);
            // A saved permission starts music directly without asking again.
            if (this.allowMusic) { this.AllowMusicAccepted(null); }
        }

        /// <summary>
        /// Reads and writes the global media player volume, so it affects all music, not just this
        /// instance.
        /// </summary>
        public float MusicVolume
        {
            get { return MediaPlayer.Volume; }
            set { MediaPlayer.Volume = value; }
        }

        public float SfxVolume
        {
            get { return SoundEffect.MasterVolume; }
            set { SoundEffect.MasterVolume = value; }
        }

        /// <summary>
        /// Loads the specified sound asset.
        /// </summary>
        /// <param name="name">the asset name</param>
        public SoundEffect LoadSound(ContentManager contentMgr, string name)
        {
            // Same caching rule as LoadSong, but for sound effects, which are kept in a separate
            // dictionary.
            SoundEffect sound;
            this.sounds.TryGetValue(name, out sound);
            if ((sound == null) && (contentMgr != null))
            {
                sound = contentMgr.Load<SoundEffect>(name);
                if (sound != null)
                {
                    this.sounds[name] = sound;
                }
            }
            return sound;
        }
    }
}
