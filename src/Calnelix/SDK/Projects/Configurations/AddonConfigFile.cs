using System.Collections.Generic;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Attributes;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The addons a project enables (Addons.xml), each named by its AddonBase type name.
    /// </summary>
    [RepositoryElement(@"Tools\Addons", "Addons.xml")]
    public class AddonConfigFile : ModuleConfigFileBase
    {
        [XmlArray("Addons")]
        [XmlArrayItem("Addon")]
        public List<Addon> Addons { get; set; } = new List<Addon>();

        public void EraseItems()
        {
            Addons.Clear();
        }
    }

    /// <summary>
    /// One enabled addon and how the project shows it (see AddonBase.ApplyConfiguration).
    /// </summary>
    public class Addon
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public bool HideMenu { get; set; }

        [XmlAttribute]
        public bool ForceDisplay { get; set; }
    }
}
