/*
 * Snapshot XML record extended with the path of its video texture file.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public class Snapshot3DXML : SnapshotXML
    {
        public string VideoTextureFilePath { get; set; }
    }
}
