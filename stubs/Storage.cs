// Stands in for Microsoft.Xna.Framework.Storage (the XNA host's StorageDevice/StorageContainer),
// which MonoGame does not have. The storage device is the user's local application-data folder
// (Environment.SpecialFolder.LocalApplicationData); a container is a folder in it named after the
// title.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The local application-data folder as a storage device.
    /// </summary>
    public class StorageDevice
    {
        /// <summary>
        /// True: the folder is always there.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Opens the title's folder, creating it when missing.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    /// <summary>
    /// One title's folder on the storage device.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        private string _path;

        /// <summary>The container for the folder at path.</summary>
        public StorageContainer(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Full path of the folder.
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Nothing to release: the folder stays.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
