/*
 * Collects an item's markers in a file tagged Tools\Content and Markers.xml. Each MarkerXML is
 * written as a Marker element directly under the root, with no wrapper.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement("Tools\\Content", "Markers.xml")]
    public class MarkersItemXML : Configurations.BaseConfigFile
    {
        [XmlElement(typeof(MarkerXML), ElementName = "Marker")]
        public List<MarkerXML> Markers { get; set; } = new List<MarkerXML>();
    }
}
