/*
 * Describes an OpenVRDevice component as a PositionProvider subtype with four integer parameters
 * for device and sensor identity. It encodes the component as a five-key map: component_data,
 * parent, references, sub_components and parameters. The parent key holds the base class's own
 * encoding, and the references and sub_components keys always hold empty maps. Its size, serialize
 * and deserialize methods must list the same entries in the same order, because reading is purely
 * positional.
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
    public class OpenVRDevice : PositionProvider
	{
        /// <summary>
        /// Backing field for Published. Nothing else in this class uses it.
        /// </summary>
        bool new_published = false;
        /// <summary>
        /// Hides the base Type with this component's name. The getType override makes base-typed
        /// callers see this name too.
        /// </summary>
        public new static string Type { get => "core/OpenVRDevice"; }
        public override string getType() => Type;
        /// <summary>
        /// Sets the inherited component data that is encoded first under the component_data key.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

		/// <summary>
		/// Encoded in this order under parameters. Each field holds its type's default until
		/// deserialize or a caller sets it.
		/// </summary>
		public int p_device_id = xde_int.default_value();
		public int p_sensor_type = xde_int.default_value();
		public int p_sensor_role = xde_int.default_value();
		public int p_sensor_id = xde_int.default_value();

        public OpenVRDevice(XdeClient client, long id) : base(client, id)
        {
        }

        /// <summary>
        /// Each call builds a fresh empty list, since this component reports no sub-components.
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
        /// Byte count of serialize's exact output, built from the same headers, keys and values in
        /// the same order. Use it to size the destination buffer before serializing.
        /// </summary>
        public override int size()
        {
            int sz = 0;
            sz += xsm_headers.headerSize3(5);
            string mem_key;
            mem_key = @"component_data";
            sz += xde_string.size(ref mem_key) + xde_component_data.size(ref m_xsm_component_data);
            mem_key = @"parent";
            sz += xde_string.size(ref mem_key) + base.size();
            mem_key = @"references";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"sub_components";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"parameters";
            // The 4 here must equal the number of parameter entries summed below and the count
            // passed to serialize's parameters header.
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(4);
            mem_key = "device_id";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_device_id);
            mem_key = "sensor_type";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_sensor_type);
            mem_key = "sensor_role";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_sensor_role);
            mem_key = "sensor_id";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_sensor_id);
            return sz;
        }

        /// <summary>
        /// Appends the encoded map at offset and returns the byte count. If base.serialize writes a
        /// different amount than base.size reports, this total and size() disagree.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int aux_offset = offset;
            aux_offset += xsm_headers.serializeMapHeader(dest, 5, aux_offset);
            aux_offset += xde_string.serialize(dest, "component_data", aux_offset);
            aux_offset += xde_component_data.serialize(dest, m_xsm_component_data, aux_offset);
            aux_offset += xde_string.serialize(dest, "parent", aux_offset);
            // The nested parent encoding is whatever the base class writes.
            aux_offset += base.serialize(dest, aux_offset);
            aux_offset += xde_string.serialize(dest, "references", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "sub_components", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "parameters", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 4, aux_offset);
            aux_offset += xde_string.serialize(dest, "device_id", aux_offset);
            aux_offset += xde_int.serialize(dest, p_device_id, aux_offset);
            aux_offset += xde_string.serialize(dest, "sensor_type", aux_offset);
            aux_offset += xde_int.serialize(dest, p_sensor_type, aux_offset);
            aux_offset += xde_string.serialize(dest, "sensor_role", aux_offset);
            aux_offset += xde_int.serialize(dest, p_sensor_role, aux_offset);
            aux_offset += xde_string.serialize(dest, "sensor_id", aux_offset);
            aux_offset += xde_int.serialize(dest, p_sensor_id, aux_offset);
            return aux_offset - offset;
        }

        /// <summary>
        /// Walks serialize's layout by position and returns the bytes consumed. Key names and map
        /// counts are read but not compared, so every entry must appear in the order written.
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
            // These two headers belong to the references and sub_components maps. Their contents
            // are not read, so only empty maps line up with the reads that follow.
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            string map_key = "";
            // parameters
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_device_id, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_sensor_type, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_sensor_role, aux_offset);
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_sensor_id, aux_offset);
            return aux_offset - offset;
        }

        public override void setup_references()
        {
            base.setup_references();
        }

        /// <summary>
        /// Returns 0 because it reads nothing from the buffer and changes no state.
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
