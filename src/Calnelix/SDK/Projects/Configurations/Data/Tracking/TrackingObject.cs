/*
 * Tracking setup: a list of tracking objects plus a Guid attribute named for the current one. Each
 * object carries an id, an optional marker, model and edgelet paths, and its learning files.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking
{
    public class TrackingConfiguration
    {
        public TrackingConfiguration()
        {
        }

        [XmlAttribute]
        public Guid CurrentTrackingObjectID { get; set; }

        public List<TrackingObject> Objects { get; set; } = new List<TrackingObject>();    
    }

    public class TrackingObject
    {
        [XmlAttribute]
        public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// There is no initializer, so Marker stays null until set, and XmlSerializer then writes
        /// no element for it.
        /// </summary>
        public IdAttribute<Guid> Marker { get; set; }
        public string ObjectPath { get; set; } = string.Empty;
        public string EdgeletPath { get; set; } = string.Empty;

        [XmlAttribute]
        public bool DynamicEdgelet { get; set; } = true;

        /// <summary>
        /// Written as a Learnings element with one Path child per entry.
        /// </summary>
        [XmlArray("Learnings")]
        [XmlArrayItem("Path")]
        public List<string> LearningPaths { get; set; } = new List<string>();

        [XmlAttribute]
        public string LastUsedLearning { get; set; } = string.Empty;

    }

}
