/*
 * Client-side proxy for one haptic manipulator component with a fixed Int64 id. The constructor
 * builds per-id string keys once. Those keys are used to push a displacement/twist state through
 * the client's XsmClient subscription channel and to await five boolean remote operations.
 * update_state stores the latest published state, and read_state hands it out. size, serialize and
 * deserialize describe the component as a five-entry map written in one fixed order, so the three
 * must stay in step.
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
    public class HapticManipulator : IClientComponent
    {
        /// <summary>
        /// Type string that virtuoseModuleFactory.createComponent matches to build this class;
        /// getType returns it and derived classes may override getType.
        /// </summary>
        public static string Type { get { return "haptic/HapticManipulator"; } }
        public virtual string getType() { return Type; }
        
        /// <summary>
        /// Replaces the component_data that size and serialize emit and that deserialize later
        /// overwrites.
        /// </summary>
        public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
        protected Int64 m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Stays 0 until setClientId is called; nothing in this class sets it otherwise.
        /// </summary>
        protected Int32 m_client_id;
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        
        /// published attributes
        private pair_Displacementd_Twistd m_published_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
        
        /// <summary>
        /// Keys are built in the constructor from the id, e.g. id 7 gives
        /// "xsm.haptic.HapticManipulator.7.operation.attach"; the id cannot change after
        /// construction, so they never need rebuilding.
        /// </summary>
        private string subscription_key_state = "";
        private string op_key_attach = "";
        private string op_key_detach = "";
        private string op_key_attachAutoGains = "";
        private string op_key_isAttached = "";
        private string op_key_setDevice = "";
        public HapticManipulator(XdeClient client, Int64 id)
        {
            m_client = client;
            m_id = id;
            subscription_key_state = "xsm.haptic.HapticManipulator." + m_id + ".subscribe.state";
            op_key_attach = "xsm.haptic.HapticManipulator." + getId() + ".operation.attach";
            op_key_detach = "xsm.haptic.HapticManipulator." + getId() + ".operation.detach";
            op_key_attachAutoGains = "xsm.haptic.HapticManipulator." + getId() + ".operation.attachAutoGains";
            op_key_isAttached = "xsm.haptic.HapticManipulator." + getId() + ".operation.isAttached";
            op_key_setDevice = "xsm.haptic.HapticManipulator." + getId() + ".operation.setDevice";
        }
        public Int64 getId() { return m_id; }
        public Int32 getClientId() { return m_client_id; }
        public void setClientId(Int32 id) { m_client_id = id; }
        /// <summary>
        /// No children: both lists are new and empty on each call.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public virtual List<String> getSubComponentsEntities() { return new List<String>(); }
        /// <summary>
        /// Computes the exact byte count serialize writes: a 5-entry map header, then each key
        /// string followed by its value, where component_data is the only non-empty value and the
        /// other four are empty maps. Any entry added or reordered in serialize must be mirrored
        /// here, or buffers sized from this result will not match what is written.
        /// </summary>
        public virtual System.Int32 size()
        {
            
            System.Int32 _n_xde_message_size = 0;
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(5);
            String _xde_fieldName_0 = "component_data";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_0);
            _n_xde_message_size += (System.Int32)xde_component_data.size(ref m_xsm_component_data);

            String _xde_fieldName_1 = "parent";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_1);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);

            String _xde_fieldName_2 = "references";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_2);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);

            String _xde_fieldName_3 = "sub_components";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_3);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);

            String _xde_fieldName_4 = "parameters";
            _n_xde_message_size += (System.Int32)xde_string.size(ref _xde_fieldName_4);
            _n_xde_message_size += (System.Int32)xsm_headers.headerSize3(0);
            return _n_xde_message_size;
        }
        
        /// <summary>
        /// Writes from offset in the same order size counts and returns the bytes written, e.g.
        /// starting at offset 10 and ending at 74 returns 64; dest must already have size() bytes
        /// free from offset.
        /// </summary>
        public virtual System.Int32 serialize(System.Byte[] dest, System.Int32 offset)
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
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            {
                String _xde_fieldName = "references";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            {
                String _xde_fieldName = "sub_components";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            {
                String _xde_fieldName = "parameters";
                _n_xde_off_tmp += (System.Int32)xde_string.serialize(dest, _xde_fieldName, _n_xde_off_tmp); ;
            }
            _n_xde_off_tmp += (System.Int32)xsm_headers.serializeMapHeader(dest, 0, _n_xde_off_tmp);
            return _n_xde_off_tmp - offset;
        }
        /// <summary>
        /// Reads positionally in the order serialize writes: map sizes and key strings go into
        /// scratch variables and are not checked, so entries arriving in another order would be
        /// misread. Only component_data is kept, and the return is the bytes consumed.
        /// </summary>
        public virtual System.Int32 deserialize(System.Byte[] src, System.Int32 offset)
        {
            System.Int32 _n_xde_off_tmp = offset;

            System.Int32 _xde_mapSize = 0;
            String _xde_fieldName = "";
            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xde_component_data.deserialize(src, ref m_xsm_component_data, _n_xde_off_tmp);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            _n_xde_off_tmp += (System.Int32)xde_string.deserialize(src, ref _xde_fieldName, _n_xde_off_tmp);

            _n_xde_off_tmp += (System.Int32)xsm_headers.deserializeMapHeader(src, _n_xde_off_tmp, ref _xde_mapSize);
            return _n_xde_off_tmp - offset;
        }
        /// <summary>
        /// Has no references to resolve; derived classes override this to look up referenced
        /// components after deserialization.
        /// </summary>
        public virtual void setup_references()
        {
        }
        /// <summary>
        /// Parses a published-state update: an array header whose count is not used, then one
        /// displacement/twist pair stored into m_published_state. The return is the bytes consumed
        /// past offset, not an absolute position.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int index = 0, array_size = 0;
            index += xsm_headers.deserializeArrayHeader(buffer, offset + index, ref array_size);
            index += xde_pair_Displacementd_Twistd.deserialize(buffer, ref m_published_state, offset + index);
            return index;
        }

            
        /// publish state value
        private bool new_published = false;
        /// <summary>
        /// Stored and returned only; no other member here reads or changes it.
        /// </summary>
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }
        /// publish state value
        public void read_state(ref pair_Displacementd_Twistd value) { value = m_published_state; }
                
        // write operations
        private bool state_first_write = true;
        /// <summary>
        /// Last value sent, which write_state compares against to skip unchanged writes.
        /// </summary>
        private xde_types.pair_Displacementd_Twistd previous_value_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
        /// <summary>
        /// Scratch buffer for the round-trip in write_state; starts at 255 bytes and is only ever
        /// replaced by a larger one, never shrunk.
        /// </summary>
        private Byte[] clone_state = new byte[255];
        /// <summary>
        /// Sends the value on the state subscription key when it is non-null and either forced or
        /// different from the last value sent, and also on the first call after registration. The
        /// early return leaves state_first_write true, so a call made before registration does not
        /// use up that first send.
        /// </summary>
        public void write_state(xde_types.pair_Displacementd_Twistd value, bool force = false)
        {
            if(!m_client.ComponentsRegistered)
                return;
            if((value != null && (force || value != previous_value_state)) 
                    || state_first_write)
            {
                state_first_write = false;
                System.Int32 length_state = (System.Int32)xde_types.xde_pair_Displacementd_Twistd.size(ref value);
                if(clone_state.Length < length_state ) clone_state = new byte[length_state];
                // Serializing into clone_state and deserializing back into previous_value_state
                // rebuilds the comparison baseline from bytes instead of assigning the caller's
                // reference.
                xde_types.xde_pair_Displacementd_Twistd.serialize(clone_state, value, 0);
                xde_types.xde_pair_Displacementd_Twistd.deserialize(clone_state, ref previous_value_state, 0);
                m_client.XsmClient.send_subscribe<xde_types.pair_Displacementd_Twistd>(subscription_key_state, value);
            }
        }
 
        /// <summary>
        /// Brackets the remote call with onOperationStarted and onOperationEnded on the client; if
        /// the awaited call throws, the exception propagates and onOperationEnded is not reached.
        /// The other four operation methods follow the same pattern with their own key and argument
        /// types.
        /// </summary>
        public async Task<System.Boolean> call_attachAsync(Int64 arg_1,System.Boolean arg_2)
        {
            m_client.onOperationStarted("attach");
            var result = await m_client.XsmClient.call_operation<System.Boolean, Int64,System.Boolean>(op_key_attach, arg_1,arg_2);
            m_client.onOperationEnded("attach");
            return result;
        }
         
        public async Task<System.Boolean> call_detachAsync()
        {
            m_client.onOperationStarted("detach");
            var result = await m_client.XsmClient.call_operation<System.Boolean>(op_key_detach);
            m_client.onOperationEnded("detach");
            return result;
        }

        public async Task<System.Boolean> call_attachAutoGainsAsync(Int64 arg_1,System.Boolean arg_2)
        {
            m_client.onOperationStarted("attachAutoGains");
            var result = await m_client.XsmClient.call_operation<System.Boolean, Int64,System.Boolean>(op_key_attachAutoGains, arg_1,arg_2);
            m_client.onOperationEnded("attachAutoGains");
            return result;
        }
         
        public async Task<System.Boolean> call_isAttachedAsync()
        {
            m_client.onOperationStarted("isAttached");
            var result = await m_client.XsmClient.call_operation<System.Boolean>(op_key_isAttached);
            m_client.onOperationEnded("isAttached");
            return result;
        }

        public async Task<System.Boolean> call_setDeviceAsync(Int64 arg_1)
        {
            m_client.onOperationStarted("setDevice");
            var result = await m_client.XsmClient.call_operation<System.Boolean, Int64>(op_key_setDevice, arg_1);
            m_client.onOperationEnded("setDevice");
            return result;
        }
        }
}
