/*
 * Describes an OptitrackDevice component as a PositionProvider subtype carrying a single body id.
 * It encodes the component as a five-key map whose parent entry is the base class's encoding and
 * whose references and sub_components entries are empty maps. The parameters map holds just the
 * body_id entry. The size, serialize and deserialize methods share one fixed order of entries.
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
    public class OptitrackDevice : PositionProvider
	{
        /// <summary>
        /// Backing field for the Published flag, which this class never consults.
        /// </summary>
        bool new_published = false;
        /// <summary>
        /// Replaces the inherited Type with this component's name. getType returns it for calls
        /// made through the base type.
        /// </summary>
        public new static string Type { get => "core/OptitrackDevice"; }
        public override string getType() => Type;
        /// <summary>
        /// Stores the component data that becomes the first entry of the encoded map.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

		/// <summary>
		/// The only parameter. It starts at the integer default and is encoded as the single
		/// parameters entry.
		/// </summary>
		public int p_body_id = xde_int.default_value();

        public OptitrackDevice(XdeClient client, long id) : base(client, id)
        {
        }

        /// <summary>
        /// Returns an empty list, newly built on each call.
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
        /// Sums the same pieces serialize writes, in the same order, so its result is the buffer
        /// space serialize needs from its offset.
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
            // One-entry header for the parameters map. It must match the 1 written in serialize.
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(1);
            mem_key = "body_id";
            sz += xde_string.size(ref mem_key) + xde_int.size(ref p_body_id);
            return sz;
        }

        /// <summary>
        /// Writes the map at offset and returns the bytes written, which equals aux_offset minus
        /// offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int aux_offset = offset;
            aux_offset += xsm_headers.serializeMapHeader(dest, 5, aux_offset);
            aux_offset += xde_string.serialize(dest, "component_data", aux_offset);
            aux_offset += xde_component_data.serialize(dest, m_xsm_component_data, aux_offset);
            aux_offset += xde_string.serialize(dest, "parent", aux_offset);
            // The base class's encoding becomes the parent value.
            aux_offset += base.serialize(dest, aux_offset);
            aux_offset += xde_string.serialize(dest, "references", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "sub_components", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "parameters", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 1, aux_offset);
            aux_offset += xde_string.serialize(dest, "body_id", aux_offset);
            aux_offset += xde_int.serialize(dest, p_body_id, aux_offset);
            return aux_offset - offset;
        }

        /// <summary>
        /// Reads by position, discarding key strings and map counts, and returns the bytes
        /// consumed. The stream must follow serialize's order exactly.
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
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            string map_key = "";
            // parameters
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_int.deserialize(src, ref p_body_id, aux_offset);
            return aux_offset - offset;
        }

        public override void setup_references()
        {
            base.setup_references();
        }

        /// <summary>
        /// Reads nothing and reports 0 bytes consumed.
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
