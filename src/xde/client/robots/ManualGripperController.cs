using System;
using System.Collections.Generic;
using almedor.serialization.msgpack;
using xde.client.core;

namespace xde.client.robots
{
    /// <summary>
    /// Client-side view of a gripper controller: it publishes a position on a per-id subscription
    /// key and reads a position pushed by the service in update_state.
    /// </summary>
    public class ManualGripperController : GripperController
    {
        /**
        \brief Subscription key for the published_position of this component
        */
        private String subscription_key_position;

        private Boolean new_published = false;

        /// <summary>
        /// This string is the same type name robotsModuleFactory matches to build this class.
        /// </summary>
        public static String Type { get { return "robots/ManualGripperController"; } }
        public override String getType() { return Type; }

       
        /**
        \brief Fills the component_data attribute, containing all data used to create a new component from the GIU
        \param data the component_data to be filled
        */
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

  
        /// Internal variables for data cloning
        private double m_published_position = xde_types.xde_double.default_value();
        private bool position_first_write = true;
        private double previous_value_position = xde_types.xde_double.default_value();
        private byte[] clone_position = new byte[255];

        /// Constructor
        public ManualGripperController(XdeClient client, Int64 id) : base(client, id)
        {
            // The key embeds the component id, so it must be built after base(client, id) has set
            // m_id; two instances with the same id would publish on the same key.
            subscription_key_position = "xsm.robots.ManualGripperController." + m_id.ToString() + ".subscribe.position";
        }

  
        /// Query information:

        /// List up all direct sub components of this object
        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        /// List up entity path of all direct sub components of this object

        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

  
        /* Serialization function */
        public override Int32 size()
        {
             // Must match serialize byte for byte: a five-entry map of component_data, parent,
             // references, sub_components and parameters, with the last three being empty maps.
             Int32 total_size = 0;

            // Header: map with 5 element(s)
            total_size += xsm_headers.headerSize3(5);

            // Size of component_data
            String var_name_component_data = "component_data";
            total_size += xde_types.xde_string.size(ref var_name_component_data);
            total_size += xde_types.xde_component_data.size(ref m_xsm_component_data);

            // Size of parent
            String var_name_ability = "parent";
            total_size += xde_types.xde_string.size(ref var_name_ability);
            // The parent entry is the full serialized GripperController state, so this size
            // depends on the base class's own layout.
            total_size += base.size();

            // Size of references structure named references
            String var_name_references = "references";
            total_size += xde_types.xde_string.size(ref var_name_references);

            // Header: map with 0 element(s)
            total_size += xsm_headers.headerSize3(0);

            // Size of sub_components structure named sub_components
            String var_name_sub_components = "sub_components";
            total_size += xde_types.xde_string.size(ref var_name_sub_components);

            // Header: map with 0 elements(s)
            total_size += xsm_headers.headerSize3(0);



            // Size of attribute 'parameters'
            String var_name_parameters = "parameters";
            total_size += xde_types.xde_string.size(ref var_name_parameters);

            // Header: map
            total_size += xsm_headers.headerSize3(0);

            return total_size;
        }

        /// <summary>
        /// Writes the same five entries, in the same order, that size measures; dest must hold at
        /// least size() bytes from offset. Returns the number of bytes written.
        /// </summary>
        public override Int32 serialize(Byte[] dest, Int32 offset)
        {
            int offset_dest = offset;

            // Header: map with 5 element(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 5, offset_dest);

            // Name of component_data
            offset_dest +=xde_types.xde_string.serialize(dest, "component_data", offset_dest);

            offset_dest += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, offset_dest);

            // Name of attribute 'parent'
            offset_dest +=xde_types.xde_string.serialize(dest, "parent", offset_dest);

            offset_dest +=base.serialize(dest, offset_dest);

            // Name of attribute 'references'
            offset_dest += xde_types.xde_string.serialize(dest, "references", offset_dest);

            // Header: map with 0 elements(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 0, offset_dest);

            // Name of attribute 'sub_components'
            offset_dest +=xde_types.xde_string.serialize(dest, "sub_components", offset_dest);

            // Header: map with 0 elements(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 0, offset_dest);

            // Name of attribute 'parameters'
            offset_dest += xde_types.xde_string.serialize(dest, "parameters", offset_dest);

            // Header: map with 0 elements(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 0, offset_dest);

            return offset_dest - offset;
        }

        /// <summary>
        /// Reads entries positionally and discards the key names, so the input must follow exactly
        /// the order serialize writes; a reordered or extra entry shifts every later read. Returns
        /// the bytes consumed.
        /// </summary>
        public override Int32 deserialize(Byte[] src, Int32 offset)
        {
             int offset_src = offset;

            // Header
            int _header_size = 0;
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of component_data
        	String name_of_attribute = ""; // We don't need this value so we load it in the same variable as we'll load name_of_attribute_next
            offset_src += xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            offset_src += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, offset_src);


            // Name of attribute 'parent'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // The base state is read in place of the parent map and must consume exactly what
            // base.serialize wrote.
            offset_src +=base.deserialize(src, offset_src);
            
            // Name of attribute 'references'
            offset_src += xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Header
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of attribute 'sub_components'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Header
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of attribute 'parameters'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Header
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            return offset_src - offset;
        }



        public override void setup_references()
        {
            // Setup references of parent Abilities and others components
            base.setup_references();
        }

        /// Internal update functions:
        public override Int32 update_state(byte[] buffer, int offset)
        {
            // The returned count is relative to offset, unlike deserialize, which works from the
            // absolute offset.
            Int32 offset_src = 0;
           
            int _header_size = 0;
            
            // Header
            offset_src += xsm_headers.deserializeArrayHeader(buffer, offset + offset_src, ref _header_size);

            // Only the double after the array header is read; the header count in _header_size is
            // ignored, so a state array with more elements leaves the extra bytes unconsumed.
            offset_src += xde_types.xde_double.deserialize(buffer, ref this.m_published_position , offset + offset_src);

            return offset_src;
        }

        // Published events and serialize
        public Boolean Published
        {
            get { return new_published; }
            set { new_published = value; }
        }


        ///  Reader functions:
        public void read_position(ref Double value)
        {
            value = m_published_position;


        }



        ///  Writer functions:
        public void write_position(Double value, bool force = false)
        {
            // Writes made before the client reports its components registered are dropped and do
            // not clear position_first_write, so the first write after registration is still sent.
            if (!m_client.ComponentsRegistered) return;

            // Only process value if it has changed or it's first write
            if (force || value != previous_value_position || position_first_write)
            {
                // Cleared before the value is sent, so later calls with an equal value are skipped
                // even if the send below throws.
                position_first_write = false;

                int size = xde_types.xde_double.size(ref value);
                // The buffer only grows; 255 bytes already covers any encoded double, so normally
                // no reallocation happens.
                if (clone_position.Length < size)
                {
                    clone_position = new byte[size];
                }
                // Round-tripping through the wire format stores the value exactly as it would
                // arrive, so the change test compares against the encoded form rather than the raw
                // argument.
                xde_types.xde_double.serialize(clone_position, value, 0);
                xde_types.xde_double.deserialize(clone_position, ref previous_value_position, 0);

                // Send value
                m_client.XsmClient.send_subscribe<Double>(subscription_key_position, value);

            }
            
            
        }

    }

}
