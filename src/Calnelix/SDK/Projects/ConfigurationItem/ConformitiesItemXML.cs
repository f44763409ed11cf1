/*
 * Wraps a ConformitiesData block in a repository config file tagged Tools\JobCards and
 * Conformities.xml. Before it writes the Conformities element, XmlSerializer looks for
 * ShouldSerializeConformities by naming convention.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.ConfigurationItem.Data.Controls;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement("Tools\\JobCards", "Conformities.xml")]
    public class ConformitiesItemXML : Configurations.BaseConfigFile
    {
        [XmlElement("Conformities")]
        public ConformitiesData Conformities { get; set; } = new ConformitiesData();

        /// <summary>
        /// The result comes straight from ConformitiesData.IsEmpty, so that method alone decides
        /// whether the element is written.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public Boolean ShouldSerializeConformities()
        {
            return Conformities.IsEmpty();
        }
    }
}
