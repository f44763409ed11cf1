/*
 * HingeJoint holds the client-side copy of one hinge component: eleven public parameter fields on
 * top of whatever UnitJoint and its ancestors carry. It converts that data to and from a nested
 * msgpack-style map through size, serialize and deserialize, which walk the same five-entry layout
 * in the same order. The "parent" entry is produced and consumed by the base class's own methods,
 * so the whole inheritance chain ends up as maps nested one inside another. Thirteen operation
 * keys are built once in the constructor from the component id and then used by the async call_
 * methods, each of which brackets one remote call between the client's started and ended events.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace xde.client.core
{
	/// <summary>
	/// Its serialized form wraps UnitJoint's entire serialized form under the "parent" key, so any
	/// change in UnitJoint's layout also changes what this class writes and expects to read.
	/// </summary>
	public class HingeJoint : UnitJoint
	{
		// Ports:

		private bool new_published;

		// Parameters:
		public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();

		/// <summary>
		/// Each parameter starts from its type's default_value() until deserialize overwrites it;
		/// all eleven are written under the "parameters" map in declaration order, center first and
		/// weld_at_start last.
		/// </summary>
		public xde.unity.math.Vector3d p_axis = xde_types.xde_vector3d.default_value();

		public double p_initial_angle = xde_types.xde_double.default_value();

		public double p_initial_velocity = xde_types.xde_double.default_value();

		public double p_reference_angle = xde_types.xde_double.default_value();

		/// <summary>
		/// limit_data goes through xde_limit_data as a single nested value, both when sized and
		/// when written or read.
		/// </summary>
		public xde_types.core.limit_data p_limits = xde_types.core.xde_limit_data.default_value();

		public bool p_use_damping = xde_types.xde_bool.default_value();

		public double p_damping = xde_types.xde_double.default_value();

		public bool p_use_friction = xde_types.xde_bool.default_value();

		public double p_dry_friction_limit = xde_types.xde_double.default_value();

		public bool p_weld_at_start = xde_types.xde_bool.default_value();


		// State bag:

		public static string Type { get { return "core/HingeJoint"; } }
		/// <summary>
		/// Overrides the base so that a HingeJoint reached through a UnitJoint or Joint reference
		/// still reports "core/HingeJoint".
		/// </summary>
		public override string getType() { return Type; }
		/// <summary>
		/// Stores the given component data as-is; size and serialize write it under
		/// "component_data", and deserialize overwrites it.
		/// </summary>
		public void FillComponentData (xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Keys take the form "xsm.core.HingeJoint.&lt;id&gt;.operation.&lt;name&gt;", so for id 42
		/// the weld key is "xsm.core.HingeJoint.42.operation.weld"; they are built only here, after
		/// the base constructor has run.
		/// </summary>
		public HingeJoint (XdeClient client, long id) : base(client, id)
		{
		    op_key_setChildBodyPosition = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setChildBodyPosition";
		    op_key_weld = "xsm.core.HingeJoint." + getId().ToString() + ".operation.weld";
		    op_key_getVelocity = "xsm.core.HingeJoint." + getId().ToString() + ".operation.getVelocity";
		    op_key_unweld = "xsm.core.HingeJoint." + getId().ToString() + ".operation.unweld";
		    op_key_setMinValue = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setMinValue";
		    op_key_setDryFrictionLimit = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setDryFrictionLimit";
		    op_key_setUseMin = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setUseMin";
		    op_key_welded = "xsm.core.HingeJoint." + getId().ToString() + ".operation.welded";
		    op_key_setUseMax = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setUseMax";
		    op_key_setMaxValue = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setMaxValue";
		    op_key_setPosition = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setPosition";
		    op_key_setVelocity = "xsm.core.HingeJoint." + getId().ToString() + ".operation.setVelocity";
		    op_key_getPosition = "xsm.core.HingeJoint." + getId().ToString() + ".operation.getPosition";
		}

		/// <summary>
		/// Returns a new empty list on every call, so callers may change the result without
		/// affecting the component.
		/// </summary>
		public override List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>
			{
			};
		}

		/// <summary>
		/// Like getSubComponents, this returns a fresh empty list each time.
		/// </summary>
		public override List<string> getSubComponentsEntities()
		{
			return new List<string>
			{
			};
		}

		/// <summary>
		/// Adds up, piece by piece and in the same order, the bytes that serialize writes, so the
		/// two totals agree; a key or value added to one method must be added to the other as well.
		/// </summary>
		public override int size()
		{
		    int size=0;
		    // The top map has five entries: component_data, parent, references, sub_components and
		    // parameters.
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(5); //Serialized element map header
		    //Fill the map
		    string key="component_data";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_component_data.size(ref m_xsm_component_data);
		    key="parent";
		    size += xde_types.xde_string.size(ref key);
		    // base.size() counts UnitJoint's complete map, which in turn includes its own parent,
		    // and so on up the chain.
		    size += base.size();
		    key="references";
		    size += xde_types.xde_string.size(ref key);
		    // references and sub_components are empty maps for this type and cost only a header
		    // each.
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); //empty map
		    key="sub_components";
		    size += xde_types.xde_string.size(ref key);
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); //empty map
		    key="parameters";
		    size += xde_types.xde_string.size(ref key);
		    // The count 11 matches the eleven parameter key/value pairs summed below.
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(11); //parameters
		    key="center";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_vector3d.size(ref p_center);
		    key="axis";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_vector3d.size(ref p_axis);
		    key="initial_angle";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_double.size(ref p_initial_angle);
		    key="initial_velocity";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_double.size(ref p_initial_velocity);
		    key="reference_angle";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_double.size(ref p_reference_angle);
		    key="limits";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.core.xde_limit_data.size(ref p_limits);
		    key="use_damping";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_bool.size(ref p_use_damping);
		    key="damping";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_double.size(ref p_damping);
		    key="use_friction";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_bool.size(ref p_use_friction);
		    key="dry_friction_limit";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_double.size(ref p_dry_friction_limit);
		    key="weld_at_start";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_bool.size(ref p_weld_at_start);
		    return size;
		}
		
		/// <summary>
		/// Writes starting at dest[offset] and returns the number of bytes written, since local_off
		/// advances by the length each piece reports; for example, offset 100 and a 250-byte
		/// encoding leave local_off at 350 and return 250. dest needs room for size() bytes from
		/// offset.
		/// </summary>
		public override int serialize(byte[] dest, int offset)
		{
		    int local_off=offset;
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, local_off);
		    //Serialize component_data
		    local_off += xde_types.xde_string.serialize(dest, "component_data", local_off);
		    local_off += xde_types.xde_component_data.serialize(dest, m_xsm_component_data,local_off);
		    //Serialize parent
		    local_off += xde_types.xde_string.serialize(dest, "parent", local_off);
		    // base.serialize writes UnitJoint's whole map here, as the value of "parent".
		    local_off += base.serialize(dest, local_off);
		    //Serialize references
		    local_off += xde_types.xde_string.serialize(dest, "references", local_off);
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, local_off);
		    //Serialize sub_components
		    local_off += xde_types.xde_string.serialize(dest, "sub_components", local_off);
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, local_off);
		    //Serialize parameters
		    local_off += xde_types.xde_string.serialize(dest, "parameters", local_off);
		    // The header declares 11 pairs, so exactly eleven key/value pairs must follow or a
		    // reader would mis-parse the map.
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 11, local_off);
		    //center
		    local_off += xde_types.xde_string.serialize(dest, "center", local_off);
		    local_off += xde_types.xde_vector3d.serialize(dest, p_center,local_off);
		    //axis
		    local_off += xde_types.xde_string.serialize(dest, "axis", local_off);
		    local_off += xde_types.xde_vector3d.serialize(dest, p_axis,local_off);
		    //initial_angle
		    local_off += xde_types.xde_string.serialize(dest, "initial_angle", local_off);
		    local_off += xde_types.xde_double.serialize(dest, p_initial_angle,local_off);
		    //initial_velocity
		    local_off += xde_types.xde_string.serialize(dest, "initial_velocity", local_off);
		    local_off += xde_types.xde_double.serialize(dest, p_initial_velocity,local_off);
		    //reference_angle
		    local_off += xde_types.xde_string.serialize(dest, "reference_angle", local_off);
		    local_off += xde_types.xde_double.serialize(dest, p_reference_angle,local_off);
		    //limits
		    local_off += xde_types.xde_string.serialize(dest, "limits", local_off);
		    local_off += xde_types.core.xde_limit_data.serialize(dest, p_limits,local_off);
		    //use_damping
		    local_off += xde_types.xde_string.serialize(dest, "use_damping", local_off);
		    local_off += xde_types.xde_bool.serialize(dest, p_use_damping,local_off);
		    //damping
		    local_off += xde_types.xde_string.serialize(dest, "damping", local_off);
		    local_off += xde_types.xde_double.serialize(dest, p_damping,local_off);
		    //use_friction
		    local_off += xde_types.xde_string.serialize(dest, "use_friction", local_off);
		    local_off += xde_types.xde_bool.serialize(dest, p_use_friction,local_off);
		    //dry_friction_limit
		    local_off += xde_types.xde_string.serialize(dest, "dry_friction_limit", local_off);
		    local_off += xde_types.xde_double.serialize(dest, p_dry_friction_limit,local_off);
		    //weld_at_start
		    local_off += xde_types.xde_string.serialize(dest, "weld_at_start", local_off);
		    local_off += xde_types.xde_bool.serialize(dest, p_weld_at_start,local_off);
		    return local_off-offset;
		}
		
		
		/// <summary>
		/// Reads the layout that serialize writes, strictly by position. Keys land in key or
		/// param_key and are otherwise ignored, and map_size is overwritten by each header without
		/// steering the reads, so the stream must list every entry in exactly this order. Returns
		/// the number of bytes consumed from offset.
		/// </summary>
		public override int deserialize(byte[] src,int offset)
		{
		    int local_off=offset;
		    int map_size = 0;
		    string key="";
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    //Fill the struct
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += xde_types.xde_component_data.deserialize(src,ref m_xsm_component_data,local_off);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    // base.deserialize fills the UnitJoint part from the nested "parent" map and returns
		    // how far it read.
		    local_off += base.deserialize(src,local_off);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    // The references and sub_components headers are read only to step past them, and the
		    // parameters header likewise.
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    //center
		    string param_key = "";
		    // Each parameter name is read into param_key and dropped; its value goes straight into
		    // the field for that position.
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_vector3d.deserialize(src, ref p_center,local_off);
		    //axis
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_vector3d.deserialize(src, ref p_axis,local_off);
		    //initial_angle
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_double.deserialize(src, ref p_initial_angle,local_off);
		    //initial_velocity
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_double.deserialize(src, ref p_initial_velocity,local_off);
		    //reference_angle
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_double.deserialize(src, ref p_reference_angle,local_off);
		    //limits
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.core.xde_limit_data.deserialize(src, ref p_limits,local_off);
		    //use_damping
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_bool.deserialize(src, ref p_use_damping,local_off);
		    //damping
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_double.deserialize(src, ref p_damping,local_off);
		    //use_friction
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_bool.deserialize(src, ref p_use_friction,local_off);
		    //dry_friction_limit
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_double.deserialize(src, ref p_dry_friction_limit,local_off);
		    //weld_at_start
		    local_off += xde_types.xde_string.deserialize(src, ref param_key,local_off);
		    local_off += xde_types.xde_bool.deserialize(src, ref p_weld_at_start,local_off);
		    return local_off-offset;		    
		}
		
		/// <summary>
		/// Only forwards to the base, because HingeJoint declares no references of its own.
		/// </summary>
		public override void setup_references ()
		{
		    base.setup_references();
		}
		/// <summary>
		/// Returns 0 without reading buffer, so a caller advancing by the result stays at offset.
		/// </summary>
		public override int update_state (byte[] buffer,int offset)
		{
		    return 0;
		}
		/// <summary>
		/// Published is not virtual, and every class in this chain declares its own private
		/// new_published, so through a HingeJoint reference this reads and writes only HingeJoint's
		/// flag, not UnitJoint's.
		/// </summary>
		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
		#region operation_keys
		/// <summary>
		/// One key per remote operation, each assigned in the constructor.
		/// </summary>
		private string op_key_setChildBodyPosition;
		private string op_key_weld;
		private string op_key_getVelocity;
		private string op_key_unweld;
		private string op_key_setMinValue;
		private string op_key_setDryFrictionLimit;
		private string op_key_setUseMin;
		private string op_key_welded;
		private string op_key_setUseMax;
		private string op_key_setMaxValue;
		private string op_key_setPosition;
		private string op_key_setVelocity;
		private string op_key_getPosition;
		#endregion
		
		/// <summary>
		/// Every call_ method follows the same path: it raises onOperationStarted with the
		/// operation name, awaits XsmClient.call_operation with its key and any argument, raises
		/// onOperationEnded, and then returns the remote result. If the awaited call throws, the
		/// exception propagates and onOperationEnded is not raised.
		/// </summary>
		public async Task<int> call_setChildBodyPositionAsync(xde.unity.math.Displacementd arg_1)
		{
			m_client.onOperationStarted.Invoke("setChildBodyPosition");
		    int ret = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd>(op_key_setChildBodyPosition, arg_1);
		    m_client.onOperationEnded.Invoke("setChildBodyPosition");
		    return ret;
		}
		
		/// <summary>
		/// This call takes no argument, so it uses the call_operation overload with only a result
		/// type and the key.
		/// </summary>
		public async Task<bool> call_weldAsync()
		{
			m_client.onOperationStarted.Invoke("weld");
		    bool ret = await m_client.XsmClient.call_operation<bool>(op_key_weld);
		    m_client.onOperationEnded.Invoke("weld");
		    return ret;
		}
		
		/// <summary>
		/// The remote result comes back as a double.
		/// </summary>
		public async Task<double> call_getVelocityAsync()
		{
			m_client.onOperationStarted.Invoke("getVelocity");
		    double ret = await m_client.XsmClient.call_operation<double>(op_key_getVelocity);
		    m_client.onOperationEnded.Invoke("getVelocity");
		    return ret;
		}
		
		public async Task<bool> call_unweldAsync()
		{
			m_client.onOperationStarted.Invoke("unweld");
		    bool ret = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
		    m_client.onOperationEnded.Invoke("unweld");
		    return ret;
		}
		
		/// <summary>
		/// In the two-type-argument overload, the first type is the result and the second is the
		/// argument, so here a double is sent and a bool is returned.
		/// </summary>
		public async Task<bool> call_setMinValueAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setMinValue");
		    bool ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMinValue, arg_1);
		    m_client.onOperationEnded.Invoke("setMinValue");
		    return ret;
		}
		
		/// <summary>
		/// Unlike setMinValue, this sends a double but gets an int back.
		/// </summary>
		public async Task<int> call_setDryFrictionLimitAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setDryFrictionLimit");
		    int ret = await m_client.XsmClient.call_operation<int, double>(op_key_setDryFrictionLimit, arg_1);
		    m_client.onOperationEnded.Invoke("setDryFrictionLimit");
		    return ret;
		}
		
		/// <summary>
		/// Sends a bool and receives a bool.
		/// </summary>
		public async Task<bool> call_setUseMinAsync(bool arg_1)
		{
			m_client.onOperationStarted.Invoke("setUseMin");
		    bool ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMin, arg_1);
		    m_client.onOperationEnded.Invoke("setUseMin");
		    return ret;
		}
		
		/// <summary>
		/// Sends no argument; the event name "welded" matches the final segment of op_key_welded,
		/// as it does for every call_ method.
		/// </summary>
		public async Task<bool> call_weldedAsync()
		{
			m_client.onOperationStarted.Invoke("welded");
		    bool ret = await m_client.XsmClient.call_operation<bool>(op_key_welded);
		    m_client.onOperationEnded.Invoke("welded");
		    return ret;
		}
		
		/// <summary>
		/// Mirrors setUseMin, but uses the max key.
		/// </summary>
		public async Task<bool> call_setUseMaxAsync(bool arg_1)
		{
			m_client.onOperationStarted.Invoke("setUseMax");
		    bool ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMax, arg_1);
		    m_client.onOperationEnded.Invoke("setUseMax");
		    return ret;
		}
		
		/// <summary>
		/// Mirrors setMinValue with the max key: a double is sent and a bool returned.
		/// </summary>
		public async Task<bool> call_setMaxValueAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setMaxValue");
		    bool ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMaxValue, arg_1);
		    m_client.onOperationEnded.Invoke("setMaxValue");
		    return ret;
		}
		
		/// <summary>
		/// Sends a double position and returns the remote int result.
		/// </summary>
		public async Task<int> call_setPositionAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setPosition");
		    int ret = await m_client.XsmClient.call_operation<int, double>(op_key_setPosition, arg_1);
		    m_client.onOperationEnded.Invoke("setPosition");
		    return ret;
		}
		
		/// <summary>
		/// Has the same shape as setPosition, but uses the velocity key.
		/// </summary>
		public async Task<int> call_setVelocityAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setVelocity");
		    int ret = await m_client.XsmClient.call_operation<int, double>(op_key_setVelocity, arg_1);
		    m_client.onOperationEnded.Invoke("setVelocity");
		    return ret;
		}
		
		/// <summary>
		/// Like getVelocity, this sends no argument and returns a double.
		/// </summary>
		public async Task<double> call_getPositionAsync()
		{
			m_client.onOperationStarted.Invoke("getPosition");
		    double ret = await m_client.XsmClient.call_operation<double>(op_key_getPosition);
		    m_client.onOperationEnded.Invoke("getPosition");
		    return ret;
		}
	};

}
