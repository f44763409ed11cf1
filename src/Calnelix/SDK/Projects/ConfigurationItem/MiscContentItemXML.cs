/*
 * Holds an item's scan data as a single string element.
 */
using Calnelix.SDK.Projects.Attributes;
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement("Tools\\Content", "Misc.xml")]
    public class MiscContentItemXML : Configurations.BaseConfigFile
    {
        /// <summary>
        /// Starts as an empty string rather than null, so the element is written even before any
        /// data is set.
        /// </summary>
        [XmlElement("ScanData")]
        public String ScanData { get; set; } = "";
    }
}
