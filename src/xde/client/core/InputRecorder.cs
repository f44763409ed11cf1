/*
 * Describes a recorder component that a client holds under an id and that has no parameters of its
 * own. size, serialize and deserialize share one five-entry map layout in which parent,
 * references, sub_components and parameters are all empty maps; the three must stay in step. The
 * only value that changes at run time is a replay completion figure. update_state writes that
 * figure and read_replay_completion reads it.
 */
using System.Collections.Generic;
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class InputRecorder : IClientComponent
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
		get { return "core/InputRecorder"; }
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
	/// Starts at the default float and changes only through update_state.
	/// </summary>
	protected component_data m_xsm_component_data = xde_component_data.default_value();
	private float m_published_replay_completion = xde_float.default_value ();

	public InputRecorder(XdeClient client, long id)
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
	/// Matches serialize term by term. Here parameters is an empty map header with no entries after
	/// it, unlike components that carry parameter values.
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
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		return size;
	}

	/// <summary>
	/// Returns the bytes written, final cursor minus offset; dest needs at least size() free bytes
	/// from offset.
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
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		return curr_offset - offset;
	}

	/// <summary>
	/// Consumes the five keys and their values by position. Key text and map sizes are read but
	/// never checked, so entries in another order would land in the wrong place. Only
	/// component_data is kept.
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
		curr_offset += xsm_headers.deserializeMapHeader (src, curr_offset, ref map_size); //map with 0 elements
		return curr_offset - offset;
	}

	public virtual void setup_references()
	{
	}

	/// <summary>
	/// Skips an array header, then reads one float into the replay completion. It returns the byte
	/// count so the caller can go on reading the same buffer.
	/// </summary>
	public virtual int update_state(byte[] buffer, int offset)
	{
		var _size = 0;
		var array_size = 0;
		_size += xsm_headers.deserializeArrayHeader (buffer, offset + _size, ref array_size);
		_size += xde_float.deserialize (buffer, ref m_published_replay_completion, offset + _size);
		return _size;
	}

	public bool Published
	{
		get { return new_published; }
		set { new_published = value; }
	}
	private bool new_published = false;

	/// <summary>
	/// Copies the stored completion into value; it returns the default float until update_state has
	/// run.
	/// </summary>
	public void read_replay_completion(ref float value)
	{
		value = m_published_replay_completion;
	}
}
}
