/*
 * XML wrappers for video texture data: a list of elements, each holding two lists of 2D UV
 * coordinates.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Wrapper du complet VideoTextureElementsXML.
    /// </summary>
    public class VideoTextureElementsXML
    {
        /// <summary>
        /// The constructor leaves this list null, and XmlSerializer writes no element for a null
        /// list.
        /// </summary>
        public List<VideoTextureElementXML> VideoTextureElementsList;

        public VideoTextureElementsXML()
        {
        }
    }

    /// <summary>
    /// Wrapper du complet VideoTextureElementXML.
    /// </summary>
    public class VideoTextureElementXML
    {
        public List<Vector2XML> UV1;

        public List<Vector2XML> UV2;

        public VideoTextureElementXML()
        {
            
        }
    }
}
