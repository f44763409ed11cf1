/*
 * Holds the parameters of a joint defined by a center and two axes, U and V, and serializes them
 * as a nested msgpack map. Positions and velocities appear there as a Vector2d plus a separate
 * double, while its remote operations exchange a single Vector3d. size, serialize and deserialize
 * follow one fixed order of eleven parameter pairs inside a five-entry outer map, and deserialize
 * matches values by position only. The constructor builds one operation key per call method from
 * the id, and each call method wraps its remote call in the client's started and ended callbacks.
 */
using xde.unity.math;
using xde_types;
using almedor.serialization.msgpack;
using System.Collections.Generic;
namespace xde.client.core{
public class PlanarJoint: Joint {
	
	/// <summary>
	/// Type tag returned by getType. It is separate from the dotted operation key prefix.
	/// </summary>
	public static string Type {
		get {
			return "core/PlanarJoint";
		}
	}
	public override string getType() {
		return PlanarJoint.Type;}
		/// <summary>
		/// Sets the data written under component_data. Call it before size and serialize so that
		/// both measure and write the same value.
		/// </summary>
		public void FillComponentData(component_data data){
			m_xsm_component_data = data;
		}
	public Vector3d p_center = xde_vector3d.default_value();
	public Vector3d p_axisU = xde_vector3d.default_value();
	public Vector3d p_axisV = xde_vector3d.default_value();
	public Vector2d p_initial_positions = xde_vector2d.default_value();
	/// <summary>
	/// Angle and rotational velocity are single doubles, encoded with xde_double, beside the
	/// two-component translational values.
	/// </summary>
	public double p_initial_angle = xde_double.default_value();
	public Vector2d p_initial_transVelocity = xde_vector2d.default_value();
	public double p_initial_rotVelocity = xde_double.default_value();
	public Vector2d p_reference_positions = xde_vector2d.default_value();
	public double p_reference_angle = xde_double.default_value();
	public bool p_use_damping = xde_bool.default_value();
	/// <summary>
	/// Damping here is a Vector3d, unlike the Vector2d damping of the two-angle joint, so it is
	/// sized and encoded with xde_vector3d.
	/// </summary>
	public Vector3d p_damping = xde_vector3d.default_value();
	/// <summary>
	/// Builds xsm.core.PlanarJoint.&lt;id&gt;.operation.&lt;name&gt; once from the id, so for id 7
	/// the setVelocity key is xsm.core.PlanarJoint.7.operation.setVelocity. The order of these
	/// assignments has no effect.
	/// </summary>
	public PlanarJoint(XdeClient client, long id) : base(client, id){
		op_key_getPositions = "xsm.core.PlanarJoint." + this.getId().ToString() + ".operation.getPositions";
		op_key_setVelocity = "xsm.core.PlanarJoint." + this.getId().ToString() + ".operation.setVelocity";
		op_key_setPositions = "xsm.core.PlanarJoint." + this.getId().ToString() + ".operation.setPositions";
		op_key_getVelocity = "xsm.core.PlanarJoint." + this.getId().ToString() + ".operation.getVelocity";
	}
	/// <summary>
	/// Returns a fresh empty list, matching the empty sub_components map that is serialized.
	/// </summary>
	public override List<IClientComponent> getSubComponents(){
		return new List<IClientComponent>();}
	public override List<string> getSubComponentsEntities(){
		return new List<string>();}
	/// <summary>
	/// Sums the byte length serialize will produce, step for step, so a caller can allocate the
	/// destination buffer in advance.
	/// </summary>
	public override int size(){
		int size = 0;
		const string data_in_msg_header_key = "component_data";
		const string type_in_msg_header_key = "parent";
		const string references_in_msg_header_key = "references";
		const string subcomponents_in_msg_header_key = "sub_components";
		size += xsm_headers.headerSize3(5);
		size += xde_string.size(data_in_msg_header_key);
		size += xde_component_data.size(m_xsm_component_data);
		size += xde_string.size(type_in_msg_header_key);
		// Adds the base Joint's length, since its encoding is nested under the parent key.
		size += base.size();
		size += xde_string.size(references_in_msg_header_key);
		size += xsm_headers.headerSize3(0);
		size += xde_string.size(subcomponents_in_msg_header_key);
		size += xsm_headers.headerSize3(0);
		const string interface_name_key = "parameters";
		size += xde_string.size(interface_name_key);
		// Eleven parameter entries follow. This count and the one in serialize must both change
		// whenever a parameter is added or removed.
		size += xsm_headers.headerSize3(11);
		const string p_center_key
			= "center";
		size += xde_string.size(p_center_key);
		size += xde_vector3d.size(p_center);
		const string p_axisU_key
			= "axisU";
		size += xde_string.size(p_axisU_key);
		size += xde_vector3d.size(p_axisU);
		const string p_axisV_key
			= "axisV";
		size += xde_string.size(p_axisV_key);
		size += xde_vector3d.size(p_axisV);
		const string p_initial_positions_key
			= "initial_positions";
		size += xde_string.size(p_initial_positions_key);
		size += xde_vector2d.size(p_initial_positions);
		const string p_initial_angle_key
			= "initial_angle";
		size += xde_string.size(p_initial_angle_key);
		size += xde_double.size(p_initial_angle);
		const string p_initial_transVelocity_key
			= "initial_transVelocity";
		size += xde_string.size(p_initial_transVelocity_key);
		size += xde_vector2d.size(p_initial_transVelocity);
		const string p_initial_rotVelocity_key
			= "initial_rotVelocity";
		size += xde_string.size(p_initial_rotVelocity_key);
		size += xde_double.size(p_initial_rotVelocity);
		const string p_reference_positions_key
			= "reference_positions";
		size += xde_string.size(p_reference_positions_key);
		size += xde_vector2d.size(p_reference_positions);
		const string p_reference_angle_key
			= "reference_angle";
		size += xde_string.size(p_reference_angle_key);
		size += xde_double.size(p_reference_angle);
		const string p_use_damping_key
			= "use_damping";
		size += xde_string.size(p_use_damping_key);
		size += xde_bool.size(p_use_damping);
		const string p_damping_key
			= "damping";
		size += xde_string.size(p_damping_key);
		size += xde_vector3d.size(p_damping);
		return size;
	}
	/// <summary>
	/// Writes from offset and returns the number of bytes written. Starting at 10 and ending at 310
	/// returns 300, which must equal size() for the buffer to fit exactly.
	/// </summary>
	public override int serialize(byte[] dest, int offset){
		int d_offset = offset;
		const string data_in_msg_header_key = "component_data";
		const string type_in_msg_header_key = "parent";
		const string references_in_msg_header_key = "references";
		const string subcomponents_in_msg_header_key = "sub_components";
		d_offset += xsm_headers.serializeMapHeader(dest,5,d_offset);
		d_offset += xde_string.serialize(dest,data_in_msg_header_key,d_offset);
		d_offset += xde_component_data.serialize(dest,m_xsm_component_data,d_offset);
		d_offset += xde_string.serialize(dest,type_in_msg_header_key,d_offset);
		d_offset += base.serialize(dest, d_offset);
		d_offset += xde_string.serialize(dest,references_in_msg_header_key,d_offset);
		// references and sub_components both get a zero-entry map header with no items after it.
		d_offset += xsm_headers.serializeMapHeader(dest,0,d_offset);
		d_offset += xde_string.serialize(dest,subcomponents_in_msg_header_key,d_offset);
		d_offset += xsm_headers.serializeMapHeader(dest,0,d_offset);
		const string interface_name_key = "parameters";
		d_offset+= xde_string.serialize(dest,interface_name_key,d_offset);
		// Parameter pairs are written in the order deserialize reads them. Reordering any one of
		// them needs the same change in size and deserialize.
		d_offset += xsm_headers.serializeMapHeader(dest,11,d_offset);
		const string p_center_key
			= "center";
		d_offset += xde_string.serialize(dest,p_center_key,d_offset);
		d_offset += xde_vector3d.serialize(dest,p_center,d_offset);
		const string p_axisU_key
			= "axisU";
		d_offset += xde_string.serialize(dest,p_axisU_key,d_offset);
		d_offset += xde_vector3d.serialize(dest,p_axisU,d_offset);
		const string p_axisV_key
			= "axisV";
		d_offset += xde_string.serialize(dest,p_axisV_key,d_offset);
		d_offset += xde_vector3d.serialize(dest,p_axisV,d_offset);
		const string p_initial_positions_key
			= "initial_positions";
		d_offset += xde_string.serialize(dest,p_initial_positions_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_initial_positions,d_offset);
		const string p_initial_angle_key
			= "initial_angle";
		d_offset += xde_string.serialize(dest,p_initial_angle_key,d_offset);
		d_offset += xde_double.serialize(dest,p_initial_angle,d_offset);
		const string p_initial_transVelocity_key
			= "initial_transVelocity";
		d_offset += xde_string.serialize(dest,p_initial_transVelocity_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_initial_transVelocity,d_offset);
		const string p_initial_rotVelocity_key
			= "initial_rotVelocity";
		d_offset += xde_string.serialize(dest,p_initial_rotVelocity_key,d_offset);
		d_offset += xde_double.serialize(dest,p_initial_rotVelocity,d_offset);
		const string p_reference_positions_key
			= "reference_positions";
		d_offset += xde_string.serialize(dest,p_reference_positions_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_reference_positions,d_offset);
		const string p_reference_angle_key
			= "reference_angle";
		d_offset += xde_string.serialize(dest,p_reference_angle_key,d_offset);
		d_offset += xde_double.serialize(dest,p_reference_angle,d_offset);
		const string p_use_damping_key
			= "use_damping";
		d_offset += xde_string.serialize(dest,p_use_damping_key,d_offset);
		d_offset += xde_bool.serialize(dest,p_use_damping,d_offset);
		const string p_damping_key
			= "damping";
		d_offset += xde_string.serialize(dest,p_damping_key,d_offset);
		d_offset += xde_vector3d.serialize(dest,p_damping,d_offset);
		return d_offset-offset;
	}
	/// <summary>
	/// Reads values by position. Key strings are read and discarded, and map counts are not
	/// checked, so the bytes must come in exactly the order serialize writes. It returns the number
	/// of bytes consumed from offset.
	/// </summary>
	public override int deserialize(byte[] src, int offset){
		int d_offset = offset;
		int map_size=0;string read_key="";
		d_offset += xsm_headers.deserializeMapHeader(src,d_offset, ref map_size);
		d_offset += xde_string.deserialize(src,ref read_key,d_offset);
		d_offset += xde_component_data.deserialize(src,ref m_xsm_component_data,d_offset);
		d_offset += xde_string.deserialize(src, ref read_key,d_offset);
		d_offset += base.deserialize(src,d_offset);
		d_offset += xde_string.deserialize(src, ref read_key,d_offset);
		// Only the references header is read and no entries are skipped. This lines up because
		// serialize writes that map with zero entries.
		d_offset+= xsm_headers.deserializeMapHeader(src,d_offset, ref map_size);
		d_offset += xde_string.deserialize(src,ref read_key,d_offset);
		d_offset+= xsm_headers.deserializeMapHeader(src,d_offset, ref map_size);
		d_offset += xde_string.deserialize(src,ref read_key,d_offset);
		// The parameters header count is not used, and all eleven values are read in sequence.
		d_offset+= xsm_headers.deserializeMapHeader(src,d_offset, ref map_size);
		string p_center_key ="";
		d_offset += xde_string.deserialize(src,ref p_center_key,d_offset);
		d_offset += xde_vector3d.deserialize(src,ref p_center,d_offset);
		string p_axisU_key ="";
		d_offset += xde_string.deserialize(src,ref p_axisU_key,d_offset);
		d_offset += xde_vector3d.deserialize(src,ref p_axisU,d_offset);
		string p_axisV_key ="";
		d_offset += xde_string.deserialize(src,ref p_axisV_key,d_offset);
		d_offset += xde_vector3d.deserialize(src,ref p_axisV,d_offset);
		string p_initial_positions_key ="";
		d_offset += xde_string.deserialize(src,ref p_initial_positions_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_initial_positions,d_offset);
		string p_initial_angle_key ="";
		d_offset += xde_string.deserialize(src,ref p_initial_angle_key,d_offset);
		d_offset += xde_double.deserialize(src,ref p_initial_angle,d_offset);
		string p_initial_transVelocity_key ="";
		d_offset += xde_string.deserialize(src,ref p_initial_transVelocity_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_initial_transVelocity,d_offset);
		string p_initial_rotVelocity_key ="";
		d_offset += xde_string.deserialize(src,ref p_initial_rotVelocity_key,d_offset);
		d_offset += xde_double.deserialize(src,ref p_initial_rotVelocity,d_offset);
		string p_reference_positions_key ="";
		d_offset += xde_string.deserialize(src,ref p_reference_positions_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_reference_positions,d_offset);
		string p_reference_angle_key ="";
		d_offset += xde_string.deserialize(src,ref p_reference_angle_key,d_offset);
		d_offset += xde_double.deserialize(src,ref p_reference_angle,d_offset);
		string p_use_damping_key ="";
		d_offset += xde_string.deserialize(src,ref p_use_damping_key,d_offset);
		d_offset += xde_bool.deserialize(src,ref p_use_damping,d_offset);
		string p_damping_key ="";
		d_offset += xde_string.deserialize(src,ref p_damping_key,d_offset);
		d_offset += xde_vector3d.deserialize(src,ref p_damping,d_offset);
		return d_offset -offset;}
	//b Reference callbacks
	public override void setup_references (){
		// remember to call base first
		base.setup_references();}
	/// <summary>
	/// Consumes nothing from buffer and returns zero as the length read.
	/// </summary>
	public override int update_state( byte[] buffer, int offset){
		return 0;}
	/// <summary>
	/// Backing field for Published, which only stores and returns it.
	/// </summary>
	bool new_published;
	public bool Published{
		get { return new_published;}
		set { new_published = value;}
	}
	// operation call for getPositions
	string op_key_getPositions;
	/// <summary>
	/// Fires the started callback, awaits the remote result, then fires the ended callback. If the
	/// awaited call throws, the ended callback is skipped and the exception reaches the caller.
	/// </summary>
	public async System.Threading.Tasks.Task<xde.unity.math.Vector3d> call_getPositionsAsync() {
		m_client.onOperationStarted.Invoke("getPositions");
		xde.unity.math.Vector3d result = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getPositions);
		m_client.onOperationEnded.Invoke("getPositions");
		return result;
	}
	// operation call for setVelocity
	string op_key_setVelocity;
	/// <summary>
	/// Sends a Vector3d, the same shape that getVelocity returns, and passes back the int result
	/// from the remote side.
	/// </summary>
	public async System.Threading.Tasks.Task<int> call_setVelocityAsync(xde.unity.math.Vector3d arg_1) {
		m_client.onOperationStarted.Invoke("setVelocity");
		int result = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector3d>(op_key_setVelocity, arg_1);
		m_client.onOperationEnded.Invoke("setVelocity");
		return result;
	}
	// operation call for setPositions
	string op_key_setPositions;
	/// <summary>
	/// Takes the same Vector3d shape that getPositions returns, rather than the Vector2d-plus-angle
	/// form used in the parameters.
	/// </summary>
	public async System.Threading.Tasks.Task<int> call_setPositionsAsync(xde.unity.math.Vector3d arg_1) {
		m_client.onOperationStarted.Invoke("setPositions");
		int result = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector3d>(op_key_setPositions, arg_1);
		m_client.onOperationEnded.Invoke("setPositions");
		return result;
	}
	// operation call for getVelocity
	string op_key_getVelocity;
	/// <summary>
	/// Same bracketing as the other calls. The result comes back as a Vector3d.
	/// </summary>
	public async System.Threading.Tasks.Task<xde.unity.math.Vector3d> call_getVelocityAsync() {
		m_client.onOperationStarted.Invoke("getVelocity");
		xde.unity.math.Vector3d result = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getVelocity);
		m_client.onOperationEnded.Invoke("getVelocity");
		return result;
	}
}}
