/*
 * Abstract base of item references, carrying the referenced item's ID as a string attribute.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.References
{
    [Serializable]
    public abstract class ItemReference
    {
        protected ItemReference() {}
        [XmlAttribute]
        public String ID { get; set; }
    }
}
