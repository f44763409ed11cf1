/*
 * SerialHinge2 is a SerialHinge that adds no parameters, references or sub-components of its own.
 * Its size, serialize and deserialize handle a five-entry map whose "parent" value is
 * SerialHinge's own serialized form and whose last three entries are empty maps. State updates
 * consume nothing, and reference setup is left to the base.
 */
using System;
using System.Collections.Generic;

namespace xde.client.core
{
	/// <summary>
	/// getType reports "core/SerialHinge2" even when the object is reached through a SerialHinge
	/// reference.
	/// </summary>
	public class SerialHinge2 : SerialHinge
	{
		// Ports:

		private bool new_published;


		// State bag:

		public static string Type { get { return "core/SerialHinge2"; } }
		public override string getType() { return Type; }
		public void FillComponentData (xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Passes client and id straight to SerialHinge without doing any work of its own.
		/// </summary>
		public SerialHinge2 (XdeClient client, long id) : base(client, id)
		{
		}

		/// <summary>
		/// Returns a new empty list on each call.
		/// </summary>
		public override List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>
			{
			};
		}

		public override List<string> getSubComponentsEntities()
		{
			return new List<string>
			{
			};
		}

		/// <summary>
		/// Sums, in serialize's order, the same pieces that serialize writes; base.size() covers
		/// the nested SerialHinge map, and the three trailing headers are for zero-entry maps.
		/// </summary>
		public override int size()
		{
		    int size=0;
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(5); //Serialized element map header
		    //Fill the map
		    string key="component_data";
		    size += xde_types.xde_string.size(ref key);
		    size += xde_types.xde_component_data.size(ref m_xsm_component_data);
		    key="parent";
		    size += xde_types.xde_string.size(ref key);
		    size += base.size();
		    key="references";
		    size += xde_types.xde_string.size(ref key);
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); //empty map
		    key="sub_components";
		    size += xde_types.xde_string.size(ref key);
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); //empty map
		    key="parameters";
		    size += xde_types.xde_string.size(ref key);
		    size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); //empty map
		    return size;
		}
		
		/// <summary>
		/// Returns the bytes written from offset; the parameters map is written with a count of 0
		/// because this type declares no parameters.
		/// </summary>
		public override int serialize(byte[] dest, int offset)
		{
		    int local_off=offset;
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, local_off);
		    //Serialize component_data
		    local_off += xde_types.xde_string.serialize(dest, "component_data", local_off);
		    local_off += xde_types.xde_component_data.serialize(dest, m_xsm_component_data,local_off);
		    //Serialize parent
		    local_off += xde_types.xde_string.serialize(dest, "parent", local_off);
		    local_off += base.serialize(dest, local_off);
		    //Serialize references
		    local_off += xde_types.xde_string.serialize(dest, "references", local_off);
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, local_off);
		    //Serialize sub_components
		    local_off += xde_types.xde_string.serialize(dest, "sub_components", local_off);
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, local_off);
		    //Serialize parameters
		    local_off += xde_types.xde_string.serialize(dest, "parameters", local_off);
		    local_off+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, local_off);
		    return local_off-offset;
		}
		
		
		/// <summary>
		/// Reads back in serialize's fixed order, dropping keys and header counts; only the
		/// component data and the base part are stored.
		/// </summary>
		public override int deserialize(byte[] src,int offset)
		{
		    int local_off=offset;
		    int map_size = 0;
		    string key="";
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    //Fill the struct
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += xde_types.xde_component_data.deserialize(src,ref m_xsm_component_data,local_off);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += base.deserialize(src,local_off);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    return local_off-offset;		    
		}
		
		/// <summary>
		/// Only forwards to SerialHinge.
		/// </summary>
		public override void setup_references ()
		{
		    base.setup_references();
		}
		/// <summary>
		/// Consumes no bytes and changes no state.
		/// </summary>
		public override int update_state (byte[] buffer,int offset)
		{
		    return 0;
		}
		/// <summary>
		/// Backed by this class's own private flag, which is separate from any Published declared
		/// in a base class.
		/// </summary>
		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
	};

}
