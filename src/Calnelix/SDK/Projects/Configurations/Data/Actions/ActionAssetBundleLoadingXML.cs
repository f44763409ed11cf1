/*
 * A loading action that adds one flag to the base action, written as the isConformityCheckAction
 * attribute.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Actions
{
	public class ActionAssetBundleLoadingXML : ActionBaseXML
	{
		public ActionAssetBundleLoadingXML()
			: base()
		{
		}

		[XmlAttribute("isConformityCheckAction")]
		public bool IsConformityCheckAction;
	}
}
