/*
 * Learning settings: three double thresholds with defaults 0.475, 0.25 and 0.85, and two flags
 * that default to false, all written as XML attributes.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    public class LearningConfiguration
    {

        public LearningConfiguration()
        {
        }

        [XmlAttribute("ConfianceThreshold")]
        public double ConfianceThreshold { get; set; } = 0.475;

        [XmlAttribute("PoseThreshold")]
        public double PoseThreshold { get; set; } = 0.25;

        [XmlAttribute("AppearanceThreshold")]
        public double AppearanceThreshold { get; set; } = 0.85;

        /// <summary>
        /// The attribute is named OnlineLearning, not after the field. Renaming the field leaves
        /// stored files readable.
        /// </summary>
        [XmlAttribute("OnlineLearning")]
        public bool EnableOnlineLearning;

        [XmlAttribute("KeepPreviousLearning")]
        public bool KeepPreviousLearning;
    }
}
