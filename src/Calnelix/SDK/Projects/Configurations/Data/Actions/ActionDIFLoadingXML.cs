/*
 * A loading action that adds a ViewID attribute, which starts as Guid.Empty.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Actions
{
	public class ActionDIFLoadingXML : ActionBaseXML
	{
		public ActionDIFLoadingXML()
			: base()
		{
		}

		[XmlAttribute]
		public Guid ViewID { get; set; } = Guid.Empty;
	}
}
