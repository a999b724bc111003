// A small stand-in replacement for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageContainer (absent from MonoGame),
// written for this project from its callers (fgSave): a folder in the user's data directory, created when opened.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        private readonly string _path;

        internal StorageContainer(string path)
        {
            _path = path;
            Directory.CreateDirectory(path);
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(_path, file)); }

        public void DeleteFile(string file) { File.Delete(Path.Combine(_path, file)); }

        public Stream CreateFile(string file) { return File.Create(Path.Combine(_path, file)); }

        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(_path, file), mode); }

        /// Nothing is held open between calls.
        public void Dispose() { }
    }
}
