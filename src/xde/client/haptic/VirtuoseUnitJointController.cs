/*
 * Acts as the client-side proxy of a server component that ties a VirtuoseCartesian device to a
 * core UnitJointController. size, serialize and deserialize walk one fixed five-entry map in the
 * same order, so a change to one must be made in all three. deserialize keeps only the raw
 * reference ids, and setup_references later turns them into objects through the client. At run
 * time, write_trigger pushes changed trigger vectors to a per-instance subscription key, and
 * call_set_controllerAsync runs a remote operation bracketed by the client's start and end
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using xde_types;
using xde_types.haptic;
using HapticTrigger = xde_types.vector_double;
using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;


namespace xde.client.haptic
{
    /// <summary>
    /// Links a VirtuoseCartesian device to a core UnitJointController; it has no parent and
    /// publishes no state.
    /// </summary>
    public class VirtuoseUnitJointController : IClientComponent
    {
        public static string Type { get { return "haptic/VirtuoseUnitJointController"; } }
        /// <summary>
        /// getType is virtual, so a subclass can report another type string while the static Type
        /// stays this one.
        /// </summary>
        public virtual string getType() { return Type; }
        
        /// <summary>
        /// Replaces the component_data value, which size and serialize emit as the first entry and
        /// deserialize overwrites.
        /// </summary>
        public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
        /// <summary>
        /// The four parameters are written under "parameters" in declaration order: trigger_input,
        /// trigger_index, open_value, closed_value. trigger_input starts as ADDITIONAL_AXIS, the
        /// default of xde_trigger_input.
        /// </summary>
        public xde_types.haptic.trigger_input p_trigger_input = xde_types.haptic.xde_trigger_input.default_value();
        public System.Int32 p_trigger_index = xde_types.xde_int.default_value();
        public System.Double p_open_value = xde_types.xde_double.default_value();
        public System.Double p_closed_value = xde_types.xde_double.default_value();
        /// <summary>
        /// serialize writes virtuose.getId() from this object, not m_virtuose_id, so changing the
        /// id alone does not change what is sent until setup_references reassigns the object.
        /// </summary>
        public VirtuoseCartesian virtuose;
        /// <summary>
        /// -1 is both the initial id and the value serialize writes for a null device.
        /// </summary>
        public Int64 m_virtuose_id = -1;
        /// <summary>
        /// Same pattern as virtuose: the object is used when writing, and m_controller_id is filled
        /// by deserialize and resolved in setup_references.
        /// </summary>
        public xde.client.core.UnitJointController controller;
        public Int64 m_controller_id = -1;
        /// <summary>
        /// Set once in the constructor; both message keys embed it, so they always name this
        /// instance.
        /// </summary>
        protected Int64 m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Only stored and returned through the accessors below; nothing else in this class reads
        /// it.
        /// </summary>
        protected Int32 m_client_id;
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        
        
        private string subscription_key_trigger = "";
        private string op_key_set_controller = "";
        public VirtuoseUnitJointController(XdeClient client, Int64 id)
        {
            m_client = client;
            m_id = id;
            virtuose = null;
            controller = null;
            // For id 7 this gives "xsm.haptic.VirtuoseUnitJointController.7.subscribe.trigger",
            // the key write_trigger sends on.
            subscription_key_trigger = "xsm.haptic.VirtuoseUnitJointController." + m_id + ".subscribe.trigger";
            // Operation keys follow the pattern
            // "xsm.haptic.VirtuoseUnitJointController.<id>.operation.<name>", e.g. id 7 gives
            // "...7.operation.set_controller".
            op_key_set_controller = "xsm.haptic.VirtuoseUnitJointController." + getId() + ".operation.set_controller";
        }
        public Int64 getId() { return m_id; }
        public Int32 getClientId() { return m_client_id; }
        public void setClientId(Int32 id) { m_client_id = id; }
        /// <summary>
        /// Each call returns a new empty list, which matches the empty "sub_components" map that
        /// serialize writes.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public virtual List<String> getSubComponentsEntities() { return new List<String>(); }
        /// <summary>
        /// Layout: component_data, an empty parent map, two references, no sub-components and four
        /// parameters; serialize and deserialize must keep this order.
        /// </summary>
        public virtual System.Int32 size()
        {
            
            System.Int32 _n_xde_message_size = 0;
            // The header announces five top-level pairs; the count must equal the name/value pairs
            // that follow here and in serialize.
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(5);
            String _xde_fieldName_0 = "component_data";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_0);
            _n_xde_message_size += (System.Int32)xde_component_data.size(ref m_xsm_component_data);

            String _xde_fieldName_1 = "parent";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_1);
            // No base class, so "parent" is an empty map rather than a nested serialization.
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);

            String _xde_fieldName_2 = "references";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_2);
            // Two pairs follow, virtuose then controller; adding a reference means raising this
            // count in size, serialize and deserialize.
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(2);
            {
                String _xde_fieldName = "virtuose";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            {
                // Each missing reference is written as -1; references are sized and written in the
                // order virtuose, then controller.
                Int64 __xde_ref = (virtuose != null) ? virtuose.getId() : -1;
                _n_xde_message_size += (System.Int32)xde_ref.size(ref __xde_ref);
            }
            {
                String _xde_fieldName = "controller";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            {
                Int64 __xde_ref = (controller != null) ? controller.getId() : -1;
                _n_xde_message_size += (System.Int32)xde_ref.size(ref __xde_ref);
            }

            String _xde_fieldName_3 = "sub_components";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_3);
            // An empty map with no entries after it, so "parameters" comes directly next.
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);

            String _xde_fieldName_4 = "parameters";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_4);
            // Four parameter pairs follow; deserialize reads exactly four values after this
            // header.
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(4);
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
            {
                String _xde_fieldName = "open_value";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            _n_xde_message_size += (System.Int32)xde_double.size(ref p_open_value);
            {
                String _xde_fieldName = "closed_value";
                _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName);
            }
            _n_xde_message_size += (System.Int32)xde_double.size(ref p_closed_value);
            // The total is the exact byte count serialize produces for the same field values, so
            // it must be taken after the fields are set.
            return _n_xde_message_size;
        }
        
        /// <summary>
        /// Returns bytes written from offset; the buffer must hold at least size() bytes.
        /// </summary>
        public virtual System.Int32 serialize(System.Byte[] dest, System.Int32 offset)
        {
            System.Int32 _n_xde_off_tmp = offset;
            // Writes the same five-pair header that size counted; the rest is appended in the
            // order size summed it.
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
            // "parent" holds an empty map here instead of a base-class serialization.
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            {
                String _xde_fieldName = "references";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 2, _n_xde_off_tmp);
            {
                String _xde_fieldName = "virtuose";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            {
                // The id comes from the current object, so a component whose references were never
                // resolved writes -1 even if deserialize stored a real id.
                Int64 __xde_ref = (virtuose != null) ? virtuose.getId() : -1;
                _n_xde_off_tmp += (System.Int32)xde_ref.serialize(dest, __xde_ref , _n_xde_off_tmp);
            }
            {
                String _xde_fieldName = "controller";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            {
                Int64 __xde_ref = (controller != null) ? controller.getId() : -1;
                _n_xde_off_tmp += (System.Int32)xde_ref.serialize(dest, __xde_ref , _n_xde_off_tmp);
            }
            {
                String _xde_fieldName = "sub_components";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            // sub_components is always written empty.
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            {
                String _xde_fieldName = "parameters";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            // Header for the four parameters; the values follow in the order they are declared.
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 4, _n_xde_off_tmp);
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
            {
                String _xde_fieldName = "open_value";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xde_double.serialize(dest, p_open_value, _n_xde_off_tmp);
            {
                String _xde_fieldName = "closed_value";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xde_double.serialize(dest, p_closed_value, _n_xde_off_tmp);
            // For example, if writing starts at offset 10 and ends at 74, this returns 64, the
            // same value size() gave.
            return _n_xde_off_tmp - offset;
        }
        /// <summary>
        /// Fields are read by position only; names and map sizes are skipped without checks, so the
        /// peer must send exactly the layout serialize produces.
        /// </summary>
        public virtual System.Int32 deserialize(System.Byte[] src, System.Int32 offset)
        {
            System.Int32 _n_xde_off_tmp = offset;

            // Each map header overwrites this count and none is compared, so a header with another
            // count does not change how many fields are read.
            System.Int32 _xde_mapSize = 0;
            // Reused for every top-level name; its value is discarded each time.
            String _xde_fieldName = "";
            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xde_component_data.deserialize(src, ref m_xsm_component_data, _n_xde_off_tmp);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            // The empty parent map: only its header is consumed, then the "references" name.
            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            // Exactly two references are read after this header, virtuose first, whatever count it
            // holds.
            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            // Reference ids are stored raw and become objects only in setup_references.
            _n_xde_off_tmp += (System.Int32)xde_ref.deserialize(src, ref m_virtuose_id, _n_xde_off_tmp);
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            _n_xde_off_tmp += (System.Int32)xde_ref.deserialize(src, ref m_controller_id, _n_xde_off_tmp);
            // This reads the "sub_components" name that ends the references section.
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            // No entries are read after this header, so the sender must write sub_components as an
            // empty map or the later reads go out of step.
            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            // Exactly four parameter values are read after this header, in the order serialize
            // wrote them.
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
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            _n_xde_off_tmp += (System.Int32)xde_double.deserialize(src, ref p_open_value, _n_xde_off_tmp);
            {
                String _xde_fieldName_off = "";
                _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName_off, _n_xde_off_tmp);
            }
            _n_xde_off_tmp += (System.Int32)xde_double.deserialize(src, ref p_closed_value, _n_xde_off_tmp);
            // Returns bytes consumed from offset, so the caller can move on to the next component
            // in the same buffer.
            return _n_xde_off_tmp - offset;
        }
        /// <summary>
        /// Call after every component is created; the casts throw if an id names a component of
        /// another type.
        /// </summary>
        public virtual void setup_references()
        {
            // Looks up the ids stored by deserialize; if deserialize has not run, both lookups use
            // the initial id -1.
            virtuose = (VirtuoseCartesian)m_client.getComponent(m_virtuose_id);
            controller = (xde.client.core.UnitJointController)m_client.getComponent(m_controller_id);
        }
        /// <summary>
        /// No published state: consumes nothing and returns 0.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            // Returns 0 so a caller advancing by the result leaves the buffer offset where it was.
            int index = 0;
            return index;
        }

            
        /// publish state value
        private bool new_published = false;
        /// <summary>
        /// Only stored and returned; nothing in this class sets or reads it.
        /// </summary>
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }
                
        // write operations
        private bool trigger_first_write = true;
        /// <summary>
        /// Holds a private copy of the last value sent; write_trigger compares new values against
        /// it.
        /// </summary>
        private xde_types.vector_double previous_value_trigger = xde_types.xde_vector_double.default_value();
        /// <summary>
        /// A scratch buffer for the copy; it is replaced only by a larger one and never shrinks.
        /// </summary>
        private Byte[] clone_trigger = new byte[255];
        /// <summary>
        /// Change detection follows the same rules as write_trigger in VirtuoseGripperController:
        /// first call always sends, later ones only on change or force.
        /// </summary>
        public void write_trigger(xde_types.vector_double value, bool force = false)
        {
            // An early return leaves trigger_first_write set, so the first call after registration
            // still sends.
            if(!m_client.ComponentsRegistered)
                return;
            // After the first send, a null value is never sent, and with force unset a value is
            // sent only when it compares unequal to the stored copy.
            if((value != null && (force || value != previous_value_trigger)) 
                    || trigger_first_write)
            {
                // The flag is cleared before any sizing or sending, so a failure later in this
                // block does not make the next call count as the first.
                trigger_first_write = false;
                // For example, a vector that needs 300 bytes replaces the 255-byte buffer with a
                // 300-byte one, and later calls reuse it.
                System.Int32 length_trigger = (System.Int32)xde_types.xde_vector_double.size(ref value);
                if(clone_trigger.Length < length_trigger ) clone_trigger = new byte[length_trigger];
                xde_types.xde_vector_double.serialize(clone_trigger, value, 0);
                // Keeps a detached copy through a byte round trip so the comparison is not against
                // the caller's live object.
                xde_types.xde_vector_double.deserialize(clone_trigger, ref previous_value_trigger, 0);
                // The caller's object is sent, not the copy kept in previous_value_trigger.
                m_client.XsmClient.send_subscribe<xde_types.vector_double>(subscription_key_trigger, value);
            }
        }

        /// <summary>
        /// Started and ended are reported to the client around the remote call; if the call throws,
        /// onOperationEnded is never reached.
        /// </summary>
        public async Task<System.Boolean> call_set_controllerAsync(Int64 arg_1)
        {
            // The same "set_controller" name is passed to both notifications so the client can
            // pair them.
            m_client.onOperationStarted("set_controller");
            // The method yields here until the remote result arrives, so the start and end
            // notifications can be far apart in time.
            var result = await m_client.XsmClient.call_operation<System.Boolean, Int64>(op_key_set_controller, arg_1);
            m_client.onOperationEnded("set_controller");
            // This is the Boolean returned by the remote operation, passed through unchanged.
            return result;
        }
    }
}
