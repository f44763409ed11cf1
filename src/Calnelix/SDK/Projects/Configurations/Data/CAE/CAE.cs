/*
 * Describes one CAE entry: a node GUID string and a name as attributes, plus a file path element.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.CAE
{
    public class CAE
    {
        [XmlAttribute]
        public string NodeGuid { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        public CalnelixPath CaeFilePath { get; set; }
    }
}
