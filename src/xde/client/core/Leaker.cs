/*
 * Client-side proxy for a core/Leaker component, which points at no other component and only
 * receives leak data. Its description uses the same five-entry msgpack map as the other core
 * components. Here only component_data carries data; parent, references, sub_components and
 * parameters are all written as empty maps. size, serialize and deserialize walk those entries in
 * the same order, and setup_references has nothing to resolve. update_state decodes the published
 * leak_C value that read_leaks then hands out.
 */
using System;
using System.Collections.Generic;

using xsm = almedor;
using xde.unity.math;


namespace xde.client.core
{
#region Class Declaration
	/// Artificially leak stored energy
	public partial class Leaker: IClientComponent
	{
	#region Sides
	//=============================================================
	#region Client-only
	// mandatory data
	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;
	/// <summary>
	/// Exposed only through Published; nothing here reads or sets it.
	/// </summary>
	private bool new_published = false;


	public long getId()
	{return m_id;}
	public int getClientId()
	{return m_client_id;}
	public void setClientId(int id)
	{m_client_id = id;}



	/// returns entity type name
	public static string Type
	{
		// Must match the string beamModuleFactory.createComponent tests for this class.
		get{ return "core/Leaker"; }
	}
	/// returns entity type name
	public virtual string getType()
	{
		return Type;
	}



	/// sets entity memebrs from the given state
	public void FillComponentData(xde_types.component_data data)
	{
		// Replaces the block serialize writes under the component_data key.
		m_xsm_component_data = data;
	}

	
	/// <summary>
	/// Default value at start, so size and serialize work before any data arrives.
	/// </summary>
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();
	// primary state
	xde_types.core.leak_C m_published_leaks=xde_types.core.xde_leak_C.default_value();
	#endregion
	#region Server-only

	#endregion
	//=============================================================
	#endregion

		/** 
		 * @param client
		 * @param id
		 */
		public Leaker(XdeClient client, long id)
		{
			// Nothing else to set up: there is no beam reference or subscription key.
			m_client = client;
			m_id = id;
		}
		/// list all subcomponent (at first degree)
			public virtual List<IClientComponent> getSubComponents()
			{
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
		/// Byte count of serialize's output: a five-entry map header, five key strings, the
		/// component_data value and four empty-map headers. It must be kept in step with serialize.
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
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			string skey__sub_components = "sub_components";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__sub_components);
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			string skey__parameters = "parameters";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__parameters);
			header_nb_bytes += (int) xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 0);;

			return header_nb_bytes;
		}

		/// <summary>
		/// Returns the length written from offset, since used_bytes holds the absolute position.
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
			// An empty map, because this component points at no other component.
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "sub_components", used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			used_bytes += (int) xde_types.xde_string.serialize(dest, "parameters", used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, used_bytes);

			return used_bytes - offset;
		}

		/// <summary>
		/// Reads five keys and values in serialize's order. Keys are discarded, and each empty-map
		/// header only overwrites hth_size. Returns the bytes consumed from offset.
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

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);

			used_bytes += (int) xde_types.xde_string.deserialize(src, ref skey_dummy, used_bytes);
			used_bytes += (int) xsm.serialization.msgpack.xsm_headers.deserializeMapHeader(src, used_bytes, ref hth_size);
			return used_bytes - offset;
		}

		/// <summary>
		/// Empty, since deserialize stores no ids to resolve.
		/// </summary>
		public virtual void setup_references ()
		{
		}

		/// <summary>
		/// Reads an array header, then the leak_C value at offset plus the bytes consumed so far;
		/// returns the count read from offset.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int used_bytes = 0;

			int m_published_leaks_size = 0;
			used_bytes += xsm.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + used_bytes, ref m_published_leaks_size);
			used_bytes += (int) xde_types.core.xde_leak_C.deserialize(buffer, ref m_published_leaks, offset + used_bytes);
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
		 * @brief last_published_leaks subscription read function
		 * @param value the value to be read from subscription
		 */
		public void read_leaks(ref xde_types.core.leak_C value)
		{
			// Gives the default value until the first update_state.
			value = m_published_leaks;
		}
	}
#endregion
}
