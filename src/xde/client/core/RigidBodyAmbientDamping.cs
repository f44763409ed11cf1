/*
 * Client-side handle for an ambient damping component that references one RigidBody. It serializes
 * a five-entry map with a single reference, body, and three parameters: bt, br and
 * enable_at_start. deserialize stores only the body id. setup_references later turns that id into
 * a RigidBody through the client, so it must run after deserialize and after the client holds that
 * component. write_bt and write_br push values over subscription keys and skip repeated values.
 * Four async operations each return a bool from the client.
 */
using System;
using System.Collections.Generic; 
using System.Threading.Tasks;
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core
{
public class RigidBodyAmbientDamping: IClientComponent
{
	protected Int64 m_id;
	protected XdeClient m_client;
	protected int m_client_id; 
	/// <summary>
	/// Subscription keys take the form
	/// xsm.core.RigidBodyAmbientDamping.&lt;id&gt;.subscribe.&lt;field&gt; and are built from m_id
	/// once in the constructor. For id 4 and bt, this gives
	/// xsm.core.RigidBodyAmbientDamping.4.subscribe.bt.
	/// </summary>
	private string subscription_key_bt;
	private string subscription_key_br;
	private string op_key_enabled;
	private string op_key_enable;
	private string op_key_set_gains;
	private string op_key_disable;
	private bool new_published = false;
	

	public Int64 getId()
	{
		return m_id;
	}


	public int getClientId()
	{
		return m_client_id;
	}


	public void setClientId(int id)
	{
		m_client_id = id;
	}


public static string Type
{
	get { return "core/RigidBodyAmbientDamping"; }
}


public virtual string getType()
{
	return RigidBodyAmbientDamping.Type;
}


public void FillComponentData(xde_types.component_data data)
{
m_xsm_component_data = data;
}


public double p_bt = xde_double.default_value();
public double p_br = xde_double.default_value();
public bool p_enable_at_start = xde_bool.default_value();
public RigidBody body;
/// <summary>
/// Body id read by deserialize and looked up by setup_references. It stays -1 until a deserialize
/// sets it.
/// </summary>
public Int64 m_body_id = -1;
protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();
/// <summary>
/// Stays true until the first write that passes the registration check, so that write is sent even
/// if it equals previous_value_bt.
/// </summary>
private bool bt_first_write = true;

/// <summary>
/// Last bt value sent, read back from clone_bt after encoding, so later comparisons use the value
/// as the encoder returns it.
/// </summary>
private double previous_value_bt = xde_double.default_value();
/// <summary>
/// Scratch buffer for encoding bt. It is replaced with a larger one if an encoding ever needs more
/// bytes than its length.
/// </summary>
private byte[] clone_bt = new byte[255];
private bool br_first_write = true;

private double previous_value_br = xde_double.default_value();
private byte[] clone_br = new byte[255];

public RigidBodyAmbientDamping(XdeClient client, Int64 id)
{
	m_client = client;
	m_id = id;

body = null;
subscription_key_bt = "xsm.core.RigidBodyAmbientDamping." + m_id.ToString() + ".subscribe.bt";
subscription_key_br = "xsm.core.RigidBodyAmbientDamping." + m_id.ToString() + ".subscribe.br";
op_key_enabled = "xsm.core.RigidBodyAmbientDamping." + getId().ToString() + ".operation.enabled"; 


op_key_enable = "xsm.core.RigidBodyAmbientDamping." + getId().ToString() + ".operation.enable"; 


op_key_set_gains = "xsm.core.RigidBodyAmbientDamping." + getId().ToString() + ".operation.set_gains"; 


op_key_disable = "xsm.core.RigidBodyAmbientDamping." + getId().ToString() + ".operation.disable"; 

}


public virtual List<IClientComponent> getSubComponents()
{
	List<IClientComponent> components = new List<IClientComponent>();
	return components; 
}


public virtual List<string> getSubComponentsEntities()
{
	List<string> components = new List<string>();
	return components; 
}


public virtual int size()
{
	
	int s = 0;
	s += xsm_headers.headerSize3(5);

	string key = "component_data";
	s += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
	key = "parent";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "references";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(1);
	key = "body";
	// A null body is counted as reference -1, the same value serialize writes in that case.
	Int64 body_ref = body != null ? body.getId () : -1;
	s += xde_string.size(ref key) + xde_ref.size(ref body_ref);
	key = "sub_components";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "parameters";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(3);
	key = "bt";
	s += xde_string.size(ref key) + xde_double.size(ref p_bt);
	key = "br";
	s += xde_string.size(ref key) + xde_double.size(ref p_br);
	key = "enable_at_start";
	s += xde_string.size(ref key) + xde_bool.size(ref p_enable_at_start);
	return s; 
}


public virtual int serialize(byte[] dest, int offset)
{
	int curr_offset = offset;
	curr_offset += xsm_headers.serializeMapHeader(dest, 5, curr_offset);


	curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
	curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
	curr_offset += xde_string.serialize(dest, "parent", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "references", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 1, curr_offset);
	curr_offset += xde_string.serialize(dest, "body", curr_offset);
	// Writes the id of the current body object, not m_body_id. While body is null, the reference
	// goes out as -1 even if m_body_id holds an id.
	curr_offset += xde_ref.serialize(dest, body != null ? body.getId () : -1, curr_offset);
	curr_offset += xde_string.serialize(dest, "sub_components", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 3, curr_offset);
	curr_offset += xde_string.serialize(dest, "bt", curr_offset);
	curr_offset += xde_double.serialize(dest, p_bt, curr_offset);
	curr_offset += xde_string.serialize(dest, "br", curr_offset);
	curr_offset += xde_double.serialize(dest, p_br, curr_offset);
	curr_offset += xde_string.serialize(dest, "enable_at_start", curr_offset);
	curr_offset += xde_bool.serialize(dest, p_enable_at_start, curr_offset);
	return curr_offset - offset; 
}


/// <summary>
/// Reads by position. Key strings go into map_key or the tmp strings and are discarded, and map
/// sizes are not checked. The body reference lands in m_body_id, and body itself is left untouched.
/// </summary>
public virtual int deserialize(byte[] src, int offset)
{
	int curr_offset = offset;
	int map_size = 0;
	string map_key = "";

	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, curr_offset);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	string tmp_string = "";
	curr_offset += xde_string.deserialize(src, ref tmp_string, curr_offset);
	curr_offset += xde_ref.deserialize(src, ref m_body_id, curr_offset);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	string tmp_string2 = "";
	curr_offset += xde_string.deserialize(src, ref tmp_string2, curr_offset);
	curr_offset += xde_double.deserialize(src, ref p_bt, curr_offset);
	curr_offset += xde_string.deserialize(src, ref tmp_string2, curr_offset);
	curr_offset += xde_double.deserialize(src, ref p_br, curr_offset);
	curr_offset += xde_string.deserialize(src, ref tmp_string2, curr_offset);
	curr_offset += xde_bool.deserialize(src, ref p_enable_at_start, curr_offset);
	return curr_offset - offset; 
}


/// <summary>
/// Looks up m_body_id through the client and casts the result. A null result leaves body null,
/// while a component of another type makes the cast throw InvalidCastException.
/// </summary>
public virtual void setup_references()
{
body = (RigidBody) m_client.getComponent(m_body_id); 

}


/// <summary>
/// Reads nothing from the buffer and reports 0 bytes read.
/// </summary>
public virtual int update_state(byte[] buffer, int offset)
{
	int bytes_read = 0;

return bytes_read; 
}
	#region Properties

		public bool Published
		{
			get { return new_published; }
			set { new_published = value;  }
		}

	#endregion
	#region Setters


		/// <summary>
		/// Returns without sending or recording anything until the client reports its components
		/// registered. After that, it sends when force is set, when the value differs from the last
		/// one sent, or on the first accepted write. For example, write_bt(0.5) sends, a second
		/// write_bt(0.5) is skipped, and write_bt(0.5, true) sends again. NaN never equals the
		/// stored value, so a NaN is sent every time.
		/// </summary>
		public void write_bt(double value, bool force = false) 
		{
			if(!m_client.ComponentsRegistered)
			{
				return; 
			}
			if (force || value != previous_value_bt || bt_first_write)
			{
			bt_first_write = false;
			int value_size = xde_double.size(ref value);

			if (clone_bt.Length < value_size)
			{
				clone_bt = new byte[value_size];
			}
			// Round-trips the value through the encoder so that previous_value_bt holds exactly
			// what decoding returns.
			xde_double.serialize(clone_bt, value, 0);
			xde_double.deserialize(clone_bt, ref previous_value_bt, 0);
			// Sends the caller's original value, not the decoded copy, on the bt subscription key.
			m_client.XsmClient.send_subscribe<double> (subscription_key_bt, value); 
			}
		}






		/// <summary>
		/// Follows the same rules as write_bt but with its own first-write flag, last value and
		/// buffer, so writes to bt never affect when br is sent.
		/// </summary>
		public void write_br(double value, bool force = false) 
		{
			if(!m_client.ComponentsRegistered)
			{
				return; 
			}
			if (force || value != previous_value_br || br_first_write)
			{
			br_first_write = false;
			int value_size = xde_double.size(ref value);

			if (clone_br.Length < value_size)
			{
				clone_br = new byte[value_size];
			}
			xde_double.serialize(clone_br, value, 0);
			xde_double.deserialize(clone_br, ref previous_value_br, 0);
			m_client.XsmClient.send_subscribe<double> (subscription_key_br, value); 
			}
		}






	#endregion
	#region Operations
		/// <summary>
		/// Brackets the awaited call with onOperationStarted and onOperationEnded. An exception
		/// from the call skips the end callback.
		/// </summary>
		public async Task<bool> call_enabledAsync()
		{
			m_client.onOperationStarted.Invoke("enabled");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_enabled );
			m_client.onOperationEnded.Invoke("enabled");
			return result;
		}

		public async Task<bool> call_enableAsync()
		{
			m_client.onOperationStarted.Invoke("enable");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_enable );
			m_client.onOperationEnded.Invoke("enable");
			return result;
		}

		/// <summary>
		/// Sends the two doubles in argument order with the set_gains key and returns the client's
		/// bool result.
		/// </summary>
		public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2 )
		{
			m_client.onOperationStarted.Invoke("set_gains");
			var result = await m_client.XsmClient.call_operation<bool, double, double>(op_key_set_gains, arg_1, arg_2 );
			m_client.onOperationEnded.Invoke("set_gains");
			return result;
		}

		public async Task<bool> call_disableAsync()
		{
			m_client.onOperationStarted.Invoke("disable");
			var result = await m_client.XsmClient.call_operation<bool>(op_key_disable );
			m_client.onOperationEnded.Invoke("disable");
			return result;
		}

	#endregion
}

}
