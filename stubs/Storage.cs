// Stand-in for XNA's Microsoft.Xna.Framework.Storage (FNA has it, MonoGame does not): the members
// THSaveManager calls, doing real file I/O in a per-user folder. There is one device, always
// connected, and a container is a folder beneath it.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// Imitates XNA storage with async results that are already complete when returned, passing
    /// each callback the result at once, and maps each container name to a folder under a per-user
    /// root.
    /// </summary>
    class StorageResult : IAsyncResult
    {
        public StorageResult(object state) { AsyncState = state; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
        public string ContainerName;
    }

    public class StorageDevice
    {
        public static string RootPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "WelveRex"); }
        }

        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            StorageResult result = new StorageResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            StorageResult result = new StorageResult(state) { ContainerName = displayName };
            if (callback != null)
                callback(result);
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return new StorageContainer(Path.Combine(RootPath, ((StorageResult)result).ContainerName));
        }
    }

    public class StorageContainer : IDisposable
    {
        readonly string mPath;

        public StorageContainer(string path)
        {
            mPath = path;
            Directory.CreateDirectory(path);
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(mPath, file)); }
        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(mPath, file), mode); }
        public Stream CreateFile(string file) { return File.Create(Path.Combine(mPath, file)); }
        public void DeleteFile(string file) { File.Delete(Path.Combine(mPath, file)); }
        /// <summary>
        /// Does nothing in this stub, unlike XNA, where disposing marks the container disposed.
        /// </summary>
        public void Dispose() { }
    }
}
