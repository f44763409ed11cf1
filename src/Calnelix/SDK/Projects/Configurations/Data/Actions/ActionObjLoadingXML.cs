/*
 * A loading action with no data beyond the base; only its type distinguishes it.
 */
namespace Calnelix.SDK.Projects.Configurations.Data.Actions
{
	public class ActionObjLoadingXML : ActionBaseXML
	{
		public ActionObjLoadingXML()
			: base()
		{
		}
	}
}
