/*
 * Describes an ARTDevice component as a PositionProvider subtype and converts it to and from a
 * MessagePack map with five keys: component_data, parent, references, sub_components and
 * parameters. The parent entry nests the base class's own encoding through base.size,
 * base.serialize and base.deserialize. The references and sub_components entries are always
 * written as empty maps. The five body, hand, finger and axis parameters go into a nested map in a
 * fixed order, and size, serialize and deserialize must all walk the same pieces in that order.
 */
using System;
using System.Collections.Generic;

using almedor.serialization.msgpack;

using Vector2 = UnityEngine.Vector2;
// System data types
using time = System.Int64;
using size_t = System.Int32;

// Basic XDE data types
using xde_int32 = System.Int32;
using xde_int64 = System.Int64;

using xde_types;



namespace xde.client.core
{
    public class ARTDevice : PositionProvider
	{
        /// <summary>
        /// Backing field for Published. No other member of this class reads or writes it.
        /// </summary>
        bool new_published = false;
        /// <summary>
        /// Hides the inherited static Type with this component's own name. getType returns it, so a
        /// call made through a PositionProvider reference still reports this subtype.
        /// </summary>
        public new static string Type { get => "core/ARTDevice"; }
        public override string getType() => Type;
        /// <summary>
        /// Replaces the inherited component data that size, serialize and deserialize write and
        /// read. Call it before sizing or serializing if new data should go out.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

		/// <summary>
		/// Parameter fields written into the parameters map in declaration order. Each starts at
		/// its type's default and is overwritten by deserialize.
		/// </summary>
		public int p_body_type = xde_int.default_value();
		public int p_body_id = xde_int.default_value();
		public int p_hand_id = xde_int.default_value();
		public int p_finger_id = xde_int.default_value();
		public bool p_is_y_up = xde_bool.default_value();

        public ARTDevice(XdeClient client, long id) : base(client, id)
        {
        }

        /// <summary>
        /// Returns a new empty list on every call, so callers may change it without affecting this
        /// object.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> sub_components = new List<IClientComponent>();
            return sub_components;
        }

        public override List<string> getSubComponentsEntities()
        {
            List<string> entities = new List<string>();
            return entities;
        }

        /// <summary>
        /// Adds up the bytes of every header, key string and value in the order serialize writes
        /// them. A buffer with at least this many bytes from the start offset therefore holds
        /// serialize's output. Adding a parameter means updating this sum, serialize and
        /// deserialize, and changing the count 5 in both parameters headers.
        /// </summary>
        public override int size()
        {
            int sz = 0;
            sz += xsm_headers.headerSize3(5);
            string mem_key;
            mem_key = @"component_data";
            sz += xde_string.size(ref mem_key) + xde_component_data.size(ref m_xsm_component_data);
            mem_key = @"parent";
            // The parent value is the base class's complete encoding, so its length comes from
            // base.size.
            sz += xde_string.size(ref mem_key) + base.size();
            mem_key = @"references";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"sub_components";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"parameters";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(5);
            mem_key = "body_type";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_body_type);
            mem_key = "body_id";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_body_id);
            mem_key = "hand_id";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_hand_id);
            mem_key = "finger_id";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_finger_id);
            mem_key = "is_y_up";
            sz += xde_string.size(ref mem_key) + xde_bool.size(ref p_is_y_up);
            return sz;
        }

        /// <summary>
        /// Writes the map starting at offset and returns the number of bytes written. Each helper
        /// returns the bytes it wrote, and that count advances aux_offset. For example, starting at
        /// 100 and ending at 142 returns 42, so the caller's next value goes at 142.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int aux_offset = offset;
            aux_offset += xsm_headers.serializeMapHeader(dest, 5, aux_offset);
            aux_offset += xde_string.serialize(dest, "component_data", aux_offset);
            aux_offset += xde_component_data.serialize(dest, m_xsm_component_data, aux_offset);
            aux_offset += xde_string.serialize(dest, "parent", aux_offset);
            // The base class's state is nested here as the value of the parent key.
            aux_offset += base.serialize(dest, aux_offset);
            aux_offset += xde_string.serialize(dest, "references", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "sub_components", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "parameters", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 5, aux_offset);
            aux_offset += xde_string.serialize(dest, "body_type", aux_offset);
            aux_offset += xde_int.serialize(dest, p_body_type, aux_offset);
            aux_offset += xde_string.serialize(dest, "body_id", aux_offset);
            aux_offset += xde_int.serialize(dest, p_body_id, aux_offset);
            aux_offset += xde_string.serialize(dest, "hand_id", aux_offset);
            aux_offset += xde_int.serialize(dest, p_hand_id, aux_offset);
            aux_offset += xde_string.serialize(dest, "finger_id", aux_offset);
            aux_offset += xde_int.serialize(dest, p_finger_id, aux_offset);
            aux_offset += xde_string.serialize(dest, "is_y_up", aux_offset);
            aux_offset += xde_bool.serialize(dest, p_is_y_up, aux_offset);
            return aux_offset - offset;
        }

        /// <summary>
        /// Reads the layout that serialize writes, strictly by position. The key strings land in
        /// mem_key and map_key and are then ignored, and the counts stored in
        /// number_of_map_elements are never checked. A stream with keys in another order, or with
        /// maps of other sizes, would be read into the wrong fields. Returns the bytes consumed
        /// from offset.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int aux_offset = offset;
            int number_of_map_elements = 0;
            string mem_key = "";
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, aux_offset);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += base.deserialize(src, aux_offset);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            // The references and sub_components maps are read only for their headers, which
            // matches the empty maps serialize writes.
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            string map_key = "";
            // parameters
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_body_type, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_body_id, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_hand_id, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_finger_id, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_bool.deserialize(src, ref p_is_y_up, aux_offset);
            return aux_offset - offset;
        }

        public override void setup_references()
        {
            base.setup_references();
        }

        /// <summary>
        /// Consumes no bytes from the buffer and changes no field, so it returns 0.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

       public bool Published
       {
           get { return new_published; }
           set { new_published = value; }
       }
   }

}
