/*
 * Holds a single ForceSource attribute. It starts as an empty string, so it is written on a fresh
 * instance.
 */
using System;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources
{
    [Serializable]
    public class IMUSourceConfiguration
    {
        [XmlAttribute]
        public String ForceSource { get; set; } = String.Empty;
    }
}
