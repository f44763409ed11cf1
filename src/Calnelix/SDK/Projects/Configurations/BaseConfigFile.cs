using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// Root of every XML config file of a repository; Version is the root's Version attribute that
    /// the upgrade rules read and stamp.
    /// </summary>
    public abstract class BaseConfigFile : IConfigFile
    {
        [XmlAttribute]
        public int Version { get; set; }
    }
}
