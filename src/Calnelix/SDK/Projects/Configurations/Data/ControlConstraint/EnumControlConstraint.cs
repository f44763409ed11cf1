/*
 * An enum-type constraint listing its allowed items and the ID of the default item. Each item
 * carries an ID, a name and a validity flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.ControlConstraint
{
    public class EnumControlConstraint : ControlConstraint<string>
    {
        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public List<EnumItem> Items { get; set; }

        /// <summary>
        /// Starts with an empty list, so Items is non-null on a fresh instance.
        /// </summary>
        public EnumControlConstraint():base()
        {
            Items = new List<EnumItem>();
        }

        [XmlAttribute("DefaultID")]
        public int DefaultID { get; set; }
    }

    public class EnumItem
    {
        [XmlAttribute("Id")]
        public int ID { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("IsValid")]
        public bool Valid { get; set; }
    }
}
