/*
 * Copies one video file (m4v, mov, mp4 or webm) into the destination folder, running the copy on
 * the base class's background worker.
 */
using System.IO;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Video loader. Copy the file into the asset folder
    /// </summary>
    public class VideoLoader : ResourceLoader
    {
        public override string[] SupportedFormats => new[] { "*.m4v", "*.mov", "*.mp4", "*.webm" };

        public override string[] Filter
        {
            get
            {
                return new string[] { "Video (*.m4v;*.mov;*.mp4;*.webm )|*.m4v;*.mov;*.mp4;*.webm" };
            }
        }

        public string ImportedFilePath { get; private set; }
        public VideoLoader() : base("Video", "Loading Video file")
        {
            InitializeBackgroundWorker(DoLoad);
        }

        protected override void DoLoad()
        {
            ImportedFilePath = GetImportedFilePath();

            // ImportedFilePath already contains DestinationPath; when that path is absolute,
            // Path.Combine returns ImportedFilePath unchanged.
            CopyFileIntoAsset(Path.Combine(DestinationPath, ImportedFilePath));
        }

    }
}
