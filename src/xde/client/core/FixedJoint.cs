/*
 * Client-side proxy for a "core/FixedJoint" component, a Joint subclass with a single remote
 * operation, setPosition. Its encoding nests the complete base Joint encoding under the "parent"
 * key of a five-entry map and leaves references, sub_components and parameters empty. size,
 * serialize and deserialize all follow that same entry order. call_setPositionAsync raises the
 * client's start event, awaits call_operation with a key built from the component id, then raises
 * the end event and returns the integer result.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using xde_types;
using xde_types.core;

using almedor.serialization.msgpack;

using xde.unity.math;

namespace xde.client.core {
	public class FixedJoint : Joint {
		/// <summary>
		/// m_id is set by the base constructor before this body runs; id 7 yields
		/// "xsm.core.FixedJoint.7.operation.setPosition".
		/// </summary>
		public FixedJoint(XdeClient client, long id) : base(client, id) {
			op_key_setPosition = "xsm.core.FixedJoint." + this.getId().ToString() + ".operation.setPosition";
		}

		public static new string Type { get { return "core/FixedJoint"; } }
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
		/// <summary>
		/// Returns the byte count written starting at offset; dest needs at least size() bytes from
		/// there. Component data is written twice, once here and once inside the base encoding.
		/// </summary>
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
		/// Does not compare keys or map sizes and only advances past them, so any reordering in
		/// serialize must be mirrored here.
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
		public override void setup_references() {
			base.setup_references();
		}

		public override int update_state(byte[] buffer, int offset) {
			int local_offset = offset;

			return local_offset - offset;
		}

		/// <summary>
		/// The end event is raised after the awaited result arrives; the integer returned is passed
		/// through unchanged.
		/// </summary>
		public async Task<int> call_setPositionAsync(Displacementd arg_1) {
			m_client.onOperationStarted.Invoke("setPosition");
			int result = await m_client.XsmClient.call_operation<int, Displacementd>(op_key_setPosition, arg_1);
			m_client.onOperationEnded.Invoke("setPosition");
			return result;
		}


		private string op_key_setPosition;

		private bool new_published = false;
		/// <summary>
		/// Hides Joint.Published with a separate field, so setting it through a FixedJoint
		/// reference leaves the value seen through a Joint reference untouched.
		/// </summary>
		public new bool Published { get { return new_published; } set { new_published = value; } }
	}
}
