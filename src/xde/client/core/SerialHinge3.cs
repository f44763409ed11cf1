/*
 * SerialHinge3 extends SerialHinge without adding any fields, and carries the type name
 * "core/SerialHinge3". Its serialized form is a five-entry map: component data, the complete
 * SerialHinge encoding under "parent", and empty references, sub_components and parameters maps.
 * size and serialize must walk identical pieces for the byte counts to match.
 */
using System;
using System.Collections.Generic;

namespace xde.client.core
{
	/// <summary>
	/// Everything beyond the type name and its own Published flag is either inherited or an empty
	/// override.
	/// </summary>
	public class SerialHinge3 : SerialHinge
	{
		// Ports:

		private bool new_published;


		// State bag:

		public static string Type { get { return "core/SerialHinge3"; } }
		public override string getType() { return Type; }
		public void FillComponentData (xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Adds nothing to SerialHinge's construction.
		/// </summary>
		public SerialHinge3 (XdeClient client, long id) : base(client, id)
		{
		}

		/// <summary>
		/// Each call builds a new empty list.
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
		/// The total is the five-entry header, five key strings, the component data, the nested
		/// base encoding and three zero-count headers, in the same order serialize uses.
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
		/// Advances local_off by each written piece and returns local_off - offset; dest needs
		/// size() bytes free from offset.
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
		/// Steps through the map by position: it reads the header, then each key and value in
		/// serialize's order, ignoring the keys and counts.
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
		    // The base part is read from the "parent" value before the three empty maps.
		    local_off += base.deserialize(src,local_off);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    local_off += xde_types.xde_string.deserialize(src, ref key, local_off);
		    local_off += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, local_off, ref map_size);
		    return local_off-offset;		    
		}
		
		public override void setup_references ()
		{
		    base.setup_references();
		}
		/// <summary>
		/// Always returns 0 and leaves buffer unread.
		/// </summary>
		public override int update_state (byte[] buffer,int offset)
		{
		    return 0;
		}
		/// <summary>
		/// Each class declares its own private new_published; through a SerialHinge3 reference this
		/// flag is the one used.
		/// </summary>
		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
	};

}
