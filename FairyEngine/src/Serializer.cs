/*
 * Single shared wrapper around an EasyStorage save device. Initialize creates the device,
 * registers it as a game component and asks the player to pick a storage location. Until that
 * device reports ready, the save and load methods return false and do nothing; once it is ready,
 * each call hands the container, file name and stream callback to the device.
 */
using Microsoft.Xna.Framework;
using EasyStorage;

namespace FairyEngine
{
    #region Serializer

    public sealed class Serializer
    {
        /// <summary>
        /// Created once by the static initializer; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly Serializer instance = new Serializer();
        private IAsyncSaveDevice device;

        private Serializer()
        {
        }

        public static Serializer Instance
        {
            get
            {
                return instance;
            }
        }

        public bool IsReady
        {
            get
            {
                // False before Initialize, and also while the player has not picked a device.
                return device != null && device.IsReady;
            }
        }

        /// <summary>
        /// Must run before every other member except IsReady, since they use device without a null
        /// check.
        /// </summary>
        public void Initialize(Game game)
        {
            EasyStorageSettings.SetSupportedLanguages(Language.English);

            SharedSaveDevice shareDevice = new SharedSaveDevice();
            // Added to game.Components so it runs in the game's own component loop.
            game.Components.Add(shareDevice);
            device = shareDevice;

            // Force answers a cancel or a disconnect by showing the device selector again, so the
            // game does not carry on without a storage device.
            shareDevice.DeviceSelectorCanceled += (s, e) => { e.Response = SaveDeviceEventResponse.Force; };
            shareDevice.DeviceDisconnected += (s, e) => { e.Response = SaveDeviceEventResponse.Force; };
            shareDevice.PromptForDevice();

            device.SaveCompleted += new SaveCompletedEventHandler(SaveCompleted);
            device.LoadCompleted += new LoadCompletedEventHandler(LoadCompleted);
        }

        private void SaveCompleted(object sender, FileActionCompletedEventArgs args)
        {
        }

        private void LoadCompleted(object sender, FileActionCompletedEventArgs args)
        {
        }

        /// <summary>
        /// Returns true only to say the request was handed to the device; the write itself finishes
        /// later.
        /// </summary>
        public bool SaveAsync(string container, string filename, FileAction saveFileAction)
        {
            if (!device.IsReady)
            {
                return false;
            }

            device.SaveAsync(container, filename, stream =>
            {
                saveFileAction(stream);
            });

            return true;
        }

        /// <summary>
        /// Same readiness rule as SaveAsync, but it uses the device's synchronous Save.
        /// </summary>
        public bool Save(string container, string filename, FileAction saveFileAction)
        {
            if (!device.IsReady)
            {
                return false;
            }

            device.Save(container, filename, stream =>
            {
                saveFileAction(stream);
            });

            return true;
        }

        public bool LoadAsync(string container, string filename, FileAction loadFileAction)
        {
            if (!device.IsReady)
            {
                return false;
            }

            device.LoadAsync(container, filename, stream =>
            {
                loadFileAction(stream);
            });

            return true;
        }

        public bool Load(string container, string filename, FileAction loadFileAction)
        {
            if (!device.IsReady)
            {
                return false;
            }

            device.Load(container, filename, stream =>
            {
                loadFileAction(stream);
            });

            return true;
        }

        /// <summary>
        /// GetFiles, FileExists and Delete call the device directly, with no readiness check.
        /// </summary>
        public string[] GetFiles(string container, string pattern)
        {
            return device.GetFiles(container, pattern);
        }

        public bool FileExists(string container, string filename)
        {
            return device.FileExists(container, filename);
        }

        public void Delete(string container, string filename)
        {
            device.Delete(container, filename);
        }
    }

    #endregion //Serializer
}
