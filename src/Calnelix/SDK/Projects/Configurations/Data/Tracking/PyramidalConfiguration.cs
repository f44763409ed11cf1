using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    /// <summary>
    /// This configuration file stores the levels each pyramid tracer works on
    /// a pyramid image can have several detail levels depending on how high the resolution is
    /// the more low-level the pyramid image is( l0 hi-res) the longer it takes to match with a 
    /// physical model
    /// first Action consists of matching the model with a searchAreaSizeMatching in restricted reigon
    /// => select edgelet that intersect with the tracking object
    /// next action is a refinement, that uses those edgelets that
    /// are represented in a pyramidal level that has a higher resolution 
    /// or more detail
    /// learnings will only happen in the first pyramidal level
    /// </summary>
    [XmlRoot("Pyramidal")]
    public class PyramidalConfiguration
    {
        public PyramidalConfiguration()
        {

        }

        /// <summary>
        /// Both downscale flags default to false.
        /// </summary>
        [XmlAttribute]
        public bool DownScale;

        [XmlAttribute]
        public bool OneLevelDownScale;

        /// <summary>
        /// set´s the number of pyramidal levels defined
        /// if -1 pyramidal configuration is disabled => default pyramidal detail only
        /// </summary>
        [XmlAttribute]
        public int DefaulLevels = -1;
        /// <summary>
        /// Some devices have very low camera resolution such as the nexus 7 device
        /// with a 640x480 resolution (y.dpi=with.dpi) => a nexus 7 device should
        /// be assign to a pyramid0 representation which is the full resolution anyway
        /// </summary>
        [XmlAttribute]
        public bool Enable270pAsMinResolutionLevelRequired = true;
        /// <summary>
        /// in action one, slam is first initialized or retrieved = each level has its own slam instance
        /// in action two, learning and finally the reference level is used for tracking
        /// level  =>  default L0 only
        /// </summary>

        [XmlArray(ElementName = "Levels")]
        public int[] Levels = { 0,0,1 };
        /// <summary>
        /// During contour matching, the processed contours correspond to
        /// - y.dpi &lt;  270 pyramid level 0 (full resolution only)
        /// </summary>
        // Array of indexes of levels from where the contours will be processed during the matching step.
        // eg. 0,1 => process contours from pyramidal level 0 and level 1 .
        [XmlArray(ElementName = "Contours")]
        public int[] ContourLevel = { 0,1 };
    }
}
