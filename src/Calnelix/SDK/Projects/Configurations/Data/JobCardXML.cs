/*
 * Serializable holder for the list of job card views, stored under a views element, with a tree
 * view attribute that defaults to true. Erase and EraseData pass the list to two different
 * extension helpers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    public class JobCardXML: IErasableItem
    {
        [XmlAttribute]
        public bool IsTreeViewEnabled { get; set; } = true;

        [XmlArray("views")]
        public List<JobCardViewXML> JobCards = new List<JobCardViewXML>();

        public JobCardXML()
        {
            JobCards = new List<JobCardViewXML>();
        }

        public void Erase()
        {
            JobCards.EraseList();
        }

        public void EraseData() {
            JobCards.EraseItems();
        }
    }
}
