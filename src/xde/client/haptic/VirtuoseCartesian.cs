/*
 * Mirrors one haptic component of a remote simulation on the client side: it holds seventeen
 * parameters, a single "master" reference, ten published state values and fourteen remote
 * operations. The component is written and read as a nested map with the keys component_data,
 * parent, references, sub_components and parameters, always in that fixed order. After deserialize
 * stores the master id, setup_references must run to turn it into an object. update_state
 * refreshes the cached published values that the read_ methods return. The write_ methods and the
 * call_ methods send values and requests through m_client.XsmClient, using string keys that the
 * constructor builds from the component id.
 */
using System;
using System.Collections.Generic;
using xde;
using xde.unity.math;
using xde_types;
using xde_types.haptic;
using xde.client.core;
using System.Threading.Tasks;
using CVUPACK = almedor.serialization.msgpack;

namespace xde.client.haptic
{
    /// <summary>
    /// Extends StateProvider, which supplies the client, the id and the base map that size,
    /// serialize and deserialize nest under the "parent" key.
    /// </summary>
    public class VirtuoseCartesian : StateProvider
    {
  /// <summary>
  /// Set by setup_references from m_master_id. When it is null, size and serialize write -1 as the
  /// reference id.
  /// </summary>
  public VirtuoseCartesian master;

        /// <summary>
        /// "new" hides the base class's static Type, so getType is what returns this string through
        /// a base-typed reference.
        /// </summary>
        new public static string Type { get { return "haptic/VirtuoseCartesian"; } }
        public override string getType() { return Type; }

        /// <summary>
        /// Keeps the reference that size and serialize write under "component_data". deserialize
        /// overwrites this field with what it reads.
        /// </summary>
        public void FillComponentData(component_data data) { m_xsm_component_data = data; }

        // properties
        public string p_name = xde_string.default_value();
        /// <summary>
        /// The seventeen p_ fields from p_name through p_speed_control_factor form the "parameters"
        /// map. size, serialize and deserialize each handle them in this declaration order, so
        /// adding or moving one means editing all three methods and the count 17 in two of them.
        /// </summary>
        public string p_address = xde_string.default_value();
        public Displacementd p_baseframe = xde_displacementd.default_value();
        public double p_timestep = xde_double.default_value();
        public double p_kt = xde_double.default_value();
        public double p_kr = xde_double.default_value();
        public double p_bt = xde_double.default_value();
        public double p_br = xde_double.default_value();
        public bool p_wait_for_feedback = xde_bool.default_value();
        public double p_force_factor = xde_double.default_value();
        public double p_speed_factor = xde_double.default_value();
        public button_mode p_button_mode = xde_button_mode.default_value();
        public bool p_speed_control_translation_active = xde_bool.default_value();
        public bool p_speed_control_rotation_active = xde_bool.default_value();
        public double p_speed_control_radius = xde_double.default_value();
        public double p_speed_control_angle = xde_double.default_value();
        public double p_speed_control_factor = xde_double.default_value();

        // references
        public long m_master_id = -1;

        // published
        vector_double m_published_q_articular = xde_vector_double.default_value();
        /// <summary>
        /// The m_published_ fields are filled only by update_state, in the order it decodes them.
        /// Until the first update they hold their default values.
        /// </summary>
        Wrench m_published_force = xde_wrenchd.default_value();
        vector_double m_published_q_adc = xde_vector_double.default_value();
        Displacementd m_published_physical_position = xde_displacementd.default_value();
        vector_int m_published_buttons = xde_vector_int.default_value();
        pair_Displacementd_Twistd m_published_state = xde_pair_Displacementd_Twistd.default_value();
        vector_double m_published_q_analogic = xde_vector_double.default_value();
        vector_double m_published_q_additional = xde_vector_double.default_value();
        vector_int m_published_alarms = xde_vector_int.default_value();
        Displacementd m_published_sphere_position = xde_displacementd.default_value();

        // subscribers
        private string subscription_key_state;
        /// <summary>
        /// Makes the first write_state after registration send even when the value equals the
        /// default held in previous_value_state.
        /// </summary>
        private bool state_first_write = true;
        /// <summary>
        /// Holds the last value sent, rebuilt from its serialized bytes rather than kept as the
        /// caller's reference. The next write_state compares against it.
        /// </summary>
        private pair_Displacementd_Twistd previous_value_state = xde_pair_Displacementd_Twistd.default_value(); 
        /// <summary>
        /// Scratch buffer for that byte round trip. It starts at 255 bytes and write_state replaces
        /// it with a larger one when a value needs more space.
        /// </summary>
        private byte[] clone_state = new byte[255];
        /// <summary>
        /// Key for send_subscribe. The observation frame follows the same first-write, baseline and
        /// buffer scheme as state.
        /// </summary>
        private string subscription_key_observation_frame;
        private bool observation_frame_first_write = true;
        private Displacementd previous_value_observation_frame = xde_displacementd.default_value(); 
        private byte[] clone_observation_frame = new byte[255];


        /// <summary>
        /// Every key has the form
        /// "xsm.haptic.VirtuoseCartesian.&lt;id&gt;.&lt;kind&gt;.&lt;name&gt;". For id 7 the state
        /// subscription key is "xsm.haptic.VirtuoseCartesian.7.subscribe.state" and the gains
        /// getter key is "xsm.haptic.VirtuoseCartesian.7.operation.get_gains".
        /// </summary>
        public VirtuoseCartesian(XdeClient client, long id) : base(client, id)
        {
          // The master stays null until setup_references runs after deserialization.
          master = null;
            subscription_key_state = "xsm.haptic.VirtuoseCartesian." + m_id.ToString() + ".subscribe.state";
            subscription_key_observation_frame = "xsm.haptic.VirtuoseCartesian." + m_id.ToString() + ".subscribe.observation_frame";
            op_key_force_shift_button = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.force_shift_button";
            op_key_get_indexing_mode = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_indexing_mode";
            op_key_get_device_info = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_device_info";
            op_key_set_force_factor = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.set_force_factor";
            op_key_get_nb_axes = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_nb_axes";
            op_key_get_gains = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_gains";
            op_key_is_connected = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.is_connected";
            op_key_get_version = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_version";
            op_key_set_speed_control = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.set_speed_control";
            op_key_get_index = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_index";
            op_key_set_speed_factor = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.set_speed_factor";
            op_key_set_indexing_mode = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.set_indexing_mode";
            op_key_get_controller_version = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.get_controller_version";
            op_key_set_gains = "xsm.haptic.VirtuoseCartesian." + getId().ToString() + ".operation.set_gains";
        }

        // children enumerator
        public override List<IClientComponent> getSubComponents()
        {
            // Has no children, which matches the empty sub_components map written with a header
            // count of 0.
            return new List<IClientComponent>();

        }
        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();

        }

        // structures serialisation
        public override int size()
        {
            // Must return exactly the number of bytes serialize writes, so the caller can allocate
            // dest before serializing. Each key string and each value is counted in the same order
            // serialize emits them.
            int size_xde_serialization=0;
            // The 5 here must equal the top-level key count in serialize: component_data, parent,
            // references, sub_components and parameters.
            size_xde_serialization += CVUPACK.xsm_headers.headerSize3(5/*headers number*/);
            string component_data = "component_data"; size_xde_serialization += xde_string.size(ref component_data) + xde_component_data.size(ref m_xsm_component_data);
            string parent = "parent"; size_xde_serialization += xde_string.size(ref parent) + base.size();
            // One reference entry, matching the single "master" key written under "references".
            string references = "references"; size_xde_serialization += xde_string.size(ref references)+ CVUPACK.xsm_headers.headerSize3(1  /*reference number*/);
            string master = "master"; size_xde_serialization += xde_string.size(ref master);
            // Uses the same null-to-minus-one rule as serialize, so the counted size matches the
            // written reference.
            long master_id = this.master == null ? -1 : this.master.getId(); size_xde_serialization += xde_ref.size(ref master_id);
            string sub_components = "sub_components"; size_xde_serialization += xde_string.size(ref sub_components) + CVUPACK.xsm_headers.headerSize3(0);
            // 17 must equal the number of parameter key and value pairs summed below and written
            // in serialize.
            string parameters = "parameters"; size_xde_serialization += xde_string.size(ref parameters) + CVUPACK.xsm_headers.headerSize3(17  /*param number*/);
            string name = "name"; size_xde_serialization += xde_string.size(ref name) + xde_string.size(ref p_name);
            string address = "address"; size_xde_serialization += xde_string.size(ref address) + xde_string.size(ref p_address);
            string baseframe = "baseframe"; size_xde_serialization += xde_string.size(ref baseframe) + xde_displacementd.size(ref p_baseframe);
            string timestep = "timestep"; size_xde_serialization += xde_string.size(ref timestep) + xde_double.size(ref p_timestep);
            string kt = "kt"; size_xde_serialization += xde_string.size(ref kt) + xde_double.size(ref p_kt);
            string kr = "kr"; size_xde_serialization += xde_string.size(ref kr) + xde_double.size(ref p_kr);
            string bt = "bt"; size_xde_serialization += xde_string.size(ref bt) + xde_double.size(ref p_bt);
            string br = "br"; size_xde_serialization += xde_string.size(ref br) + xde_double.size(ref p_br);
            string wait_for_feedback = "wait_for_feedback"; size_xde_serialization += xde_string.size(ref wait_for_feedback) + xde_bool.size(ref p_wait_for_feedback);
            string force_factor = "force_factor"; size_xde_serialization += xde_string.size(ref force_factor) + xde_double.size(ref p_force_factor);
            string speed_factor = "speed_factor"; size_xde_serialization += xde_string.size(ref speed_factor) + xde_double.size(ref p_speed_factor);
            string button_mode = "button_mode"; size_xde_serialization += xde_string.size(ref button_mode) + xde_button_mode.size(ref p_button_mode);
            string speed_control_translation_active = "speed_control_translation_active"; size_xde_serialization += xde_string.size(ref speed_control_translation_active) + xde_bool.size(ref p_speed_control_translation_active);
            string speed_control_rotation_active = "speed_control_rotation_active"; size_xde_serialization += xde_string.size(ref speed_control_rotation_active) + xde_bool.size(ref p_speed_control_rotation_active);
            string speed_control_radius = "speed_control_radius"; size_xde_serialization += xde_string.size(ref speed_control_radius) + xde_double.size(ref p_speed_control_radius);
            string speed_control_angle = "speed_control_angle"; size_xde_serialization += xde_string.size(ref speed_control_angle) + xde_double.size(ref p_speed_control_angle);
            string speed_control_factor = "speed_control_factor"; size_xde_serialization += xde_string.size(ref speed_control_factor) + xde_double.size(ref p_speed_control_factor);
            return size_xde_serialization;
        }

        public override int serialize(byte[] dest, int offset)
        {
            // idx_bytes starts at offset and advances by each writer's returned byte count. The
            // method returns idx_bytes minus offset, which is the number of bytes written.
            int idx_bytes = offset;
            idx_bytes += CVUPACK.xsm_headers.serializeMapHeader(dest, 5/*headers number*/, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "component_data", idx_bytes);
            idx_bytes += xde_component_data.serialize(dest, m_xsm_component_data, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "parent", idx_bytes);
            // The base class state is written as a nested value under "parent". Its length is
            // whatever base.serialize reports.
            idx_bytes += base.serialize(dest, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "references", idx_bytes);
            idx_bytes += CVUPACK.xsm_headers.serializeMapHeader(dest, 1/*count of references*/, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "master", idx_bytes);
            // A missing master is encoded as the id -1 rather than being left out, so the
            // references map always holds one entry.
            idx_bytes += xde_ref.serialize(dest, this.master == null ? -1 : this.master.getId(), idx_bytes);

            idx_bytes += xde_string.serialize(dest, "sub_components", idx_bytes);
            // An empty map, since getSubComponents returns no children.
            idx_bytes += CVUPACK.xsm_headers.serializeMapHeader(dest, 0, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "parameters", idx_bytes);
            // The header announces 17 entries, and exactly 17 key and value pairs follow, in
            // declaration order.
            idx_bytes += CVUPACK.xsm_headers.serializeMapHeader(dest, 17/*count of params*/, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "name", idx_bytes);
            idx_bytes += xde_string.serialize(dest, p_name, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "address", idx_bytes);
            idx_bytes += xde_string.serialize(dest, p_address, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "baseframe", idx_bytes);
            idx_bytes += xde_displacementd.serialize(dest, p_baseframe, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "timestep", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_timestep, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "kt", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_kt, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "kr", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_kr, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "bt", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_bt, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "br", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_br, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "wait_for_feedback", idx_bytes);
            idx_bytes += xde_bool.serialize(dest, p_wait_for_feedback, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "force_factor", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_force_factor, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "speed_factor", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_speed_factor, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "button_mode", idx_bytes);
            idx_bytes += xde_button_mode.serialize(dest, p_button_mode, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "speed_control_translation_active", idx_bytes);
            idx_bytes += xde_bool.serialize(dest, p_speed_control_translation_active, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "speed_control_rotation_active", idx_bytes);
            idx_bytes += xde_bool.serialize(dest, p_speed_control_rotation_active, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "speed_control_radius", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_speed_control_radius, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "speed_control_angle", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_speed_control_angle, idx_bytes);
            idx_bytes += xde_string.serialize(dest, "speed_control_factor", idx_bytes);
            idx_bytes += xde_double.serialize(dest, p_speed_control_factor, idx_bytes);
            return idx_bytes - offset;
        }

        public override int deserialize(byte[] src, int offset)
        {
            // Reads strictly by position. Keys and map sizes are decoded into key, ref_key,
            // param_key and size only to move idx_bytes forward and are never checked, so src must
            // follow exactly the order that serialize writes.
            int idx_bytes = offset;

            int size = 0;
            string key = "";
            idx_bytes += CVUPACK.xsm_headers.deserializeMapHeader(src, idx_bytes, ref size);
            idx_bytes += xde_string.deserialize(src, ref key, idx_bytes);
            idx_bytes += xde_component_data.deserialize(src, ref m_xsm_component_data, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref key, idx_bytes);
            // The base class reads its own nested map and returns how many bytes it consumed.
            idx_bytes += base.deserialize(src, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref key, idx_bytes);
            idx_bytes += CVUPACK.xsm_headers.deserializeMapHeader(src, idx_bytes, ref size);
            string ref_key="";
            idx_bytes += xde_string.deserialize(src, ref ref_key, idx_bytes);
            // Only the id is stored here. The master field itself stays as it was until
            // setup_references resolves the id.
            idx_bytes += xde_ref.deserialize(src, ref m_master_id, idx_bytes);

            idx_bytes += xde_string.deserialize(src, ref key, idx_bytes);
            idx_bytes += CVUPACK.xsm_headers.deserializeMapHeader(src, idx_bytes, ref size);
            idx_bytes += xde_string.deserialize(src, ref key, idx_bytes);
            idx_bytes += CVUPACK.xsm_headers.deserializeMapHeader(src, idx_bytes, ref size);
            // Each parameter key is read into param_key and dropped. The value after it is
            // assigned by position to the matching p_ field.
            string param_key = "";
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref p_name, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref p_address, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_displacementd.deserialize(src, ref p_baseframe, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_timestep, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_kt, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_kr, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_bt, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_br, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_bool.deserialize(src, ref p_wait_for_feedback, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_force_factor, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_speed_factor, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_button_mode.deserialize(src, ref p_button_mode, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_bool.deserialize(src, ref p_speed_control_translation_active, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_bool.deserialize(src, ref p_speed_control_rotation_active, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_speed_control_radius, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_speed_control_angle, idx_bytes);
            idx_bytes += xde_string.deserialize(src, ref param_key, idx_bytes);
            idx_bytes += xde_double.deserialize(src, ref p_speed_control_factor, idx_bytes);

            // Returns the bytes consumed from offset, mirroring serialize's return value.
            return idx_bytes - offset;
        }

        public override void setup_references()
        {
            // Resolves the base class references first, then looks up the component whose id
            // deserialize stored.
            base.setup_references();
            // The explicit cast throws InvalidCastException if the component found under
            // m_master_id is of another type.
            this.master = (VirtuoseCartesian)m_client.getComponent(m_master_id);
        }

        public override int update_state(byte[] buffer, int offset)
        {
            // idx_bytes counts from 0 and every read is addressed as offset plus idx_bytes. The
            // method therefore returns the bytes consumed, not an absolute position.
            int idx_bytes = 0;
            int array_size = 0;


            // The array header's element count goes into array_size, which is not checked. Exactly
            // ten values are then decoded, in the order below.
            idx_bytes += CVUPACK.xsm_headers.deserializeArrayHeader(buffer, offset + idx_bytes, ref array_size);
            idx_bytes += xde_vector_double.deserialize(buffer, ref m_published_q_articular, offset + idx_bytes);
            idx_bytes += xde_wrenchd.deserialize(buffer, ref m_published_force, offset + idx_bytes);
            idx_bytes += xde_vector_double.deserialize(buffer, ref m_published_q_adc, offset + idx_bytes);
            idx_bytes += xde_displacementd.deserialize(buffer, ref m_published_physical_position, offset + idx_bytes);
            idx_bytes += xde_vector_int.deserialize(buffer, ref m_published_buttons, offset + idx_bytes);
            idx_bytes += xde_pair_Displacementd_Twistd.deserialize(buffer, ref m_published_state, offset + idx_bytes);
            idx_bytes += xde_vector_double.deserialize(buffer, ref m_published_q_analogic, offset + idx_bytes);
            idx_bytes += xde_vector_double.deserialize(buffer, ref m_published_q_additional, offset + idx_bytes);
            idx_bytes += xde_vector_int.deserialize(buffer, ref m_published_alarms, offset + idx_bytes);
            idx_bytes += xde_displacementd.deserialize(buffer, ref m_published_sphere_position, offset + idx_bytes);

            // The caller can add this count to offset to find the data that follows this
            // component's state.
            return idx_bytes;
        }

        private bool new_published = false;
        /// <summary>
        /// Reads and writes new_published directly, with no other logic.
        /// </summary>
        public bool Published{get{return new_published;}set{new_published = value;}}
        /// <summary>
        /// Each read_ method assigns the field that the last update_state decoded to the ref
        /// argument. Before any update, this is the field's default value.
        /// </summary>
        public void read_q_articular(ref vector_double value) { value = m_published_q_articular; }
        public void read_force(ref Wrench value) { value = m_published_force; }
        public void read_q_adc(ref vector_double value) { value = m_published_q_adc; }
        public void read_physical_position(ref Displacementd value) { value = m_published_physical_position; }
        public void read_buttons(ref vector_int value) { value = m_published_buttons; }
        public void read_state(ref pair_Displacementd_Twistd value) { value = m_published_state; }
        public void read_q_analogic(ref vector_double value) { value = m_published_q_analogic; }
        public void read_q_additional(ref vector_double value) { value = m_published_q_additional; }
        public void read_alarms(ref vector_int value) { value = m_published_alarms; }
        public void read_sphere_position(ref Displacementd value) { value = m_published_sphere_position; }

        // subscribers

        public void write_state(pair_Displacementd_Twistd value, bool force=false)
        {
                   // Returns before any bookkeeping, so a write made before components are
                   // registered is not sent and does not clear state_first_write.
                   if(!m_client.ComponentsRegistered) return;
            // A null value is ignored. Otherwise the value is sent when force is set, when it
            // differs from the last sent value under !=, or on the first write after registration.
            if(value != null && (force || value != previous_value_state || state_first_write))
            {
                state_first_write = false;
            	// The buffer is sized to the serialized value and only ever grows. For example, a
            	// value needing 300 bytes replaces the 255-byte buffer with a 300-byte one.
            	int size_xde_serialization= xde_pair_Displacementd_Twistd.size(ref value);
                if(clone_state.Length < size_xde_serialization)
                {
                    clone_state = new byte[size_xde_serialization];
                }
                // The serialize and deserialize round trip through clone_state sets
                // previous_value_state from the value's encoded bytes, which the next comparison
                // in write_state uses.
                xde_pair_Displacementd_Twistd.serialize(clone_state, value, 0);
                xde_pair_Displacementd_Twistd.deserialize(clone_state, ref previous_value_state, 0);
                // The baseline is updated before sending, so repeated equal writes after this one
                // are skipped unless force is true.
                m_client.XsmClient.send_subscribe<pair_Displacementd_Twistd>(subscription_key_state, value);
            }
        }
        public void write_observation_frame(Displacementd value, bool force=false)
        {
                   if(!m_client.ComponentsRegistered) return;
            // Uses the same send rule as write_state, except this method has no null check on
            // value.
            if((force || value != previous_value_observation_frame || observation_frame_first_write))
            {
                observation_frame_first_write = false;
            	int size_xde_serialization= xde_displacementd.size(ref value);
                if(clone_observation_frame.Length < size_xde_serialization)
                {
                    clone_observation_frame = new byte[size_xde_serialization];
                }
                xde_displacementd.serialize(clone_observation_frame, value, 0);
                // Rebuilds the comparison baseline from the encoded bytes before the value goes
                // out on subscription_key_observation_frame.
                xde_displacementd.deserialize(clone_observation_frame, ref previous_value_observation_frame, 0);
                m_client.XsmClient.send_subscribe<Displacementd>(subscription_key_observation_frame, value);
            }
        }

        // operations
        private string op_key_force_shift_button;
        /// <summary>
        /// Every call_ method raises onOperationStarted with the operation's name, awaits the
        /// remote call on its key and then raises onOperationEnded. If the awaited call throws,
        /// onOperationEnded is not raised for that call.
        /// </summary>
        public async Task<int> call_force_shift_buttonAsync(System.Boolean arg_1)
        {
            m_client.onOperationStarted.Invoke("force_shift_button");
            // The generic arguments give the result type first and then each argument type,
            // matching the values passed after the key.
            int ret = await m_client.XsmClient.call_operation<int, System.Boolean>(op_key_force_shift_button, arg_1);
            m_client.onOperationEnded.Invoke("force_shift_button");
            return ret;
        }

        // operations
        private string op_key_get_indexing_mode;
        /// <summary>
        /// Takes no argument and returns the int result of the remote get_indexing_mode operation.
        /// </summary>
        public async Task<int> call_get_indexing_modeAsync()
        {
            m_client.onOperationStarted.Invoke("get_indexing_mode");
            int ret = await m_client.XsmClient.call_operation<int>(op_key_get_indexing_mode);
            m_client.onOperationEnded.Invoke("get_indexing_mode");
            return ret;
        }

        // operations
        private string op_key_get_device_info;
        /// <summary>
        /// Returns the remote device info as a string.
        /// </summary>
        public async Task<string> call_get_device_infoAsync()
        {
            m_client.onOperationStarted.Invoke("get_device_info");
            string ret = await m_client.XsmClient.call_operation<string>(op_key_get_device_info);
            m_client.onOperationEnded.Invoke("get_device_info");
            return ret;
        }

        // operations
        private string op_key_set_force_factor;
        /// <summary>
        /// Sends one double and returns the bool result of the remote operation.
        /// </summary>
        public async Task<bool> call_set_force_factorAsync(System.Double arg_1)
        {
            m_client.onOperationStarted.Invoke("set_force_factor");
            bool ret = await m_client.XsmClient.call_operation<bool, System.Double>(op_key_set_force_factor, arg_1);
            m_client.onOperationEnded.Invoke("set_force_factor");
            return ret;
        }

        // operations
        private string op_key_get_nb_axes;
        /// <summary>
        /// Returns an int count from the remote side.
        /// </summary>
        public async Task<int> call_get_nb_axesAsync()
        {
            m_client.onOperationStarted.Invoke("get_nb_axes");
            int ret = await m_client.XsmClient.call_operation<int>(op_key_get_nb_axes);
            m_client.onOperationEnded.Invoke("get_nb_axes");
            return ret;
        }

        // operations
        private string op_key_get_gains;
        /// <summary>
        /// The remote result is decoded as a vector_double.
        /// </summary>
        public async Task<vector_double> call_get_gainsAsync()
        {
            m_client.onOperationStarted.Invoke("get_gains");
            vector_double ret = await m_client.XsmClient.call_operation<vector_double>(op_key_get_gains);
            m_client.onOperationEnded.Invoke("get_gains");
            return ret;
        }

        // operations
        private string op_key_is_connected;
        /// <summary>
        /// Takes no argument and returns the remote operation's bool result.
        /// </summary>
        public async Task<bool> call_is_connectedAsync()
        {
            m_client.onOperationStarted.Invoke("is_connected");
            bool ret = await m_client.XsmClient.call_operation<bool>(op_key_is_connected);
            m_client.onOperationEnded.Invoke("is_connected");
            return ret;
        }

        // operations
        private string op_key_get_version;
        /// <summary>
        /// Returns a string, which the client event names "get_version".
        /// </summary>
        public async Task<string> call_get_versionAsync()
        {
            m_client.onOperationStarted.Invoke("get_version");
            string ret = await m_client.XsmClient.call_operation<string>(op_key_get_version);
            m_client.onOperationEnded.Invoke("get_version");
            return ret;
        }

        // operations
        private string op_key_set_speed_control;
        /// <summary>
        /// Sends two bools and three doubles positionally, as the generic argument list declares
        /// them, and returns an int result.
        /// </summary>
        public async Task<int> call_set_speed_controlAsync(System.Boolean arg_1, System.Boolean arg_2, System.Double arg_3, System.Double arg_4, System.Double arg_5)
        {
            m_client.onOperationStarted.Invoke("set_speed_control");
            int ret = await m_client.XsmClient.call_operation<int, System.Boolean, System.Boolean, System.Double, System.Double, System.Double>(op_key_set_speed_control, arg_1, arg_2, arg_3, arg_4, arg_5);
            m_client.onOperationEnded.Invoke("set_speed_control");
            return ret;
        }

        // operations
        private string op_key_get_index;
        /// <summary>
        /// Takes no argument and returns the int from the remote get_index operation.
        /// </summary>
        public async Task<int> call_get_indexAsync()
        {
            m_client.onOperationStarted.Invoke("get_index");
            int ret = await m_client.XsmClient.call_operation<int>(op_key_get_index);
            m_client.onOperationEnded.Invoke("get_index");
            return ret;
        }

        // operations
        private string op_key_set_speed_factor;
        /// <summary>
        /// Sends one double on op_key_set_speed_factor and returns the remote bool result.
        /// </summary>
        public async Task<bool> call_set_speed_factorAsync(System.Double arg_1)
        {
            m_client.onOperationStarted.Invoke("set_speed_factor");
            bool ret = await m_client.XsmClient.call_operation<bool, System.Double>(op_key_set_speed_factor, arg_1);
            m_client.onOperationEnded.Invoke("set_speed_factor");
            return ret;
        }

        // operations
        private string op_key_set_indexing_mode;
        /// <summary>
        /// Sends one Int32 and returns an int result.
        /// </summary>
        public async Task<int> call_set_indexing_modeAsync(System.Int32 arg_1)
        {
            m_client.onOperationStarted.Invoke("set_indexing_mode");
            int ret = await m_client.XsmClient.call_operation<int, System.Int32>(op_key_set_indexing_mode, arg_1);
            m_client.onOperationEnded.Invoke("set_indexing_mode");
            return ret;
        }

        // operations
        private string op_key_get_controller_version;
        /// <summary>
        /// Returns a string, which the client event names "get_controller_version".
        /// </summary>
        public async Task<string> call_get_controller_versionAsync()
        {
            m_client.onOperationStarted.Invoke("get_controller_version");
            string ret = await m_client.XsmClient.call_operation<string>(op_key_get_controller_version);
            m_client.onOperationEnded.Invoke("get_controller_version");
            return ret;
        }

        // operations
        private string op_key_set_gains;
        /// <summary>
        /// Sends four doubles in order and returns the remote bool result.
        /// </summary>
        public async Task<bool> call_set_gainsAsync(System.Double arg_1, System.Double arg_2, System.Double arg_3, System.Double arg_4)
        {
            m_client.onOperationStarted.Invoke("set_gains");
            bool ret = await m_client.XsmClient.call_operation<bool, System.Double, System.Double, System.Double, System.Double>(op_key_set_gains, arg_1, arg_2, arg_3, arg_4);
            m_client.onOperationEnded.Invoke("set_gains");
            return ret;
        }
    }
}
