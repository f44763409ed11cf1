/*
 * Stores an item's poses together with the pose-adding settings: a flag, a distance tolerance and
 * an angle tolerance.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement(@"Tools\Content", "Poses.xml")]
    public class PosesXML : BaseConfigFile
    {
        [XmlAttribute]
        public bool EnableAddPose { get; set; }

        [XmlAttribute]
        public float DistanceTolerance { get; set; } = 150;

        [XmlAttribute]
        public float DegreesTolerance { get; set; } = 6;

        /// <summary>
        /// Each pose is written as its own Poses element directly under the root; there is no
        /// wrapper, and the defaults of 150 and 6 remain when those attributes are absent.
        /// </summary>
        [XmlElement("Poses")]
        public List<PoseXML> Poses { get; set; } = new List<PoseXML>();
    }
}
