using System;
using System.Collections.Generic;
using almedor;
using almedor.serialization.msgpack;
using System.Threading.Tasks;
using xde_types;
using xde_types.core;


namespace xde.client.core
{
	/// <summary>
	/// Implements the IClientComponent contract for this component type, with no sub-components and
	/// no incoming state.
	/// </summary>
	public class UnitJointPIDController : IClientComponent
	{
		public long getId(){ return m_id; }
		public int getClientId(){ return m_client_id; }
		public void setClientId(int id){ m_client_id=id; }
		/// <summary>
		/// getType() returns this static name, and as a virtual method a subclass can report a
		/// different one while Type stays fixed.
		/// </summary>
		public static string Type {  get { return "core/UnitJointPIDController"; } }
		 
		public virtual string getType() { return Type; }
		/// <summary>
		/// The stored data becomes the first entry written by serialize() and is replaced wholesale
		/// by deserialize().
		/// </summary>
		public void FillComponentData(xde_types.component_data data) { m_xsm_component_data=data; }
		 
		/// <summary>
		/// Stays null until setup_references() resolves it; while it is null, size() and
		/// serialize() write the id -1 in its place.
		/// </summary>
		public UnitJoint target_joint;
		/// <summary>
		/// The fourteen p_ fields are the entries of the "parameters" map, sized, written and read
		/// in this declaration order.
		/// </summary>
		public double p_initial_desired_position=xde_double.default_value();
		public double p_initial_desired_velocity=xde_double.default_value();
		public double p_initial_integrated_desired_joint_position=xde_double.default_value();
		public double p_proportional_gain=xde_double.default_value();
		public double p_derived_gain=xde_double.default_value();
		public bool p_integral_control_enabled=xde_bool.default_value();
		public bool p_enable_integral_term_upper_bound=xde_bool.default_value();
		public double p_integral_term_upper_bound=xde_double.default_value();
		public bool p_enable_integral_term_lower_bound=xde_bool.default_value();
		public double p_integral_term_lower_bound=xde_double.default_value();
		public double p_integral_gain=xde_double.default_value();
		public double p_initial_integral_term=xde_double.default_value();
		public xde_types.core.coupling_mode p_mode=xde_coupling_mode.default_value();
		public bool p_enable_at_start=xde_bool.default_value();
		   
		protected long m_id;
		protected XdeClient m_client;
		/// <summary>
		/// Filled only by deserialize() and consumed by setup_references(); -1 is the initial value
		/// before any data is read.
		/// </summary>
		public long m_target_joint_id=-1;
		protected component_data m_xsm_component_data=xde_component_data.default_value();
		protected int m_client_id;
	    /// <summary>
	    /// Topic key for desired-state writes, fixed in the constructor from m_id.
	    /// </summary>
	    private string subscription_key_desired_state;
	    /// <summary>
	    /// Makes the first call to write_desired_state() send regardless of the comparison with the
	    /// previous value.
	    /// </summary>
	    private bool desired_state_first_write=true;
		/// <summary>
		/// Last value sent through write_desired_state(), used to skip repeated sends of an
		/// unchanged value.
		/// </summary>
		private pair_double_double previous_value_desired_state=xde_pair_double_double.default_value();
		/// <summary>
		/// Scratch buffer for the serialize/deserialize round trip in write_desired_state(); it
		/// starts at 255 bytes and only ever grows.
		/// </summary>
		private byte[] clone_desired_state = new byte[255];
		/// <summary>
		/// Each op_key_ string names one remote operation and is built once in the constructor.
		/// </summary>
		private string op_key_is_enabled;
		private string op_key_enable;
		private string op_key_get_integral_term;
		private string op_key_pause_integral_control;
		private string op_key_reset_integral_term;
		private string op_key_disable;
		private string op_key_set_gains;
		private string op_key_resume_integral_control;
		/// <summary>
		/// Backing field for Published; nothing in this class reads it.
		/// </summary>
		private bool new_published;
		 



		 
		/// <summary>
		/// Every key has the form "xsm.core.UnitJointPIDController.&lt;id&gt;." followed by
		/// "subscribe.desired_state" or "operation.&lt;name&gt;"; for id 7 the enable key is
		/// "xsm.core.UnitJointPIDController.7.operation.enable".
		/// </summary>
		public UnitJointPIDController(XdeClient client, long id) { 
			m_client=client;  
			m_id=id;  
			target_joint = null;
			subscription_key_desired_state = "xsm.core.UnitJointPIDController."+m_id.ToString()+".subscribe.desired_state";
			op_key_is_enabled = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.is_enabled";
			op_key_enable = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.enable";
			op_key_get_integral_term = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.get_integral_term";
			op_key_pause_integral_control = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.pause_integral_control";
			op_key_reset_integral_term = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.reset_integral_term";
			op_key_disable = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.disable";
			op_key_set_gains = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.set_gains";
			op_key_resume_integral_control = "xsm.core.UnitJointPIDController."+getId().ToString()+".operation.resume_integral_control";
		}
  
  

		 
		/// <summary>
		/// A new empty list on each call, so anything a caller adds to it is not kept.
		/// </summary>
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() { return new System.Collections.Generic.List<IClientComponent>() ; }
		public virtual System.Collections.Generic.List<string> getSubComponentsEntities() { return new System.Collections.Generic.List<string>() ; }
		/// <summary>
		/// Adds up the encoded length of every header, key and value that serialize() writes. Any
		/// item added to or removed from one method must be matched in the other, or the count will
		/// not equal the bytes written.
		/// </summary>
		public virtual int size()
		{
			int size = 0;
			// Top-level map with five entries: component_data, parent, references, sub_components
			// and parameters.
			size += xsm_headers.headerSize3(5);
			string key = "component_data";
			size += xde_string.size(ref key);
			size += xde_component_data.size(ref m_xsm_component_data);
			key = "parent";
			size += xde_string.size(ref key);
			// parent is written as an empty map.
			size += xsm_headers.headerSize3(0);
			key = "references";
			size += xde_string.size(ref key);
			// references holds exactly one entry, target_joint.
			size += xsm_headers.headerSize3(1);
			key = "target_joint";
			size += xde_string.size(ref key);
			// Applies the same null-to-minus-one rule as serialize(), so both methods measure the
			// same value.
			long target_joint_val=target_joint!=null?target_joint.getId():-1;
			size += xde_ref.size(ref target_joint_val);
			key = "sub_components";
			size += xde_string.size(ref key);
			size += xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_string.size(ref key);
			// Header count 14 must equal the number of p_ parameters listed below.
			size += xsm_headers.headerSize3(14);
			key = "initial_desired_position";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_initial_desired_position);
			key = "initial_desired_velocity";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_initial_desired_velocity);
			key = "initial_integrated_desired_joint_position";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_initial_integrated_desired_joint_position);
			key = "proportional_gain";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_proportional_gain);
			key = "derived_gain";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_derived_gain);
			key = "integral_control_enabled";
			size += xde_string.size(ref key);
			size += xde_bool.size(ref p_integral_control_enabled);
			key = "enable_integral_term_upper_bound";
			size += xde_string.size(ref key);
			size += xde_bool.size(ref p_enable_integral_term_upper_bound);
			key = "integral_term_upper_bound";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_integral_term_upper_bound);
			key = "enable_integral_term_lower_bound";
			size += xde_string.size(ref key);
			size += xde_bool.size(ref p_enable_integral_term_lower_bound);
			key = "integral_term_lower_bound";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_integral_term_lower_bound);
			key = "integral_gain";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_integral_gain);
			key = "initial_integral_term";
			size += xde_string.size(ref key);
			size += xde_double.size(ref p_initial_integral_term);
			key = "mode";
			size += xde_string.size(ref key);
			size += xde_coupling_mode.size(ref p_mode);
			key = "enable_at_start";
			size += xde_string.size(ref key);
			size += xde_bool.size(ref p_enable_at_start);		
			return size;
		}
  
		/// <summary>
		/// Writes the map into dest starting at offset and returns the number of bytes written,
		/// which is the final _offset minus offset. Each helper returns its own length, and adding
		/// it to _offset places the next item right after it.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset) {
			int _offset = offset;
			_offset += xsm_headers.serializeMapHeader(dest,5, _offset);
			_offset += xde_string.serialize(dest, "component_data", _offset);
			_offset += xde_component_data.serialize(dest, m_xsm_component_data, _offset);
			_offset += xde_string.serialize(dest, "parent", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,0, _offset);
			_offset += xde_string.serialize(dest, "references", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,1, _offset);
			_offset += xde_string.serialize(dest, "target_joint", _offset);
			// When no joint has been resolved, -1 is written as the reference.
			long target_joint_val=target_joint!=null?target_joint.getId():-1;
			_offset += xde_ref.serialize(dest, target_joint_val, _offset);
			_offset += xde_string.serialize(dest, "sub_components", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,0, _offset);
			_offset += xde_string.serialize(dest, "parameters", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,14, _offset);
			_offset += xde_string.serialize(dest, "initial_desired_position", _offset);
			_offset += xde_double.serialize(dest, p_initial_desired_position, _offset);
			_offset += xde_string.serialize(dest, "initial_desired_velocity", _offset);
			_offset += xde_double.serialize(dest, p_initial_desired_velocity, _offset);
			_offset += xde_string.serialize(dest, "initial_integrated_desired_joint_position", _offset);
			_offset += xde_double.serialize(dest, p_initial_integrated_desired_joint_position, _offset);
			_offset += xde_string.serialize(dest, "proportional_gain", _offset);
			_offset += xde_double.serialize(dest, p_proportional_gain, _offset);
			_offset += xde_string.serialize(dest, "derived_gain", _offset);
			_offset += xde_double.serialize(dest, p_derived_gain, _offset);
			_offset += xde_string.serialize(dest, "integral_control_enabled", _offset);
			_offset += xde_bool.serialize(dest, p_integral_control_enabled, _offset);
			_offset += xde_string.serialize(dest, "enable_integral_term_upper_bound", _offset);
			_offset += xde_bool.serialize(dest, p_enable_integral_term_upper_bound, _offset);
			_offset += xde_string.serialize(dest, "integral_term_upper_bound", _offset);
			_offset += xde_double.serialize(dest, p_integral_term_upper_bound, _offset);
			_offset += xde_string.serialize(dest, "enable_integral_term_lower_bound", _offset);
			_offset += xde_bool.serialize(dest, p_enable_integral_term_lower_bound, _offset);
			_offset += xde_string.serialize(dest, "integral_term_lower_bound", _offset);
			_offset += xde_double.serialize(dest, p_integral_term_lower_bound, _offset);
			_offset += xde_string.serialize(dest, "integral_gain", _offset);
			_offset += xde_double.serialize(dest, p_integral_gain, _offset);
			_offset += xde_string.serialize(dest, "initial_integral_term", _offset);
			_offset += xde_double.serialize(dest, p_initial_integral_term, _offset);
			_offset += xde_string.serialize(dest, "mode", _offset);
			_offset += xde_coupling_mode.serialize(dest, p_mode, _offset);
			_offset += xde_string.serialize(dest, "enable_at_start", _offset);
			_offset += xde_bool.serialize(dest, p_enable_at_start, _offset);		
			return _offset-offset;
		}
  
		/// <summary>
		/// Reads the layout in the exact order serialize() writes it. Key strings go into throwaway
		/// locals, and map lengths land in len without being checked, so values are matched to
		/// fields by position only. Input whose map entries come in another order would fill the
		/// wrong fields. Returns the number of bytes consumed.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset) {
			int _offset = offset;
			int len=0; string key="";
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, _offset);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			var key_l0_0="";
			_offset += xde_string.deserialize(src, ref key_l0_0, _offset);
			// Only the joint id is stored here; target_joint itself keeps whatever it held until
			// setup_references() is called.
			_offset += xde_ref.deserialize(src, ref m_target_joint_id, _offset);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			var key_l0_1="";
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_initial_desired_position, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_initial_desired_velocity, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_initial_integrated_desired_joint_position, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_proportional_gain, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_derived_gain, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_bool.deserialize(src, ref p_integral_control_enabled, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_bool.deserialize(src, ref p_enable_integral_term_upper_bound, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_integral_term_upper_bound, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_bool.deserialize(src, ref p_enable_integral_term_lower_bound, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_integral_term_lower_bound, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_integral_gain, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_double.deserialize(src, ref p_initial_integral_term, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_coupling_mode.deserialize(src, ref p_mode, _offset);
			_offset += xde_string.deserialize(src, ref key_l0_1, _offset);
			_offset += xde_bool.deserialize(src, ref p_enable_at_start, _offset);		

			return _offset-offset;
		}
 
		/// <summary>
		/// Looks up the id that deserialize() stored. An explicit cast throws InvalidCastException
		/// if the component found is not a UnitJoint, while a null lookup result leaves
		/// target_joint null.
		/// </summary>
		public virtual void setup_references() {
			 target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
		}
		 
		/// <summary>
		/// Consumes no bytes and changes nothing; this component reads no state updates.
		/// </summary>
		public virtual int update_state(byte [] buffer, int offset) { return 0; }
		public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }
		/// <summary>
		/// Does nothing until the client reports its components as registered. After that it sends
		/// when value is non-null and either force is set or value differs from the last sent value
		/// under pair_double_double's != operator. The very first call sends unconditionally.
		/// </summary>
		public void write_desired_state(pair_double_double value, bool force = false) {
			if (!m_client.ComponentsRegistered) return;
			if( (value!=null && (force || value!=previous_value_desired_state)) || desired_state_first_write)
			{
				// Cleared before sending, so only one call ever bypasses the comparison.
				desired_state_first_write=false;
				int size = xde_pair_double_double.size(ref value);
		        // Replaces the buffer only when it is too small; for example, a 300-byte encoding
		        // swaps the 255-byte array for a 300-byte one.
		        if (clone_desired_state.Length < size) { clone_desired_state = new byte[size]; }
		        // Serializing value and deserializing the bytes into previous_value_desired_state
		        // records what was sent for the next call's comparison, instead of assigning the
		        // caller's object directly.
		        xde_pair_double_double.serialize(clone_desired_state, value, 0);
		        xde_pair_double_double.deserialize(clone_desired_state, ref previous_value_desired_state, 0);
				m_client.XsmClient.send_subscribe(subscription_key_desired_state, (pair_double_double) value);
			}
		}
		
		/// <summary>
		/// Every call_ method follows the same steps: announce the operation name through
		/// onOperationStarted, await the remote call on its key, announce the name through
		/// onOperationEnded, and return the result. If the awaited call throws, the end
		/// notification is not raised, because there is no try/finally.
		/// </summary>
		public async Task<bool> call_is_enabledAsync() { 
			m_client.onOperationStarted.Invoke("is_enabled");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_is_enabled);
			m_client.onOperationEnded.Invoke("is_enabled");
			return result;
		}
		public async Task<bool> call_enableAsync() { 
			m_client.onOperationStarted.Invoke("enable");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_enable);
			m_client.onOperationEnded.Invoke("enable");
			return result;
		}
		/// <summary>
		/// Returns the remote double result unchanged.
		/// </summary>
		public async Task<double> call_get_integral_termAsync() { 
			m_client.onOperationStarted.Invoke("get_integral_term");
			var result = await m_client.XsmClient.call_operation<double>(op_key_get_integral_term);
			m_client.onOperationEnded.Invoke("get_integral_term");
			return result;
		}
		/// <summary>
		/// The remote call returns an int, which is passed through without interpretation.
		/// </summary>
		public async Task<int> call_pause_integral_controlAsync() { 
			m_client.onOperationStarted.Invoke("pause_integral_control");
			var result = await m_client.XsmClient.call_operation<int>(op_key_pause_integral_control);
			m_client.onOperationEnded.Invoke("pause_integral_control");
			return result;
		}
		/// <summary>
		/// Sends arg_1 as the single argument of the reset operation.
		/// </summary>
		public async Task<int> call_reset_integral_termAsync(double arg_1) { 
			m_client.onOperationStarted.Invoke("reset_integral_term");
			var result = await m_client.XsmClient.call_operation<int, double>(op_key_reset_integral_term, arg_1);
			m_client.onOperationEnded.Invoke("reset_integral_term");
			return result;
		}
		/// <summary>
		/// Has the same shape as call_enableAsync, differing only in key and name.
		/// </summary>
		public async Task<bool> call_disableAsync() { 
			m_client.onOperationStarted.Invoke("disable");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_disable);
			m_client.onOperationEnded.Invoke("disable");
			return result;
		}
		/// <summary>
		/// The three doubles are forwarded in parameter order; this method gives them no meaning of
		/// its own.
		/// </summary>
		public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2, double arg_3) { 
			m_client.onOperationStarted.Invoke("set_gains");
			var result = await m_client.XsmClient.call_operation<bool, double, double, double>(op_key_set_gains, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("set_gains");
			return result;
		}
		/// <summary>
		/// Pairs with call_pause_integral_controlAsync and, like it, passes back the remote int
		/// result as is.
		/// </summary>
		public async Task<int> call_resume_integral_controlAsync() { 
			m_client.onOperationStarted.Invoke("resume_integral_control");
			var result = await m_client.XsmClient.call_operation<int>(op_key_resume_integral_control);
			m_client.onOperationEnded.Invoke("resume_integral_control");
			return result;
		}
		



		 
	}
}
