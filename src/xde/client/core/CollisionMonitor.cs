/*
 * Holds the state of one collision monitor component for an XdeClient: its five parameters, a link
 * to a CollisionRuleSet, and the latest interference and contact results. size, serialize and
 * deserialize walk the same five top-level entries in the same order, and deserialize relies on
 * that order rather than on the keys. The rules link travels as a numeric id; deserialize stores
 * it in m_rules_id, and setup_references must run afterwards to turn it back into an object
 * through the owning client. update_state replaces the stored results that the read_ methods hand
 * out, and the call_ methods forward commands as named operations through the client's XsmClient.
 */
using System.Collections.Generic;
using System;
using almedor;
using almedor.serialization.msgpack;
using xde_types;
using System.Threading.Tasks;
namespace xde.client.core {
    public class CollisionMonitor: IClientComponent {
        /// <summary>
        /// Rule set this monitor refers to; null until setup_references resolves it, and while null
        /// it is written as the id -1.
        /// </summary>
        public CollisionRuleSet rules;
        protected long m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Separate from m_id: m_id names the component in operation keys and references, while
        /// this number is only stored and returned through setClientId and getClientId.
        /// </summary>
        protected int m_client_id; 
        /// <summary>
        /// Full operation keys, built once in the constructor from m_id so each call reuses the
        /// same string.
        /// </summary>
        string op_key_update_monitored_elements;
        string op_key_enable_group_monitoring;
        string op_key_enable_body_monitoring;
        string op_key_set_filter;
        string op_key_set_tolerance;
        string op_key_set_type;
        string op_key_enable_bodybody_monitoring;
        string op_key_enable_monitoring;
        string op_key_enable_groupgroup_monitoring;
        /// <summary>
        /// Backing flag for Published; this class only stores and returns it.
        /// </summary>
        bool new_published;
        public long getId() {
            return m_id;
        }
        public int getClientId() {
            return m_client_id;
        }
        public void setClientId(int id) {
            m_client_id = id;
        }
        /// <summary>
        /// Type tag returned by getType unless a subclass overrides it.
        /// </summary>
        public static new string Type {
            get {
                return "core/CollisionMonitor";
            }
        }
        public virtual string getType() {
            return Type;
        }
        /// <summary>
        /// Replaces the component_data block that serialize writes first.
        /// </summary>
        public void FillComponentData(component_data data) {
            m_xsm_component_data = data;
        }
        /// <summary>
        /// The five parameters written under the parameters entry, each starting from its type's
        /// default value.
        /// </summary>
        public xde_types.core.monitoring_type p_mtype= xde_types.core.xde_monitoring_type.default_value();
        public xde_types.core.monitoring_filter p_mfilter= xde_types.core.xde_monitoring_filter.default_value();
        public xde_types.core.monitored_elements p_elements= xde_types.core.xde_monitored_elements.default_value();
        public bool p_monitoring_enabled= xde_bool.default_value();
        public float p_tolerance= xde_float.default_value();
        /// <summary>
        /// Rules id read by deserialize and consumed by setup_references; it stays -1 until a
        /// deserialize call sets it.
        /// </summary>
        public long m_rules_id = -1;
        protected component_data m_xsm_component_data = xde_component_data.default_value();
        /// <summary>
        /// Last results read by update_state; they keep their defaults until the first update is
        /// read.
        /// </summary>
        xde_types.core.interference_list m_published_interferenceResult = xde_types.core.xde_interference_list.default_value();
        xde_types.core.group_contact_events m_published_contactPoints = xde_types.core.xde_group_contact_events.default_value();
        public CollisionMonitor(XdeClient client, long id) {
            m_client = client;
            m_id = id;
            rules = null;

            // For example, id 7 gives the key
            // xsm.core.CollisionMonitor.7.operation.update_monitored_elements.
            op_key_update_monitored_elements = "xsm.core.CollisionMonitor."+getId()+".operation.update_monitored_elements";
            op_key_enable_group_monitoring = "xsm.core.CollisionMonitor."+getId()+".operation.enable_group_monitoring";
            op_key_enable_body_monitoring = "xsm.core.CollisionMonitor."+getId()+".operation.enable_body_monitoring";
            op_key_set_filter = "xsm.core.CollisionMonitor."+getId()+".operation.set_filter";
            op_key_set_tolerance = "xsm.core.CollisionMonitor."+getId()+".operation.set_tolerance";
            op_key_set_type = "xsm.core.CollisionMonitor."+getId()+".operation.set_type";
            op_key_enable_bodybody_monitoring = "xsm.core.CollisionMonitor."+getId()+".operation.enable_bodybody_monitoring";
            op_key_enable_monitoring = "xsm.core.CollisionMonitor."+getId()+".operation.enable_monitoring";
            op_key_enable_groupgroup_monitoring = "xsm.core.CollisionMonitor."+getId()+".operation.enable_groupgroup_monitoring";
    }
        /// <summary>
        /// Returns a new empty list on each call, so this component reports no children.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents() {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities() {
            return new List<string>();
        }
        /// <summary>
        /// Predicts the exact number of bytes serialize will write by adding the same headers, key
        /// strings and values in the same order, so any change to serialize must be mirrored here.
        /// </summary>
        public virtual int size() {
            int outsize = 0;
            // Top-level map of five entries: component_data, parent, references, sub_components
            // and parameters.
            outsize += xsm_headers.headerSize3(5);
            string strbuf="component_data";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_component_data.size(ref m_xsm_component_data);
            strbuf="parent";
            outsize += xde_string.size(ref strbuf);
            // parent and sub_components are empty maps, counted as headers with zero entries.
            outsize += xsm_headers.headerSize3(0);
            strbuf="references";
            outsize += xde_string.size(ref strbuf);
            outsize += xsm_headers.headerSize3(1);
            strbuf="rules";
            outsize += xde_string.size(ref strbuf);
            // Same -1 fallback as serialize, so the value counted is the one that is later
            // written.
            long rulesRef = (rules!=null)? rules.getId(): -1;
            outsize += xde_ref.size(ref rulesRef);
            strbuf="sub_components";
            outsize += xde_string.size(ref strbuf);
            outsize += xsm_headers.headerSize3(0);
            strbuf="parameters";
            outsize += xde_string.size(ref strbuf);
            outsize += xsm_headers.headerSize3(5);
            strbuf="mtype";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_types.core.xde_monitoring_type.size(ref p_mtype);
            strbuf="mfilter";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_types.core.xde_monitoring_filter.size(ref p_mfilter);
            strbuf="elements";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_types.core.xde_monitored_elements.size(ref p_elements);
            strbuf="monitoring_enabled";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_bool.size(ref p_monitoring_enabled);
            strbuf="tolerance";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_float.size(ref p_tolerance);

            return outsize;
        }
        /// <summary>
        /// Writes the component into dest starting at offset and returns the number of bytes
        /// written, not the end position; for example, a write that starts at offset 10 and ends at
        /// 58 returns 48. size() gives the room this needs.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset) {
            int outsize = offset;
             // Serialize header
             outsize += xsm_headers.serializeMapHeader(dest, 5, outsize);
             outsize += xde_string.serialize(dest, "component_data", outsize);
             outsize += xde_component_data.serialize(dest, m_xsm_component_data, outsize);
             outsize += xde_string.serialize(dest, "parent", outsize);
             outsize += xsm_headers.serializeMapHeader(dest, 0, outsize);
             outsize += xde_string.serialize(dest, "references", outsize);
             outsize += xsm_headers.serializeMapHeader(dest, 1, outsize);
             outsize += xde_string.serialize(dest, "rules", outsize);
            // The reference comes from the live rules object, not from m_rules_id, so after a
            // deserialize the real id is written only once setup_references has run; before that,
            // a null rules gives -1.
            long rulesRef = (rules!=null)? rules.getId(): -1;
            outsize += xde_ref.serialize(dest, rulesRef, outsize);
            outsize += xde_string.serialize(dest, "sub_components", outsize);
            outsize += xsm_headers.serializeMapHeader(dest, 0, outsize);
            outsize += xde_string.serialize(dest, "parameters", outsize);
            // Nested map of the five parameters, in the order deserialize expects.
            outsize += xsm_headers.serializeMapHeader(dest, 5, outsize);
            outsize += xde_string.serialize(dest, "mtype", outsize);
            outsize += xde_types.core.xde_monitoring_type.serialize(dest, p_mtype, outsize);
            outsize += xde_string.serialize(dest, "mfilter", outsize);
            outsize += xde_types.core.xde_monitoring_filter.serialize(dest, p_mfilter, outsize);
            outsize += xde_string.serialize(dest, "elements", outsize);
            outsize += xde_types.core.xde_monitored_elements.serialize(dest, p_elements, outsize);
            outsize += xde_string.serialize(dest, "monitoring_enabled", outsize);
            outsize += xde_bool.serialize(dest, p_monitoring_enabled, outsize);
            outsize += xde_string.serialize(dest, "tolerance", outsize);
            outsize += xde_float.serialize(dest, p_tolerance, outsize);

             return outsize - offset;
        }
        /// <summary>
        /// Reads a buffer laid out by serialize and returns the number of bytes consumed from
        /// offset. Key strings and map counts are read only to step past them, and values are taken
        /// by position, so entries in another order or with other counts would be misread.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset) {
            int outoffset = offset;
            int count = 0;
            string key = "" ;
             // Deserialize header
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xde_component_data.deserialize(src, ref m_xsm_component_data, outoffset);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             // The references map is taken to hold only the rules entry; its key is read into
             // strbuf and skipped.
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
            string strbuf = "";
             outoffset += xde_string.deserialize(src, ref strbuf, outoffset);
             // Only the id is stored here; the rules field keeps its previous object until
             // setup_references runs.
             outoffset += xde_ref.deserialize(src, ref m_rules_id, outoffset);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
            string key2 = "" ;
             outoffset += xde_string.deserialize(src, ref key2, outoffset);
             outoffset += xde_types.core.xde_monitoring_type.deserialize(src, ref p_mtype, outoffset);
             outoffset += xde_string.deserialize(src, ref key2, outoffset);
             outoffset += xde_types.core.xde_monitoring_filter.deserialize(src, ref p_mfilter, outoffset);
             outoffset += xde_string.deserialize(src, ref key2, outoffset);
             outoffset += xde_types.core.xde_monitored_elements.deserialize(src, ref p_elements, outoffset);
             outoffset += xde_string.deserialize(src, ref key2, outoffset);
             outoffset += xde_bool.deserialize(src, ref p_monitoring_enabled, outoffset);
             outoffset += xde_string.deserialize(src, ref key2, outoffset);
             outoffset += xde_float.deserialize(src, ref p_tolerance, outoffset);

             return outoffset - offset;
        }
        // Below this we can add custom utility functions

        public virtual void setup_references() {
            // Looks up m_rules_id through the owning client and casts the result to
            // CollisionRuleSet; until this runs after a deserialize, rules still holds its
            // previous object.
            rules=(CollisionRuleSet)m_client.getComponent(m_rules_id);
        }

        /// <summary>
        /// Reads a state buffer from offset, made of an array header followed by the interference
        /// list and then the contact events, and returns the number of bytes read, counted from
        /// offset.
        /// </summary>
        public virtual int update_state(byte[] buffer,int offset) {
            var curIndex = 0;
            int arraysize=0;
            // The array count lands in arraysize and is not checked; the two results are read in
            // this fixed order.
            curIndex += xsm_headers.deserializeArrayHeader(buffer, offset+curIndex, ref arraysize);
            curIndex += xde_types.core.xde_interference_list.deserialize(buffer, ref m_published_interferenceResult, offset+curIndex);
            curIndex += xde_types.core.xde_group_contact_events.deserialize(buffer, ref m_published_contactPoints, offset+curIndex);
            return curIndex;
        }
        /// <summary>
        /// Plain flag holder; nothing in this class sets or reads it apart from this property.
        /// </summary>
        public bool Published {
            set {
                new_published = value;
            }
            get {
                return new_published;
            }
        }
        /// <summary>
        /// Hands out the value stored by the last update_state, or the field default before any
        /// update.
        /// </summary>
        public void read_interferenceResult(ref xde_types.core.interference_list value) {
            value = m_published_interferenceResult;
        }
        public void read_contactPoints(ref xde_types.core.group_contact_events value) {
            value = m_published_contactPoints;
        }
        /// <summary>
        /// Raises onOperationStarted, awaits the update_monitored_elements operation keyed by this
        /// monitor's id, raises onOperationEnded and returns the bool result; the other call_
        /// methods follow the same pattern with their own key and arguments.
        /// </summary>
        public async Task<bool> call_update_monitored_elementsAsync(xde_types.core.monitored_elements arg_1) {
            m_client.onOperationStarted.Invoke("update_monitored_elements");
            var result = await m_client.XsmClient.call_operation<bool, xde_types.core.monitored_elements>(op_key_update_monitored_elements, arg_1);
            m_client.onOperationEnded.Invoke("update_monitored_elements");
            return result;
        }

        public async Task<bool> call_enable_group_monitoringAsync(int arg_1, bool arg_2) {
            m_client.onOperationStarted.Invoke("enable_group_monitoring");
            var result = await m_client.XsmClient.call_operation<bool, int, bool>(op_key_enable_group_monitoring, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("enable_group_monitoring");
            return result;
        }

        /// <summary>
        /// Here arg_1 is a long, unlike the int taken by the group variant, and it is passed on
        /// unchanged.
        /// </summary>
        public async Task<bool> call_enable_body_monitoringAsync(long arg_1, bool arg_2) {
            m_client.onOperationStarted.Invoke("enable_body_monitoring");
            var result = await m_client.XsmClient.call_operation<bool, long, bool>(op_key_enable_body_monitoring, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("enable_body_monitoring");
            return result;
        }

        public async Task<bool> call_set_filterAsync(xde_types.core.monitoring_filter arg_1) {
            m_client.onOperationStarted.Invoke("set_filter");
            var result = await m_client.XsmClient.call_operation<bool, xde_types.core.monitoring_filter>(op_key_set_filter, arg_1);
            m_client.onOperationEnded.Invoke("set_filter");
            return result;
        }

        public async Task<bool> call_set_toleranceAsync(float arg_1) {
            m_client.onOperationStarted.Invoke("set_tolerance");
            var result = await m_client.XsmClient.call_operation<bool, float>(op_key_set_tolerance, arg_1);
            m_client.onOperationEnded.Invoke("set_tolerance");
            return result;
        }

        public async Task<bool> call_set_typeAsync(xde_types.core.monitoring_type arg_1) {
            m_client.onOperationStarted.Invoke("set_type");
            var result = await m_client.XsmClient.call_operation<bool, xde_types.core.monitoring_type>(op_key_set_type, arg_1);
            m_client.onOperationEnded.Invoke("set_type");
            return result;
        }

        /// <summary>
        /// Both long arguments and the bool are sent in the order given.
        /// </summary>
        public async Task<bool> call_enable_bodybody_monitoringAsync(long arg_1, long arg_2, bool arg_3) {
            m_client.onOperationStarted.Invoke("enable_bodybody_monitoring");
            var result = await m_client.XsmClient.call_operation<bool, long, long, bool>(op_key_enable_bodybody_monitoring, arg_1, arg_2, arg_3);
            m_client.onOperationEnded.Invoke("enable_bodybody_monitoring");
            return result;
        }

        public async Task<bool> call_enable_monitoringAsync(bool arg_1) {
            m_client.onOperationStarted.Invoke("enable_monitoring");
            var result = await m_client.XsmClient.call_operation<bool, bool>(op_key_enable_monitoring, arg_1);
            m_client.onOperationEnded.Invoke("enable_monitoring");
            return result;
        }

        /// <summary>
        /// Same shape as the body-pair call, but the first two values are ints.
        /// </summary>
        public async Task<bool> call_enable_groupgroup_monitoringAsync(int arg_1, int arg_2, bool arg_3) {
            m_client.onOperationStarted.Invoke("enable_groupgroup_monitoring");
            var result = await m_client.XsmClient.call_operation<bool, int, int, bool>(op_key_enable_groupgroup_monitoring, arg_1, arg_2, arg_3);
            m_client.onOperationEnded.Invoke("enable_groupgroup_monitoring");
            return result;
        }
}
}
