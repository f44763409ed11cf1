/*
 * UnitJoint is a Joint that adds no parameters, references or sub-components of its own, yet still
 * wraps Joint's encoding in its own five-entry map. HingeJoint nests this whole map under its own
 * "parent" key, so this layout sits in the middle of HingeJoint's byte stream. size, serialize and
 * deserialize must keep the same order.
 */
using System;
using System.Collections.Generic;

namespace xde.client.core
{
	/// <summary>
	/// getType reports "core/UnitJoint" for plain UnitJoint objects; subclasses such as HingeJoint
	/// override it again.
	/// </summary>
	public class UnitJoint : Joint
	{
		// Ports:

		private bool new_published;


		// State bag:

		public static string Type { get { return "core/UnitJoint"; } }
		public override string getType() { return Type; }
		public void FillComponentData (xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Only passes client and id on to Joint.
		/// </summary>
		public UnitJoint (XdeClient client, long id) : base(client, id)
		{
		}

		/// <summary>
		/// Returns a fresh empty list on every call.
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
		/// The result covers the header, keys, component data, Joint's nested size and three
		/// zero-count map headers; it must equal what serialize writes.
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
		/// Writes Joint's map as the "parent" value and writes parameters as an empty map; it
		/// returns the byte count from offset.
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
		/// Consumes the same sequence serialize produces, by position; keys and map sizes are read
		/// only to move local_off forward.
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
		
		public override void setup_references ()
		{
		    base.setup_references();
		}
		/// <summary>
		/// Returns 0, so nothing in buffer is consumed.
		/// </summary>
		public override int update_state (byte[] buffer,int offset)
		{
		    return 0;
		}
		/// <summary>
		/// This flag is private to UnitJoint; a HingeJoint accessed as HingeJoint uses its own flag
		/// instead.
		/// </summary>
		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
	};

}
