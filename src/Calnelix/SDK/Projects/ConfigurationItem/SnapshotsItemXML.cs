/*
 * Lists an item's snapshots directly under the root. A Snapshot element is read as SnapshotXML and
 * a Snapshot3D element as Snapshot3DXML, and both kinds are kept in the same list.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement("Tools\\Content", "Snapshots.xml")]
    public class SnapshotsItemXML : Configurations.BaseConfigFile
    {
        [XmlElement(typeof(SnapshotXML), ElementName = "Snapshot")]
        [XmlElement(typeof(Snapshot3DXML), ElementName = "Snapshot3D")]
        public List<SnapshotXML> Snapshots { get; set; } = new List<SnapshotXML>();
    }
}
