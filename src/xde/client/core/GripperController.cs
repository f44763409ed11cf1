/*
 * Describes a gripper component that a client holds under an id. It carries two configured values,
 * open and closed, and one position reported from outside. size, serialize and deserialize walk
 * the same five-entry map in the same key order, so size must equal the bytes serialize writes and
 * deserialize reads. A field added to one of them must be added to all three. update_state
 * refreshes only the reported position, which callers read back through read_position.
 */
using System.Collections.Generic;
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class GripperController : IClientComponent
{
	protected long m_id;
	protected XdeClient m_client;

	/// <summary>
	/// Client-side number, separate from m_id; it stays 0 until setClientId assigns it.
	/// </summary>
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
		get { return "core/GripperController"; }
	}
	public virtual string getType()
	{
		return Type;
	}

	/// <summary>
	/// Replaces the stored component_data as a whole; the next size or serialize call uses the new
	/// value.
	/// </summary>
	public void FillComponentData(component_data data)
	{
		this.m_xsm_component_data = data;
	}

	/// <summary>
	/// These two parameters go out under the "parameters" map. deserialize overwrites them,
	/// replacing any values set locally.
	/// </summary>
	public double p_open_value = xde_double.default_value ();
	public double p_closed_value = xde_double.default_value ();
	protected component_data m_xsm_component_data = xde_component_data.default_value();

	public GripperController(XdeClient client, long id)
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
	/// Adds up the length of every header, key and value in the order serialize writes them.
	/// parent, references and sub_components each count only an empty map header; parameters counts
	/// a two-entry header plus both key/value pairs. Call it to size the destination buffer before
	/// serialize.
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
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(2);
		field_name = "open_value";
		size += xde_string.size(ref field_name) + xde_double.size(ref p_open_value);
		field_name = "closed_value";
		size += xde_string.size(ref field_name) + xde_double.size(ref p_closed_value);
		return size;
	}

	/// <summary>
	/// Each writer returns its byte count and advances the cursor by it, so dest needs size() free
	/// bytes from offset. The result is the final cursor minus the start; starting at 100 and
	/// ending at 160 returns 60.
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
		curr_offset += xsm_headers.serializeMapHeader(dest, 2, curr_offset); //map with 2 elements
		curr_offset += xde_string.serialize(dest, "open_value" , curr_offset);
		curr_offset += xde_double.serialize(dest, p_open_value , curr_offset);
		curr_offset += xde_string.serialize(dest, "closed_value" , curr_offset);
		curr_offset += xde_double.serialize(dest, p_closed_value , curr_offset);
		return curr_offset - offset;
	}

	/// <summary>
	/// Reads by position: each key lands in field_name without being compared, and map_size is
	/// overwritten without being checked. The input must therefore hold the entries in exactly the
	/// order serialize writes them. The return value is the number of bytes consumed.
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
		curr_offset += xsm_headers.deserializeMapHeader (src, curr_offset, ref map_size); //map with 2 elements
		field_name = "";
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xde_double.deserialize (src, ref p_open_value, curr_offset);
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xde_double.deserialize (src, ref p_closed_value, curr_offset);
		return curr_offset - offset;
	}

	public virtual void setup_references()
	{
	}

	/// <summary>
	/// Reads an array header, whose length goes into array_size and is not used, then one double
	/// into the reported position. It returns the bytes consumed and leaves the configured fields
	/// alone.
	/// </summary>
	public virtual int update_state(byte[] buffer, int offset)
	{
		var _size = 0;
		var array_size = 0;
		_size += xsm_headers.deserializeArrayHeader (buffer, offset + _size, ref array_size);
		_size += xde_double.deserialize (buffer, ref m_published_position, offset + _size);
		return _size;
	}

	public bool Published
	{
		get { return new_published; }
		set { new_published = value; }
	}
	private bool new_published = false;

	private double m_published_position = xde_double.default_value ();

	/// <summary>
	/// Hands back the last reported position through ref; before any update_state call this is the
	/// default double.
	/// </summary>
	public void read_position(ref double value)
	{
		value = m_published_position;
	}
}
}
