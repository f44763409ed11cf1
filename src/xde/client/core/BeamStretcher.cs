/*
 * Client-side proxy for a core/BeamStretcher component that points at one Beam and sends
 * displacement references to the server through a subscription. It uses the same five-entry
 * msgpack layout as the other core components. size, serialize and deserialize walk
 * component_data, parent, references (one beam entry), sub_components and parameters in that
 * order. setup_references must follow deserialize to turn the stored beam id into a Beam. No state
 * is received, so update_state consumes no bytes. write_reference publishes only after the client
 * has registered its components and, unless forced, only when the value differs from the last one
 * sent.
 */
using System;
using System.Collections.Generic;

using xsm = almedor;
using xde.unity.math;


namespace xde.client.core
{
#region Class Declaration
	/// Apply an artificial strech on a beam
	public partial class BeamStretcher: IClientComponent
	{
	#region Sides
	//=============================================================
	#region Client-only
	// mandatory data
	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;
	/// <summary>
	/// Per-instance subscription key, built once in the constructor from m_id.
	/// </summary>
	private string subscription_key_reference;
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
		get{ return "core/BeamStretcher"; }
	}
	/// returns entity type name
	public virtual string getType()
	{
		return Type;
	}



	/// sets entity memebrs from the given state
	public void FillComponentData(xde_types.component_data data)
	{
		m_xsm_component_data = data;
	}

	/// <summary>
	/// Beam id read by deserialize, -1 until then; setup_references resolves it into beam.
	/// </summary>
	public long m_beam_id = -1;
	
	/// <summary>
	/// Default value at start, so size and serialize work before FillComponentData or deserialize.
	/// </summary>
	protected xde_types.component_data m_xsm_component_data=xde_types.xde_component_data.default_value();
	// fields for write_reference
	bool reference_first_write = true;
	/// <summary>
	/// Snapshot of the last value sent, used for the comparison in the next call.
	/// </summary>
	xde_types.vector_displacementd previous_value_reference = xde_types.xde_vector_displacementd.default_value();
	/// <summary>
	/// Scratch buffer for taking snapshots; it starts at 255 bytes and only grows.
	/// </summary>
	byte[] clone_reference = new byte[255];
	#endregion
	#region Server-only

	#endregion
	//=============================================================
	#endregion

		/** 
		 * @param client
		 * @param id
		 */
		public BeamStretcher(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			beam = null;
			// For id 42 the key is xsm.core.BeamStretcher.42.subscribe.reference, so each
			// stretcher publishes on its own key.
			subscription_key_reference = "xsm.core.BeamStretcher." + m_id.ToString() + ".subscribe.reference";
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
		/// Mirrors serialize entry by entry to give its exact byte count; the two must change
		/// together.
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
			#region size(state) (BeamStretcher, server::xsm::core::BeamStretcher)
			header_nb_bytes += (int)xsm.serialization.msgpack.xsm_headers.headerSize3((uint) 1);

			string skey__beam= "beam";
			header_nb_bytes += (int) xde_types.xde_string.size(ref skey__beam);
			// Same -1 fallback as serialize, so the counted and written reference agree when beam
			// is null.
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
		/// Returns the length written from offset; used_bytes tracks the absolute position in dest.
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
			#region serialize(state) (BeamStretcher, server::xsm::core::BeamStretcher)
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
		/// Reads entries in serialize's order, discarding keys and overwriting hth_size with each
		/// map size; returns the bytes consumed from offset.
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
			#region deserialize(references) (BeamStretcher, server::xsm::core::BeamStretcher)
			string skey_beam = "";
			used_bytes += (int)xde_types.xde_string.deserialize(src, ref skey_beam, used_bytes);
			// Only the id is kept; setup_references turns it into beam.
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
			// Direct cast: a non-Beam component throws InvalidCastException, and a null lookup
			// leaves beam null.
			beam = (Beam)m_client.getComponent(m_beam_id);
		}

		/// <summary>
		/// Consumes nothing because this component has no published state, so the caller's read
		/// position does not move.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int used_bytes = 0;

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
		 * @brief reference subscription write function
		 * @param value the value to be written to subscription
		 * @param force force the publication even if is the same as the previous one
		 */
		public void write_reference(xde_types.vector_displacementd value, bool force = false)
		{
			// Values passed in before the client has registered its components are dropped. They
			// also do not use up the first-write flag.
			if(false == m_client.ComponentsRegistered)
			{
				return;
			}
			// Sends on the first write, when force is set, or when value differs from the snapshot
			// by the != comparison. A null value passes only on the first write.
			if((value!=null && ( force || value != previous_value_reference)) || reference_first_write)
			{
				reference_first_write = false;
			
				// The snapshot is taken by writing value into clone_reference and reading it back
				// into previous_value_reference, not by keeping value itself. For example, a
				// 300-byte value replaces the 255-byte buffer with a 300-byte one, which is then
				// kept for later calls.
				int value_size = xde_types.xde_vector_displacementd.size(ref value);
				if(clone_reference.Length<value_size){clone_reference = new byte[value_size];}
				xde_types.xde_vector_displacementd.serialize(clone_reference, value, 0);
				xde_types.xde_vector_displacementd.deserialize(clone_reference, ref previous_value_reference, 0);

				// Sent after the snapshot, so previous_value_reference already matches what was
				// published.
				m_client.XsmClient.send_subscribe<xde_types.vector_displacementd>(subscription_key_reference, value);
			}
		}
	/// <summary>
	/// Resolved by setup_references and public, so it can also be assigned directly.
	/// </summary>
	public Beam beam;
	}
#endregion
}
