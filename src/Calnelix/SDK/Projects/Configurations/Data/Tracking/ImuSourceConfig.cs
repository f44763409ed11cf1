/*
 * Pairs an IMU source with the path of its calibration file. Both public fields are serialized as
 * child elements.
 */
using Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    public class IMUSourceConfig
    {
        public FenranexIMUSource imuSource;
        public string calibrationIMUFilePath;
    }
}
