using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    /// <summary>
    /// These are the settings for SLAM learning, filtering and relocation.
    /// </summary>
    public class SlamConfiguration
    {
        public SlamConfiguration()
        {
        }

        /// <summary>
        /// parano mode delete 3d point out of the tracked obj bb
        /// to avoid too much false positives in slam learning
        /// </summary>
        [XmlAttribute("SlamParano")]
        public bool SlamParano { get; set; }

        /// <summary>
        /// Model Based Checking Enable/Disable
        /// </summary>
        [XmlAttribute("ModelBasedChecking")]
        public bool ModelBasedChecking { get; set; } = true;

        /// <summary>
        /// Edgelet 3D threshold in x Frame to filter
        /// </summary>
        public int TimeInterval { get; set; } = 3;

        /// <summary>
        /// Number of Edgelet 3D filtered when checking the nearest Edgelet to a
        /// </summary>
        public double ThreshCheckRefineModelBased { get; set; } = 0.0185;

        /// <summary>
        /// Distance in px from projection where to look when refining an edgelet
        /// Real distance = ModelBasedSamplingResolution/Image.dpi
        /// </summary>
        public int SamplingResolution { get; set; } = 7;

        /// <summary>
        /// during a learning step, a 3dEdgelet´s estimated spatial position is updated
        /// every timeInterval - camera - frames.
        /// the learning mode also determines the filter threshold
        /// value that is used to remove some of the learned 3d edgelets
        /// if to far from the reating pose(e.g. viewing direction changes drastically)
        /// here we are specifying how far away in mm/px the Edgelet can be from the pose
        /// </summary>
        public double EdgeletInlierDistanceThreshold { get; set; } = 6;

        /// <summary>
        /// after learning finishes (x seconds) those environment Edgelets are filtered
        /// which are not part of the desired physical tracked object and in close
        /// proximity to the physical obj (&lt;10 cm) 
        /// remove environment 3d edge points tracked by slam
        /// see above
        /// </summary>
        public double MinimalEdgeletInlierRatio { get; set; } = 0.35;

        public EnvironmentConfiguration Environment { get; set; } = new EnvironmentConfiguration();

        public RelocConfiguration Reloc { get; set; } = new RelocConfiguration();

        public class EnvironmentConfiguration
        {
            public EnvironmentConfiguration()
            {
            }

            [XmlAttribute("Remove3DPointOutOfObject")]
            public bool Remove3DPointOutOfObject { get; set; }

            [XmlAttribute("FilterLearningUsingBB")]
            public bool FilterLearningUsingBB { get; set; }
        }

        public class RelocConfiguration
        {
            public RelocConfiguration()
            {
            }

            /// <summary>
            /// With no value set, the inlier ratio defaults to 0, which accepts any ratio.
            /// </summary>
            [XmlAttribute("MinRatioInlier")]
            public double MinRatioInlier { get; set; }
        }
    }
}
