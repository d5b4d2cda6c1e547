using System;
using System.IO;
using Xunit;

namespace FairyEngine.Tests
{
    [Collection(GraphicsCollection.Name)]
    public class StorageTests
    {
        private readonly string root;

        public StorageTests(GraphicsFixture gfx)
        {
            root = Directory.CreateTempSubdirectory().FullName;
            // The variable is set before Initialize so that files land under root, which the first
            // test then checks directly on disk.
            Environment.SetEnvironmentVariable("EASYSTORAGE_ROOT", root);
            gfx.Run(() => Serializer.Instance.Initialize(gfx.Game));
        }

        [Fact]
        public void SavedFileIsListedLoadedAndDeletedInItsContainer()
        {
            Assert.True(Serializer.Instance.IsReady);
            // AutoFlush matters here: the writer is never disposed, so without it the buffered
            // text would not reach the file before Save closes the stream.
            Assert.True(Serializer.Instance.Save("JigsawGuru", "beach.info.xml", s => new StreamWriter(s) { AutoFlush = true }.Write("<info/>")));

            Assert.True(File.Exists(Path.Combine(root, "JigsawGuru", "beach.info.xml")));
            Assert.Equal(new[] { "beach.info.xml" }, Serializer.Instance.GetFiles("JigsawGuru", "*.info.xml"));
            string text = null;
            Serializer.Instance.Load("JigsawGuru", "beach.info.xml", s => text = new StreamReader(s).ReadToEnd());
            Assert.Equal("<info/>", text);

            Serializer.Instance.Delete("JigsawGuru", "beach.info.xml");
            Assert.False(Serializer.Instance.FileExists("JigsawGuru", "beach.info.xml"));
        }

        [Fact]
        public void LoadingAMissingFileThrowsAndAnEmptyContainerListsNothing()
        {
            Assert.Empty(Serializer.Instance.GetFiles("Nobody", "*.xml"));
            Assert.ThrowsAny<IOException>(() => Serializer.Instance.Load("JigsawGuru", "none.xml", s => { }));
        }

        [Fact]
        public void SettingsComeBackAsSaved()
        {
            new Settings { MusicVolume = 0.25f, SfxVolume = 0.5f }.Save();

            Settings settings = new Settings();
            settings.Load();

            Assert.Equal(0.25f, settings.MusicVolume);
            Assert.Equal(0.5f, settings.SfxVolume);
        }
    }
}
