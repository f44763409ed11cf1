/*
 * Marker setup: a dynamic threshold target count that defaults to 5, and a list of markers. Each
 * marker writes its name, Guid and path as attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    [Serializable]
    public class MarkersConfiguration
    {
        public MarkersConfiguration() { }

        /// <summary>
        /// The type is uint, so a negative value in the XML fails to parse.
        /// </summary>
        [XmlAttribute("NbDynamicThresholdTarget")]
        public uint NbDynamicThresholdTarget { get; set; } = 5;

        public List<Marker> MarkerDefinitions { get; set; } = new List<Marker>();
    }

    [Serializable]
    public class Marker
    {
        [XmlAttribute]
        public String Name { get; set; } = "Marker";
        [XmlAttribute]
        public Guid ID { get; set; } = Guid.Empty;
        [XmlAttribute]
        public String Path { get; set; } = String.Empty;
    }
}
