using System.Xml.Serialization;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The tracking settings of a project (ModuleTracking.xml), in the sections the upgrade rules
    /// write: the tracked objects, their markers, the video and IMU sources and the tracker
    /// settings. Object, edgelet and marker files sit under this module's Resources folder.
    /// </summary>
    [RepositoryElement(@"Tools\Tracking", "ModuleTracking.xml")]
    public class ModuleTrackingConfigFile : ModuleConfigFileBase
    {
        public TrackingConfiguration Tracking { get; set; } = new TrackingConfiguration();

        public MarkersConfiguration Markers { get; set; } = new MarkersConfiguration();

        public VideoSourceConfiguration VideoSource { get; set; } = new VideoSourceConfiguration();

        public IMUSourceConfiguration IMUSource { get; set; } = new IMUSourceConfiguration();

        public LearningConfiguration Learning { get; set; } = new LearningConfiguration();

        public PyramidalConfiguration Pyramidal { get; set; } = new PyramidalConfiguration();

        public PerformanceMonitoringConfiguration PerformanceMonitoring { get; set; } = new PerformanceMonitoringConfiguration();

        public SlamConfiguration Slam { get; set; } = new SlamConfiguration();

        public MatchingConfiguration Matching { get; set; } = new MatchingConfiguration();
    }
}
