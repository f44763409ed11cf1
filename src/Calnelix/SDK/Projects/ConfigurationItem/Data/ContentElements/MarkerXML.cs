/*
 * A content element that describes a marker by its shape, color and size, each written as a child
 * element.
 */
using Calnelix.SDK.Projects.Configurations.Data;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public class MarkerXML : ContentElement
    {
        public MarkerShape Shape { get; set; }
        public ColorUI Color { get; set; }
        public float Size { get; set; }
    }
}
