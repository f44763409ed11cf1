/*
 * Holds a component's id, owning client and name, and writes itself to and reads itself from a
 * byte buffer as a five-entry map. size, serialize and deserialize walk the same keys in the same
 * order. The order is component_data, then empty parent, references and sub_components maps, then
 * a one-entry parameters map holding name. deserialize reads by position only, so any change to
 * the layout must be made in all three methods together. The class reports no sub-components,
 * resolves no references and reads nothing from state updates.
 */
using System;
using System.Collections.Generic; 
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core
{
public class Body: IClientComponent
{
	protected Int64 m_id;
	protected XdeClient m_client;
	/// <summary>
	/// Client-side index, set only through setClientId; it is separate from m_id, which is assigned
	/// once in the constructor.
	/// </summary>
	protected int m_client_id; 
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
	get { return "core/Body"; }
}


/// <summary>
/// Virtual so that each subclass can report its own type string; the static Type property cannot be
/// overridden.
/// </summary>
public virtual string getType()
{
	return Body.Type;
}


public void FillComponentData(xde_types.component_data data)
{
m_xsm_component_data = data;
}


public string p_name = xde_string.default_value();
protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();

public Body(XdeClient client, Int64 id)
{
	m_client = client;
	m_id = id;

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


/// <summary>
/// Returns the number of bytes serialize writes for the current field values. Each key string is
/// counted together with its value, so a longer p_name raises the total by its encoded length. This
/// method and serialize must list the same entries.
/// </summary>
public virtual int size()
{
	
	int s = 0;
	s += xsm_headers.headerSize3(5);

	string key = "component_data";
	s += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
	key = "parent";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "references";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "sub_components";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "parameters";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(1);
	key = "name";
	s += xde_string.size(ref key) + xde_string.size(ref p_name);
	return s; 
}


/// <summary>
/// Writes starting at offset and returns the number of bytes written, not the end offset. dest must
/// have room for size() bytes after offset.
/// </summary>
public virtual int serialize(byte[] dest, int offset)
{
	int curr_offset = offset;
	curr_offset += xsm_headers.serializeMapHeader(dest, 5, curr_offset);


	curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
	curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
	curr_offset += xde_string.serialize(dest, "parent", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "references", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "sub_components", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 1, curr_offset);
	curr_offset += xde_string.serialize(dest, "name", curr_offset);
	curr_offset += xde_string.serialize(dest, p_name, curr_offset);
	return curr_offset - offset; 
}


/// <summary>
/// Reads fields by position, not by key. Each key string is read into map_key and thrown away, and
/// each map size is read but not checked, so the input must follow serialize's exact order. Returns
/// the number of bytes consumed.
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
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	// Receives the parameters key so that the next read lands on the name value.
	string tmp_string = "";
	curr_offset += xde_string.deserialize(src, ref tmp_string, curr_offset);
	curr_offset += xde_string.deserialize(src, ref p_name, curr_offset);
	return curr_offset - offset; 
}


public virtual void setup_references()
{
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

		/// <summary>
		/// Plain stored flag; nothing in this class reads it.
		/// </summary>
		public bool Published
		{
			get { return new_published; }
			set { new_published = value;  }
		}

	#endregion
}

}
