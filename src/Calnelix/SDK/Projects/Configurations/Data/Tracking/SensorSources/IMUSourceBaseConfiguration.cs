/*
 * Abstract settings for an IMU source: name, ID and source kind as attributes, plus a calibration
 * file path element. XmlInclude registers the three concrete sources so they round-trip through
 * xsi:type.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources
{
    [Serializable]
    [XmlInclude(typeof(IMUSourceDUO3DConfiguration))]
    [XmlInclude(typeof(IMUSourceSurfaceProConfiguration))]
    [XmlInclude(typeof(IMUSourceWindowsSensorConfiguration))]
    public abstract class IMUSourceBaseConfiguration
    {
        [XmlAttribute]
        public String Name;
        [XmlAttribute]
        public String ID;
        [XmlAttribute]
        public FenranexIMUSource Source;
        public String CalibrationFilePath;
    }
}
