using System;

namespace XRTwin.Data
{
    /// <summary>
    /// A loader of one kind of resource file (see <see cref="ResourceLoader"/>): configure, load into
    /// the project's assets, then report through its events.
    /// </summary>
    public interface IResourceLoader
    {
        string[] Filter { get; }
        string[] SupportedFormats { get; }

        event Action<IResourceLoader> ConfigurationDone;
        event Action<IResourceLoader> ConfigurationAborted;
        event Action<IResourceLoader> ImportStarted;
        event Action<IResourceLoader> ImportEnded;
        event Action<IResourceLoader> FileLoaded;
        event Action<ResourceError> ImportFailed;
        event Action<float> ProgressUpdated;
        event Action<string> MessageUpdated;

        string SourceFilePath { get; }
        string DestinationPath { get; set; }
        bool IsTaskDone { get; }
        bool HasError { get; }
        ResourceError Error { get; }
        string FileType { get; }
        string Header { get; }
        string Title { get; }
        bool IsConfigurationRequired { get; }
        Action CancelAction { get; }

        void CleanUp();
        void Configure(string p_file);
        void Load(string p_file, string p_destination);
    }

    /// <summary>
    /// What went wrong in an import, as shown in the error dialog.
    /// </summary>
    public struct ResourceError
    {
        public string title;
        public string message;
        public string contents;
    }
}
