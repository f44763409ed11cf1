using System.IO;
using Calnelix.SDK.Projects.Tools.Archive;

namespace Calnelix.SDK.Projects.Containers
{
    /// <summary>
    /// A project kept as a .dpp (or .diotaplayer) archive: it is unpacked into the shared
    /// CurrentArchive folder, worked on there and packed again by Save.
    /// </summary>
    class ZipProjectCotainer : FileProjectContainer
    {
        public string SourcePath { get; private set; }

        /// <summary>
        /// An existing archive is unpacked; a new one starts from an empty folder. The working
        /// folder itself (as the repository passes it before each read) changes nothing.
        /// </summary>
        public override void SetSourcePath(string basePath)
        {
            if (WorkingPath != null && Path.GetFullPath(basePath) == Path.GetFullPath(WorkingPath))
                return;
            SourcePath = basePath;
            if (File.Exists(basePath))
            {
                CalnelixArchive.Load(basePath);
            }
            WorkingPath = CalnelixArchive.GetCurrentArchiveDataPath();
        }

        /// <summary>
        /// Null packs the working folder back into the source archive.
        /// </summary>
        public override void Save(string path = null)
        {
            SaveTo(path ?? SourcePath);
        }
    }
}
