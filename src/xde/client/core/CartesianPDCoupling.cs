/*
 * Defines two client-side mirrors of remote components: a Cartesian PD coupling and a monitor
 * attached to it. Each one writes itself as a msgpack-style map with five entries: component_data,
 * parent, references, sub_components and parameters. size() predicts exactly the bytes serialize()
 * writes, and deserialize() reads the same layout back by position. A reference is written as the
 * referenced component's id, or -1 when unset, and read back only as an id; setup_references later
 * turns that id into an object through the client, so it must run after deserialize. The coupling
 * pushes a reference displacement through a subscription key and calls remote operations by key,
 * while the monitor stores a wrench received in update_state and hands it out through read_wrench.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using System.Threading.Tasks;

using xde_types;

namespace xde.client.core
{
    /// <summary>
    /// Client proxy for one coupling: it holds a reference to a rigid body, fourteen parameter
    /// values, one subscription key and eight operation keys, all derived from the id given at
    /// construction.
    /// </summary>
    public class CartesianPDCoupling : IClientComponent
    {
        /// <summary>
        /// Stays null until setup_references resolves m_target_body_id; while it is null, size and
        /// serialize write -1 as the reference.
        /// </summary>
        public RigidBody target_body;

        /// <summary>
        /// Fixed at construction; all key strings embed this value, so it must not change
        /// afterwards.
        /// </summary>
        protected long m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Separate from m_id and only stored and returned here; it is set from outside through
        /// setClientId.
        /// </summary>
        protected int m_client_id;

        public long getId() {
            return m_id;
        }

        public int getClientId() {
            return m_client_id;
        }

        public void setClientId(int id) {
            m_client_id = id;
        }

        public static string Type
        {
            get
            {
                return "core/CartesianPDCoupling";
            }
        }

        virtual public string getType() {
            return Type;
        }

        /// <summary>
        /// Replaces the block that serialize writes first; because size() depends on it, call
        /// size() after this when sizing a buffer.
        /// </summary>
        public void FillComponentData(component_data data) {
            m_xsm_component_data = data;
        }

        // subscription keys
        private string subscription_key_h_ref;

        // operation keys
        private string op_key_enable;
        /// <summary>
        /// Each operation key is built once in the constructor and reused by the matching
        /// call_*Async method.
        /// </summary>
        private string op_key_set_H_ic_i;
        private string op_key_set_target;
        private string op_key_enabled;
        private string op_key_disable;
        private string op_key_set_H_ref;
        private string op_key_set_H_jc_j;
        private string op_key_set_gains;

        /// <summary>
        /// Backing field of Published; this class never changes it except through that property.
        /// </summary>
        private bool new_published = false;

        // xsm properties
        public string p_name = xde_string.default_value();
        /// <summary>
        /// Parameter order matters: size, serialize and deserialize must list the same fields in
        /// the same order, because deserialize ignores the key strings and reads values by
        /// position.
        /// </summary>
        public double p_kr = xde_double.default_value();
        public double p_kt = xde_double.default_value();
        public double p_br = xde_double.default_value();
        public double p_bt = xde_double.default_value();
        public double p_max_linear_velocity = xde_double.default_value();
        public double p_max_angular_velocity = xde_double.default_value();
        public bool p_saturation_enabled = xde_bool.default_value();
        public double p_linear_saturation_threshold = xde_double.default_value();
        public double p_angular_saturation_threshold = xde_double.default_value();
        /// <summary>
        /// Displacement parameters are written and read with xde_displacementd, like the h_ref
        /// subscription value.
        /// </summary>
        public Displacementd p_h_ic_0_t0 = xde_displacementd.default_value();
        public Displacementd p_h_jc_0_t0 = xde_displacementd.default_value();
        public Displacementd p_h_ref = xde_displacementd.default_value();
        public bool p_enabled_at_startup = xde_bool.default_value();
        /// <summary>
        /// Filled only by deserialize and read only by setup_references; serialize does not write
        /// it back but writes target_body's id instead, so the two can differ until
        /// setup_references runs.
        /// </summary>
        public long m_target_body_id = -1;
        // end xsm properties

        protected component_data m_xsm_component_data = xde_component_data.default_value();

        // Published data
        public bool Published {
            get { return new_published; }
            set { new_published = value; }
        }

        // Write commands
        bool h_ref_first_write = true;
        /// <summary>
        /// Copy of the last h_ref actually sent, used by write_h_ref to skip sending a value equal
        /// to it.
        /// </summary>
        Displacementd previous_value_h_ref = xde_displacementd.default_value();
        /// <summary>
        /// Scratch buffer for the copy round trip; it starts at 255 bytes and is replaced by a
        /// larger one when a value needs more, never shrunk.
        /// </summary>
        byte[] clone_h_ref = new byte[255];

        /// <summary>
        /// Each key has the form
        /// "xsm.core.CartesianPDCoupling.&lt;id&gt;.&lt;kind&gt;.&lt;name&gt;"; with id 7 the
        /// enable key is "xsm.core.CartesianPDCoupling.7.operation.enable".
        /// </summary>
        public CartesianPDCoupling(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            target_body = null;

            // Uses m_id directly while the operation keys use getId(); both yield the same value.
            subscription_key_h_ref = "xsm.core.CartesianPDCoupling." + m_id + ".subscribe.h_ref";

            op_key_enable = "xsm.core.CartesianPDCoupling." + getId() + ".operation.enable";
            op_key_set_H_ic_i = "xsm.core.CartesianPDCoupling." + getId() + ".operation.set_H_ic_i";
            op_key_set_target = "xsm.core.CartesianPDCoupling." + getId() + ".operation.set_target";
            op_key_enabled = "xsm.core.CartesianPDCoupling." + getId() + ".operation.enabled";
            op_key_disable = "xsm.core.CartesianPDCoupling." + getId() + ".operation.disable";
            op_key_set_H_ref = "xsm.core.CartesianPDCoupling." + getId() + ".operation.set_H_ref";
            op_key_set_H_jc_j = "xsm.core.CartesianPDCoupling." + getId() + ".operation.set_H_jc_j";
            op_key_set_gains = "xsm.core.CartesianPDCoupling." + getId() + ".operation.set_gains";
        }

        /// <summary>
        /// Returns a new empty list on every call, matching the zero-entry sub_components map
        /// written by serialize.
        /// </summary>
        virtual public List<IClientComponent> getSubComponents() {
            return new List<IClientComponent>() { };
        }

        virtual public List<string> getSubComponentsEntities() {
            return new List<string>() { };
        }

        /// <summary>
        /// Sums the same pieces serialize writes, so a caller can allocate exactly size() bytes;
        /// adding a parameter means changing this method, serialize, deserialize and the count 14
        /// together.
        /// </summary>
        virtual public int size () {
            int offset = 0;
            // The outer map always has five entries, matching the five key/value pairs below.
            offset += almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 5); // cardinality
            {string str="component_data"; offset += xde_string.size(v: ref str) + xde_component_data.size(v:ref m_xsm_component_data);}
            {string str="parent"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 0);}
            {string str="references"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 1);}
            {string str="target_body"; offset += xde_string.size(v: ref str); long target_body_ref = target_body != null ? target_body.getId() : -1; offset += xde_ref.size(v: ref target_body_ref);}
            {string str="sub_components"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 0);}
            {string str="parameters"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 14);}
            {string str="name"; offset += xde_string.size(v: ref str) + xde_string.size(v: ref p_name);}
            {string str="kr"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_kr);}
            {string str="kt"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_kt);}
            {string str="br"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_br);}
            {string str="bt"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_bt);}
            {string str="max_linear_velocity"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_max_linear_velocity);}
            {string str="max_angular_velocity"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_max_angular_velocity);}
            {string str="saturation_enabled"; offset += xde_string.size(v: ref str) + xde_bool.size(v: ref p_saturation_enabled);}
            {string str="linear_saturation_threshold"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_linear_saturation_threshold);}
            {string str="angular_saturation_threshold"; offset += xde_string.size(v: ref str) + xde_double.size(v: ref p_angular_saturation_threshold);}
            {string str="h_ic_0_t0"; offset += xde_string.size(v: ref str) + xde_displacementd.size(v: ref p_h_ic_0_t0);}
            {string str="h_jc_0_t0"; offset += xde_string.size(v: ref str) + xde_displacementd.size(v: ref p_h_jc_0_t0);}
            {string str="h_ref"; offset += xde_string.size(v: ref str) + xde_displacementd.size(v: ref p_h_ref);}
            {string str="enabled_at_startup"; offset += xde_string.size(v: ref str) + xde_bool.size(v: ref p_enabled_at_startup);}

            return offset;
        }

        /// <summary>
        /// Writes the component starting at offset and returns the number of bytes written; dest
        /// must hold at least size() bytes from offset. The sz cursor advances by each piece's
        /// returned length.
        /// </summary>
        virtual public int serialize (byte[] dest, int offset) {
            int sz = offset;

            // Header count 5 must match the five top-level keys that follow, or a reader would
            // misplace the later entries.
            sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 5, offset: sz); // cardinality
            sz += xde_string.serialize(dest, "component_data", sz); sz += xde_component_data.serialize(dest, m_xsm_component_data, sz);
            // The parent map is always written empty.
            sz += xde_string.serialize(dest, "parent", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 0, offset: sz);
            // The references map holds exactly one pair, target_body, written just below.
            sz += xde_string.serialize(dest, "references", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 1, offset: sz);
            {sz += xde_string.serialize(dest, "target_body", sz); long target_body_ref = target_body != null ? target_body.getId() : -1; sz += xde_ref.serialize(dest, target_body_ref, sz);}
            // Always an empty map, since getSubComponents returns nothing.
            sz += xde_string.serialize(dest, "sub_components", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 0, offset: sz);
            // The count 14 equals the fourteen name/value pairs that follow, from name to
            // enabled_at_startup.
            sz += xde_string.serialize(dest, "parameters", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 14, offset: sz);
            {sz += xde_string.serialize(dest, "name", sz); sz += xde_string.serialize(dest, p_name, sz);}
            {sz += xde_string.serialize(dest, "kr", sz); sz += xde_double.serialize(dest, p_kr, sz);}
            {sz += xde_string.serialize(dest, "kt", sz); sz += xde_double.serialize(dest, p_kt, sz);}
            {sz += xde_string.serialize(dest, "br", sz); sz += xde_double.serialize(dest, p_br, sz);}
            {sz += xde_string.serialize(dest, "bt", sz); sz += xde_double.serialize(dest, p_bt, sz);}
            {sz += xde_string.serialize(dest, "max_linear_velocity", sz); sz += xde_double.serialize(dest, p_max_linear_velocity, sz);}
            {sz += xde_string.serialize(dest, "max_angular_velocity", sz); sz += xde_double.serialize(dest, p_max_angular_velocity, sz);}
            {sz += xde_string.serialize(dest, "saturation_enabled", sz); sz += xde_bool.serialize(dest, p_saturation_enabled, sz);}
            {sz += xde_string.serialize(dest, "linear_saturation_threshold", sz); sz += xde_double.serialize(dest, p_linear_saturation_threshold, sz);}
            {sz += xde_string.serialize(dest, "angular_saturation_threshold", sz); sz += xde_double.serialize(dest, p_angular_saturation_threshold, sz);}
            {sz += xde_string.serialize(dest, "h_ic_0_t0", sz); sz += xde_displacementd.serialize(dest, p_h_ic_0_t0, sz);}
            {sz += xde_string.serialize(dest, "h_jc_0_t0", sz); sz += xde_displacementd.serialize(dest, p_h_jc_0_t0, sz);}
            {sz += xde_string.serialize(dest, "h_ref", sz); sz += xde_displacementd.serialize(dest, p_h_ref, sz);}
            {sz += xde_string.serialize(dest, "enabled_at_startup", sz); sz += xde_bool.serialize(dest, p_enabled_at_startup, sz);}

            // Returns a length, not an end position: with offset 10 and sz ending at 310, the
            // result is 300.
            return sz - offset;
        }

        /// <summary>
        /// Reads the exact layout serialize produces: each key string is read into a throwaway
        /// variable, and each map header count is overwritten without being checked. The input must
        /// therefore match that order. Returns the bytes consumed from offset.
        /// </summary>
        virtual public int deserialize (byte[] src, int offset) {
            int sz = offset;
            int cardinality = 0;
            string tempString0 = "";
            // One cardinality variable is reused for every header because no count is used
            // afterwards.
            sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality); // cardinality
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += xde_component_data.deserialize(src, ref m_xsm_component_data, sz);
            // The parent header is read as if the map were empty, as serialize writes it; no
            // entries are skipped after it.
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            // The references header precedes the single target_body pair read next.
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            {string tempString1="";sz += xde_string.deserialize(src, ref tempString1, sz); sz += xde_ref.deserialize(src, ref m_target_body_id, sz);}
            // The sub_components header is read with no entries after it, matching the empty map
            // serialize writes.
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            // After this header come the fourteen parameter pairs, in the same order as serialize.
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_string.deserialize(src, ref p_name, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_kr, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_kt, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_br, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_bt, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_max_linear_velocity, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_max_angular_velocity, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_bool.deserialize(src, ref p_saturation_enabled, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_linear_saturation_threshold, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_double.deserialize(src, ref p_angular_saturation_threshold, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_displacementd.deserialize(src, ref p_h_ic_0_t0, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_displacementd.deserialize(src, ref p_h_jc_0_t0, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_displacementd.deserialize(src, ref p_h_ref, sz);}
            {string prop_key = "";sz += xde_string.deserialize(src, ref prop_key, sz); sz += xde_bool.deserialize(src, ref p_enabled_at_startup, sz);}

            return sz - offset;
        }

        /// <summary>
        /// Must run after every component has been deserialized and registered with the client so
        /// the id can be looked up; the result is cast to RigidBody.
        /// </summary>
        virtual public void setup_references () {
            target_body = (RigidBody)m_client.getComponent(m_target_body_id);
        }

        /// <summary>
        /// The coupling consumes no published bytes, so it reports 0 bytes read.
        /// </summary>
        virtual public int update_state (byte[] buffer, int offset)
        {
            return 0;
        }

        // Subscribe API
        public void write_h_ref(Displacementd value, bool force = false)
        {
            // Until registration this returns without sending and without touching
            // h_ref_first_write, so the first call after registration still sends.
            if (!m_client.ComponentsRegistered) {
                // do not send anything before the components are registered
                return;
            }
            // Sends when forced, on the first write, or when the value differs from the stored
            // copy of the last sent value; otherwise it does nothing.
            if (force || value != previous_value_h_ref || h_ref_first_write)
            {
                // Cleared before sending, so only force or a changed value triggers later sends.
                h_ref_first_write = false;
                // Keep a copy of the last written value through a serialization
                // round trip, as there is no generic clone method for
                // serializable types.
                int size_h_ref = xde_displacementd.size(ref value);
                // Grows the scratch buffer only when this value needs more bytes than it holds.
                if (clone_h_ref.Length < size_h_ref) {
                    clone_h_ref = new byte[size_h_ref];
                }
                // The stored copy is refreshed before the send, so it holds the value being sent
                // even if the caller later changes its own object.
                xde_displacementd.serialize(clone_h_ref, value, 0);
                xde_displacementd.deserialize(clone_h_ref, ref previous_value_h_ref, 0);

                // Sent under the subscription key built in the constructor.
                m_client.XsmClient.send_subscribe (subscription_key_h_ref, value);
            }
        }

        /// <summary>
        /// Each operation wrapper invokes onOperationStarted with the operation name, awaits the
        /// remote call on its key, then invokes onOperationEnded with the same name. If the awaited
        /// call throws, onOperationEnded is not invoked for that name.
        /// </summary>
        public async Task<bool> call_enableAsync() {
            m_client.onOperationStarted.Invoke ("enable");
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_enable);
            m_client.onOperationEnded.Invoke ("enable");
            return ret;
        }
        /// <summary>
        /// Returns the int result of the remote call unchanged.
        /// </summary>
        public async Task<int> call_set_H_ic_iAsync(Displacementd arg_1) {
            m_client.onOperationStarted.Invoke ("set_H_ic_i");
            var ret = await m_client.XsmClient.call_operation<int, Displacementd>(op_key_set_H_ic_i, arg_1);
            m_client.onOperationEnded.Invoke ("set_H_ic_i");
            return ret;
        }
        /// <summary>
        /// Passes the long argument unchanged to the remote operation and returns its bool result.
        /// </summary>
        public async Task<bool> call_set_targetAsync(long arg_1) {
            m_client.onOperationStarted.Invoke ("set_target");
            var ret = await m_client.XsmClient.call_operation<bool, long>(op_key_set_target, arg_1);
            m_client.onOperationEnded.Invoke ("set_target");
            return ret;
        }
        /// <summary>
        /// Takes no arguments and returns the remote bool result.
        /// </summary>
        public async Task<bool> call_enabledAsync() {
            m_client.onOperationStarted.Invoke ("enabled");
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_enabled);
            m_client.onOperationEnded.Invoke ("enabled");
            return ret;
        }
        /// <summary>
        /// Same pattern as call_enableAsync, using the disable key.
        /// </summary>
        public async Task<bool> call_disableAsync() {
            m_client.onOperationStarted.Invoke ("disable");
            var ret = await m_client.XsmClient.call_operation<bool>(op_key_disable);
            m_client.onOperationEnded.Invoke ("disable");
            return ret;
        }
        /// <summary>
        /// Same shape as call_set_H_ic_iAsync, using the set_H_ref key.
        /// </summary>
        public async Task<int> call_set_H_refAsync(Displacementd arg_1) {
            m_client.onOperationStarted.Invoke ("set_H_ref");
            var ret = await m_client.XsmClient.call_operation<int, Displacementd>(op_key_set_H_ref, arg_1);
            m_client.onOperationEnded.Invoke ("set_H_ref");
            return ret;
        }
        /// <summary>
        /// Same shape as call_set_H_ic_iAsync, using the set_H_jc_j key.
        /// </summary>
        public async Task<int> call_set_H_jc_jAsync(Displacementd arg_1) {
            m_client.onOperationStarted.Invoke ("set_H_jc_j");
            var ret = await m_client.XsmClient.call_operation<int, Displacementd>(op_key_set_H_jc_j, arg_1);
            m_client.onOperationEnded.Invoke ("set_H_jc_j");
            return ret;
        }
        /// <summary>
        /// The four doubles are passed to the remote call in the order given.
        /// </summary>
        public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2, double arg_3, double arg_4) {
            m_client.onOperationStarted.Invoke ("set_gains");
            var ret = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_set_gains, arg_1, arg_2, arg_3, arg_4);
            m_client.onOperationEnded.Invoke ("set_gains");
            return ret;
        }
    }

    /// <summary>
    /// Client proxy that points at one coupling and receives a published wrench; it has no
    /// parameters, no subscriptions and no operations.
    /// </summary>
    public class CartesianPDCouplingMonitor : IClientComponent
    {
        /// <summary>
        /// Null until setup_references resolves m_coupling_id; when it is null, size and serialize
        /// write -1 as the reference.
        /// </summary>
        public CartesianPDCoupling coupling;

        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;

        public long getId() {
            return m_id;
        }

        public int getClientId() {
            return m_client_id;
        }

        public void setClientId(int id) {
            m_client_id = id;
        }

        public static string Type
        {
            get
            {
                return "core/CartesianPDCouplingMonitor";
            }
        }

        virtual public string getType() {
            return Type;
        }

        public void FillComponentData(component_data data) {
            m_xsm_component_data = data;
        }

        // xsm ref properties
        public long m_coupling_id = -1;
        /// <summary>
        /// Written first by serialize, and replaced by FillComponentData or deserialize.
        /// </summary>
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        // Published data
        private bool new_published = false;
        /// <summary>
        /// Latest wrench read by update_state; it keeps its default value until the first update
        /// arrives.
        /// </summary>
        xde.unity.math.Wrench m_published_wrench = xde_wrenchd.default_value();

        /// <summary>
        /// Builds no keys, because the monitor only reads state published to it.
        /// </summary>
        public CartesianPDCouplingMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            coupling = null;
        }

        virtual public List<IClientComponent> getSubComponents() {
            return new List<IClientComponent>() { };
        }

        virtual public List<string> getSubComponentsEntities() {
            return new List<string>() { };
        }

        /// <summary>
        /// Uses the same five-entry layout as the coupling, with coupling as the single reference
        /// and an empty parameters map.
        /// </summary>
        virtual public int size () {
            int offset = 0;
            offset += almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 5); // cardinality
            {string str="component_data"; offset += xde_string.size(v: ref str) + xde_component_data.size(v:ref m_xsm_component_data);}
            {string str="parent"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 0);}
            {string str="references"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 1);}
            {string str="coupling"; offset += xde_string.size(v: ref str); long coupling_ref = coupling != null ? coupling.getId() : -1; offset += xde_ref.size(v: ref coupling_ref);}
            {string str="sub_components"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 0);}
            {string str="parameters"; offset += xde_string.size(v: ref str) + almedor.serialization.msgpack.xsm_headers.headerSize3(msg_size: 0);}

            return offset;
        }

        /// <summary>
        /// Writes the same layout that size() counts and returns the bytes written from offset.
        /// </summary>
        virtual public int serialize (byte[] dest, int offset) {
            int sz = offset;

            sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 5, offset: sz); // cardinality
            sz += xde_string.serialize(dest, "component_data", sz); sz += xde_component_data.serialize(dest, m_xsm_component_data, sz);
            sz += xde_string.serialize(dest, "parent", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 0, offset: sz);
            sz += xde_string.serialize(dest, "references", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 1, offset: sz);
            {sz += xde_string.serialize(dest, "coupling", sz); long coupling_ref = coupling != null ? coupling.getId() : -1; sz += xde_ref.serialize(dest, coupling_ref, sz);}
            sz += xde_string.serialize(dest, "sub_components", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 0, offset: sz);
            // The parameters map is always empty for the monitor.
            sz += xde_string.serialize(dest, "parameters", sz); sz += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, msg_size: 0, offset: sz);

            return sz - offset;
        }

        /// <summary>
        /// Reads by position like the coupling version; only component_data and the coupling id are
        /// kept.
        /// </summary>
        virtual public int deserialize (byte[] src, int offset) {
            int sz = offset;
            int cardinality = 0;
            string tempString0 = "";
            sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality); // cardinality
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += xde_component_data.deserialize(src, ref m_xsm_component_data, sz);
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            {string tempString1="";sz += xde_string.deserialize(src, ref tempString1, sz); sz += xde_ref.deserialize(src, ref m_coupling_id, sz);}
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);
            sz += xde_string.deserialize(src, ref tempString0, sz); sz += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, sz, ref cardinality);

            return sz - offset;
        }

        /// <summary>
        /// The referenced component must be a CartesianPDCoupling for this cast to succeed; call
        /// this after all components are registered.
        /// </summary>
        virtual public void setup_references () {
            coupling = (CartesianPDCoupling)m_client.getComponent(m_coupling_id);
        }

        /// <summary>
        /// Reads from buffer at offset an array header, whose count is discarded, followed by one
        /// wrench. It returns position, the header length plus the wrench length, so the caller can
        /// advance its own cursor.
        /// </summary>
        virtual public int update_state (byte[] buffer, int offset)
        {
            int position = 0;

            int array_header = 0;
            position += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset+position, ref array_header); //drop header
            position += xde_wrenchd.deserialize (buffer, ref m_published_wrench, offset+position);

            return position;
        }

        // Let the user know the component was successfully updated
        public bool Published {
            // Nothing in this class sets the flag; outside code reads and writes it through this
            // property.
            get { return new_published; }
            set { new_published = value; }
        }

        // Read API
        public void read_wrench(ref xde.unity.math.Wrench value)
        {
            // Returns the wrench stored by the last update_state; no call to the server is made.
            value = m_published_wrench;
        }
    }
}
