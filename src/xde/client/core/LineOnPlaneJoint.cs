/*
 * Holds a joint component's geometry, initial state, reference values and damping settings, and
 * moves them to and from the network as a five-entry map. The map holds the component data, the
 * base joint's own encoding under "parent", two empty maps for references and sub-components, and
 * a twelve-entry parameter map. size, serialize and deserialize walk these entries in one fixed
 * order, so adding, removing or retyping a parameter means changing all three together. The
 * constructor turns the component id into four operation keys. The async call methods pass those
 * keys to the client's XsmClient and wrap each remote call in start and end notifications named
 * after the operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xde_types;
using almedor;
using almedor.serialization.msgpack;
using System.Threading.Tasks;
using xde.unity.math;

namespace xde.client.core {
	/*
	 * The LineOnPlaneJoint joint constrains a body relative to another one in relative linear and angular
	 * speed, as well as relative motion. This LineOnPlanejoint joint allows relative motion in 2D.
	 */
	public class LineOnPlaneJoint : /* extending */ Joint {
		/* Get the type name of the component.
		 *
		 * This method is used by the client main component to create appropriate instances of components
		 * based on type requirements from other components properties.
		 *
		 * @return The type name of this component
		 */
		public static string Type {
			// getType returns this same string, so a lookup by the static Type and the type an
			// instance reports always agree.
			get { return "core/LineOnPlaneJoint"; }
		}
		public override string getType() {
			return Type;
		}
	
		/* Allow client main component to change the component data and propagate it to attributes and
		 * ports
		 */
		public void FillComponentData(component_data data) { m_xsm_component_data = data; }
	
		/// <summary>
		/// Each parameter starts at its type's default_value and is written under its name without
		/// the p_ prefix, in the same order as these declarations.
		/// </summary>
		public xde.unity.math.Vector3d p_center = xde_vector3d.default_value();
		public xde.unity.math.Vector3d p_axisU = xde_vector3d.default_value();
		public xde.unity.math.Vector3d p_axisV = xde_vector3d.default_value();
		public xde.unity.math.Vector3d p_axisK = xde_vector3d.default_value();
		public xde.unity.math.Vector2d p_initial_positions = xde_vector2d.default_value();
		public xde.unity.math.Vector2d p_initial_angles = xde_vector2d.default_value();
		public xde.unity.math.Vector2d p_initial_transVelocity = xde_vector2d.default_value();
		public xde.unity.math.Vector2d p_initial_rotVelocity = xde_vector2d.default_value();
		public xde.unity.math.Vector2d p_reference_positions = xde_vector2d.default_value();
		public xde.unity.math.Vector2d p_reference_angles = xde_vector2d.default_value();
		public bool p_use_damping = xde_bool.default_value();
		/// <summary>
		/// Here damping is a three-component vector, so every sizing, writing and reading step for
		/// it uses the xde_vector3d helpers.
		/// </summary>
		public xde.unity.math.Vector3d p_damping = xde_vector3d.default_value();
		
		/// <summary>
		/// Remote operation keys; the empty values are replaced in the constructor once getId() can
		/// supply the id.
		/// </summary>
		private string op_key_getPositions = "";
		private string op_key_setVelocity = "";
		private string op_key_setPositions = "";
		private string op_key_getVelocity = "";
		
		public LineOnPlaneJoint (XdeClient client, long id) : base(client, id) {
			// Each key embeds the value of getId(); for an id of 42 this one becomes
			// xsm.core.LineOnPlaneJoint.42.operation.getPositions.
			op_key_getPositions = "xsm.core.LineOnPlaneJoint."+getId().ToString()+".operation.getPositions";
			op_key_setVelocity = "xsm.core.LineOnPlaneJoint."+getId().ToString()+".operation.setVelocity";
			op_key_setPositions = "xsm.core.LineOnPlaneJoint."+getId().ToString()+".operation.setPositions";
			op_key_getVelocity = "xsm.core.LineOnPlaneJoint."+getId().ToString()+".operation.getVelocity";
			
		}
	
		/// <summary>
		/// Returns a new empty list on each call, which matches the empty sub_components map that
		/// serialize writes.
		/// </summary>
		public override List<IClientComponent> getSubComponents() {
			return new List<IClientComponent>();
		}
	
		public override List<string> getSubComponentsEntities() { return new List<string>(); }
	
		/* Get the serialised data size in bytes */
		public override int size() {
			// Adds up the bytes serialize will write: each key string plus its value, with the
			// base joint's size counted under parent and header-only sizes for the two empty maps.
			// The counts 5 and 12 must equal the entry counts that serialize writes, or a buffer
			// sized from this result will not fit the data.
			int total_size = 0;
			total_size += xsm_headers.headerSize3(5);
			string name = "component_data";
			total_size += xde_string.size(ref name) + xde_component_data.size(ref m_xsm_component_data);
			name = "parent";
			total_size += xde_string.size(ref name) + base.size();
			name = "references";
			total_size += xde_string.size(ref name) + xsm_headers.headerSize3(0);
			name = "sub_components";
			total_size += xde_string.size(ref name) + xsm_headers.headerSize3(0);
			name = "parameters";
			// Twelve parameter pairs follow, one for each p_ field.
			total_size += xde_string.size(ref name) + xsm_headers.headerSize3(12);
			name = "center";
			total_size += xde_string.size(ref name) + xde_vector3d.size(ref p_center);
			name = "axisU";
			total_size += xde_string.size(ref name) + xde_vector3d.size(ref p_axisU);
			name = "axisV";
			total_size += xde_string.size(ref name) + xde_vector3d.size(ref p_axisV);
			name = "axisK";
			total_size += xde_string.size(ref name) + xde_vector3d.size(ref p_axisK);
			name = "initial_positions";
			total_size += xde_string.size(ref name) + xde_vector2d.size(ref p_initial_positions);
			name = "initial_angles";
			total_size += xde_string.size(ref name) + xde_vector2d.size(ref p_initial_angles);
			name = "initial_transVelocity";
			total_size += xde_string.size(ref name) + xde_vector2d.size(ref p_initial_transVelocity);
			name = "initial_rotVelocity";
			total_size += xde_string.size(ref name) + xde_vector2d.size(ref p_initial_rotVelocity);
			name = "reference_positions";
			total_size += xde_string.size(ref name) + xde_vector2d.size(ref p_reference_positions);
			name = "reference_angles";
			total_size += xde_string.size(ref name) + xde_vector2d.size(ref p_reference_angles);
			name = "use_damping";
			total_size += xde_string.size(ref name) + xde_bool.size(ref p_use_damping);
			name = "damping";
			total_size += xde_string.size(ref name) + xde_vector3d.size(ref p_damping);
	
			return total_size;
		}
		
		/* Serialise to the network format. */
		public override int serialize(byte[] dest, int offset) {
			// Keeps the starting position so the method can return the number of bytes written,
			// which lets a caller place the next item directly after this one.
			var start_offset = offset;
			string name;
	
			// Five top-level entries, matching headerSize3(5) in size.
			offset += xsm_headers.serializeMapHeader(dest, 5, offset);
	
			name = "component_data";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_component_data.serialize(dest, m_xsm_component_data, offset);
			name = "parent";
			offset += xde_string.serialize(dest, name, offset);
			// The base joint writes its own encoding as the value of parent, nested inside this
			// map.
			offset += base.serialize(dest, offset);
			name = "references";
			offset += xde_string.serialize(dest, name, offset);
			// references and sub_components are each written as a map with zero entries.
			offset += xsm_headers.serializeMapHeader(dest, 0, offset);
			name = "sub_components";
			offset += xde_string.serialize(dest, name, offset);
			offset += xsm_headers.serializeMapHeader(dest, 0, offset);
			name = "parameters";
			offset += xde_string.serialize(dest, name, offset);
			// The twelve pairs below must stay in this order, because deserialize assigns values
			// by position.
			offset += xsm_headers.serializeMapHeader(dest, 12, offset);
			name = "center";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector3d.serialize(dest, p_center, offset);
			name = "axisU";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector3d.serialize(dest, p_axisU, offset);
			name = "axisV";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector3d.serialize(dest, p_axisV, offset);
			name = "axisK";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector3d.serialize(dest, p_axisK, offset);
			name = "initial_positions";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector2d.serialize(dest, p_initial_positions, offset);
			name = "initial_angles";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector2d.serialize(dest, p_initial_angles, offset);
			name = "initial_transVelocity";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector2d.serialize(dest, p_initial_transVelocity, offset);
			name = "initial_rotVelocity";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector2d.serialize(dest, p_initial_rotVelocity, offset);
			name = "reference_positions";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector2d.serialize(dest, p_reference_positions, offset);
			name = "reference_angles";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector2d.serialize(dest, p_reference_angles, offset);
			name = "use_damping";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_bool.serialize(dest, p_use_damping, offset);
			name = "damping";
			offset += xde_string.serialize(dest, name, offset);
			offset += xde_vector3d.serialize(dest, p_damping, offset);
	
			return (offset - start_offset);
		}
		
		/* Deserialise from the network format into this object. */
		public override int deserialize(byte[] src, int offset) {
			var start_offset = offset;
			// map_size and map_key receive each header count and key only so the offset can
			// advance; neither is checked.
			int map_size = 0; string map_key = "";
	
			// Values are assigned by position, not by key, so the buffer must hold the entries in
			// the order serialize writes them. A different order or entry count would shift every
			// later read.
			offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
	
			offset += xde_string.deserialize(src, ref map_key, offset);
			offset += xde_component_data.deserialize(src, ref m_xsm_component_data, offset);
			offset += xde_string.deserialize(src, ref map_key, offset);
			// Reads the base joint's part, mirroring base.serialize on the parent entry.
			offset += base.deserialize(src, offset);
			offset += xde_string.deserialize(src, ref map_key, offset);
			offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
			offset += xde_string.deserialize(src, ref map_key, offset);
			offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
			offset += xde_string.deserialize(src, ref map_key, offset);
			offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
			// Each line reads a parameter name into param_key, which is overwritten and never
			// compared, and then reads the value into the field for that position.
			string param_key = ""; 			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector3d.deserialize(src, ref p_center, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector3d.deserialize(src, ref p_axisU, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector3d.deserialize(src, ref p_axisV, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector3d.deserialize(src, ref p_axisK, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector2d.deserialize(src, ref p_initial_positions, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector2d.deserialize(src, ref p_initial_angles, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector2d.deserialize(src, ref p_initial_transVelocity, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector2d.deserialize(src, ref p_initial_rotVelocity, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector2d.deserialize(src, ref p_reference_positions, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector2d.deserialize(src, ref p_reference_angles, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_bool.deserialize(src, ref p_use_damping, offset);
			offset += xde_string.deserialize(src, ref param_key, offset); 			offset += xde_vector3d.deserialize(src, ref p_damping, offset);
	
			// Returns the bytes consumed, so a caller can continue reading right after this
			// component.
			return (offset - start_offset);
		}
		
		/* Bind and setup any references to the network. */
		public override void setup_references () {
			// Only delegates to the base; this class sets up nothing further, in line with the
			// empty references map it writes.
			base.setup_references();
		}
		
		/* Update the streaming values and non-synchronous properties that are not in the main part. */
		public override int update_state(byte[] buffer, int offset) {
			
			// Reads nothing from buffer and reports zero.
			return 0;
		}	
		/// <summary>
		/// Reads and writes new_published directly; no other code in this class changes it.
		/// </summary>
		public bool Published
		{
			get {return new_published;}
			set {new_published = value;}
		}


		/// <summary>
		/// Raises the start notification, awaits the remote getPositions operation under the key
		/// built in the constructor, raises the end notification, and then returns the
		/// vector_double result. If the awaited call throws, the exception propagates before
		/// onOperationEnded runs.
		/// </summary>
		public async Task<vector_double> call_getPositionsAsync() {
			m_client.onOperationStarted("getPositions");
			var res = await m_client.XsmClient.call_operation<vector_double>(op_key_getPositions);
			m_client.onOperationEnded("getPositions");
			return res;
		}
		/// <summary>
		/// Sends arg_1 under the setVelocity key and returns the integer the operation yields, with
		/// the same start and end notifications as call_getPositionsAsync.
		/// </summary>
		public async Task<int> call_setVelocityAsync(vector_double arg_1) {
			m_client.onOperationStarted("setVelocity");
			var res = await m_client.XsmClient.call_operation<int, vector_double>(op_key_setVelocity, arg_1);
			m_client.onOperationEnded("setVelocity");
			return res;
		}
		/// <summary>
		/// Sends arg_1 under the setPositions key and returns the operation's integer result,
		/// bracketed by the start and end notifications.
		/// </summary>
		public async Task<int> call_setPositionsAsync(vector_double arg_1) {
			m_client.onOperationStarted("setPositions");
			var res = await m_client.XsmClient.call_operation<int, vector_double>(op_key_setPositions, arg_1);
			m_client.onOperationEnded("setPositions");
			return res;
		}
		/// <summary>
		/// Awaits the remote getVelocity operation and returns its vector_double, bracketed by the
		/// start and end notifications.
		/// </summary>
		public async Task<vector_double> call_getVelocityAsync() {
			m_client.onOperationStarted("getVelocity");
			var res = await m_client.XsmClient.call_operation<vector_double>(op_key_getVelocity);
			m_client.onOperationEnded("getVelocity");
			return res;
		}	
	
		/* Whether the data has been published */
		bool new_published = false;
	} // LineOnPlaneJoint
}; // xde::client::core
