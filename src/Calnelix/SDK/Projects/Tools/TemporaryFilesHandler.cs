/*
 * Owns a uniquely named scratch folder under the system temp path, created in the constructor.
 * GetPath only builds paths inside it, GetDirectoryPath also creates the subfolder, and Dispose
 * deletes the whole tree once.
 */
using System;
using System.IO;

namespace Calnelix.SDK.Projects.Tools.io
{
    public class TemporaryFilesHandler : IDisposable
    {
        public string Directory { get; private set; }

        public TemporaryFilesHandler()
        {
            // The GUID gives each instance its own folder, so two handlers never share files.
            Directory = Path.Combine(Path.GetTempPath(), "Calnelix_" + Guid.NewGuid());
            System.IO.Directory.CreateDirectory(Directory);
        }

        public string GetPath(string file)
        {
            return Path.Combine(Directory, file);
        }

        public string GetDirectoryPath(string dir)
        {
            var path = Path.Combine(Directory, dir);

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            return path;
        }

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
                return;

            if (System.IO.Directory.Exists(Directory))
                System.IO.Directory.Delete(Directory, true);
            _isDisposed = true;
        }

        /// <summary>
        /// If the caller never disposed the handler, the finalizer still removes the folder.
        /// </summary>
        ~TemporaryFilesHandler()
        {
            if (!_isDisposed)
            {
                Dispose();
            }
        }
    }
}
