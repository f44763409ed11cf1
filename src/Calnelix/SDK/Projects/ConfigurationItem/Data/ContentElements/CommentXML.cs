/*
 * A content element whose only added data is its text Content.
 */
namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public class CommentXML : ContentElement
    {
        public string Content { get; set; }
    }
}
