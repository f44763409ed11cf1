using System.Collections.Generic;

using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources
{
    /// <summary>
    /// Configuration of the video source source to use in the application.
    /// This source will be applied by default and can be override with the fenranex-tracking.forceVideoSource
    /// global or individual source system properties
    /// </summary>
    [System.Serializable]
    public class VideoSourceConfiguration
    {
        public VideoSourceConfiguration()
        {
        }

        /// <summary>
        /// String value used to find if this source matches the one to use.
        /// It does not need to be the exact video source name as the comparison only look that this name
        /// is contained in the video source Name.
        /// Comparison is case insensitive.
        /// </summary>
        [XmlAttribute] public string ForceSource { get; set; } = string.Empty;

        /// <summary>
        /// All the video source files present in the configuration
        /// </summary>
        public List<VideoSourceVideoFileConfiguration> VideoSourceVideoFiles = new List<VideoSourceVideoFileConfiguration>();
    }

    public class VideoSourceBaslerConfiguration : VideoSourceCameraConfiguration
    {
        /// <summary>
        /// Rotate defaults to false.
        /// </summary>
        public bool Rotate;

        public VideoSourceBaslerConfiguration() : base()
        {
        }
    }

    public abstract class VideoSourceCameraConfiguration : VideoSourceBaseConfiguration
    {
        /// <summary>
        /// Name of the Fenranex camera to use
        /// </summary>
        [XmlAttribute]
        public string Camera = string.Empty;

        public string ConfigurationFilePath;
    }

    public class VideoSourceDUO3DConfiguration : VideoSourceCameraConfiguration
    {
        public VideoSourceDUO3DConfiguration() : base()
        {
        }
    }

    public class VideoSourceMediaFoundationConfiguration : VideoSourceCameraConfiguration
    {
        public VideoSourceMediaFoundationConfiguration() : base()
        {
        }
    }

    /// <summary>
    /// Configuration for using an NDK Camera Source 
    /// </summary>
    public class VideoSourceNDKCameraConfiguration : VideoSourceCameraConfiguration
    {
        public VideoSourceNDKCameraConfiguration() : base()
        {
        }
    }

    public class VideoSourceOpenCVConfiguration : VideoSourceCameraConfiguration
    {
        public VideoSourceOpenCVConfiguration() : base()
        {
        }
    }

    public class VideoSourceuEyeConfiguration : VideoSourceCameraConfiguration
    {
        public VideoSourceuEyeConfiguration() : base()
        {
        }
    }

    public class VideoSourceVideoFileConfiguration : VideoSourceBaseConfiguration
    {
        public VideoSourceVideoFileConfiguration() : base()
        {
        }

        /// <summary>
        /// True if the video will be horizontaly fliped when read (used to split side by side depth data.)
        /// </summary>
        public bool FlipVideo;

        /// <summary>
        /// Path to the file
        /// </summary>
        public string VideoFilePath = string.Empty;

        /// <summary>
        /// Frame from which we should start playing
        /// </summary>
        [XmlAttribute]
        public int FirstImage;

        /// <summary>
        /// FPS of the video source
        /// </summary>
        [XmlAttribute]
        public int FPS = 25;

        /// <summary>
        /// True if async read is enabled on NDK video file source
        /// </summary>
        [XmlAttribute]
        public bool AsyncPlayback;
    }
}
