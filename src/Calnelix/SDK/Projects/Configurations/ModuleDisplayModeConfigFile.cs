/*
 * XmlSerializer reads and writes the display settings, placing each property in the element or
 * attribute named here. A value absent from the file keeps its initializer default.
 */
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations.Data;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The display settings of a project (ModuleDisplay.xml), in the layout of file Version 2 that
    /// the display upgrade rules write.
    /// </summary>
    [RepositoryElement(@"Tools\DisplayMode", "ModuleDisplay.xml")]
    public class ModuleDisplayModeConfigFile : ModuleConfigFileBase
    {
        /// <summary>
        /// These lower-case element names have to match the files already written by the display
        /// upgrade rules, so renaming them would stop those files from being read.
        /// </summary>
        [XmlElement("multipleDisplays")]
        public bool MultipleDisplays { get; set; }

        [XmlElement("mainDisplay")]
        public string MainDisplay { get; set; } = "DESKTOP";

        [XmlElement("secondaryDisplay")]
        public string SecondaryDisplay { get; set; } = "DESKTOP";

        /// <summary>
        /// This property has no initializer, so it stays null when the element is missing.
        /// </summary>
        [XmlElement("screenResolution")]
        public Vector2XML ScreenResolution { get; set; }

        [XmlElement("enableRadar")]
        public bool EnableRadar { get; set; }

        /// <summary>
        /// With no XmlElement attribute, the child element takes the property name, and its
        /// settings are written as attributes of that element.
        /// </summary>
        public ProjectorConfigurationXML ProjectorConfiguration { get; set; } = new ProjectorConfigurationXML();
    }

    /// <summary>
    /// Projector checks; distances are in mm, the stationnary threshold in degrees/s.
    /// </summary>
    public class ProjectorConfigurationXML
    {
        [XmlAttribute]
        public bool EnableFrame { get; set; }

        [XmlAttribute]
        public bool EnableStationnaryManager { get; set; }

        [XmlAttribute]
        public bool EnableOcclusionTest { get; set; }

        [XmlAttribute]
        public bool EnableDistanceTest { get; set; }

        /// <summary>
        /// By default a projector distance is accepted between 400 mm and 2500 mm.
        /// </summary>
        [XmlAttribute]
        public float ProjectorMinDist { get; set; } = 400;

        [XmlAttribute]
        public float ProjectorMaxDist { get; set; } = 2500;

        [XmlAttribute]
        public float OcclusionEpsilon { get; set; } = 50;

        public StationnaryManagerXML StationnaryManager { get; set; } = new StationnaryManagerXML();
    }

    public class StationnaryManagerXML
    {
        /// <summary>
        /// These attributes have explicit lower-case names, whereas the projector attributes above
        /// use their property names.
        /// </summary>
        [XmlAttribute("threshold")]
        public float Threshold { get; set; } = 100;

        [XmlAttribute("delay")]
        public float Delay { get; set; } = 0.3f;

        [XmlAttribute("distance")]
        public float Distance { get; set; } = 2000;
    }
}
