// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage, the console's storage devices (hard
// drive or memory unit) that hold a title's saved games. Here the one device is a folder on disk:
// StorageDevice.RootFolder, by default <LocalApplicationData>/SavedGames (on Linux
// ~/.local/share/SavedGames). A container opened for a title is the folder RootFolder/<title>.
//
// Test hook: tests may set StorageDevice.RootFolder to put the saved games elsewhere.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The device the Guide's storage device selector returns; always connected.
    /// </summary>
    public class StorageDevice
    {
        /// <summary>
        /// The folder that holds one subfolder per title. Tests may point it elsewhere.
        /// </summary>
        public static string RootFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames");

        internal StorageDevice()
        {
        }

        public bool IsConnected { get { return true; } }

        /// <summary>
        /// Opens the title's container, creating its folder if it is missing.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string path = Path.Combine(RootFolder, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    /// <summary>
    /// An open title container: a real folder whose files the game reads and writes through Path.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Files are written straight to disk, so there is nothing to commit on close.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
