namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources
{
    /// <summary>
    /// XmlSerializer can only read and write the derived source types listed here; a new subclass
    /// must be added to this list or serialization of it fails.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceuEyeConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceVideoFileConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceOpenCVConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceBaslerConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceDUO3DConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceMediaFoundationConfiguration))]
    [System.Xml.Serialization.XmlInclude(typeof(VideoSourceNDKCameraConfiguration))]
    abstract public class VideoSourceBaseConfiguration
    {
        /// <summary>
        /// Name displayed to the user
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]public string Name;
        /// <summary>
        /// Unique identifier
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public string ID;

        /// <summary>
        /// Type of video source
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public FenranexVideoSource Source;

        /// <summary>
        /// Path of the calibration calibration file (intrinsic + extrinsic)
        /// </summary>
        public string CalibrationFilePath;
    }
}
