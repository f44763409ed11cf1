using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Wrapper permettant de serializer directement un objet Version
    /// </summary>
    [Serializable]
    [XmlType("Version")]
    public class VersionXml
    {
        #region Constructor
        public VersionXml ()
        {
            Version = null;
        }

        public VersionXml(Version version)
        {
            Version = version;
        }
        #endregion
        /// <summary>
        /// This throws a NullReferenceException when the wrapper itself is null.
        /// </summary>
        public static implicit operator Version(VersionXml VersionXml)
        {
            return VersionXml.Version;
        }

        public static implicit operator VersionXml(Version version)
        {
            return new VersionXml(version);
        }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// La version de calnelix player à utiliser
        /// </summary>
        [XmlIgnore]
        public Version Version { get; set; }

        /// <summary>
        /// Permet de faire la jointure entre l'objet XML et l'affichage des données.
        /// </summary>
		[XmlText]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public string Value {
            get
            {
                // A null Version is written as empty text.
                if (this.Version != null)
                {
                    return this.Version.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                // Reading back empty text throws, because new Version rejects an empty string, so
                // a null version does not survive a save and reload.
                this.Version = new Version(value);
            }
        }
    }
}
