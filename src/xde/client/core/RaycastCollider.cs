/*
 * Describes a collider component that links to a rigid body and a raycast scene by reference.
 * deserialize stores only the two raw ids, and setup_references later turns them into objects
 * through the client. size and serialize read those objects rather than the ids, so a referenced
 * object that is null is written as -1. setup_references must therefore run after all components
 * exist and before this one is serialized again.
 */
using System.Collections.Generic;
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;

namespace xde.client.core
{
public class RaycastCollider:IClientComponent
{
	/// <summary>
	/// Resolved objects that size and serialize encode; they stay null until setup_references
	/// assigns them.
	/// </summary>
	public RigidBody target_body;
	public RaycastScene raycast_scene;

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
		get { return "core/RaycastCollider"; }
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
	/// Raw ids taken from deserialize; -1 until an input supplies them. setup_references reads
	/// these, and nothing else here writes them.
	/// </summary>
	public long m_target_body_id = -1L;
	public long m_raycast_scene_id = -1L;

	protected component_data m_xsm_component_data = xde_component_data.default_value();

	public RaycastCollider(XdeClient client, long id)
	{
		this.m_client = client;
		this.m_id = id;
		target_body = null;
		raycast_scene = null;
	}

	public virtual List<IClientComponent> getSubComponents()
	{
		return new List<IClientComponent>();
	}
	public virtual List<string> getSubComponentsEntities()
	{
		return new List<string>();
	}
	public virtual int size()
	{
		var size = 0;

		size += xsm_headers.headerSize3 (5);
		var field_name = "component_data";
		size += xde_string.size (ref field_name) + xde_component_data.size (ref m_xsm_component_data);
		field_name = "parent";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		field_name = "references";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(2);
		field_name = "target_body";
		// A null object is sized as reference -1, matching what serialize writes for it.
		var target_body_ref = (target_body != null)? target_body.getId() : -1L;
		size += xde_string.size(ref field_name) +
					xde_ref.size(ref target_body_ref);
		field_name = "raycast_scene";
		var raycast_scene_ref = (raycast_scene != null)? raycast_scene.getId() : -1L;
		size += xde_string.size(ref field_name) +
					xde_ref.size(ref raycast_scene_ref);
		field_name = "sub_components";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		field_name = "parameters";
		size += xde_string.size(ref field_name) + xsm_headers.headerSize3(0);
		return size;
	}

	public virtual int serialize(byte[] dest, int offset)
	{
		var curr_offset = offset;
		curr_offset += xsm_headers.serializeMapHeader(dest, 5, curr_offset); //map with 5 elements
		curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
		curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
		curr_offset += xde_string.serialize(dest, "parent", curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		curr_offset += xde_string.serialize(dest, "references", curr_offset);
		// The references map holds exactly two entries, target_body then raycast_scene, and
		// deserialize reads them in that order.
		curr_offset += xsm_headers.serializeMapHeader(dest, 2, curr_offset);
		curr_offset += xde_string.serialize(dest, "target_body", curr_offset);
		var target_body_ref = (target_body != null)? target_body.getId() : -1L;
		curr_offset += xde_ref.serialize(dest, target_body_ref, curr_offset);
		curr_offset += xde_string.serialize(dest, "raycast_scene", curr_offset);
		var raycast_scene_ref = (raycast_scene != null)? raycast_scene.getId() : -1L;
		curr_offset += xde_ref.serialize(dest, raycast_scene_ref, curr_offset);
		curr_offset += xde_string.serialize(dest, "sub_components" , curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
		curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
		return curr_offset - offset;
	}

	/// <summary>
	/// Reads by position and ignores key text and map sizes. The two reference values go into the
	/// id fields, not into the object fields, so target_body and raycast_scene keep their old
	/// values until setup_references runs.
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
		field_name = "";
		curr_offset += xde_string.deserialize(src, ref field_name, curr_offset);
		curr_offset += xde_ref.deserialize(src, ref m_target_body_id, curr_offset);
		curr_offset += xde_string.deserialize(src, ref field_name, curr_offset);
		curr_offset += xde_ref.deserialize(src, ref m_raycast_scene_id, curr_offset);
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xsm_headers.deserializeMapHeader (src, curr_offset, ref map_size);
		curr_offset += xde_string.deserialize (src, ref field_name, curr_offset);
		curr_offset += xsm_headers.deserializeMapHeader (src, curr_offset, ref map_size); //map with 0 elements
		return curr_offset - offset;
	}

	public virtual void setup_references()
	{
		
		// Each lookup result is cast explicitly, so a component of another type under that id
		// throws InvalidCastException; a null result stays null.
		this.target_body = (RigidBody)m_client.getComponent(m_target_body_id);
		this.raycast_scene = (RaycastScene)m_client.getComponent(m_raycast_scene_id);
		
	}

	/// <summary>
	/// Reads nothing and reports 0 bytes consumed, so a caller's offset does not move for this
	/// component.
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
