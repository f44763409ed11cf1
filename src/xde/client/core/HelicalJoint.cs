/*
 * Client-side mirror of a helical joint entity. It keeps the joint's fifteen parameters in public
 * fields, lays them out as a nested map, and forwards joint operations to the client's XsmClient
 * under string keys built from the entity id. The outer map has five entries: component data, the
 * UnitJoint base's own serialized form, empty references and sub_components maps, and a parameters
 * map. size, serialize and deserialize walk this layout in the same order, so a parameter added to
 * one must be added to all three. Each call_*Async method raises the client's start event, awaits
 * the remote call, raises the end event and returns the decoded result.
 */
using System;
using System.Collections.Generic;
using almedor;
using almedor.serialization.msgpack;
using UnityEngine;
using xde.unity.math;
using System.Threading.Tasks;

namespace xde.client.core
{
	/// <summary>
	/// Joint with no sub-components and no references of its own. Everything beyond the UnitJoint
	/// base lives in the p_ fields and in m_xsm_component_data.
	/// </summary>
	public class HelicalJoint : UnitJoint
	{
		/// <summary>
		/// The same string is returned by getType, so the static and virtual paths report one
		/// identical type tag.
		/// </summary>
		public static string Type { get { return "core/HelicalJoint"; } }
		public  override string getType()
		{
			return Type;
		}
		/// <summary>
		/// Stores the given value as the component data. serialize writes that value first, and
		/// deserialize overwrites it, so calling this after a deserialize replaces what was read.
		/// </summary>
		public void FillComponentData(xde_types.component_data data) 
		{
			m_xsm_component_data = data;
		}
		/// <summary>
		/// Each parameter starts at the default_value of its xde type. A value stays at that
		/// default until it is set or a deserialize overwrites it. Field order here matches the
		/// order of the name-value pairs in the parameters map.
		/// </summary>
		public Vector3d p_center = xde_types.xde_vector3d.default_value();
		public Vector3d p_axis = xde_types.xde_vector3d.default_value();
		public double p_h = xde_types.xde_double.default_value();
		public double p_initial_angle = xde_types.xde_double.default_value();
		public double p_initial_velocity = xde_types.xde_double.default_value();
		public double p_reference_angle = xde_types.xde_double.default_value();
		public bool p_use_min_limit = xde_types.xde_bool.default_value();
		public double p_min_limit = xde_types.xde_double.default_value();
		public bool p_use_max_limit = xde_types.xde_bool.default_value();
		public double p_max_limit = xde_types.xde_double.default_value();
		public bool p_use_damping = xde_types.xde_bool.default_value();
		public double p_damping = xde_types.xde_double.default_value();
		public bool p_use_friction = xde_types.xde_bool.default_value();
		public double p_dry_friction_limit = xde_types.xde_double.default_value();
		public bool p_weld_at_start = xde_types.xde_bool.default_value();


		/// <summary>
		/// One precomputed key per remote operation. Each is set once in the constructor, and the
		/// matching call_*Async method passes it to call_operation.
		/// </summary>
		string op_key_weld;
		string op_key_getVelocity;
		string op_key_unweld;
		string op_key_setMinValue;
		string op_key_setDryFrictionLimit;
		string op_key_setUseMin;
		string op_key_welded;
		string op_key_setUseMax;
		string op_key_setMaxValue;
		string op_key_setPosition;
		string op_key_setVelocity;
		string op_key_getPosition;


		/// <summary>
		/// Builds every key as the prefix, the id from getId, then the operation name. For id 7 the
		/// weld key is "xsm.core.HelicalJoint.7.operation.weld". The keys are fixed here, so a
		/// later change to the id would not reach them.
		/// </summary>
		public HelicalJoint(XdeClient client, long id) : base(client, id) {
			op_key_weld = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.weld";
			op_key_getVelocity = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.getVelocity";
			op_key_unweld = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.unweld";
			op_key_setMinValue = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setMinValue";
			op_key_setDryFrictionLimit = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setDryFrictionLimit";
			op_key_setUseMin = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setUseMin";
			op_key_welded = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.welded";
			op_key_setUseMax = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setUseMax";
			op_key_setMaxValue = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setMaxValue";
			op_key_setPosition = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setPosition";
			op_key_setVelocity = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.setVelocity";
			op_key_getPosition = "xsm.core.HelicalJoint." + getId().ToString() + ".operation.getPosition";

  }
	
		
		/// <summary>
		/// Returns a fresh empty list on every call. This matches the empty sub_components map that
		/// serialize writes.
		/// </summary>
		public override List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>();
		}
		public override List<string> getSubComponentsEntities()
		{
			return new List<string>();
		}
		
		
		/// <summary>
		/// Sums the encoded length of every piece serialize writes, in the same order: the outer
		/// header, each key string, each value, and the nested headers. The total must equal the
		/// count serialize returns; any entry that is added, removed or retyped must change here as
		/// well.
		/// </summary>
		public override int size() {
			// headerSize3 is given the entry count of the map it measures. Here that count is 5,
			// for component_data, parent, references, sub_components and parameters.
			int sz = 0 + xsm_headers.headerSize3(5);
			string name;
			name = "component_data";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_component_data.size(ref m_xsm_component_data);
			name = "parent";
			// The parent entry's length is whatever the UnitJoint base reports for its own nested
			// form.
			sz += xde_types.xde_string.size(ref name) + base.size();
			name = "references";
			sz += xde_types.xde_string.size(ref name) + xsm_headers.headerSize3(0);
			name = "sub_components";
			sz += xde_types.xde_string.size(ref name) + xsm_headers.headerSize3(0);
			name = "parameters";
			// The parameters map holds 15 pairs, one per p_ field, counted from center to
			// weld_at_start.
			sz += xde_types.xde_string.size(ref name) + xsm_headers.headerSize3(15);
			name = "center";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_vector3d.size(ref p_center);
			name = "axis";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_vector3d.size(ref p_axis);
			name = "h";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_h);
			name = "initial_angle";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_initial_angle);
			name = "initial_velocity";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_initial_velocity);
			name = "reference_angle";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_reference_angle);
			name = "use_min_limit";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_bool.size(ref p_use_min_limit);
			name = "min_limit";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_min_limit);
			name = "use_max_limit";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_bool.size(ref p_use_max_limit);
			name = "max_limit";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_max_limit);
			name = "use_damping";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_bool.size(ref p_use_damping);
			name = "damping";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_damping);
			name = "use_friction";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_bool.size(ref p_use_friction);
			name = "dry_friction_limit";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_double.size(ref p_dry_friction_limit);
			name = "weld_at_start";
			sz += xde_types.xde_string.size(ref name) + xde_types.xde_bool.size(ref p_weld_at_start);
			return sz; 
		}
		/// <summary>
		/// Writes the five-entry map into dest starting at offset and returns the number of bytes
		/// written. coffset advances by each helper's return value, so every piece lands right
		/// after the one before it. dest must have room for at least size() bytes past offset.
		/// </summary>
		public override int serialize(byte[] dest, int offset) {
			int coffset = offset;
			// map size = 5
			coffset += xsm_headers.serializeMapHeader(dest, 5, coffset);
			// name - value pair: component_data
			coffset += xde_types.xde_string.serialize(dest, "component_data", coffset);
			coffset += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, coffset);
			// name - value pair: parent
			coffset += xde_types.xde_string.serialize(dest, "parent", coffset);
			// The parent's fields are written as a nested value under the "parent" key, so the
			// base class's layout sits inside this map.
			coffset += base.serialize(dest, coffset);
			// name - value pair: references
			coffset += xde_types.xde_string.serialize(dest, "references", coffset);
			// references and sub_components are written as maps with zero entries, so the layout
			// keeps five outer entries even though both are empty.
			coffset += xsm_headers.serializeMapHeader(dest, 0, coffset);
			// name - value pair: sub_components
			coffset += xde_types.xde_string.serialize(dest, "sub_components", coffset);
			coffset += xsm_headers.serializeMapHeader(dest, 0, coffset);
			// name - value pair: parameters
			coffset += xde_types.xde_string.serialize(dest, "parameters", coffset);
			// The header count must match the fifteen pairs written after it.
			coffset += xsm_headers.serializeMapHeader(dest, 15, coffset);
			// name - value pair: center
			coffset += xde_types.xde_string.serialize(dest, "center", coffset);
			coffset += xde_types.xde_vector3d.serialize(dest, p_center, coffset);
			// name - value pair: axis
			coffset += xde_types.xde_string.serialize(dest, "axis", coffset);
			coffset += xde_types.xde_vector3d.serialize(dest, p_axis, coffset);
			// name - value pair: h
			coffset += xde_types.xde_string.serialize(dest, "h", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_h, coffset);
			// name - value pair: initial_angle
			coffset += xde_types.xde_string.serialize(dest, "initial_angle", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_initial_angle, coffset);
			// name - value pair: initial_velocity
			coffset += xde_types.xde_string.serialize(dest, "initial_velocity", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_initial_velocity, coffset);
			// name - value pair: reference_angle
			coffset += xde_types.xde_string.serialize(dest, "reference_angle", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_reference_angle, coffset);
			// name - value pair: use_min_limit
			coffset += xde_types.xde_string.serialize(dest, "use_min_limit", coffset);
			coffset += xde_types.xde_bool.serialize(dest, p_use_min_limit, coffset);
			// name - value pair: min_limit
			coffset += xde_types.xde_string.serialize(dest, "min_limit", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_min_limit, coffset);
			// name - value pair: use_max_limit
			coffset += xde_types.xde_string.serialize(dest, "use_max_limit", coffset);
			coffset += xde_types.xde_bool.serialize(dest, p_use_max_limit, coffset);
			// name - value pair: max_limit
			coffset += xde_types.xde_string.serialize(dest, "max_limit", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_max_limit, coffset);
			// name - value pair: use_damping
			coffset += xde_types.xde_string.serialize(dest, "use_damping", coffset);
			coffset += xde_types.xde_bool.serialize(dest, p_use_damping, coffset);
			// name - value pair: damping
			coffset += xde_types.xde_string.serialize(dest, "damping", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_damping, coffset);
			// name - value pair: use_friction
			coffset += xde_types.xde_string.serialize(dest, "use_friction", coffset);
			coffset += xde_types.xde_bool.serialize(dest, p_use_friction, coffset);
			// name - value pair: dry_friction_limit
			coffset += xde_types.xde_string.serialize(dest, "dry_friction_limit", coffset);
			coffset += xde_types.xde_double.serialize(dest, p_dry_friction_limit, coffset);
			// name - value pair: weld_at_start
			coffset += xde_types.xde_string.serialize(dest, "weld_at_start", coffset);
			coffset += xde_types.xde_bool.serialize(dest, p_weld_at_start, coffset);
			// Bytes written, not the end position. For offset 10 and a 90-byte encoding, coffset
			// ends at 100 and 90 is returned.
			return coffset - offset;
		}
		/// <summary>
		/// Reads the layout written by serialize purely by position. Each key string is read into a
		/// scratch variable only to move past it, and the counts from the map headers go into size
		/// without being used. Values must therefore arrive in exactly the serialize order. Returns
		/// the number of bytes consumed from offset.
		/// </summary>
		public override int deserialize(byte[] src, int offset) {
			int coffset = offset;
			int size = 0;
			string name = "";
			// map size = 5
			coffset += xsm_headers.deserializeMapHeader(src, coffset, ref size);
			// name - value pair: component_data
			coffset += xde_types.xde_string.deserialize(src, ref name, coffset);
			coffset += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, coffset);
			// name - value pair: parent
			coffset += xde_types.xde_string.deserialize(src, ref name, coffset);
			// The base class reads its own nested fields here, and that must happen before the
			// parameters that follow it.
			coffset += base.deserialize(src,coffset);
			// name - value pair: references
			coffset += xde_types.xde_string.deserialize(src, ref name, coffset);
			// The references and sub_components headers are read but no entries follow. This
			// matches the zero-entry maps serialize writes.
			coffset += xsm_headers.deserializeMapHeader(src, coffset, ref size);
			// name - value pair: sub_components
			coffset += xde_types.xde_string.deserialize(src, ref name, coffset);
			coffset += xsm_headers.deserializeMapHeader(src, coffset, ref size);
			// name - value pair: parameters
			coffset += xde_types.xde_string.deserialize(src, ref name, coffset);
			coffset += xsm_headers.deserializeMapHeader(src, coffset, ref size);
			// Parameter key names go into p_name and are overwritten by each pair without being
			// compared to the expected name.
			string p_name = "";
			// name - value pair: center
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_vector3d.deserialize(src, ref p_center, coffset);
			// name - value pair: axis
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_vector3d.deserialize(src, ref p_axis, coffset);
			// name - value pair: h
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_h, coffset);
			// name - value pair: initial_angle
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_initial_angle, coffset);
			// name - value pair: initial_velocity
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_initial_velocity, coffset);
			// name - value pair: reference_angle
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_reference_angle, coffset);
			// name - value pair: use_min_limit
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_bool.deserialize(src, ref p_use_min_limit, coffset);
			// name - value pair: min_limit
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_min_limit, coffset);
			// name - value pair: use_max_limit
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_bool.deserialize(src, ref p_use_max_limit, coffset);
			// name - value pair: max_limit
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_max_limit, coffset);
			// name - value pair: use_damping
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_bool.deserialize(src, ref p_use_damping, coffset);
			// name - value pair: damping
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_damping, coffset);
			// name - value pair: use_friction
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_bool.deserialize(src, ref p_use_friction, coffset);
			// name - value pair: dry_friction_limit
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			coffset += xde_types.xde_double.deserialize(src, ref p_dry_friction_limit, coffset);
			// name - value pair: weld_at_start
			coffset += xde_types.xde_string.deserialize(src, ref p_name , coffset);
			// weld_at_start is the last pair. Any bytes after it belong to whatever follows this
			// component in src.
			coffset += xde_types.xde_bool.deserialize(src, ref p_weld_at_start, coffset);
			return coffset - offset;
		}
		
		/// <summary>
		/// Adds no references of its own and only runs the base setup.
		/// </summary>
		public override void setup_references()
		{
			base.setup_references();
		}

		/// <summary>
		/// Returns 0 without reading buffer or changing any field.
		/// </summary>
		public override int update_state(byte[] buffer, int offset) {
			return 0;
		}

		bool new_published = false;
		/// <summary>
		/// Declared with new, so it hides the inherited Published rather than overriding it. Code
		/// that holds this object as a base type reads the base member instead of new_published.
		/// </summary>
		new public bool Published { 
			get {  return new_published; }
			set { new_published = value;}
		}

				/// <summary>
				/// Raises onOperationStarted with the operation name, awaits
				/// XsmClient.call_operation with the weld key, raises onOperationEnded, and returns
				/// the decoded bool. If the awaited call throws, the exception propagates before
				/// onOperationEnded is invoked. The other call_*Async methods follow the same
				/// pattern.
				/// </summary>
				public async Task<bool> call_weldAsync()
		{
			m_client.onOperationStarted.Invoke("weld");
			var ret = await m_client.XsmClient.call_operation<bool>(op_key_weld);
			m_client.onOperationEnded.Invoke("weld");
			return ret;
		}

		/// <summary>
		/// The first type argument of call_operation chooses the result type, here double.
		/// </summary>
		public async Task<double> call_getVelocityAsync()
		{
			m_client.onOperationStarted.Invoke("getVelocity");
			var ret = await m_client.XsmClient.call_operation<double>(op_key_getVelocity);
			m_client.onOperationEnded.Invoke("getVelocity");
			return ret;
		}

		public async Task<bool> call_unweldAsync()
		{
			m_client.onOperationStarted.Invoke("unweld");
			var ret = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
			m_client.onOperationEnded.Invoke("unweld");
			return ret;
		}

		/// <summary>
		/// Takes the one-argument overload. arg_1 is sent with the key, and its declared double
		/// type is the second type argument.
		/// </summary>
		public async Task<bool> call_setMinValueAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setMinValue");
			var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMinValue, arg_1);
			m_client.onOperationEnded.Invoke("setMinValue");
			return ret;
		}

		/// <summary>
		/// Unlike setMinValue and setMaxValue, which decode a bool, this operation's result is
		/// decoded as int.
		/// </summary>
		public async Task<int> call_setDryFrictionLimitAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setDryFrictionLimit");
			var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setDryFrictionLimit, arg_1);
			m_client.onOperationEnded.Invoke("setDryFrictionLimit");
			return ret;
		}

		public async Task<bool> call_setUseMinAsync(bool arg_1)
		{
			m_client.onOperationStarted.Invoke("setUseMin");
			var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMin, arg_1);
			m_client.onOperationEnded.Invoke("setUseMin");
			return ret;
		}

		/// <summary>
		/// Takes no argument and returns the remote bool as received.
		/// </summary>
		public async Task<bool> call_weldedAsync()
		{
			m_client.onOperationStarted.Invoke("welded");
			var ret = await m_client.XsmClient.call_operation<bool>(op_key_welded);
			m_client.onOperationEnded.Invoke("welded");
			return ret;
		}

		public async Task<bool> call_setUseMaxAsync(bool arg_1)
		{
			m_client.onOperationStarted.Invoke("setUseMax");
			var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMax, arg_1);
			m_client.onOperationEnded.Invoke("setUseMax");
			return ret;
		}

		public async Task<bool> call_setMaxValueAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setMaxValue");
			var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMaxValue, arg_1);
			m_client.onOperationEnded.Invoke("setMaxValue");
			return ret;
		}

		/// <summary>
		/// The double argument is sent as given, and the int result is returned without being
		/// checked.
		/// </summary>
		public async Task<int> call_setPositionAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setPosition");
			var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setPosition, arg_1);
			m_client.onOperationEnded.Invoke("setPosition");
			return ret;
		}

		public async Task<int> call_setVelocityAsync(double arg_1)
		{
			m_client.onOperationStarted.Invoke("setVelocity");
			var ret = await m_client.XsmClient.call_operation<int, double>(op_key_setVelocity, arg_1);
			m_client.onOperationEnded.Invoke("setVelocity");
			return ret;
		}

		/// <summary>
		/// Last operation wrapper. It decodes a double with the same start and end event pair as
		/// the other calls.
		/// </summary>
		public async Task<double> call_getPositionAsync()
		{
			m_client.onOperationStarted.Invoke("getPosition");
			var ret = await m_client.XsmClient.call_operation<double>(op_key_getPosition);
			m_client.onOperationEnded.Invoke("getPosition");
			return ret;
		}

	}
}
