/*
 * A bill-of-materials object reference holding one GUID attribute; its Erase has no effect.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Bom {
	[Serializable()]
	public class BomObjectXML : IErasableItem {
		[XmlAttribute()]
		public Guid Id;

		public BomObjectXML () {
			Id = new Guid();
		}

		public BomObjectXML(Guid guid) {
			Id = guid;
		}

		public void Erase () {

		}
	}
}
