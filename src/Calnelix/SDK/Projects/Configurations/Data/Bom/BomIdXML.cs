/*
 * One bill-of-materials entry: a string Id and a list of object GUIDs, each written as a
 * BomObjetXML element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Bom {
	[Serializable()]
	public class BomIdXML {
		[XmlAttribute()]
		public string Id  = "";

		[XmlElement("BomObjetXML")]
		public List<BomObjectXML> BomObjects;

		public BomIdXML() {
			Id = "";
			BomObjects = null;
		}

		/// <summary>
		/// Wraps every GUID in a BomObjectXML; a null list throws as soon as the loop starts.
		/// </summary>
		public BomIdXML(string id, List<Guid> listGuids) {
			Id = id;

			BomObjects = new List<BomObjectXML>();
			foreach(Guid guid in listGuids) {
				BomObjectXML bomObjectXML = new BomObjectXML(guid);
				BomObjects.Add(bomObjectXML);
			}
		}

		/// <summary>
		/// A null list means there is nothing to erase; the parameterless constructor leaves it
		/// null.
		/// </summary>
		public void Erase () {
			if (BomObjects == null) {
				return;
			}

			foreach (BomObjectXML bomObject in BomObjects)
			{
				bomObject.Erase();
			}
		}
	}
}
