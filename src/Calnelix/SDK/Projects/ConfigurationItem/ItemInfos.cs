/*
 * Top-level description of a configuration item, written with an Item root and tagged with file
 * name Instance.xml. It holds a name, a favorite flag and two GUIDs.
 */
using Calnelix.SDK.Projects.Attributes;
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement(".", "Instance.xml")]
    [XmlRoot("Item")]
    public class ItemInfos : Calnelix.SDK.Projects.Configurations.BaseConfigFile
    {
        public ItemInfos() { }

        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("IsFavorite")]
        public Boolean IsFavorite { get; set; }

        [XmlAttribute("ID")]
        public Guid ID { get; set; }

        /// <summary>
        /// Unlike ID, ProjectID is written as a child element rather than an attribute.
        /// </summary>
        [XmlElement("ProjectID")]
        public Guid ProjectID { get; set; }
    }
}
