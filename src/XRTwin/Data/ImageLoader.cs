/*
 * Defines the image resource kind: PNG and JPEG formats, their file-dialog filter, and a load step
 * that the constructor hands to the background worker.
 */
using System.IO;

namespace XRTwin.Data
{
    /// <summary>
    /// Image loader. Copy the file into the asset folder
    /// </summary>
    public class ImageLoader : ResourceLoader
    {
        public override string[] SupportedFormats => new[] { "*.png", "*.jpg", "*.jpeg" };

        public override string[] Filter
        {
            get
            {
                return new string[] { "Image (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            }
        }

        public string ImportedFilePath { get; private set; }

        public ImageLoader() : base("Image", "Loading Image file")
        {
            InitializeBackgroundWorker(DoLoad);
        }

        /// <summary>
        /// The relative name is kept in ImportedFilePath, and the copy goes to DestinationPath
        /// combined with it.
        /// </summary>
        protected override void DoLoad()
        {
            ImportedFilePath = GetImportedFilePath();
            CopyFileIntoAsset(Path.Combine(DestinationPath, ImportedFilePath));
        }
    }
}
