/*
 * A content element that adds one TransformXML, written as a Transform child element.
 */
using Calnelix.SDK.Projects.Configurations.Data;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public class PoseXML : ContentElement
    {
        public TransformXML Transform { get; set; }
    }
}
