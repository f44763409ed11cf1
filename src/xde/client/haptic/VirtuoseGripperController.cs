/*
 * Client-side gripper controller that extends the core GripperController with a VirtuoseCartesian
 * reference and two trigger parameters. Its serialized form is a five-entry map: parent nests the
 * base class's own serialization, references holds the virtuose id, and parameters holds
 * trigger_input and trigger_index. Deserialization keeps only the id, and setup_references must
 * run afterwards to turn it into the VirtuoseCartesian object. The class also writes a
 * vector_double trigger on a per-id subscription key and keeps the last position given by
 * update_state.
 */
using System;
using System.Collections.Generic;

using xde_types;
using xde_types.haptic;
using HapticTrigger = xde_types.vector_double;
using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;


namespace xde.client.haptic
{
    public class VirtuoseGripperController : xde.client.core.GripperController
    {
        /// <summary>
        /// new hides the base class's static Type, and getType overrides to return this one.
        /// createComponent can therefore match this string, and calls through a base reference
        /// still report the derived type.
        /// </summary>
        public static new string Type { get { return "haptic/VirtuoseGripperController"; } }
        public override string getType() { return Type; }
        
        public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
        /// <summary>
        /// Written under the parameters map; defaults come from the serializers' default_value,
        /// which is ADDITIONAL_AXIS for trigger_input.
        /// </summary>
        public xde_types.haptic.trigger_input p_trigger_input = xde_types.haptic.xde_trigger_input.default_value();
        public System.Int32 p_trigger_index = xde_types.xde_int.default_value();
        /// <summary>
        /// Set by setup_references from m_virtuose_id; null until then, and while null, size and
        /// serialize write -1 as the reference.
        /// </summary>
        public VirtuoseCartesian virtuose;
        /// <summary>
        /// Remains -1 until deserialize reads the reference entry.
        /// </summary>
        public Int64 m_virtuose_id = -1;
         
        /// published attributes
        private System.Double m_published_position = xde_types.xde_double.default_value();
         
        private string subscription_key_trigger = "";
        public VirtuoseGripperController(XdeClient client, Int64 id) : base(client,id)
        {
            virtuose = null;
            // Built from the id, e.g. id 3 gives
            // "xsm.haptic.VirtuoseGripperController.3.subscribe.trigger".
            subscription_key_trigger = "xsm.haptic.VirtuoseGripperController." + m_id + ".subscribe.trigger";
        }
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public override List<String> getSubComponentsEntities() { return new List<String>(); }
        /// <summary>
        /// Mirrors serialize byte for byte. The base class's full size sits under parent,
        /// references holds one key with the virtuose id (or -1), and parameters holds two
        /// key/value pairs. Any change to an entry must be made in size, serialize and deserialize
        /// together.
        /// </summary>
        public override System.Int32 size()
        {
            
            System.Int32 _n_xde_message_size = 0;
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(5);
            String _xde_fieldName_0 = "component_data";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_0);
            _n_xde_message_size += (System.Int32)xde_component_data.size(ref m_xsm_component_data);

            String _xde_fieldName_1 = "parent";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_1);
            // Counts the whole base serialization, itself a map, so changes to the base class
            // change this size too.
            _n_xde_message_size += (System.Int32)base.size();

            String _xde_fieldName_2 = "references";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_2);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(1);
            {
                String _xde_fieldName = "virtuose";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            {
                // A missing virtuose still counts the size of a -1 reference, matching what
                // serialize writes.
                Int64 __xde_ref = (virtuose != null) ? virtuose.getId() : -1;
                _n_xde_message_size += (System.Int32)xde_ref.size(ref __xde_ref);
            }

            String _xde_fieldName_3 = "sub_components";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_3);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);

            String _xde_fieldName_4 = "parameters";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_4);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(2);
            {
                String _xde_fieldName = "trigger_input";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            _n_xde_message_size += (System.Int32)xde_trigger_input.size(ref p_trigger_input);
            {
                String _xde_fieldName = "trigger_index";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            _n_xde_message_size += (System.Int32)xde_int.size(ref p_trigger_index);
            return _n_xde_message_size;
        }
        
        /// <summary>
        /// Writes from offset and returns the bytes written; dest must have size() bytes free from
        /// offset.
        /// </summary>
        public override System.Int32 serialize(System.Byte[] dest, System.Int32 offset)
        {
            System.Int32 _n_xde_off_tmp = offset;
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 5, _n_xde_off_tmp);
            {
                String _xde_fieldName = "component_data";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xde_component_data.serialize(dest, m_xsm_component_data, _n_xde_off_tmp);
            {
                String _xde_fieldName = "parent";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)base.serialize(dest, _n_xde_off_tmp);
            {
                String _xde_fieldName = "references";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 1, _n_xde_off_tmp);
            {
                String _xde_fieldName = "virtuose";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            {
                // Uses the current object's id, not m_virtuose_id, so a controller whose
                // setup_references has not run writes -1 even after an id was read.
                Int64 __xde_ref = (virtuose != null) ? virtuose.getId() : -1;
                _n_xde_off_tmp += (System.Int32)xde_ref.serialize(dest, __xde_ref , _n_xde_off_tmp);
            }
            {
                String _xde_fieldName = "sub_components";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            {
                String _xde_fieldName = "parameters";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 2, _n_xde_off_tmp);
            {
                String _xde_fieldName = "trigger_input";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xde_trigger_input.serialize(dest, p_trigger_input, _n_xde_off_tmp);
            {
                String _xde_fieldName = "trigger_index";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xde_int.serialize(dest, p_trigger_index, _n_xde_off_tmp);
            return _n_xde_off_tmp - offset;
        }
        /// <summary>
        /// Reads positionally in serialize's order and ignores map sizes and key strings. The base
        /// class consumes its own nested bytes and its return value advances the offset, so the
        /// base and derived layouts must agree.
        /// </summary>
        public override System.Int32 deserialize(System.Byte[] src, System.Int32 offset)
        {
            System.Int32 _n_xde_off_tmp = offset;

            System.Int32 _xde_mapSize = 0;
            String _xde_fieldName = "";
            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xde_component_data.deserialize(src, ref m_xsm_component_data, _n_xde_off_tmp);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)base.deserialize(src, _n_xde_off_tmp);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            // Only the id is kept; the virtuose field is untouched until setup_references runs.
            _n_xde_off_tmp += (System.Int32)xde_ref.deserialize(src, ref m_virtuose_id, _n_xde_off_tmp);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            _n_xde_off_tmp += (System.Int32)xde_trigger_input.deserialize(src, ref p_trigger_input, _n_xde_off_tmp);
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            _n_xde_off_tmp += (System.Int32)xde_int.deserialize(src, ref p_trigger_index, _n_xde_off_tmp);
            return _n_xde_off_tmp - offset;
        }
        /// <summary>
        /// Resolves the stored id through the client's component lookup, so it must run after the
        /// referenced component exists. The explicit cast throws InvalidCastException if the
        /// component found is another type, and a null result leaves virtuose null.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            virtuose = (VirtuoseCartesian)m_client.getComponent(m_virtuose_id);
        }
        /// <summary>
        /// Reads an array header whose count is unused, then one double into m_published_position;
        /// returns the bytes consumed past offset.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            int index = 0, array_size = 0;
            index += xsm_headers.deserializeArrayHeader(buffer, offset + index, ref array_size);
            index += xde_double.deserialize(buffer, ref m_published_position, offset + index);
            return index;
        }

            
        /// publish state value
        private bool new_published = false;
        /// <summary>
        /// Stored and returned only; nothing here reads it.
        /// </summary>
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }
        /// publish state value
        public void read_position(ref System.Double value) { value = m_published_position; }
                
        // write operations
        private bool trigger_first_write = true;
        private xde_types.vector_double previous_value_trigger = xde_types.xde_vector_double.default_value();
        /// <summary>
        /// Grows when a trigger needs more than its current length and never shrinks.
        /// </summary>
        private Byte[] clone_trigger = new byte[255];
        /// <summary>
        /// Sends the trigger vector when it is non-null and either forced or changed, and also on
        /// the first call after registration. Before registration it returns without clearing the
        /// first-write flag.
        /// </summary>
        public void write_trigger(xde_types.vector_double value, bool force = false)
        {
            if(!m_client.ComponentsRegistered)
                return;
            if((value != null && (force || value != previous_value_trigger)) 
                    || trigger_first_write)
            {
                trigger_first_write = false;
                System.Int32 length_trigger = (System.Int32)xde_types.xde_vector_double.size(ref value);
                if(clone_trigger.Length < length_trigger ) clone_trigger = new byte[length_trigger];
                // The round-trip through clone_trigger rebuilds the comparison baseline from bytes
                // instead of keeping the caller's reference.
                xde_types.xde_vector_double.serialize(clone_trigger, value, 0);
                xde_types.xde_vector_double.deserialize(clone_trigger, ref previous_value_trigger, 0);
                m_client.XsmClient.send_subscribe<xde_types.vector_double>(subscription_key_trigger, value);
            }
        }
    }
}
