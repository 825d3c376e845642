// Stands in for Microsoft.Xna.Framework.GamerServices (the XNA Xbox/Windows host's Guide), which
// MonoGame does not have. Only the storage-device selector that WPP calls is provided: it asks
// nothing and completes at once with the local storage device (see Storage.cs).
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system guide; here only its storage-device selector.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// Starts the selector. It completes at once with the local storage device (WPP polls the
        /// result and passes no callback).
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Task.FromResult(new StorageDevice());
        }

        /// <summary>
        /// The device chosen by the selector that result stands for.
        /// </summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }
}
