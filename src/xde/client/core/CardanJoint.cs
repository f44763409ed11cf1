/*
 * Holds the parameters of a joint defined by a center and two axes, U and V, with two-component
 * angles, velocities and per-axis limits. It packs them into a nested msgpack map and reads them
 * back, and it calls named remote operations for this joint's id through the client. size,
 * serialize and deserialize walk one fixed sequence of keys and values, so all three must change
 * together whenever a parameter is added, removed or reordered. The constructor builds one
 * operation key per call method. Each call method wraps its remote call in the client's started
 * and ended callbacks.
 */
using xde.unity.math;
using xde_types;
using almedor.serialization.msgpack;
using System.Collections.Generic;
namespace xde.client.core{
public class CardanJoint: Joint {
	
	/// <summary>
	/// Type tag returned by getType, in slash form. It is a different string from the dotted xsm
	/// prefix used in the operation keys built by the constructor.
	/// </summary>
	public static string Type {
		get {
			return "core/CardanJoint";
		}
	}
	public override string getType() {
		return CardanJoint.Type;}
		/// <summary>
		/// Replaces the value that serialize writes under the component_data key and that size
		/// measures. Set it before calling size and then serialize, so that both see the same data
		/// and the measured length matches the written one.
		/// </summary>
		public void FillComponentData(component_data data){
			m_xsm_component_data = data;
		}
	/// <summary>
	/// Each p_ field is written into the parameters map under its name without the p_ prefix. The
	/// wire order comes from size, serialize and deserialize, not from this declaration order.
	/// </summary>
	public Vector3d p_center = xde_vector3d.default_value();
	public Vector3d p_axisU = xde_vector3d.default_value();
	public Vector3d p_axisV = xde_vector3d.default_value();
	public Vector2d p_initial_angles = xde_vector2d.default_value();
	public Vector2d p_initial_velocity = xde_vector2d.default_value();
	public Vector2d p_reference_angles = xde_vector2d.default_value();
	/// <summary>
	/// Limits are kept per axis, U and V, and each is encoded through xde_limit_data.
	/// </summary>
	public xde_types.core.limit_data p_limitsU = xde_types.core.xde_limit_data.default_value();
	public xde_types.core.limit_data p_limitsV = xde_types.core.xde_limit_data.default_value();
	public bool p_use_damping = xde_bool.default_value();
	public Vector2d p_damping = xde_vector2d.default_value();
	/// <summary>
	/// Keys take the form xsm.core.CardanJoint.&lt;id&gt;.operation.&lt;name&gt;, so for id 42 the
	/// getPositions key is xsm.core.CardanJoint.42.operation.getPositions. They are built once
	/// here, after the base constructor has run, so the id is fixed at construction.
	/// </summary>
	public CardanJoint(XdeClient client, long id) : base(client, id){
		op_key_getPositions = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.getPositions";
		op_key_getVelocity = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.getVelocity";
		op_key_setMinValue = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.setMinValue";
		op_key_setPositions = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.setPositions";
		op_key_setUseMin = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.setUseMin";
		op_key_setUseMax = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.setUseMax";
		op_key_setMaxValue = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.setMaxValue";
		op_key_setVelocity = "xsm.core.CardanJoint." + this.getId().ToString() + ".operation.setVelocity";
	}
	/// <summary>
	/// Returns a new empty list on each call, in line with the empty sub_components map that
	/// serialize writes.
	/// </summary>
	public override List<IClientComponent> getSubComponents(){
		return new List<IClientComponent>();}
	public override List<string> getSubComponentsEntities(){
		return new List<string>();}
	/// <summary>
	/// Counts the bytes serialize will write by following the same sequence: an outer map header
	/// for five entries, then each key string and its value. A caller can size a buffer from this
	/// result, so any step added to serialize needs the matching step here.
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
		// The base Joint's encoding is nested as the value of the parent key, so this total grows
		// with whatever base.size reports.
		size += base.size();
		size += xde_string.size(references_in_msg_header_key);
		size += xsm_headers.headerSize3(0);
		size += xde_string.size(subcomponents_in_msg_header_key);
		size += xsm_headers.headerSize3(0);
		const string interface_name_key = "parameters";
		size += xde_string.size(interface_name_key);
		// There are ten parameter entries, one per key below. This count must match the header in
		// serialize and the number of pairs actually written.
		size += xsm_headers.headerSize3(10);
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
		const string p_initial_angles_key
			= "initial_angles";
		size += xde_string.size(p_initial_angles_key);
		size += xde_vector2d.size(p_initial_angles);
		const string p_initial_velocity_key
			= "initial_velocity";
		size += xde_string.size(p_initial_velocity_key);
		size += xde_vector2d.size(p_initial_velocity);
		const string p_reference_angles_key
			= "reference_angles";
		size += xde_string.size(p_reference_angles_key);
		size += xde_vector2d.size(p_reference_angles);
		const string p_limitsU_key
			= "limitsU";
		size += xde_string.size(p_limitsU_key);
		size += xde_types.core.xde_limit_data.size(p_limitsU);
		const string p_limitsV_key
			= "limitsV";
		size += xde_string.size(p_limitsV_key);
		size += xde_types.core.xde_limit_data.size(p_limitsV);
		const string p_use_damping_key
			= "use_damping";
		size += xde_string.size(p_use_damping_key);
		size += xde_bool.size(p_use_damping);
		const string p_damping_key
			= "damping";
		size += xde_string.size(p_damping_key);
		size += xde_vector2d.size(p_damping);
		return size;
	}
	/// <summary>
	/// Writes, starting at offset, the layout that size measures. It returns the number of bytes
	/// written, not the end position: starting at 16 and finishing at 216 returns 200, which should
	/// equal size().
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
		// references and sub_components are written as maps with a zero-entry header and no items.
		d_offset += xsm_headers.serializeMapHeader(dest,0,d_offset);
		d_offset += xde_string.serialize(dest,subcomponents_in_msg_header_key,d_offset);
		d_offset += xsm_headers.serializeMapHeader(dest,0,d_offset);
		const string interface_name_key = "parameters";
		d_offset+= xde_string.serialize(dest,interface_name_key,d_offset);
		// The ten parameter pairs follow in a fixed order, which deserialize relies on.
		d_offset += xsm_headers.serializeMapHeader(dest,10,d_offset);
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
		const string p_initial_angles_key
			= "initial_angles";
		d_offset += xde_string.serialize(dest,p_initial_angles_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_initial_angles,d_offset);
		const string p_initial_velocity_key
			= "initial_velocity";
		d_offset += xde_string.serialize(dest,p_initial_velocity_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_initial_velocity,d_offset);
		const string p_reference_angles_key
			= "reference_angles";
		d_offset += xde_string.serialize(dest,p_reference_angles_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_reference_angles,d_offset);
		const string p_limitsU_key
			= "limitsU";
		d_offset += xde_string.serialize(dest,p_limitsU_key,d_offset);
		d_offset += xde_types.core.xde_limit_data.serialize(dest,p_limitsU,d_offset);
		const string p_limitsV_key
			= "limitsV";
		d_offset += xde_string.serialize(dest,p_limitsV_key,d_offset);
		d_offset += xde_types.core.xde_limit_data.serialize(dest,p_limitsV,d_offset);
		const string p_use_damping_key
			= "use_damping";
		d_offset += xde_string.serialize(dest,p_use_damping_key,d_offset);
		d_offset += xde_bool.serialize(dest,p_use_damping,d_offset);
		const string p_damping_key
			= "damping";
		d_offset += xde_string.serialize(dest,p_damping_key,d_offset);
		d_offset += xde_vector2d.serialize(dest,p_damping,d_offset);
		return d_offset-offset;
	}
	/// <summary>
	/// Reads fields by position. Each key is read into a local and then dropped, and map sizes land
	/// in map_size without being checked, so the input must follow exactly the order serialize
	/// produces. It returns the number of bytes consumed, measured from offset.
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
		// Only the header of the references map is read and no entries are consumed. This holds
		// for input written by serialize, which gives that map zero entries.
		d_offset+= xsm_headers.deserializeMapHeader(src,d_offset, ref map_size);
		d_offset += xde_string.deserialize(src,ref read_key,d_offset);
		d_offset+= xsm_headers.deserializeMapHeader(src,d_offset, ref map_size);
		d_offset += xde_string.deserialize(src,ref read_key,d_offset);
		// Reads the header of the parameters map. Its count is ignored, and the ten values below
		// are read in turn regardless.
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
		string p_initial_angles_key ="";
		d_offset += xde_string.deserialize(src,ref p_initial_angles_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_initial_angles,d_offset);
		string p_initial_velocity_key ="";
		d_offset += xde_string.deserialize(src,ref p_initial_velocity_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_initial_velocity,d_offset);
		string p_reference_angles_key ="";
		d_offset += xde_string.deserialize(src,ref p_reference_angles_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_reference_angles,d_offset);
		string p_limitsU_key ="";
		d_offset += xde_string.deserialize(src,ref p_limitsU_key,d_offset);
		d_offset += xde_types.core.xde_limit_data.deserialize(src,ref p_limitsU,d_offset);
		string p_limitsV_key ="";
		d_offset += xde_string.deserialize(src,ref p_limitsV_key,d_offset);
		d_offset += xde_types.core.xde_limit_data.deserialize(src,ref p_limitsV,d_offset);
		string p_use_damping_key ="";
		d_offset += xde_string.deserialize(src,ref p_use_damping_key,d_offset);
		d_offset += xde_bool.deserialize(src,ref p_use_damping,d_offset);
		string p_damping_key ="";
		d_offset += xde_string.deserialize(src,ref p_damping_key,d_offset);
		d_offset += xde_vector2d.deserialize(src,ref p_damping,d_offset);
		return d_offset -offset;}
	//b Reference callbacks
	public override void setup_references (){
		// remember to call base first
		base.setup_references();}
	/// <summary>
	/// Consumes no bytes and changes no field, reporting a length of zero.
	/// </summary>
	public override int update_state( byte[] buffer, int offset){
		return 0;}
	/// <summary>
	/// Backing flag for Published. Within this class it is only set and returned through that
	/// property.
	/// </summary>
	bool new_published;
	public bool Published{
		get { return new_published;}
		set { new_published = value;}
	}
	// operation call for getPositions
	string op_key_getPositions;
	/// <summary>
	/// Fires the started callback, awaits the remote call, then fires the ended callback with the
	/// same name. If the awaited call throws, the exception propagates and the ended callback does
	/// not run.
	/// </summary>
	public async System.Threading.Tasks.Task<xde.unity.math.Vector2d> call_getPositionsAsync() {
		m_client.onOperationStarted.Invoke("getPositions");
		xde.unity.math.Vector2d result = await m_client.XsmClient.call_operation<xde.unity.math.Vector2d>(op_key_getPositions);
		m_client.onOperationEnded.Invoke("getPositions");
		return result;
	}
	// operation call for getVelocity
	string op_key_getVelocity;
	public async System.Threading.Tasks.Task<xde.unity.math.Vector2d> call_getVelocityAsync() {
		m_client.onOperationStarted.Invoke("getVelocity");
		xde.unity.math.Vector2d result = await m_client.XsmClient.call_operation<xde.unity.math.Vector2d>(op_key_getVelocity);
		m_client.onOperationEnded.Invoke("getVelocity");
		return result;
	}
	// operation call for setMinValue
	string op_key_setMinValue;
	/// <summary>
	/// call_operation lists the result type first and then the argument types, so here it is bool
	/// for the result, followed by double and int for arg_1 and arg_2 in that order.
	/// </summary>
	public async System.Threading.Tasks.Task<bool> call_setMinValueAsync(double arg_1, int arg_2) {
		m_client.onOperationStarted.Invoke("setMinValue");
		bool result = await m_client.XsmClient.call_operation<bool, double, int>(op_key_setMinValue, arg_1, arg_2);
		m_client.onOperationEnded.Invoke("setMinValue");
		return result;
	}
	// operation call for setPositions
	string op_key_setPositions;
	/// <summary>
	/// Takes a Vector2d, the same shape that getPositions returns, and passes through the int the
	/// remote side gives back.
	/// </summary>
	public async System.Threading.Tasks.Task<int> call_setPositionsAsync(xde.unity.math.Vector2d arg_1) {
		m_client.onOperationStarted.Invoke("setPositions");
		int result = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector2d>(op_key_setPositions, arg_1);
		m_client.onOperationEnded.Invoke("setPositions");
		return result;
	}
	// operation call for setUseMin
	string op_key_setUseMin;
	/// <summary>
	/// setUseMin and setUseMax share the bool-and-int signature and differ only in operation key
	/// and callback name.
	/// </summary>
	public async System.Threading.Tasks.Task<bool> call_setUseMinAsync(bool arg_1, int arg_2) {
		m_client.onOperationStarted.Invoke("setUseMin");
		bool result = await m_client.XsmClient.call_operation<bool, bool, int>(op_key_setUseMin, arg_1, arg_2);
		m_client.onOperationEnded.Invoke("setUseMin");
		return result;
	}
	// operation call for setUseMax
	string op_key_setUseMax;
	public async System.Threading.Tasks.Task<bool> call_setUseMaxAsync(bool arg_1, int arg_2) {
		m_client.onOperationStarted.Invoke("setUseMax");
		bool result = await m_client.XsmClient.call_operation<bool, bool, int>(op_key_setUseMax, arg_1, arg_2);
		m_client.onOperationEnded.Invoke("setUseMax");
		return result;
	}
	// operation call for setMaxValue
	string op_key_setMaxValue;
	/// <summary>
	/// Mirrors setMinValue, with its own key and callback name.
	/// </summary>
	public async System.Threading.Tasks.Task<bool> call_setMaxValueAsync(double arg_1, int arg_2) {
		m_client.onOperationStarted.Invoke("setMaxValue");
		bool result = await m_client.XsmClient.call_operation<bool, double, int>(op_key_setMaxValue, arg_1, arg_2);
		m_client.onOperationEnded.Invoke("setMaxValue");
		return result;
	}
	// operation call for setVelocity
	string op_key_setVelocity;
	/// <summary>
	/// Takes the same Vector2d shape that getVelocity returns.
	/// </summary>
	public async System.Threading.Tasks.Task<int> call_setVelocityAsync(xde.unity.math.Vector2d arg_1) {
		m_client.onOperationStarted.Invoke("setVelocity");
		int result = await m_client.XsmClient.call_operation<int, xde.unity.math.Vector2d>(op_key_setVelocity, arg_1);
		m_client.onOperationEnded.Invoke("setVelocity");
		return result;
	}
}}
