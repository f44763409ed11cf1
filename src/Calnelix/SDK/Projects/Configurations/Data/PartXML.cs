/*
 * Serializable part record whose ID, Name, DisplayName and ControlClassId are written as XML
 * attributes. The parameterless constructor used by the serializer starts with empty strings and a
 * zero element id.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    [Serializable]
    public class PartXML
    {
        /// <summary>
        /// This field is private, so XmlSerializer neither writes nor reads it; only the
        /// constructor sets it.
        /// </summary>
        private int _defaultElementId;

        public PartXML() : this("", "", 0) { }

        /// <summary>
        /// iName goes into ID and iGameObjetName goes into Name. DisplayName and ControlClassId are
        /// not set here.
        /// </summary>
        public PartXML(string iName, string iGameObjetName, int iDefaultElementId)
        {
            ID = iName;
            Name = iGameObjetName;
            _defaultElementId = iDefaultElementId;
        }

        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Name { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public int ControlClassId { get; set; }
    }
}
