/*
 * Client-side proxy for a remote coupling between two RigidBody components. Its parameters are a
 * name, four doubles kr, kt, br and bt, two Displacementd values H_ic_i and H_jc_j, and a startup
 * flag. It uses the same five-entry descriptor map as the other components. Here the references
 * map has two entries and the parameters map has eight, and size, serialize and deserialize must
 * stay in step on both counts and on field order. deserialize stores the two body ids, and
 * setup_references resolves them afterwards. No state is streamed. The async methods forward
 * enable, disable, gain and offset requests to operation keys built from the id.
 */
using System;
using System.Threading.Tasks;

using almedor.serialization.msgpack;

using xde.unity.math;
namespace xde.client.core
{
public class InternalPDCoupling : IClientComponent 
{
	/// <summary>
	/// Both bodies are null until setup_references runs. A null body is written as reference -1.
	/// </summary>
	public RigidBody target_body1; 
	public RigidBody target_body2; 

	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;
	/// <summary>
	/// Operation keys are built once in the constructor from the component id.
	/// </summary>
	private string op_key_enable;
	private string op_key_disable;
	private string op_key_set_gains;
	private string op_key_enabled;
	private string op_key_set_offset_body2;
	private string op_key_set_offset_body1;

	
	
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

	public static string Type{get{return "core/InternalPDCoupling";}}

    public virtual string getType()
    {
        return Type;
    }

	public void FillComponentData(xde_types.component_data data)
	{
		m_xsm_component_data=data;		
	}

	/// <summary>
	/// The parameters are written and read in this field order: name, kr, kt, br, bt, H_ic_i,
	/// H_jc_j, enabled_at_startup.
	/// </summary>
	public string p_name=xde_types.xde_string.default_value();
	public double p_kr=xde_types.xde_double.default_value();
	public double p_kt=xde_types.xde_double.default_value();
	public double p_br=xde_types.xde_double.default_value();
	public double p_bt=xde_types.xde_double.default_value();
	public Displacementd p_H_ic_i=xde_types.xde_displacementd.default_value();
	public Displacementd p_H_jc_j=xde_types.xde_displacementd.default_value();
	public bool p_enabled_at_startup=xde_types.xde_bool.default_value();
/// <summary>
/// Both ids stay -1 until deserialize reads the references map.
/// </summary>
public long m_target_body1_id=-1;
public long m_target_body2_id=-1;
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();

	/// <summary>
	/// With id 3, for example, the gains key becomes
	/// "xsm.core.InternalPDCoupling.3.operation.set_gains".
	/// </summary>
	public InternalPDCoupling(XdeClient client,long id)
	{
		m_client=client;
		m_id=id;
		target_body1=null;
		target_body2=null;
		op_key_enable="xsm.core.InternalPDCoupling."+getId().ToString()+".operation.enable";
		op_key_disable="xsm.core.InternalPDCoupling."+getId().ToString()+".operation.disable";
		op_key_set_gains="xsm.core.InternalPDCoupling."+getId().ToString()+".operation.set_gains";
		op_key_enabled="xsm.core.InternalPDCoupling."+getId().ToString()+".operation.enabled";
		op_key_set_offset_body2="xsm.core.InternalPDCoupling."+getId().ToString()+".operation.set_offset_body2";
		op_key_set_offset_body1="xsm.core.InternalPDCoupling."+getId().ToString()+".operation.set_offset_body1";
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
	/// Mirrors serialize entry for entry, so a buffer of this length holds the whole descriptor.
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
		// Two reference entries, target_body1 then target_body2, which matches the map header that
		// serialize writes.
		ret+=xsm_headers.headerSize3(2);
		key="target_body1";
		ret+=xde_types.xde_string.size(ref key);
		long target_body1_ref=-1;
		if(target_body1!=null)
			target_body1_ref=target_body1.getId();
		ret+=xde_types.xde_ref.size(ref target_body1_ref);
		key="target_body2";
		ret+=xde_types.xde_string.size(ref key);
		long target_body2_ref=-1;
		if(target_body2!=null)
			target_body2_ref=target_body2.getId();
		ret+=xde_types.xde_ref.size(ref target_body2_ref);
		key="sub_components";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(0);
		key="parameters";
		ret+=xde_types.xde_string.size(ref key);
		// Eight parameter entries. Adding a parameter means raising this count, the count in
		// serialize, and adding a matching read in deserialize.
		ret+=xsm_headers.headerSize3(8);
		key="name";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_string.size(ref p_name);
		key="kr";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_double.size(ref p_kr);
		key="kt";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_double.size(ref p_kt);
		key="br";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_double.size(ref p_br);
		key="bt";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_double.size(ref p_bt);
		key="H_ic_i";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_displacementd.size(ref p_H_ic_i);
		key="H_jc_j";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_displacementd.size(ref p_H_jc_j);
		key="enabled_at_startup";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xde_types.xde_bool.size(ref p_enabled_at_startup);
		return ret;
	}

	/// <summary>
	/// Returns the bytes written after offset. dest needs size() bytes of room from there.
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
		ret+=xsm_headers.serializeMapHeader(dest,2,ret);
		ret+=xde_types.xde_string.serialize(dest,"target_body1",ret);
		long target_body1_ref=-1;
		if(target_body1!=null)
			target_body1_ref=target_body1.getId();
		ret+=xde_types.xde_ref.serialize(dest,target_body1_ref,ret);
		ret+=xde_types.xde_string.serialize(dest,"target_body2",ret);
		long target_body2_ref=-1;
		if(target_body2!=null)
			target_body2_ref=target_body2.getId();
		ret+=xde_types.xde_ref.serialize(dest,target_body2_ref,ret);
		ret+=xde_types.xde_string.serialize(dest,"sub_components",ret);
		ret+=xsm_headers.serializeMapHeader(dest,0,ret);

		ret+=xde_types.xde_string.serialize(dest,"parameters",ret);
		// The count of 8 must match the eight key/value pairs that follow.
		ret+=xsm_headers.serializeMapHeader(dest,8,ret);
		ret+=xde_types.xde_string.serialize(dest,"name",ret);
		ret+=xde_types.xde_string.serialize(dest,p_name,ret);
		ret+=xde_types.xde_string.serialize(dest,"kr",ret);
		ret+=xde_types.xde_double.serialize(dest,p_kr,ret);
		ret+=xde_types.xde_string.serialize(dest,"kt",ret);
		ret+=xde_types.xde_double.serialize(dest,p_kt,ret);
		ret+=xde_types.xde_string.serialize(dest,"br",ret);
		ret+=xde_types.xde_double.serialize(dest,p_br,ret);
		ret+=xde_types.xde_string.serialize(dest,"bt",ret);
		ret+=xde_types.xde_double.serialize(dest,p_bt,ret);
		ret+=xde_types.xde_string.serialize(dest,"H_ic_i",ret);
		ret+=xde_types.xde_displacementd.serialize(dest,p_H_ic_i,ret);
		ret+=xde_types.xde_string.serialize(dest,"H_jc_j",ret);
		ret+=xde_types.xde_displacementd.serialize(dest,p_H_jc_j,ret);
		ret+=xde_types.xde_string.serialize(dest,"enabled_at_startup",ret);
		ret+=xde_types.xde_bool.serialize(dest,p_enabled_at_startup,ret);

		return ret-offset;
	}

	/// <summary>
	/// Reads positionally and throws away every key, so the two references must arrive with body1
	/// before body2. Swapped entries would silently swap the ids.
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
		// Raw ids only. The RigidBody fields are filled later by setup_references.
		ret+=xde_types.xde_ref.deserialize(src,ref m_target_body1_id,ret);
		
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey,ret);
		ret+=xde_types.xde_ref.deserialize(src,ref m_target_body2_id,ret);
		
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		string tmpkey2="";
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_string.deserialize(src,ref p_name,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_double.deserialize(src,ref p_kr,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_double.deserialize(src,ref p_kt,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_double.deserialize(src,ref p_br,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_double.deserialize(src,ref p_bt,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_displacementd.deserialize(src,ref p_H_ic_i,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_displacementd.deserialize(src,ref p_H_jc_j,ret);
		ret+=xde_types.xde_string.deserialize(src,ref tmpkey2,ret);
		ret+=xde_types.xde_bool.deserialize(src,ref p_enabled_at_startup,ret);

		return ret-offset;
	}


	/// <summary>
	/// Must run after deserialize. Each cast throws if the component found under that id is not a
	/// RigidBody.
	/// </summary>
	public virtual void setup_references()
	{
		target_body1=(RigidBody)m_client.getComponent(m_target_body1_id);
		target_body2=(RigidBody)m_client.getComponent(m_target_body2_id);
	}


	/// <summary>
	/// Nothing is streamed for this component, so zero bytes are consumed.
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

	// operations
	public async Task<bool> call_enableAsync()
	{
		// An exception from call_operation skips the ended notification.
		m_client.onOperationStarted("enable");
		bool a=await m_client.XsmClient.call_operation<bool>(op_key_enable);
		m_client.onOperationEnded("enable");
		return a;
	}
	
	
	public async Task<bool> call_disableAsync()
	{
		m_client.onOperationStarted("disable");
		bool a=await m_client.XsmClient.call_operation<bool>(op_key_disable);
		m_client.onOperationEnded("disable");
		return a;
	}
	
	/// <summary>
	/// Sends the four doubles to the remote operation in argument order and returns its bool
	/// result. The local fields p_kr, p_kt, p_br and p_bt are not changed by this call.
	/// </summary>
	public async Task<bool> call_set_gainsAsync(double arg_1,double arg_2,double arg_3,double arg_4)
	{
		m_client.onOperationStarted("set_gains");
		bool ret;
		ret=await m_client.XsmClient.call_operation<bool,double,double,double,double>(op_key_set_gains,arg_1,arg_2,arg_3,arg_4);
		m_client.onOperationEnded("set_gains");
		return ret;
	}
	
	
	/// <summary>
	/// Returns whatever bool the remote operation reports. No local field is read or written.
	/// </summary>
	public async Task<bool> call_enabledAsync()
	{
		m_client.onOperationStarted("enabled");
		bool a=await m_client.XsmClient.call_operation<bool>(op_key_enabled);
		m_client.onOperationEnded("enabled");
		return a;
	}
	
	/// <summary>
	/// Sends the displacement and returns the remote result. No local parameter field is updated.
	/// </summary>
	public async Task<bool> call_set_offset_body2Async(Displacementd arg_1)
	{
		m_client.onOperationStarted("set_offset_body2");
		bool ret;
		ret=await m_client.XsmClient.call_operation<bool,Displacementd>(op_key_set_offset_body2,arg_1);
		m_client.onOperationEnded("set_offset_body2");
		return ret;
	}
	
	/// <summary>
	/// Same pattern as set_offset_body2, sent on the body1 key.
	/// </summary>
	public async Task<bool> call_set_offset_body1Async(Displacementd arg_1)
	{
		m_client.onOperationStarted("set_offset_body1");
		bool ret;
		ret=await m_client.XsmClient.call_operation<bool,Displacementd>(op_key_set_offset_body1,arg_1);
		m_client.onOperationEnded("set_offset_body1");
		return ret;
	}
	
}
}
