/*
 * Client-side proxy for a "core/FreeJoint" component that exposes three remote operations: setting
 * position, setting velocity and reading velocity back. Operation keys are built once in the
 * constructor from the component id and reused on every call. The serialized form is a five-entry
 * map that embeds the full base Joint encoding under "parent" and writes empty maps for
 * references, sub_components and parameters. size must count the same bytes that serialize writes,
 * and deserialize must read them in the same order. Body references are resolved by the base
 * setup_references.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using xde_types;
using xde_types.core;

using almedor.serialization.msgpack;

using xde.unity.math;

namespace xde.client.core {
	public class FreeJoint : Joint {
		/// <summary>
		/// With id 3 the three keys are "xsm.core.FreeJoint.3.operation." followed by setPosition,
		/// setVelocity or getVelocity.
		/// </summary>
		public FreeJoint(XdeClient client, long id) : base(client, id) {
			op_key_setPosition = "xsm.core.FreeJoint." + this.getId().ToString() + ".operation.setPosition";
			op_key_setVelocity = "xsm.core.FreeJoint." + this.getId().ToString() + ".operation.setVelocity";
			op_key_getVelocity = "xsm.core.FreeJoint." + this.getId().ToString() + ".operation.getVelocity";
		}

		public static new string Type { get { return "core/FreeJoint"; } }
		public override string getType() { return Type; }

		/// <summary>
		/// Hides the base method rather than overriding it; both write the same protected field, so
		/// the effect is the same whichever is called.
		/// </summary>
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
		/// The "parent" term is base.size(), which covers the full Joint encoding including its own
		/// component data, references and eight parameters.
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
		/// The key variable is overwritten on every read and never checked; the map_size values are
		/// likewise ignored.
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

		/// <summary>
		/// Consumes no bytes from buffer, so the returned length is always 0.
		/// </summary>
		public override int update_state(byte[] buffer, int offset) {
			int local_offset = offset;

			return local_offset - offset;
		}

		public async Task<int> call_setPositionAsync(Displacementd arg_1) {
			m_client.onOperationStarted.Invoke("setPosition");
			int result = await m_client.XsmClient.call_operation<int, Displacementd>(op_key_setPosition, arg_1);
			m_client.onOperationEnded.Invoke("setPosition");
			return result;
		}

		/// <summary>
		/// Same bracketing as call_setPositionAsync, with the velocity key and a Twist argument.
		/// </summary>
		public async Task<int> call_setVelocityAsync(Twist arg_1) {
			m_client.onOperationStarted.Invoke("setVelocity");
			int result = await m_client.XsmClient.call_operation<int, Twist>(op_key_setVelocity, arg_1);
			m_client.onOperationEnded.Invoke("setVelocity");
			return result;
		}

		/// <summary>
		/// Takes no argument, so the call_operation overload with a single type parameter is used;
		/// the Twist it returns is passed back after the end event.
		/// </summary>
		public async Task<Twist> call_getVelocityAsync() {
			m_client.onOperationStarted.Invoke("getVelocity");
			Twist result = await m_client.XsmClient.call_operation<Twist>(op_key_getVelocity);
			m_client.onOperationEnded.Invoke("getVelocity");
			return result;
		}


		private string op_key_setPosition;
		private string op_key_setVelocity;
		private string op_key_getVelocity;

		private bool new_published = false;
		public new bool Published { get { return new_published; } set { new_published = value; } }
	}
}
