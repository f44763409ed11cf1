/*
 * Holds the comments of a configuration item in a config file tagged with folder Tools\Content and
 * file name Comments.xml. Each CommentXML is written as a Comment element directly under the root,
 * with no wrapper.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem
{
    [RepositoryElement("Tools\\Content", "Comments.xml")]
    public class CommentsItemXML : Configurations.BaseConfigFile
    {
        [XmlElement(typeof(CommentXML), ElementName = "Comment")]
        public List<CommentXML> Comments { get; set; } = new List<CommentXML>();
    }
}
