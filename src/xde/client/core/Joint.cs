/*
 * Base client-side proxy for joint components, holding the joint's parameters (name, position,
 * velocity, reduced flag and four double coefficients) and references to a parent and a child
 * RigidBody. It encodes itself as a five-entry map: component data, an empty parent map, a
 * two-entry references map of body ids, an empty sub_components map and an eight-entry parameters
 * map. size, serialize and deserialize walk these entries in one fixed order. deserialize only
 * stores body ids, which setup_references later turns into RigidBody objects through the client.
 * Subclasses nest this whole encoding under their own "parent" key.
 */
using System;
using System.Collections.Generic;

using xde_types;
using xde_types.core;

using almedor.serialization.msgpack;

using xde.unity.math;

namespace xde.client.core {
	public class Joint : IClientComponent {
		/// <summary>
		/// Both body references start null; until setup_references runs they serialize as id -1.
		/// </summary>
		public Joint(XdeClient client, long id) {
			m_client = client;
			m_id = id;

			parent_body = null;
			child_body = null;
		}

		public long getId() { return m_id; }
		/// <summary>
		/// A separate int identifier from the long component id returned by getId; it stays 0 until
		/// setClientId is called.
		/// </summary>
		public int getClientId() { return m_client_id; }
		public void setClientId(int id) { m_client_id = id; }

		public static string Type { get { return "core/Joint"; } }
		public virtual string getType() { return Type; }

		/// <summary>
		/// Not virtual; subclasses hide it with new, and every version here stores into the same
		/// protected field.
		/// </summary>
		public void FillComponentData(component_data data) {
			m_xsm_component_data = data;
		}

		// C# attributes
		public string p_name = xde_string.default_value();
		public Displacementd p_position = xde_displacementd.default_value();
		public Twist p_velocity = xde_twistd.default_value();
		public bool p_reduced = true;
		public double p_Kt = xde_double.default_value();
		public double p_Bt = xde_double.default_value();
		public double p_Kr = xde_double.default_value();
		public double p_Br = xde_double.default_value();

		/// <summary>
		/// Ids read by deserialize; -1 until a message sets them. setup_references resolves them
		/// into parent_body and child_body.
		/// </summary>
		public long m_parent_body_id = -1;
		public RigidBody parent_body;
		public long m_child_body_id = -1;
		public RigidBody child_body;
		// END C# attributes
		
		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
		/// <summary>
		/// Written and read by every size, serialize and deserialize in this hierarchy; a subclass
		/// encoding carries it twice, at its own level and inside the nested base encoding.
		/// </summary>
		protected component_data m_xsm_component_data = xde_component_data.default_value();

		public virtual List<IClientComponent> getSubComponents() {
			return new List<IClientComponent>();
		}

		public virtual List<string> getSubComponentsEntities() {
			return new List<string>();
		}
		
		/// <summary>
		/// Each term mirrors one serialize step: header, key string, value. Changing one method
		/// without the other makes the size disagree with the bytes written.
		/// </summary>
		public virtual int size() {
			int total = 0;
			total += xsm_headers.headerSize3(5); // map header

			string key = "component_data";
			total += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);

			key = "parent";
			total += xde_string.size(ref key) + xsm_headers.headerSize3(0);
			key = "references";
// content of references:
			total += xde_string.size(ref key) + xsm_headers.headerSize3(2);
			key = "parent_body";
			total += xde_string.size(ref key);
			// Uses the live body reference rather than m_parent_body_id, matching serialize; a
			// null body is counted as id -1.
			long parent_body_id = (parent_body != null) ? parent_body.getId() : -1L;
			total += xde_ref.size(ref parent_body_id);
			key = "child_body";
			total += xde_string.size(ref key);
			long child_body_id = (child_body != null) ? child_body.getId() : -1L;
			total += xde_ref.size(ref child_body_id);

			key = "sub_components";
			total += xde_string.size(ref key) + xsm_headers.headerSize3(0);
			key = "parameters";
// content of parameters:
			total += xde_string.size(ref key) + xsm_headers.headerSize3(8);
			key = "name";
			total += xde_string.size(ref key) + xde_string.size(ref p_name);
			key = "position";
			total += xde_string.size(ref key) + xde_displacementd.size(ref p_position);
			key = "velocity";
			total += xde_string.size(ref key) + xde_twistd.size(ref p_velocity);
			key = "reduced";
			total += xde_string.size(ref key) + xde_bool.size(ref p_reduced);
			key = "Kt";
			total += xde_string.size(ref key) + xde_double.size(ref p_Kt);
			key = "Bt";
			total += xde_string.size(ref key) + xde_double.size(ref p_Bt);
			key = "Kr";
			total += xde_string.size(ref key) + xde_double.size(ref p_Kr);
			key = "Br";
			total += xde_string.size(ref key) + xde_double.size(ref p_Br);

			return total;
		}
		/// <summary>
		/// Returns bytes written from offset; dest must hold size() bytes past offset. The entry
		/// counts in the headers (5, 2, 8) must equal the number of key/value pairs written after
		/// each of them.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset) {
			int local_offset = offset;

			local_offset += xsm_headers.serializeMapHeader(dest, 5, local_offset); // map header

			local_offset += xde_string.serialize(dest, "component_data", local_offset);
			local_offset += xde_component_data.serialize(dest, m_xsm_component_data, local_offset);

			local_offset += xde_string.serialize(dest, "parent", local_offset);
			local_offset += xsm_headers.serializeMapHeader(dest, 0, local_offset);
			local_offset += xde_string.serialize(dest, "references", local_offset);
// content of references:
			local_offset += xsm_headers.serializeMapHeader(dest, 2, local_offset);
			local_offset += xde_string.serialize(dest, "parent_body", local_offset);
			// If setup_references has not run, or resolved to null, -1 is written even when
			// m_parent_body_id holds a real id.
			long parent_body_id = (parent_body != null) ? parent_body.getId() : -1L;
			local_offset += xde_ref.serialize(dest, parent_body_id, local_offset);
			local_offset += xde_string.serialize(dest, "child_body", local_offset);
			long child_body_id = (child_body != null) ? child_body.getId() : -1L;
			local_offset += xde_ref.serialize(dest, child_body_id, local_offset);

			local_offset += xde_string.serialize(dest, "sub_components", local_offset);
			local_offset += xsm_headers.serializeMapHeader(dest, 0, local_offset);
			local_offset += xde_string.serialize(dest, "parameters", local_offset);
// content of parameters:
			local_offset += xsm_headers.serializeMapHeader(dest, 8, local_offset);
			local_offset += xde_string.serialize(dest, "name", local_offset);
			local_offset += xde_string.serialize(dest, p_name, local_offset);
			local_offset += xde_string.serialize(dest, "position", local_offset);
			local_offset += xde_displacementd.serialize(dest, p_position, local_offset);
			local_offset += xde_string.serialize(dest, "velocity", local_offset);
			local_offset += xde_twistd.serialize(dest, p_velocity, local_offset);
			local_offset += xde_string.serialize(dest, "reduced", local_offset);
			local_offset += xde_bool.serialize(dest, p_reduced, local_offset);
			local_offset += xde_string.serialize(dest, "Kt", local_offset);
			local_offset += xde_double.serialize(dest, p_Kt, local_offset);
			local_offset += xde_string.serialize(dest, "Bt", local_offset);
			local_offset += xde_double.serialize(dest, p_Bt, local_offset);
			local_offset += xde_string.serialize(dest, "Kr", local_offset);
			local_offset += xde_double.serialize(dest, p_Kr, local_offset);
			local_offset += xde_string.serialize(dest, "Br", local_offset);
			local_offset += xde_double.serialize(dest, p_Br, local_offset);

			return local_offset - offset;
		}
		/// <summary>
		/// Keys are read into throwaway strings and map sizes are ignored, so the parameters must
		/// arrive in exactly the order serialize writes them.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset) {
			int local_offset = offset;

			int map_size = 0;
			string key = "";
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, local_offset);
	
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			string sub_key = "";
			local_offset += xde_string.deserialize(src, ref sub_key, local_offset);
			// Only the id is stored here; parent_body and child_body keep their old objects until
			// setup_references is called.
			local_offset += xde_ref.deserialize(src, ref m_parent_body_id, local_offset);
			local_offset += xde_string.deserialize(src, ref sub_key, local_offset);
			local_offset += xde_ref.deserialize(src, ref m_child_body_id, local_offset);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			local_offset += xde_string.deserialize(src, ref key, local_offset);
			local_offset += xsm_headers.deserializeMapHeader(src, local_offset, ref map_size);
			string attribute_name = "";
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			// Each parameter value is read straight into its public field, overwriting what was
			// there.
			local_offset += xde_string.deserialize(src, ref p_name, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_displacementd.deserialize(src, ref p_position, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_twistd.deserialize(src, ref p_velocity, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_bool.deserialize(src, ref p_reduced, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_double.deserialize(src, ref p_Kt, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_double.deserialize(src, ref p_Bt, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_double.deserialize(src, ref p_Kr, local_offset);
			local_offset += xde_string.deserialize(src, ref attribute_name, local_offset);
			local_offset += xde_double.deserialize(src, ref p_Br, local_offset);

			return local_offset - offset;
		}
		/// <summary>
		/// Must run after deserialize has filled the ids. The explicit cast throws
		/// InvalidCastException if the client returns a component that is not a RigidBody; a null
		/// result leaves the field null.
		/// </summary>
		public virtual void setup_references() {
			parent_body = (RigidBody)m_client.getComponent(m_parent_body_id);
			child_body = (RigidBody)m_client.getComponent(m_child_body_id);
		}

		/// <summary>
		/// Joint has no streamed state: nothing is read and the return is 0.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset) {
			int local_offset = offset;

			return local_offset - offset;
		}

		private bool new_published = false;
		/// <summary>
		/// Subclasses declare their own Published with new and a separate private field, so this
		/// flag is only the one seen through a Joint-typed reference.
		/// </summary>
		public bool Published { get { return new_published; } set { new_published = value; } }
	}
}
