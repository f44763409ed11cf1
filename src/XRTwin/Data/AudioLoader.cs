/*
 * Defines the audio resource kind: the formats and file-dialog filter it accepts, and a load step
 * that the constructor hands to the background worker.
 */
using System.IO;

namespace XRTwin.Data
{
    /// <summary>
    /// Audio loader. Copy the file into the asset folder
    /// </summary>
    public class AudioLoader : ResourceLoader
    {
        public override string[] SupportedFormats => new[] { "*.wav", "*.ogg", "*.aiff", "*.acc", "*.mp3", "*.mp2" };

        public override string[] Filter
        {
            get
            {
                return new string[] { "Audio (*.wav;*.ogg;*.aiff;*.acc;*.mp3;*.mp2)|*.wav;*.ogg;*.aiff;*.acc;*.mp3;*.mp2" };
            }
        }

        public string ImportedFilePath { get; private set; }

        public AudioLoader() : base("Audio", "Loading Audio file")
        {
            InitializeBackgroundWorker(DoLoad);
        }

        /// <summary>
        /// The relative name is stored in ImportedFilePath before the copy, and the file is copied
        /// to DestinationPath combined with that name.
        /// </summary>
        protected override void DoLoad()
        {
            ImportedFilePath = GetImportedFilePath();
            CopyFileIntoAsset(Path.Combine(DestinationPath, ImportedFilePath));
        }
    }
}
