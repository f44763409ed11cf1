/*
 * Serializable device record with an ID written as an XML attribute. Its video and IMU source
 * lists serialize each item under the element name VideoSource or IMUSource.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects
{
    [System.Serializable()]
    public class Device
    {
        [XmlAttribute()]
        public string ID;
        [XmlArrayItem("VideoSource")]
        public List<Calnelix.SDK.Projects.Configurations.Data.ValueAttribute<string>> VideoSources;
        [XmlArrayItem("IMUSource")]
        public List<Calnelix.SDK.Projects.Configurations.Data.ValueAttribute<string>> IMUSources;
    }
}
