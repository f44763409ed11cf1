using System.IO;
using Calnelix.SDK.Projects.Tools.Archive;
using Calnelix.SDK.Projects.Tools.io;

namespace Calnelix.SDK.Projects.Containers
{
    /// <summary>
    /// A project kept as a folder: files are read and written in place.
    /// </summary>
    class FileProjectContainer : IProjectContainer
    {
        public string WorkingPath { get; protected set; }

        public virtual void SetSourcePath(string basePath)
        {
            WorkingPath = basePath;
        }

        public Stream GetWriteStream(string relativePath)
        {
            var path = Path.Combine(WorkingPath, relativePath);
            path.CreateDirectoryForFile();
            return File.Create(path);
        }

        public Stream GetReadStream(string relativePath)
        {
            return File.OpenRead(Path.Combine(WorkingPath, relativePath));
        }

        public bool FileExists(string relativePath)
        {
            return File.Exists(Path.Combine(WorkingPath, relativePath));
        }

        public bool DirectoryExists(string relativePath)
        {
            return Directory.Exists(Path.Combine(WorkingPath, relativePath));
        }

        /// <summary>
        /// Files are already in place; another target gets a copy of the working folder, packed as
        /// an archive when the target has a project archive extension.
        /// </summary>
        public virtual void Save(string path = null)
        {
            if (path != null && Path.GetFullPath(path) != Path.GetFullPath(WorkingPath))
                SaveTo(path);
        }

        protected void SaveTo(string path)
        {
            if (PathExtensions.HasExtension(path, CalnelixExtensions.CalnelixProject) || PathExtensions.HasExtension(path, CalnelixExtensions.OldCalnelixProject))
            {
                path.CreateDirectoryForFile();
                CalnelixArchive.Save(WorkingPath, path);
                return;
            }
            if (Directory.Exists(path))
                IOUtil.ForceDeleteDirectory(path);
            PathExtensions.DirectoryCopy(WorkingPath, path);
        }
    }
}
