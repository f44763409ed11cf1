/*
 * Represents a variable component whose values are held as int and encoded with xde_int. Its
 * layout in size, serialize and deserialize is a fixed five-entry map: component_data, the base
 * Variable's own encoding as parent, empty references and sub_components maps, and a scale/offset
 * parameters map. update_state keeps the latest published input for read_input_value.
 * write_output_value sends changes on an m_id-based key once the client has registered its
 * components.
 */
using System;
using System.Collections.Generic;
using xde;
using xde.client.core;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.core
{
    public class VariableUInt16 : Variable
    {
        public static string Type
        {
            get
            {
                return "core/VariableUInt16";
            }
        }

        public override string getType()
        {
            return Type;
        }

        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Public scale and offset, restored by deserialize and written by serialize. This class
        /// never applies them to a value.
        /// </summary>
        public int p_scale = xde_int.default_value();
        public int p_offset = xde_int.default_value();
        private int m_published_input_value = xde_int.default_value();
        private string subscription_key_output_value;
        /// <summary>
        /// True until the first send. It makes one initial send happen even if the value equals the
        /// stored default.
        /// </summary>
        private bool output_value_first_write = true;
        private int previous_value_output_value = xde_int.default_value();
        private byte[] clone_output_value = new byte[255];

        public VariableUInt16 (XdeClient client, long id) : base (client, id)
        {
            // For example, m_id 9 gives xsm.core.VariableUInt16.9.subscribe.output_value.
            subscription_key_output_value = "xsm.core.VariableUInt16." + m_id.ToString () + ".subscribe.output_value";
        }

        public override List<IClientComponent> getSubComponents ()
        {
            var sub_components = new List<IClientComponent> ();




            return sub_components;
        }

        public override List<string> getSubComponentsEntities ()
        {
            var sub_components = new List<string> ();




            return sub_components;
        }

        /// <summary>
        /// Adds each key and value length in the order serialize uses. The total has to equal what
        /// serialize returns for the same state.
        /// </summary>
        public override int size ()
        {
            int size = 0;
            {
                size += xsm_headers.headerSize3 (5);
                string key = "component_data";
                size += xde_string.size (ref key);
                size += xde_component_data.size (ref m_xsm_component_data);
            }
            {
                string key = "parent";
                size += xde_string.size (ref key);
                size += base.size ();
            }
            {
                string key = "references";
                size += xde_string.size (ref key);
                size += xsm_headers.headerSize3 (0);
            }
            {
                string key = "sub_components";
                size += xde_string.size (ref key);
                size += xsm_headers.headerSize3 (0);
            }
            {
                string key = "parameters";
                size += xde_string.size (ref key);
                // The parameters map holds two pairs, scale then offset, and both are sized with
                // xde_int.
                size += xsm_headers.headerSize3 (2);
                {
                    string key1 = "scale";
                    size += xde_string.size (ref key1);
                    size += xde_int.size (ref p_scale);
                }
                {
                    string key1 = "offset";
                    size += xde_string.size (ref key1);
                    size += xde_int.size (ref p_offset);
                }
            }
            return size;
        }

        public override int serialize (byte[] dest, int offset)
        {
            int org_offset = offset;
            offset += xsm_headers.serializeMapHeader (dest, 5, offset);
            offset += xde_string.serialize (dest, "component_data", offset);
            offset += xde_component_data.serialize (dest, m_xsm_component_data, offset);
            offset += xde_string.serialize (dest, "parent", offset);
            offset += base.serialize (dest, offset);
            offset += xde_string.serialize (dest, "references", offset);
            offset += xsm_headers.serializeMapHeader (dest, 0, offset);
            offset += xde_string.serialize (dest, "sub_components", offset);
            offset += xsm_headers.serializeMapHeader (dest, 0, offset);
            offset += xde_string.serialize(dest, "parameters", offset);
            offset += xsm_headers.serializeMapHeader(dest, 2, offset);
            offset += xde_string.serialize (dest, "scale", offset);
            offset += xde_int.serialize (dest, p_scale, offset);
            offset += xde_string.serialize (dest, "offset", offset);
            offset += xde_int.serialize (dest, p_offset, offset);
            return offset - org_offset;
        }

        /// <summary>
        /// Reads every element in fixed positions. The key strings and map sizes are read but not
        /// compared, so the input must match serialize's order exactly. Returns the bytes consumed.
        /// </summary>
        public override int deserialize (byte[] src, int offset)
        {
            int org_offset = offset;
            int map_size = 0;
            string key = "";
            offset += xsm_headers.deserializeMapHeader (src, offset, ref map_size);
            offset += xde_string.deserialize (src, ref key, offset);
            offset += xde_component_data.deserialize (src, ref m_xsm_component_data, offset);
            offset += xde_string.deserialize (src, ref key, offset);
            offset += base.deserialize(src, offset);
            offset += xde_string.deserialize (src, ref key, offset);
            offset += xsm_headers.deserializeMapHeader (src, offset, ref map_size);
            offset += xde_string.deserialize (src, ref key, offset);
            offset += xsm_headers.deserializeMapHeader (src, offset, ref map_size);
            offset += xde_string.deserialize (src, ref key, offset);
            offset += xsm_headers.deserializeMapHeader (src, offset, ref map_size);
            {
                string key1 = "";
                offset += xde_string.deserialize (src, ref key1, offset);
                offset += xde_int.deserialize (src, ref p_scale, offset);
            }
            {
                string key1 = "";
                offset += xde_string.deserialize (src, ref key1, offset);
                offset += xde_int.deserialize (src, ref p_offset, offset);
            }
            return offset - org_offset;
        }

        public override void setup_references ()
        {
            base.setup_references ();
        }

        /// <summary>
        /// Only one int after the array header is decoded into the cached input, and the returned
        /// count is relative to offset.
        /// </summary>
        public override int update_state (byte[] buffer, int offset)
        {
            int total_offset = 0;
            int array_size = 0;
            total_offset += xsm_headers.deserializeArrayHeader (buffer, offset + total_offset, ref array_size);
            total_offset += xde_int.deserialize (buffer, ref m_published_input_value, offset + total_offset);
            return total_offset;
        }

        private bool new_published;
        public bool Published
        {
            get{
                return new_published;
            }
            set{
                new_published = value;
            }
        }
        public void read_input_value (ref int value)
        {
            value = m_published_input_value;
        }

        /// <summary>
        /// Nothing happens until components are registered. In that case neither the flag nor the
        /// previous value changes, so the first registered call still sends.
        /// </summary>
        public void write_output_value (int value, bool force = false)
        {
            if(!m_client.ComponentsRegistered)
            {
                return;
            }
            // Example: after 100 was sent, 100 again is skipped unless forced, while 101 is sent
            // and stored.
            if (force || value != previous_value_output_value || output_value_first_write) {
                output_value_first_write = false;
                // create clone for buffering later if previous is same
                int size = xde_int.size (ref value);
                if (clone_output_value.Length < size) {
                    clone_output_value = new byte[size];
                }
                xde_int.serialize (clone_output_value, value, 0);
                // The stored previous value comes from decoding the clone buffer, so comparisons
                // follow the codec's output.
                xde_int.deserialize (clone_output_value, ref previous_value_output_value, 0);

                m_client.XsmClient.send_subscribe (subscription_key_output_value, value);
            }
        }
    }
}
