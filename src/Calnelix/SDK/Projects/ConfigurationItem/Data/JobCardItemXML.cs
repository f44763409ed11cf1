/*
 * Settings for one job card: an ID, an occlusion flag and a working time, all written as
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data
{
    public class JobCardItemXML
    {       
        /// <summary>
        /// The initializer runs before deserialization, so a JobCard element without an ID
        /// attribute gets a fresh random ID on every load.
        /// </summary>
        [XmlAttribute("ID")]
        public Guid ID = Guid.NewGuid();

        [XmlAttribute("EnableTrackingOcclusion")]
        public Boolean EnableTrackingOcclusion;

        [XmlAttribute("WorkingTime")]
        public UInt32 WorkingTime;
    }
}
