// A small stand-in replacement for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageDevice (absent from MonoGame),
// written for this project from its callers (fgSave): the device is the user's data directory, where each container
// is a folder named after it, so saves survive a restart.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// The user's data directory ($XDG_DATA_HOME or ~/.local/share on Linux, %LOCALAPPDATA% on Windows) is always there.
        public bool IsConnected { get { return true; } }

        /// There is no device to choose on a PC: the selector completes at once with the data directory.
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return _Completed(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), displayName);
            return _Completed(new StorageContainer(path), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult _Completed<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>(state);
            tcs.SetResult(value);
            callback?.Invoke(tcs.Task);
            return tcs.Task;
        }
    }
}
