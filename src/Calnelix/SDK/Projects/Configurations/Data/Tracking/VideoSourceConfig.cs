/*
 * Selects a video source, defaulting to SLTC_UEYE_CAMERA, and names its camera calibration file.
 * Both are public fields written as elements.
 */
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    public class VideoSourceConfig
    {
        public FenranexVideoSource videoSource = FenranexVideoSource.SLTC_UEYE_CAMERA;

        public string calibrationCameraFilePath;
    }
}
