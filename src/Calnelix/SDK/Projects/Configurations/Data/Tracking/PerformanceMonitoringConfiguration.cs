/*
 * Two diagnostic switches, Profiler and SlamLog, written as XML attributes and false unless set.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    public class PerformanceMonitoringConfiguration
    {
        //Profiler activity monitoring
        [XmlAttribute("Profiler")]
        public bool Profiler { get; set; }

        [XmlAttribute("SlamLog")]
        public bool SlamLog { get; set; }
    }
}
