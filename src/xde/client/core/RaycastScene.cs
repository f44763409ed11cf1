/*
 * Describes a raycast scene component whose only parameter is a name string. size, serialize and
 * deserialize share one five-entry map layout whose last entry, parameters, is a one-entry map
 * holding that name. A change to the layout must be made in all three, or size will disagree with
 * what is written and read. update_state reads nothing.
 */
using System.Collections.Generic;
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class RaycastScene:IClientComponent
{
	protected long m_id;
	protected XdeClient m_client;

	protected int m_client_id = 0;

	public long getId()
	{
		return this.m_id;
	}

	public int getClientId()
	{
		return m_client_id;
	}
	public void setClientId(int id)
	{
		m_client_id = id;
	}
	public static string Type //while waiting for C#9 make it static to allow use in non instantiated component
	{
		get { return "core/RaycastScene"; }
	}
	public virtual string getType()
	{
		return Type;
	}

	public void FillComponentData(component_data data)
	{
		this.m_xsm_component_data = data;
	}

	/// <summary>
	/// Written under the "name" key; deserialize replaces it with the value read from input.
	/// </summary>
	public string p_name = xde_string.default_value ();
	protected component_data m_xsm_component_data = xde_component_data.default_value();

	public RaycastScene(XdeClient client, long id)
	{
		this.m_client = client;
		this.m_id = id;
	}

	public virtual List<IClientComponent> getSubComponents()
	{
		return new List<IClientComponent>();
	}

	public virtual List<string> getSubComponentsEntities()
	{
		return new List<string>();
	}

	/// <summary>
	/// Follows serialize step by step. The parameters header counts one entry, and both the "name"
	/// key and the current p_name are measured, so a longer name raises the total.
	/// </summary>
	public virtual int size()
	{
		var size = 0;

		size += xsm_headers.headerSize3 (5);
		var field_name = "component_data";
		size += xde_string.size (ref field_name) + xde_component_data.size (ref m_xsm_component_data);
		field_name = "parent";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		field_name = "references";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		field_name = "sub_components";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		field_name = "parameters";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(1);
		field_name = "name";
		size += xde_string.size(ref field_name) + xde_string.size(ref p_name);
		return size;
	}

	/// <summary>
	/// Returns the bytes written, final cursor minus offset; dest needs size() free bytes from
	/// offset. p_name is measured in size but written here, so changing p_name between the two
	/// calls changes the byte count.
	/// </summary>
	public virtual int serialize(byte[] dest, int offset)
	{
		var curr_offset = offset;
		curr_offset += xsm_headers.serializeMapHeader(dest, 5, curr_offset); //map with 5 elements
		curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
		curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
		curr_offset += xde_string.serialize(dest, "parent", curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		curr_offset += xde_string.serialize(dest, "references", curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		curr_offset += xde_string.serialize(dest, "sub_components" , curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 1, curr_offset); //map with 1 elements
		curr_offset += xde_string.serialize(dest, "name" , curr_offset);
		curr_offset += xde_string.serialize(dest, p_name , curr_offset);
		return curr_offset - offset;
	}

	/// <summary>
	/// Reads the outer map, the empty parent, references and sub_components maps, then the
	/// one-entry parameters map, all by position with keys unchecked. The last value is stored in
	/// p_name.
	/// </summary>
	public virtual int deserialize(byte[] src, int offset)
	{
		int curr_offset = offset;
		var map_size = 0;
		var field_name = "";

		curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size); //map with 5 elements
		curr_offset += xde_string.deserialize(src, ref field_name, curr_offset);
		curr_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, curr_offset);
		curr_offset += xde_string.deserialize(src, ref field_name, curr_offset);
		curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
		curr_offset += xde_string.deserialize(src, ref field_name, curr_offset);
		curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xsm_headers.deserializeMapHeader (src, curr_offset, ref map_size);
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xsm_headers.deserializeMapHeader (src, curr_offset, ref map_size); //map with 1 elements
		field_name = "";
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xde_string.deserialize (src, ref p_name, curr_offset);
		return curr_offset - offset;
	}

	public virtual void setup_references()
	{
	}

	/// <summary>
	/// Reads nothing and reports 0 bytes, so a caller's offset stays where it was.
	/// </summary>
	public virtual int update_state(byte[] buffer, int offset)
	{
		return 0;
	}

	public bool Published
	{
		get { return new_published; }
		set { new_published = value; }
	}
	private bool new_published = false;
}
}
