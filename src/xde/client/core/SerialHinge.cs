/*
 * Client-side proxy for a "core/SerialHinge" component, a Joint subclass with no operations of its
 * own. It serializes as a five-entry map whose "parent" entry is the complete base Joint encoding
 * and whose references, sub_components and parameters entries are empty maps. All joint parameters
 * therefore travel inside the nested base encoding.
 */
using System;
using System.Collections.Generic;

using xde_types;
using xde_types.core;

using almedor.serialization.msgpack;

using xde.unity.math;

namespace xde.client.core {
	public class SerialHinge : Joint {
		/// <summary>
		/// Adds nothing beyond the base setup; no operation keys are built because this type
		/// exposes no remote calls.
		/// </summary>
		public SerialHinge(XdeClient client, long id) : base(client, id) {
		}

		/// <summary>
		/// Hides Joint.Type; accessing SerialHinge.Type statically gives this string, and the
		/// getType override returns it through any reference type.
		/// </summary>
		public static new string Type { get { return "core/SerialHinge"; } }
		public override string getType() { return Type; }

		public new void FillComponentData(component_data data) {
			m_xsm_component_data = data;
		}
		
		public override List<IClientComponent> getSubComponents() {
			return new List<IClientComponent>();
		}

		public override List<string> getSubComponentsEntities() {
			return new List<string>();
		}
		
		/// <summary>
		/// Counts the layout in order: outer header, "component_data" plus its data, "parent" plus
		/// base.size(), then three key strings each followed by a zero-entry header.
		/// </summary>
		public override int size() {
			int total = 0;
			total += xsm_headers.headerSize3(5); // map header

			string key = "component_data";
			total += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);

			key = "parent";
			total += xde_string.size(ref key) + base.size();
			key = "references";
			total += xde_string.size(ref key) + xsm_headers.headerSize3(0);

			key = "sub_components";
			total += xde_string.size(ref key) + xsm_headers.headerSize3(0);
			key = "parameters";
			total += xde_string.size(ref key) + xsm_headers.headerSize3(0);

			return total;
		}
		public override int serialize(byte[] dest, int offset) {
			int local_offset = offset;

			local_offset += xsm_headers.serializeMapHeader(dest, 5, local_offset); // map header

			local_offset += xde_string.serialize(dest, "component_data", local_offset);
			local_offset += xde_component_data.serialize(dest, m_xsm_component_data, local_offset);

			local_offset += xde_string.serialize(dest, "parent", local_offset);
			local_offset += base.serialize(dest, local_offset);
			local_offset += xde_string.serialize(dest, "references", local_offset);
			local_offset += xsm_headers.serializeMapHeader(dest, 0, local_offset);

			local_offset += xde_string.serialize(dest, "sub_components", local_offset);
			local_offset += xsm_headers.serializeMapHeader(dest, 0, local_offset);
			local_offset += xde_string.serialize(dest, "parameters", local_offset);
			local_offset += xsm_headers.serializeMapHeader(dest, 0, local_offset);

			return local_offset - offset;
		}
		/// <summary>
		/// Positional read: the first component data read is overwritten by the one inside
		/// base.deserialize, and base.deserialize also fills the body ids used by setup_references.
		/// </summary>
		public override int deserialize(byte[] src, int offset) {
			int local_offset = offset;

			int map_size = 0;
			string key = "";
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, local_offset);
	
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += base.deserialize(src, local_offset);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);

			return local_offset - offset;
		}
		/// <summary>
		/// Only delegates, so the parent and child bodies are resolved exactly as for Joint.
		/// </summary>
		public override void setup_references() {
			base.setup_references();
		}

		public override int update_state(byte[] buffer, int offset) {
			int local_offset = offset;

			return local_offset - offset;
		}


		private bool new_published = false;
		/// <summary>
		/// Separate from Joint.Published; which flag is read depends on the static type of the
		/// reference used.
		/// </summary>
		public new bool Published { get { return new_published; } set { new_published = value; } }
	}
}
