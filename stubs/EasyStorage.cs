// Stand-in for EasyStorage, the storage library the engine's Serializer was written against; no
// registry serves it. It keeps the members the engine calls, over real files: one folder per
// container under a root folder, the user's local application data folder unless the environment
// variable EASYSTORAGE_ROOT names another. This PC has one storage device, so it is ready as soon
// as PromptForDevice runs.
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// Stands in for a storage device with plain files, and the calls work only in a set order:
    /// every path goes through Folder, which throws InvalidOperationException until PromptForDevice
    /// has chosen a root. Save creates the container folder if needed, creates or overwrites the
    /// file and hands its open stream to the callback, closing it afterwards. SaveAsync and
    /// LoadAsync do the same on a thread-pool thread and do not throw; they pass the exception, or
    /// null, in the completion event, raised on that thread. GetFiles returns bare file names, and
    /// an empty array when the container has no folder.
    /// </summary>
    public delegate void FileAction(Stream stream);

    public enum Language { English }

    public enum SaveDeviceEventResponse { Nothing, Prompt, Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public class FileActionCompletedEventArgs : EventArgs
    {
        public FileActionCompletedEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public delegate void SaveCompletedEventHandler(object sender, FileActionCompletedEventArgs args);

    public delegate void LoadCompletedEventHandler(object sender, FileActionCompletedEventArgs args);

    public static class EasyStorageSettings
    {
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        event SaveCompletedEventHandler SaveCompleted;
        event LoadCompletedEventHandler LoadCompleted;
        void Save(string container, string fileName, FileAction saveAction);
        void SaveAsync(string container, string fileName, FileAction saveAction);
        void Load(string container, string fileName, FileAction loadAction);
        void LoadAsync(string container, string fileName, FileAction loadAction);
        string[] GetFiles(string container, string pattern);
        bool FileExists(string container, string fileName);
        void Delete(string container, string fileName);
    }

    /// <summary>
    /// The one storage device of this PC, shared by all players.
    /// </summary>
    public class SharedSaveDevice : GameComponent, IAsyncSaveDevice
    {
        private string root;

        public SharedSaveDevice()
            : base(null)
        {
        }

        public bool IsReady
        {
            get { return root != null; }
        }

        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event SaveCompletedEventHandler SaveCompleted;
        public event LoadCompletedEventHandler LoadCompleted;

        public void PromptForDevice()
        {
            root = Environment.GetEnvironmentVariable("EASYSTORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create);
            }
        }

        public void Save(string container, string fileName, FileAction saveAction)
        {
            Directory.CreateDirectory(Folder(container));
            using (Stream stream = File.Create(PathOf(container, fileName)))
            {
                saveAction(stream);
            }
        }

        public void SaveAsync(string container, string fileName, FileAction saveAction)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = Run(() => Save(container, fileName, saveAction));
                if (SaveCompleted != null)
                {
                    SaveCompleted(this, new FileActionCompletedEventArgs(error));
                }
            });
        }

        public void Load(string container, string fileName, FileAction loadAction)
        {
            using (Stream stream = File.OpenRead(PathOf(container, fileName)))
            {
                loadAction(stream);
            }
        }

        public void LoadAsync(string container, string fileName, FileAction loadAction)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = Run(() => Load(container, fileName, loadAction));
                if (LoadCompleted != null)
                {
                    LoadCompleted(this, new FileActionCompletedEventArgs(error));
                }
            });
        }

        public string[] GetFiles(string container, string pattern)
        {
            if (!Directory.Exists(Folder(container)))
            {
                return new string[0];
            }
            return Array.ConvertAll(Directory.GetFiles(Folder(container), pattern), Path.GetFileName);
        }

        public bool FileExists(string container, string fileName)
        {
            return File.Exists(PathOf(container, fileName));
        }

        public void Delete(string container, string fileName)
        {
            File.Delete(PathOf(container, fileName));
        }

        private static Exception Run(Action action)
        {
            try
            {
                action();
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private string Folder(string container)
        {
            if (!IsReady)
            {
                throw new InvalidOperationException("No storage device has been selected.");
            }
            return Path.Combine(root, container);
        }

        private string PathOf(string container, string fileName)
        {
            return Path.Combine(Folder(container), fileName);
        }
    }
}
