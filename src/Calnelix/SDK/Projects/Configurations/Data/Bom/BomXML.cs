/*
 * Root of a bill of materials: a list of BomIdXML entries, each written as a BomIdXML element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Bom {
	[Serializable()]
	public class BomXML : IErasableItem {
		[XmlElement("BomIdXML")]
		public List<BomIdXML> BomIds;

		public BomXML() {
			BomIds = new List<BomIdXML>();
		}

		/// <summary>
		/// Throws if BomIds has been set to null; the constructor's empty list avoids that case.
		/// </summary>
		public void Erase () {
			foreach (BomIdXML bomId in BomIds)
			{
				bomId.Erase();
			}
		}
	}
}
