using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Tools.io;
using Calnelix.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// This is the project root saved as config.xml in the project folder.
    /// </summary>
    [RepositoryElement(".", "config.xml")]
    [XmlRoot("Project")]
    public class ProjectInfos : BaseConfigFile
    {
        #region Function

        public ProjectInfos() :base()
        {
            // This default is used when the attribute is missing; a loaded attribute replaces it
            // through the string setter.
            CalnelixPlayerVersion = new Version(1, 1, 0, 0);
            ProjectSettings = new ProjectSettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Le nom du projet
        /// </summary>
        [XmlElement("name")]
        public String Name { get; set; }
        /// <summary>
        /// La description du projet
        /// </summary>
        [XmlElement("description")]
        public string Description { get; set; }
        /// <summary>
        /// La personne ayant créé le projet
        /// </summary>
        [XmlElement("author")]
        public string Author { get; set; }
        /// <summary>
        /// La version garantissant le fonctionnement du projet sur la version courante de Calnelix Player Android
        /// </summary>
        [XmlElement("userVersion")]
        public string UserVersionVW { get; set; }

        /// <summary>
        /// Stocke le projet parmis les favoris
        /// </summary>
        [XmlElement("isFavorite")]
        public bool IsFavorite{ get; set; }

        /// <summary>
        /// La version de calnelix VW gérant le projet sur PC
        /// </summary>

        [XmlIgnore]
        public Version CalnelixPlayerVersion { get; set; }

        [XmlAttribute("CalnelixPlayerVersion")]
        public string CalnelixPlayerVersionStr { 
            get { 
                // This throws if CalnelixPlayerVersion has been set to null.
                return CalnelixPlayerVersion.ToString(); 
            } 
            set { 
                // new Version throws on text that is null or badly formatted, so a damaged
                // attribute stops the whole load.
                CalnelixPlayerVersion = new Version(value); 
            }
        }

        /// <summary>
        /// L'Id unique du projet
        /// </summary>
		[XmlAttribute("ID")]
        public Guid ID { get; set; }

        [XmlElement("ProjectSettings")]
        public ProjectSettings ProjectSettings;

        #endregion
        public override string ToString()
        {
            return string.Format("{0} (ves:{1})", Name, CalnelixPlayerVersion);
        }
    }

    public class ProjectSettings
    {
        public ProjectSettings()
        {
            TrackingAspect = new TrackingAspect();
        }

        [XmlElement("TrackingAspect")]
        public TrackingAspect TrackingAspect { get; set; }
    }

    public class TrackingAspect
    {
        public TrackingAspect()
        {
            // The default tracking tint is a light blue at half opacity, with each channel in
            // 0..1: 93/255 ≈ 0.365, 193/255 ≈ 0.757 and 222/255 ≈ 0.871.
            TrackingColor = new ColorUI()
            {
                R = 93f / 255,
                G = 193f / 255,
                B = 222f / 255,
                A = 0.5f
            };

            ShowTrackingObject = false;
            ShowContours = false;
        }

        public bool ShowTrackingObject { get; set; }
        public bool ShowContours { get; set; }
        public ColorUI TrackingColor { get; set; }
    }

    /// <summary>
    /// Channels are floats, normally in 0..1 rather than 0..255.
    /// </summary>
    [XmlRoot("Color")]
    public class ColorUI
    {
        [XmlAttribute]
        public float R { get; set; }

        [XmlAttribute]
        public float G { get; set; }

        [XmlAttribute]
        public float B { get; set; }

        [XmlAttribute]
        public float A { get; set; }
    }
}
