/*
 * Client-side proxy for one remote component, identified by the id passed to its constructor. It
 * writes and reads its descriptor as a five-entry map (component_data, parent, references,
 * sub_components, parameters) through size, serialize and deserialize, and all three must walk the
 * same fields in the same order. deserialize records only the target body's id. setup_references
 * must run afterwards to turn that id into a RigidBody through the client. write_wrench pushes
 * wrench values on a per-instance subscription key and skips repeated values. The async call
 * methods run remote operations whose keys are built from the id in the constructor.
 */
using System;
using System.Threading.Tasks;

using almedor.serialization.msgpack;

using xde.unity.math;
namespace xde.client.core
{
public class ExternalWrench : IClientComponent 
{
	/// <summary>
	/// Null until setup_references resolves m_target_body_id. While it is null, size and serialize
	/// write the reference as -1.
	/// </summary>
	public RigidBody target_body; 

	/// <summary>
	/// Every key string is derived from this id once, in the constructor. Changing m_id afterwards
	/// leaves the keys pointing at the old id.
	/// </summary>
	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;
	private string subscription_key_wrench;
	private string op_key_enable;
	private string op_key_enabled;
	private string op_key_disable;

	
	
	bool new_published=false;
	

	public long getId()
	{
		return m_id;
	}

	public int getClientId()
	{
		return m_client_id;
	}

	public void setClientId(int id)
	{
		m_client_id=id;
	}

	public static string Type{get{return "core/ExternalWrench";}}

    public virtual string getType()
    {
        return Type;
    }

	/// <summary>
	/// Replaces the stored component data wholesale. serialize emits it under the "component_data"
	/// key.
	/// </summary>
	public void FillComponentData(xde_types.component_data data)
	{
		m_xsm_component_data=data;		
	}

	public string p_name=xde_types.xde_string.default_value();
	public Wrench p_initial_wrench=xde_types.xde_wrenchd.default_value();
	public bool p_enabled_at_startup=xde_types.xde_bool.default_value();
	public bool p_use_koenig_frame=xde_types.xde_bool.default_value();
	public bool p_use_implicit_integration=xde_types.xde_bool.default_value();
/// <summary>
/// Holds -1 until deserialize reads the reference. setup_references passes it to getComponent.
/// </summary>
public long m_target_body_id=-1;
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();
	

	// Private vars for write caching
	bool wrench_first_write=true;
	/// <summary>
	/// Last wrench actually sent. write_wrench compares new values against it to suppress repeats.
	/// </summary>
	Wrench previous_value_wrench=xde_types.xde_wrenchd.default_value();
	/// <summary>
	/// Scratch buffer for the deep copy in write_wrench. It starts at 255 bytes, grows when a
	/// wrench needs more and is never shrunk.
	/// </summary>
	byte[] clone_wrench=new byte[255];
	

	/// <summary>
	/// With id 7, for example, the wrench key becomes "xsm.core.ExternalWrench.7.subscribe.wrench"
	/// and the enable key becomes "xsm.core.ExternalWrench.7.operation.enable".
	/// </summary>
	public ExternalWrench(XdeClient client,long id)
	{
		m_client=client;
		m_id=id;
		target_body=null;
		subscription_key_wrench="xsm.core.ExternalWrench."+m_id.ToString()+".subscribe.wrench";
		op_key_enable="xsm.core.ExternalWrench."+getId().ToString()+".operation.enable";
		op_key_enabled="xsm.core.ExternalWrench."+getId().ToString()+".operation.enabled";
		op_key_disable="xsm.core.ExternalWrench."+getId().ToString()+".operation.disable";
	}

	public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
	{
		return new System.Collections.Generic.List<IClientComponent>();
	}

    public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
    {
        return (new System.Collections.Generic.List<string>());
    }

	/// <summary>
	/// Adds up, entry for entry, the bytes serialize will write, so that a buffer of this length
	/// from the offset holds the whole descriptor. The header counts (5 top-level, 1 reference, 5
	/// parameters) must match the entries serialize actually writes.
	/// </summary>
	public virtual int size()
	{
		int ret=0;
		ret+=xsm_headers.headerSize3(5);
		string key="component_data";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_component_data.size(ref m_xsm_component_data);
		key="parent";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(0);
		key="references";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(1);
		key="target_body";
		ret+=xde_types.xde_string.size(ref key);
		long target_body_ref=-1;
		if(target_body!=null)
			target_body_ref=target_body.getId();
		ret+=xde_types.xde_ref.size(ref target_body_ref);
		key="sub_components";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(0);
		key="parameters";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(5);
		key="name";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_string.size(ref p_name);
		key="initial_wrench";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_wrenchd.size(ref p_initial_wrench);
		key="enabled_at_startup";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_bool.size(ref p_enabled_at_startup);
		key="use_koenig_frame";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_bool.size(ref p_use_koenig_frame);
		key="use_implicit_integration";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_bool.size(ref p_use_implicit_integration);
		return ret;
	}

	/// <summary>
	/// Writes at dest[offset] onward and returns the number of bytes written, not the end position.
	/// dest needs at least size() bytes past offset.
	/// </summary>
	public virtual int serialize(byte[] dest, int offset)
	{
		int ret=offset;

		ret+=xsm_headers.serializeMapHeader(dest,5,ret);

		ret+=xde_types.xde_string.serialize(dest,"component_data",ret);
		ret+=xde_types.xde_component_data.serialize(dest,m_xsm_component_data,ret);
		ret+=xde_types.xde_string.serialize(dest,"parent",ret);
		ret+=xsm_headers.serializeMapHeader(dest,0,ret);

		ret+=xde_types.xde_string.serialize(dest,"references",ret);
		ret+=xsm_headers.serializeMapHeader(dest,1,ret);
		ret+=xde_types.xde_string.serialize(dest,"target_body",ret);
		long target_body_ref=-1;
		if(target_body!=null)
			target_body_ref=target_body.getId();
		ret+=xde_types.xde_ref.serialize(dest,target_body_ref,ret);
		ret+=xde_types.xde_string.serialize(dest,"sub_components",ret);
		ret+=xsm_headers.serializeMapHeader(dest,0,ret);

		ret+=xde_types.xde_string.serialize(dest,"parameters",ret);
		ret+=xsm_headers.serializeMapHeader(dest,5,ret);
		ret+=xde_types.xde_string.serialize(dest,"name",ret);
		ret+=xde_types.xde_string.serialize(dest,p_name,ret);
		ret+=xde_types.xde_string.serialize(dest,"initial_wrench",ret);
		ret+=xde_types.xde_wrenchd.serialize(dest,p_initial_wrench,ret);
		ret+=xde_types.xde_string.serialize(dest,"enabled_at_startup",ret);
		ret+=xde_types.xde_bool.serialize(dest,p_enabled_at_startup,ret);
		ret+=xde_types.xde_string.serialize(dest,"use_koenig_frame",ret);
		ret+=xde_types.xde_bool.serialize(dest,p_use_koenig_frame,ret);
		ret+=xde_types.xde_string.serialize(dest,"use_implicit_integration",ret);
		ret+=xde_types.xde_bool.serialize(dest,p_use_implicit_integration,ret);

		return ret-offset;
	}

	/// <summary>
	/// Reads strictly by position. Every key string is read into a scratch variable and discarded,
	/// and the map sizes are not checked, so the input must list entries in exactly the order
	/// serialize writes them. Returns the bytes consumed.
	/// </summary>
	public virtual int deserialize(byte[] src, int offset)
	{
		int ret=offset;
		
	
		
	
		int map_size=0;
		string key="";
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xde_types.xde_component_data.deserialize(src,ref m_xsm_component_data,ret);
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		string tmpkey="";
		
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey,ret);
		// Only the raw id is kept here. target_body stays unchanged until setup_references runs.
		ret+=xde_types.xde_ref.deserialize(src,ref m_target_body_id,ret);
		
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		string tmpkey2="";
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_string.deserialize(src,ref p_name,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_wrenchd.deserialize(src,ref p_initial_wrench,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_bool.deserialize(src,ref p_enabled_at_startup,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_bool.deserialize(src,ref p_use_koenig_frame,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_bool.deserialize(src,ref p_use_implicit_integration,ret);

		return ret-offset;
	}


	public virtual void setup_references()
	{
		// The cast throws InvalidCastException if the component found under this id is not a
		// RigidBody.
		target_body=(RigidBody)m_client.getComponent(m_target_body_id);
	}


	/// <summary>
	/// Consumes no streamed state and reports zero bytes read.
	/// </summary>
	public virtual int update_state(byte[] buffer, int offset)
	{
		return 0;
	}

	public bool Published
	{
		set{new_published=value;}
		get{return new_published;}
	}

		// resources
		// accessors
	public void write_wrench(Wrench value,bool force = false	)
	{
		// A value dropped here leaves wrench_first_write true. The first write after components
		// are registered is therefore still sent, even if it equals the default.
		if(!m_client.ComponentsRegistered)
		{
			// Nothing connected to this output
			return;
		}
		
		// Sends when forced, when the value differs from the last one sent, or on the very first
		// registered write.
		if(force || value!=previous_value_wrench || wrench_first_write)
		{
			wrench_first_write=false;
			// Need to store/deep copy
			int value_len=xde_types.xde_wrenchd.size(ref value);
			if(clone_wrench.Length<value_len)
			{
				clone_wrench=new byte[value_len];
			}
			// Serializing into clone_wrench and deserializing back into previous_value_wrench
			// gives the cache its own copy built from the encoded bytes rather than from the
			// caller's instance.
			xde_types.xde_wrenchd.serialize(clone_wrench,value,0);
			xde_types.xde_wrenchd.deserialize(clone_wrench,ref previous_value_wrench,0);
			m_client.XsmClient.send_subscribe(subscription_key_wrench,value);
		}
	}

	// operations
	public async Task<bool> call_enableAsync()
	{
		// Started and ended notifications bracket the await. If call_operation throws, the
		// exception propagates and onOperationEnded is not called.
		m_client.onOperationStarted("enable");
		bool a=await m_client.XsmClient.call_operation<bool>(op_key_enable);
		m_client.onOperationEnded("enable");
		return a;
	}
	
	
	public async Task<bool> call_enabledAsync()
	{
		m_client.onOperationStarted("enabled");
		bool a=await m_client.XsmClient.call_operation<bool>(op_key_enabled);
		m_client.onOperationEnded("enabled");
		return a;
	}
	
	public async Task<bool> call_disableAsync()
	{
		m_client.onOperationStarted("disable");
		bool a=await m_client.XsmClient.call_operation<bool>(op_key_disable);
		m_client.onOperationEnded("disable");
		return a;
	}
	
}
}
