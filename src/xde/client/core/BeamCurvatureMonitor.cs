/*
 * Client-side proxy for a core/BeamCurvatureMonitor component that points at one Beam and receives
 * curvature vectors. Its description travels as a five-entry msgpack map: component_data, parent,
 * references, sub_components and parameters. size, serialize and deserialize walk these entries in
 * that same order. Only component_data and the single beam reference carry data. deserialize
 * stores just the beam id, so setup_references must run afterwards to turn it into the Beam
 * object. Curvature arrives separately through update_state and is handed out by read_curvature.
 */
using System;
using System.Collections.Generic;

using xsm = almedor;
using xde.unity.math;

namespace xde.client.core
{
#region Class Declaration
	/// Monitor the curvature of a beam.
	public partial class BeamCurvatureMonitor: IClientComponent
	{
	#region Sides
	//=============================================================
	#region Client-only
	// mandatory data
	protected long m_id;
	/// <summary>
	/// Client that owns this component; setup_references looks the beam up through it.
	/// </summary>
	protected XdeClient m_client;
	protected int m_client_id;
	/// <summary>
	/// Exposed only through Published; nothing in this class reads or changes it.
	/// </summary>
	private bool new_published = false;


	public long getId()
	{return m_id;}
	public int getClientId()
	{return m_client_id;}
	/// <summary>
	/// Client-side id, kept apart from m_id and stored as given with no checks.
	/// </summary>
	public void setClientId(int id)
	{m_client_id = id;}



	/// returns entity type name
	public static string Type
	{
		// Must stay equal to the string that beamModuleFactory.createComponent tests, or the
		// factory will not build this class.
		get{ return "core/BeamCurvatureMonitor"; }
	}
	/// returns entity type name
	public virtual string getType()
	{
		return Type;
	}



	/// sets entity memebrs from the given state
	public void FillComponentData(xde_types.component_data data)
	{
		// Replaces the whole block that serialize writes under the component_data key.
		m_xsm_component_data = data;
	}

	/// <summary>
	/// Beam id read by deserialize, -1 until then; setup_references resolves it into beam.
	/// </summary>
	public long m_beam_id = -1;
	
	/// <summary>
	/// Starts as the type's default value, so size and serialize work before any data is filled in
	/// or read.
	/// </summary>
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();
	// primary state
	xde_types.vector_vector3d m_published_curvature=xde_types.xde_vector_vector3d.default_value();
	#endregion
	#region Server-only

	#endregion
	//=============================================================
	#endregion

		/** 
		 * @param client
		 * @param id
		 */
		public BeamCurvatureMonitor(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			// beam stays null until setup_references; while it is null, size and serialize write
			// -1 as the beam reference.
			beam = null;
		}
		/// list all subcomponent (at first degree)
			public virtual List<IClientComponent> getSubComponents()
			{
				// Always empty: this component declares no sub-components.
				List<IClientComponent> sub_components = new List<IClientComponent>();
				return sub_components;
			}
		/// list all subcomponent references (entity path)
			public virtual List<string> getSubComponentsEntities()
			{
				List<string> sub_components = new List<string>();
				return sub_components;
			}
		/// <summary>
		/// Counts the bytes serialize will write by mirroring it step by step: a header for five
		/// map entries, each key string, then each value. An entry added to serialize must also be
		/// added here, or the count and the written length disagree.
		/// </summary>
		public virtual int size()
		{
			int header_nb_bytes = 0;
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 5);
			string skey__component_data = "component_data";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__component_data);
			header_nb_bytes += (int) xde_types.xde_component_data.size(ref m_xsm_component_data);

			string skey__parent = "parent";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__parent);
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			string skey__references = "references";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__references);
			#region size(state) (BeamCurvatureMonitor, server::xsm::core::BeamCurvatureMonitor)
			// The references entry is itself a one-entry map holding the beam key.
			header_nb_bytes += (int)xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 1);

			string skey__beam= "beam";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__beam);
			// Same -1 fallback as serialize, so the sizes match when no beam is set.
			long beam__ = this.beam != null ? this.beam.getId() : -1L;
			header_nb_bytes += (int)xde_types.xde_ref.size(ref beam__);
			#endregion

			string skey__sub_components = "sub_components";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__sub_components);
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			string skey__parameters = "parameters";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__parameters);
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			return header_nb_bytes;
		}
		/// <summary>
		/// Writes from offset onward and returns the length written, not the end position;
		/// used_bytes holds the absolute position, so subtracting offset gives the length. size()
		/// gives the room needed past offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int used_bytes = offset;
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, used_bytes);
			used_bytes += (int) xde_types.xde_string.serialize(dest, "component_data", used_bytes);
			used_bytes += (int) xde_types.xde_component_data.serialize(dest, this.m_xsm_component_data, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "parent", used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "references", used_bytes);
			{
			#region serialize(state) (BeamCurvatureMonitor, server::xsm::core::BeamCurvatureMonitor)
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, (uint) 1, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "beam", used_bytes);
			long beam__ = this.beam != null ? this.beam.getId() : -1L;
			used_bytes += (int)xde_types.xde_ref.serialize(dest, beam__, used_bytes);
			#endregion
			}

			used_bytes += (int) xde_types.xde_string.serialize(dest, "sub_components", used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "parameters", used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			return used_bytes - offset;
		}
		/// <summary>
		/// Reads the five entries in the fixed order serialize writes them. Key strings go into
		/// throwaway variables and are not checked, and each map size only overwrites hth_size, so
		/// the layout must match exactly. Returns the bytes consumed from offset.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int used_bytes = offset;

			int hth_size = 0;
			string skey_dummy = "";
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);
			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, used_bytes);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);
			#region deserialize(references) (BeamCurvatureMonitor, server::xsm::core::BeamCurvatureMonitor)
			string skey_beam = "";
			used_bytes += (int)xde_types.xde_string.deserialize(src, ref skey_beam, used_bytes);
			// Only the id is kept here; beam itself is not touched until setup_references.
			used_bytes += (int)xde_types.xde_ref.deserialize(src, ref m_beam_id, used_bytes);
			#endregion

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);
			return used_bytes - offset;
		}

		public virtual void setup_references ()
		{
			// This is a direct cast, so a component of another type throws InvalidCastException;
			// if getComponent returns null, beam stays null.
			beam = (Beam)m_client.getComponent(m_beam_id);
		}

		/// <summary>
		/// Decodes a curvature update at offset: first an array header, then the vector, each read
		/// at offset plus what has already been consumed. Unlike deserialize, used_bytes starts at
		/// 0, so the return value is the count of bytes read.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int used_bytes = 0;

			int m_published_curvature_size = 0;
			used_bytes += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + used_bytes, ref m_published_curvature_size);
			used_bytes += (int) xde_types.xde_vector_vector3d.deserialize(buffer, ref m_published_curvature, offset + used_bytes);
			return used_bytes;
		}

		/**
		 * @brief new_published accessor
		 */
		public bool Published
		{
			get { return new_published; } 
			set { new_published = value; }
		}
		
		/**
		 * @brief last_monitored_curvature subscription read function
		 * @param value the value to be read from subscription
		 */
		public void read_curvature(ref xde_types.vector_vector3d value)
		{
			// Before the first update_state, this gives the default value set at construction.
			value = m_published_curvature;
		}
	/// <summary>
	/// Resolved by setup_references; because it is public, it can also be set directly.
	/// </summary>
	public Beam beam;
	}
#endregion
}
