/*
 * Base for content entries such as comments, markers, poses and snapshots. It gives each entry a
 * GUID, a timestamp and an optional typed link to another item.
 */
using Calnelix.SDK.Projects.Configurations.Data.References;
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public abstract class ContentElement
    {
        protected ContentElement()
        {
        }

        /// <summary>
        /// On read, the element name picks the concrete reference type; on write, the object's type
        /// picks the name. An ItemReference subtype not listed here cannot be serialized.
        /// </summary>
        [XmlElement(typeof(JobCardReference), ElementName = "JobCardReference")]
        [XmlElement(typeof(SnapshotReference), ElementName = "SnapshotReference")]
        [XmlElement(typeof(PartReference), ElementName = "PartReference")]
        [XmlElement(typeof(SnapshotPositionReference), ElementName = "SnapshotPositionReference")]
        [XmlElement(typeof(PoseReference), ElementName = "PoseReference")]
        public ItemReference Reference { get; set; }

        [XmlAttribute]
        public Guid ID { get; set; }

        [XmlAttribute]
        public DateTime Date { get; set; }
    }
}
