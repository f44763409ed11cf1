/*
 * Mirrors a collider component on the client: it holds the collider's ids, eleven parameters and
 * two references, reads and writes them as nested maps, and forwards one surface-mesh request to
 * the server. size, serialize and deserialize walk the same five top-level entries
 * (component_data, parent, references, sub_components, parameters) in the same order. deserialize
 * stores only the ids of the rigid body and parent collider, and setup_references later turns them
 * into objects through the client. size and serialize read those bound objects, not the stored
 * ids. Until setup_references runs, both references are therefore written as -1.
 */
using System;
using System.Collections.Generic;

using xsm = almedor;
using xde.unity.math;

namespace xde.client.core
{
#region Class Declaration
	/// A collider...
	public partial class Collider: IClientComponent
	{
	#region Sides
	//=============================================================
	#region Client-only
	// mandatory data
	protected long m_id;
	/// <summary>
	/// Set once by the constructor; used for component lookup in setup_references and for the
	/// operation events and server calls in call_getSurfaceMeshAsync.
	/// </summary>
	protected XdeClient m_client;
	/// <summary>
	/// Only setClientId writes this and only getClientId reads it here; nothing in the class
	/// derives it from m_id.
	/// </summary>
	protected int m_client_id;
	/// <summary>
	/// Holds the key passed to the server for getSurfaceMesh, so the request is tied to this
	/// collider's id.
	/// </summary>
	private string op_key_getSurfaceMesh;
	/// <summary>
	/// Starts false, and no method here sets it; only the Published property reads or changes it.
	/// </summary>
	private bool new_published = false;


	/// <summary>
	/// Also read through other colliders: a collider whose parent_collider is this one writes this
	/// id as its parent_collider reference.
	/// </summary>
	public long getId()
	{return m_id;}
	/// <summary>
	/// Returns whatever setClientId last stored, or 0 if it was never called.
	/// </summary>
	public int getClientId()
	{return m_client_id;}
	public void setClientId(int id)
	{m_client_id = id;}



	/// returns entity type name
	public static string Type
	{
		// The static Type and the virtual getType return the same string, but only getType can be
		// overridden to report a subtype through a Collider reference.
		get{ return "core/Collider"; }
	}
	/// returns entity type name
	public virtual string getType()
	{
		// Returns the static Type, so a subclass that does not override this reports
		// "core/Collider".
		return Type;
	}



	/// sets entity memebrs from the given state
	public void FillComponentData(xde_types.component_data data)
	{
		// Replaces the value written first by serialize and counted by size; the next size call
		// must see this same value, or the byte count and the written bytes differ.
		m_xsm_component_data = data;
	}

	
	/// <summary>
	/// The eleven p_ fields form the parameters map and are read and written in declaration order,
	/// p_name first and p_existing_composite last.
	/// </summary>
	public string p_name=xde_types.xde_string.default_value();
	/// <summary>
	/// Encoded as a reference like rigid_body, but setup_references never resolves it, so it stays
	/// a raw id.
	/// </summary>
	public long p_trimesh_id=xde_types.xde_ref.default_value();
	public double p_dilation=xde_types.xde_double.default_value();
	public bool p_remove_duplicated_vertices=xde_types.xde_bool.default_value();
	public bool p_remove_duplicated_triangles=xde_types.xde_bool.default_value();
	public bool p_remove_flat_triangles=xde_types.xde_bool.default_value();
	public bool p_remove_zero_length_edges=xde_types.xde_bool.default_value();
	public bool p_remove_isolated_vertices=xde_types.xde_bool.default_value();
	/// <summary>
	/// Filled only by deserialize.
	/// </summary>
	public xde.unity.math.Displacementd p_position_to_parent=xde_types.xde_displacementd.default_value();
	/// <summary>
	/// Like the other booleans, it is encoded with xde_bool and starts at that type's default.
	/// </summary>
	public bool p_watertight_optimization=xde_types.xde_bool.default_value();
	/// <summary>
	/// Last entry of the parameters map; deserialize reads it right after
	/// p_watertight_optimization.
	/// </summary>
	public string p_existing_composite=xde_types.xde_string.default_value();

	/// <summary>
	/// Ids stay -1 until deserialize sets them; setup_references resolves them into objects.
	/// </summary>
	public long m_rigid_body_id = -1;
	
	/// <summary>
	/// setup_references casts the component found for this id to Collider, so a non-Collider id
	/// makes that call throw.
	/// </summary>
	public long m_parent_collider_id = -1;
	
	/// <summary>
	/// Written before every other entry; deserialize overwrites it from the buffer.
	/// </summary>
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();
	#endregion
	#region Server-only

	#endregion
	//=============================================================
	#endregion

		/** 
		 * @param client
		 * @param id
		 */
		public Collider(XdeClient client, long id)
		{
			// Kept so that getComponent and the server operation calls can reach the same client
			// later.
			m_client = client;
			m_id = id;
			// Starting both references as null makes size and serialize write -1 for them until
			// setup_references binds objects.
			rigid_body = null;
			parent_collider = null;
			// The operation key is fixed at construction from the id.
			op_key_getSurfaceMesh = "xsm.core.Collider." + getId().ToString() + ".operation.getSurfaceMesh";
		}
		/// list all subcomponent (at first degree)
			public virtual List<IClientComponent> getSubComponents()
			{
				// Builds a new empty list each call; a Collider has no subcomponents, which
				// matches the empty sub_components map written by serialize.
				List<IClientComponent> sub_components = new List<IClientComponent>();
				return sub_components;
			}
		/// list all subcomponent references (entity path)
			public virtual List<string> getSubComponentsEntities()
			{
				// Empty for the same reason, so callers get a fresh list and can add to it without
				// touching this collider.
				List<string> sub_components = new List<string>();
				return sub_components;
			}
		/// <summary>
		/// Must count exactly the bytes serialize writes. There are two references and eleven
		/// parameters, and each header count must match both serialize and the read order in
		/// deserialize.
		/// </summary>
		public virtual int size()
		{
			// Adds up each key string and each value in the order serialize writes them, so the
			// total is the buffer space serialize needs at a given offset.
			int header_nb_bytes = 0;
			// Five top-level keys follow: component_data, parent, references, sub_components and
			// parameters.
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 5);
			string skey__component_data = "component_data";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__component_data);
			header_nb_bytes += (int) xde_types.xde_component_data.size(ref m_xsm_component_data);

			string skey__parent = "parent";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__parent);
			// For a Collider the parent entry is a map with zero entries, so only its header is
			// counted.
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			string skey__references = "references";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__references);
			// Two references: rigid_body and parent_collider.
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 2);;

			string skey__rigid_body= "rigid_body";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__rigid_body);
			// A null reference is counted as -1, the same value serialize writes.
			long rigid_body__ = this.rigid_body != null ? this.rigid_body.getId() : -1L;
			header_nb_bytes += (int)xde_types.xde_ref.size(ref rigid_body__);

			string skey__parent_collider= "parent_collider";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__parent_collider);
			long parent_collider__ = this.parent_collider != null ? this.parent_collider.getId() : -1L;
			header_nb_bytes += (int)xde_types.xde_ref.size(ref parent_collider__);

			string skey__sub_components = "sub_components";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__sub_components);
			// Zero entries, in line with getSubComponents returning an empty list.
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			string skey__parameters = "parameters";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__parameters);
			// Eleven parameter entries. Adding or removing a parameter means changing this count,
			// serialize and deserialize together.
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 11);;

			string skey__name = "name";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__name);
			header_nb_bytes += (int) xde_types.xde_string.size(ref p_name);

			string skey__trimesh_id = "trimesh_id";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__trimesh_id);
			header_nb_bytes += (int)xde_types.xde_ref.size(ref p_trimesh_id);

			string skey__dilation = "dilation";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__dilation);
			header_nb_bytes += (int) xde_types.xde_double.size(ref p_dilation);

			string skey__remove_duplicated_vertices = "remove_duplicated_vertices";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__remove_duplicated_vertices);
			header_nb_bytes += (int) xde_types.xde_bool.size(ref p_remove_duplicated_vertices);

			string skey__remove_duplicated_triangles = "remove_duplicated_triangles";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__remove_duplicated_triangles);
			header_nb_bytes += (int) xde_types.xde_bool.size(ref p_remove_duplicated_triangles);

			string skey__remove_flat_triangles = "remove_flat_triangles";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__remove_flat_triangles);
			header_nb_bytes += (int) xde_types.xde_bool.size(ref p_remove_flat_triangles);

			string skey__remove_zero_length_edges = "remove_zero_length_edges";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__remove_zero_length_edges);
			header_nb_bytes += (int) xde_types.xde_bool.size(ref p_remove_zero_length_edges);

			string skey__remove_isolated_vertices = "remove_isolated_vertices";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__remove_isolated_vertices);
			header_nb_bytes += (int) xde_types.xde_bool.size(ref p_remove_isolated_vertices);

			string skey__position_to_parent = "position_to_parent";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__position_to_parent);
			header_nb_bytes += (int) xde_types.xde_displacementd.size(ref p_position_to_parent);

			string skey__watertight_optimization = "watertight_optimization";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__watertight_optimization);
			header_nb_bytes += (int) xde_types.xde_bool.size(ref p_watertight_optimization);

			string skey__existing_composite = "existing_composite";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__existing_composite);
			header_nb_bytes += (int) xde_types.xde_string.size(ref p_existing_composite);

			// Callers can allocate at least this many bytes past the offset they pass to
			// serialize.
			return header_nb_bytes;
		}
		/// <summary>
		/// Writes the top-level map, then the references map, then the parameters map, in the exact
		/// order deserialize expects.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			// used_bytes is an absolute position in dest, so each write lands right after the
			// previous one.
			int used_bytes = offset;
			// Each serialize call returns the bytes it wrote, which advances used_bytes for the
			// next entry.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, used_bytes);
			used_bytes += (int) xde_types.xde_string.serialize(dest, "component_data", used_bytes);
			used_bytes += (int) xde_types.xde_component_data.serialize(dest, this.m_xsm_component_data, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "parent", used_bytes);
			// An empty parent map; deserialize reads this header and then goes straight to the
			// references key.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "references", used_bytes);
			// Exactly two key/value pairs follow, matching the two-entry header counted in size.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "rigid_body", used_bytes);
			// Uses the bound object, not m_rigid_body_id; for example, a collider just
			// deserialized with rigid body id 7 still writes -1 here until setup_references runs.
			long rigid_body__ = this.rigid_body != null ? this.rigid_body.getId() : -1L;
			used_bytes += (int)xde_types.xde_ref.serialize(dest, rigid_body__, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "parent_collider", used_bytes);
			// Same fallback for the parent collider: a null object writes -1.
			long parent_collider__ = this.parent_collider != null ? this.parent_collider.getId() : -1L;
			used_bytes += (int)xde_types.xde_ref.serialize(dest, parent_collider__, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "sub_components", used_bytes);
			// The sub_components map is empty, with no entries after its header.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "parameters", used_bytes);
			// Eleven pairs follow, written in the same order as the p_ fields are declared.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 11, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "name", used_bytes);
			used_bytes += (int) xde_types.xde_string.serialize(dest, p_name, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "trimesh_id", used_bytes);
			// Written as a raw id; it is not looked up like the references above.
			used_bytes += (int)xde_types.xde_ref.serialize(dest, p_trimesh_id, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "dilation", used_bytes);
			used_bytes += (int) xde_types.xde_double.serialize(dest, p_dilation, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "remove_duplicated_vertices", used_bytes);
			used_bytes += (int) xde_types.xde_bool.serialize(dest, p_remove_duplicated_vertices, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "remove_duplicated_triangles", used_bytes);
			used_bytes += (int) xde_types.xde_bool.serialize(dest, p_remove_duplicated_triangles, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "remove_flat_triangles", used_bytes);
			used_bytes += (int) xde_types.xde_bool.serialize(dest, p_remove_flat_triangles, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "remove_zero_length_edges", used_bytes);
			used_bytes += (int) xde_types.xde_bool.serialize(dest, p_remove_zero_length_edges, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "remove_isolated_vertices", used_bytes);
			used_bytes += (int) xde_types.xde_bool.serialize(dest, p_remove_isolated_vertices, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "position_to_parent", used_bytes);
			used_bytes += (int) xde_types.xde_displacementd.serialize(dest, p_position_to_parent, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "watertight_optimization", used_bytes);
			used_bytes += (int) xde_types.xde_bool.serialize(dest, p_watertight_optimization, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "existing_composite", used_bytes);
			used_bytes += (int) xde_types.xde_string.serialize(dest, p_existing_composite, used_bytes);

			// Subtracting offset turns the end position into a byte count; for example, offset 10
			// and end position 130 return 120, which should equal size().
			return used_bytes - offset;
		}
		/// <summary>
		/// Reads strictly by position. The references and parameters counts are read but never
		/// checked, so an extra, missing or reordered key shifts every field after it.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			// The offset is absolute, as in serialize, and the return value is the number of bytes
			// consumed.
			int used_bytes = offset;

			// Receives the top-level, parent and sub_components map counts, each overwriting the
			// last; none of them is used.
			int hth_size = 0;
			// Every key read into this string is dropped; values are placed by position alone.
			string skey_dummy = "";
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			// Replaces the component data set earlier by FillComponentData or the constructor
			// default.
			used_bytes += (int) xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, used_bytes);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			// The parent map's count is read but not used; no entries are read after this header,
			// as for an empty parent map.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			int references_size = 0;
			// references_size is not used; the next lines always read two key/value pairs.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref references_size);
			string skey_rigid_body = "";
			used_bytes += (int)xde_types.xde_string.deserialize(src, ref skey_rigid_body, used_bytes);
			// Stores only the ids; the objects are bound later by setup_references.
			used_bytes += (int)xde_types.xde_ref.deserialize(src, ref m_rigid_body_id, used_bytes);
			string skey_parent_collider = "";
			used_bytes += (int)xde_types.xde_string.deserialize(src, ref skey_parent_collider, used_bytes);
			// Overwrites the default -1; setup_references looks this id up and casts the result to
			// Collider.
			used_bytes += (int)xde_types.xde_ref.deserialize(src, ref m_parent_collider_id, used_bytes);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			// Read as an empty map header; no entries are consumed after it.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			int parameters_size = 0;
			// parameters_size is not used; the lines below always read eleven pairs in declaration
			// order.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref parameters_size);
			string skey_name = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_name, used_bytes);
			// Each parameter value directly replaces the field, so values from an earlier
			// deserialize do not survive.
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref p_name, used_bytes);
			string skey_trimesh_id = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_trimesh_id, used_bytes);
			// Read through xde_ref like the references, but kept as a plain id.
			used_bytes += (int)xde_types.xde_ref.deserialize(src, ref p_trimesh_id, used_bytes);
			string skey_dilation = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dilation, used_bytes);
			used_bytes += (int) xde_types.xde_double.deserialize(src, ref p_dilation, used_bytes);
			string skey_remove_duplicated_vertices = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_remove_duplicated_vertices, used_bytes);
			used_bytes += (int) xde_types.xde_bool.deserialize(src, ref p_remove_duplicated_vertices, used_bytes);
			string skey_remove_duplicated_triangles = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_remove_duplicated_triangles, used_bytes);
			used_bytes += (int) xde_types.xde_bool.deserialize(src, ref p_remove_duplicated_triangles, used_bytes);
			string skey_remove_flat_triangles = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_remove_flat_triangles, used_bytes);
			used_bytes += (int) xde_types.xde_bool.deserialize(src, ref p_remove_flat_triangles, used_bytes);
			string skey_remove_zero_length_edges = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_remove_zero_length_edges, used_bytes);
			used_bytes += (int) xde_types.xde_bool.deserialize(src, ref p_remove_zero_length_edges, used_bytes);
			string skey_remove_isolated_vertices = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_remove_isolated_vertices, used_bytes);
			used_bytes += (int) xde_types.xde_bool.deserialize(src, ref p_remove_isolated_vertices, used_bytes);
			string skey_position_to_parent = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_position_to_parent, used_bytes);
			used_bytes += (int) xde_types.xde_displacementd.deserialize(src, ref p_position_to_parent, used_bytes);
			string skey_watertight_optimization = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_watertight_optimization, used_bytes);
			used_bytes += (int) xde_types.xde_bool.deserialize(src, ref p_watertight_optimization, used_bytes);
			string skey_existing_composite = "";
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_existing_composite, used_bytes);
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref p_existing_composite, used_bytes);
			// The caller can add this count to its offset to reach whatever follows this collider
			// in src.
			return used_bytes - offset;
		}

		public virtual void setup_references ()
		{
			// Casts throw if an id resolves to a component of another type. Both lookups assume
			// every component has been deserialized first.
			rigid_body = (RigidBody)m_client.getComponent(m_rigid_body_id);
			// Once both are bound, size and serialize write these objects' ids instead of -1.
			parent_collider = (Collider)m_client.getComponent(m_parent_collider_id);
		}

		/// <summary>
		/// This component receives no published state.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			// Consumes nothing, so a caller that advances by the result stays at the same offset.
			int used_bytes = 0;

			return used_bytes;
		}

		/**
		 * @brief new_published accessor
		 */
		public bool Published
		{
			// Reads the flag that starts false; only this property can change it.
			get { return new_published; } 
			set { new_published = value; }
		}
		
		/**
		 * @brief exposed call operation getSurfaceMesh client-side method
		 *
		 * requests the surface mesh of this collider from the server
		 * @param arg_1 the operation argument
		 * @return the surface mesh batch
		 */
		public async System.Threading.Tasks.Task<xde_types.mesh_batch> call_getSurfaceMeshAsync(int arg_1)
		{
			// The started and ended events are raised around the await. If the call throws,
			// onOperationEnded is not raised.
			m_client.onOperationStarted.Invoke("getSurfaceMesh");
			// The argument is passed as given, and the key built in the constructor picks this
			// collider's getSurfaceMesh on the server.
			xde_types.mesh_batch result_ = await m_client.XsmClient.call_operation<xde_types.mesh_batch, int>(op_key_getSurfaceMesh, arg_1);
			// Runs only after the awaited call completes, so the ended event pairs with the
			// started one for each successful call.
			m_client.onOperationEnded.Invoke("getSurfaceMesh");
			return result_;
		}
	/// <summary>
	/// Public and assignable; whatever is stored here is the object whose id size and serialize
	/// write, and setup_references overwrites it.
	/// </summary>
	public RigidBody rigid_body;
	/// <summary>
	/// Set to null by the constructor and bound by setup_references from m_parent_collider_id.
	/// </summary>
	public Collider parent_collider;
	}
#endregion
}
