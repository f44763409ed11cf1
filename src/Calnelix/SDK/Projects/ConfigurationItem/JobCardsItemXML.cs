/*
 * Lists an item's job cards inside a JobCards wrapper, one JobCard element per entry. The root
 * also carries two attributes: a current index and a global occlusion flag.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.ConfigurationItem.Data;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement("Tools\\JobCards", "JobCards.xml")]    
    public class JobCardsItemXML : Configurations.BaseConfigFile
    {
        [XmlArray("JobCards")]
        [XmlArrayItem("JobCard")]
        public List<JobCardItemXML> JobCards { get; set; } = new List<JobCardItemXML>();

        [XmlAttribute]
        public int JobCardCurrentIndex { get; set; }

        [XmlAttribute]
        public Boolean EnableGlobalTrackingOcclusion { get; set; }       
    }
}
