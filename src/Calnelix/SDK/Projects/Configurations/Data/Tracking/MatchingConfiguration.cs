using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    /// <summary>
    /// These are the edge matching settings; the search sizes are in edgelets and pixels.
    /// </summary>
    public class MatchingConfiguration
    {
        public MatchingConfiguration()
        {
        }

        /// <summary>
        /// Edgelets in a search area may not be that different
        /// doing a matching refinement processing takes longer
        /// depending on the sensitivity set for this search area
        /// bigger search area => the search area has more Edgelets=> longer
        /// </summary>
        public uint EdgeSearchSize { get; set; } = 20;

        /// <summary>
        /// The starting search size of 25 is larger than the running size of 20.
        /// </summary>
        public uint EdgeSearchSizeStart { get; set; } = 25;

        [XmlAttribute("ClaheUsed")]
        public bool ClaheUsed { get; set; }

        /// <summary>
        /// 3D matching and double matching are on by default.
        /// </summary>
        public bool Enable3DMatching { get; set; } = true;

        public bool EnableDoubleMatching { get; set; } = true;
        /// <summary>
        /// these settings will be applied to a canny filter
        /// </summary>
        public class CannyThresholdConfiguration
        {
            public CannyThresholdConfiguration()
            {
            }

            /// <summary>
            /// Low Threshold
            /// </summary>
            [XmlAttribute("Low")]
            public double Low { get; set; } = 40.0;

            /// <summary>
            /// High Threshold
            /// </summary>
            [XmlAttribute("High")]
            public double High { get; set; } = 80.0;

        }

        /// <summary>
        /// This is defining the size of the search area used during
        /// the fast matching
        /// </summary>
        public class MatchingSearchAreaConfiguration
        {
            public MatchingSearchAreaConfiguration()
            {
            }

            /// <summary>
            /// Search Area in X 
            /// </summary>
            [XmlAttribute("X")]
            public uint X { get; set; } = 80;

            /// <summary>
            /// Search Area in Y 
            /// </summary>
            [XmlAttribute("Y")]
            public uint Y { get; set; } = 50;

        }

        public CannyThresholdConfiguration CannyThreshold { get; set; } = new CannyThresholdConfiguration();

        public MatchingSearchAreaConfiguration MatchingSearchArea { get; set; } = new MatchingSearchAreaConfiguration();
    }
}
