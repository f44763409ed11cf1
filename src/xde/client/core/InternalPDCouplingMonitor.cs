/*
 * Client-side observer attached to one InternalPDCoupling. Its descriptor holds a single
 * "coupling" reference and an empty parameters map. deserialize stores the coupling's id, and
 * setup_references resolves it into the InternalPDCoupling instance. update_state reads a streamed
 * array and caches the wrench it carries. read_wrench then hands that cached value to the caller.
 */
using System;

using almedor.serialization.msgpack;

using xde.unity.math;
namespace xde.client.core
{
public class InternalPDCouplingMonitor : IClientComponent 
{
	/// <summary>
	/// Null until setup_references runs. While it is null, size and serialize write -1 for the
	/// reference.
	/// </summary>
	public InternalPDCoupling coupling; 

	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;

	
	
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

	public static string Type{get{return "core/InternalPDCouplingMonitor";}}

    public virtual string getType()
    {
        return Type;
    }

	public void FillComponentData(xde_types.component_data data)
	{
		m_xsm_component_data=data;		
	}

	
	
/// <summary>
/// Stays -1 until deserialize reads the "coupling" reference.
/// </summary>
public long m_coupling_id=-1;
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();
	
	// Event imports
	private Wrench m_published_wrench=xde_types.xde_wrenchd.default_value();
	


	public InternalPDCouplingMonitor(XdeClient client,long id)
	{
		m_client=client;
		m_id=id;
		coupling=null;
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
	/// Matches serialize's layout: five top-level entries, one reference and zero parameters.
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
		key="coupling";
		ret+=xde_types.xde_string.size(ref key);
		long coupling_ref=-1;
		if(coupling!=null)
			coupling_ref=coupling.getId();
		ret+=xde_types.xde_ref.size(ref coupling_ref);
		key="sub_components";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(0);
		key="parameters";
		ret+=xde_types.xde_string.size(ref key);
		ret+=xsm_headers.headerSize3(0);
		return ret;
	}

	/// <summary>
	/// Returns the bytes written after offset. Both the parameters map and the sub_components map
	/// are written empty.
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
		ret+=xde_types.xde_string.serialize(dest,"coupling",ret);
		long coupling_ref=-1;
		if(coupling!=null)
			coupling_ref=coupling.getId();
		ret+=xde_types.xde_ref.serialize(dest,coupling_ref,ret);
		ret+=xde_types.xde_string.serialize(dest,"sub_components",ret);
		ret+=xsm_headers.serializeMapHeader(dest,0,ret);

		ret+=xde_types.xde_string.serialize(dest,"parameters",ret);
		ret+=xsm_headers.serializeMapHeader(dest,0,ret);

		return ret-offset;
	}

	/// <summary>
	/// Positional read with discarded keys. It consumes the empty parameters map header, so the
	/// byte count returned spans the whole descriptor.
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
		ret+=xde_types.xde_ref.deserialize(src,ref m_coupling_id,ret);
		
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		
		ret+=xde_types.xde_string.deserialize(src,ref key,ret);
		ret+=xsm_headers.deserializeMapHeader(src,ret,ref map_size);
		

		return ret-offset;
	}


	/// <summary>
	/// Throws InvalidCastException if the component found under this id is not an
	/// InternalPDCoupling.
	/// </summary>
	public virtual void setup_references()
	{
		coupling=(InternalPDCoupling)m_client.getComponent(m_coupling_id);
	}


	/// <summary>
	/// Reads one array header, then a single wrench into m_published_wrench. array_size is read but
	/// not compared against anything. The result is the header length plus the wrench length,
	/// counted from offset.
	/// </summary>
	public virtual int update_state(byte[] buffer, int offset)
	{
		int ret=0;
		int array_size=0;
		ret+=xsm_headers.deserializeArrayHeader(buffer,offset+ret,ref array_size);
		ret+=xde_types.xde_wrenchd.deserialize(buffer,ref m_published_wrench,offset+ret);


		return ret;
	}

	public bool Published
	{
		set{new_published=value;}
		get{return new_published;}
	}

	// resources
	// accessors
	public void read_wrench(ref Wrench value)
	{
		// Returns the wrench cached by the most recent update_state. Before any update, it returns
		// the default wrench.
		value=m_published_wrench;
	}
	
}
}
