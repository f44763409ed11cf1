/*
 * Holds references to an HttpGetter, one WeldableJoint and a list of RigidBody parts, plus four
 * part-state parameters. It converts them to and from a msgpack-style byte map and starts weld and
 * unweld operations on the client. size() must predict serialize()'s byte count by walking the
 * same five top-level entries in the same order, and deserialize() reads that order back by
 * position, keeping references only as ids. setup_references() then turns the ids into objects;
 * because size() and serialize() read the live references, it must run between deserialize() and
 * any re-serialization. The two async calls send per-instance operation keys built in the
 * constructor and wrap each call in started and ended notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor;
using UnityEngine;
using xde_types;

namespace xde.client.core
{
    public class WsToWeldableJoint : WsComponent
    {
        public HttpGetter httpGetter;
        public WeldableJoint part;
        /// <summary>
        /// Rebuilt by setup_references, index for index from m_assemblyParts_id; an entry may be
        /// null, and each null is written out as id -1.
        /// </summary>
        public List<RigidBody> assemblyParts;

        /// <summary>
        /// Operation keys built once in the constructor from this component's id, one for each
        /// async call.
        /// </summary>
        private string op_key_weld;
        private string op_key_unweld;

        /// <summary>
        /// Backing field for Published; it starts false and nothing else in this class touches it.
        /// </summary>
        private bool new_published;

        /// <summary>
        /// Type key for this component class; getType returns the same string, so every instance
        /// reports it.
        /// </summary>
        public static string Type
        {
            get
            {
                return "core/WsToWeldableJoint";
            }
        }

        public override string getType()
        {
            return Type;
        }
        /// <summary>
        /// Replaces the component_data block that size, serialize and deserialize handle as the
        /// first top-level map entry.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Written under parameters in this order and read back by position. part_tolerance is a
        /// float rather than a double, so its size and codec come from xde_float.
        /// </summary>
        public string p_part_state_pointer = xde_string.default_value();
        public double p_part_state_scale = xde_double.default_value();
        public double p_part_state_offset = xde_double.default_value();
        public float p_part_tolerance = xde_float.default_value();

        /// <summary>
        /// Ids filled by deserialize and consumed by setup_references; size and serialize never
        /// read them and take ids from the live references instead.
        /// </summary>
        public long m_httpGetter_id = -1;
        public long m_part_id = -1;
        /// <summary>
        /// Holds one id per array element in wire order; setup_references reads it to rebuild
        /// assemblyParts.
        /// </summary>
        public List<long> m_assemblyParts_id;
        /// <summary>
        /// Creates both lists empty so that size, serialize and deserialize can use them at once,
        /// and builds the two operation keys from getId().
        /// </summary>
        public WsToWeldableJoint(XdeClient client, long id) : base(client, id)
        {
            httpGetter = null;
            part = null;
            assemblyParts = new List<RigidBody>();
            m_assemblyParts_id = new List<long>();
            // For example, an id of 42 gives the weld key
            // xsm.core.WsToWeldableJoint.42.operation.weld.
            op_key_weld = "xsm.core.WsToWeldableJoint." + getId().ToString() + ".operation.weld";
            op_key_unweld = "xsm.core.WsToWeldableJoint." + getId().ToString() + ".operation.unweld";
        }

        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Mirrors serialize term by term. The assemblyParts entry varies with the list: three
        /// parts add one header for length 3 plus three ref sizes, and a null part is counted as id
        /// -1.
        /// </summary>
        public override int size()
        {
            int _size = 0;
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __component_data = "component_data";
            _size += xde_string.size(ref __component_data);
            _size += xde_component_data.size(ref m_xsm_component_data);
            string __parent = "parent";
            _size += xde_string.size(ref __parent);
            _size += base.size();
            string __references = "references";
            _size += xde_string.size(ref __references);
            // Three references: httpGetter, part and assemblyParts.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
            string __httpGetter = "httpGetter";
            _size += xde_string.size(ref __httpGetter);
            long _m_httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
            _size += xde_ref.size(ref _m_httpGetter_id);
            string __part = "part";
            _size += xde_string.size(ref __part);
            long _m_part_id = part != null ? part.getId() : -1;
            _size += xde_ref.size(ref _m_part_id);
            string __assemblyParts = "assemblyParts";
            _size += xde_string.size(ref __assemblyParts);
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(assemblyParts.Count);
            for (int i= 0; i < assemblyParts.Count; i++)
            {
                long _m_assemblyParts_id = assemblyParts[i] != null ? assemblyParts[i].getId() : -1;
                _size += xde_ref.size(ref _m_assemblyParts_id);
            }
            string __sub_components = "sub_components";
            _size += xde_string.size(ref __sub_components);
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            string __parameters = "parameters";
            _size += xde_string.size(ref __parameters);
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
            string __part_state_pointer = "part_state_pointer";
            _size += xde_string.size(ref __part_state_pointer);
            _size += xde_string.size(ref p_part_state_pointer);
            string __part_state_scale = "part_state_scale";
            _size += xde_string.size(ref __part_state_scale);
            _size += xde_double.size(ref p_part_state_scale);
            string __part_state_offset = "part_state_offset";
            _size += xde_string.size(ref __part_state_offset);
            _size += xde_double.size(ref p_part_state_offset);
            string __part_tolerance = "part_tolerance";
            _size += xde_string.size(ref __part_tolerance);
            _size += xde_float.size(ref p_part_tolerance);
            return _size;
        }
        /// <summary>
        /// Writes from offset onward and returns the number of bytes written; dest needs at least
        /// size() bytes free past offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int d_offset = offset;
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d_offset);
            d_offset += xde_string.serialize(dest, "component_data", d_offset);
            d_offset += xde_component_data.serialize(dest, m_xsm_component_data, d_offset);
            d_offset += xde_string.serialize(dest, "parent", d_offset);
            d_offset += base.serialize(dest, d_offset);
            d_offset += xde_string.serialize(dest, "references", d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, d_offset);
            d_offset += xde_string.serialize(dest, "httpGetter", d_offset);
            long _m_httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
            d_offset += xde_ref.serialize(dest, _m_httpGetter_id, d_offset);
            d_offset += xde_string.serialize(dest, "part", d_offset);
            long _m_part_id = part != null ? part.getId() : -1;
            d_offset += xde_ref.serialize(dest, _m_part_id, d_offset);
            d_offset += xde_string.serialize(dest, "assemblyParts", d_offset);
            // The count is taken once so that the array header and the loop agree on the number of
            // elements.
            int len_assemblyParts = assemblyParts.Count;
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, len_assemblyParts, d_offset);
            for (int i= 0; i < len_assemblyParts; i++)
            {
                // A null list entry keeps its slot as -1, so positions in the array stay aligned
                // with the list.
                long _m_assemblyParts_id = assemblyParts[i] != null ? assemblyParts[i].getId() : -1;
                d_offset += xde_ref.serialize(dest, _m_assemblyParts_id, d_offset);
            }
            d_offset += xde_string.serialize(dest, "sub_components", d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d_offset);
            d_offset += xde_string.serialize(dest, "parameters", d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, d_offset);
            d_offset += xde_string.serialize(dest, "part_state_pointer", d_offset);
            d_offset += xde_string.serialize(dest, p_part_state_pointer, d_offset);
            d_offset += xde_string.serialize(dest, "part_state_scale", d_offset);
            d_offset += xde_double.serialize(dest, p_part_state_scale, d_offset);
            d_offset += xde_string.serialize(dest, "part_state_offset", d_offset);
            d_offset += xde_double.serialize(dest, p_part_state_offset, d_offset);
            d_offset += xde_string.serialize(dest, "part_tolerance", d_offset);
            d_offset += xde_float.serialize(dest, p_part_tolerance, d_offset);
            return d_offset - offset;
        }
        /// <summary>
        /// Reads every key into a scratch string and discards it, and ignores map lengths, so the
        /// fields must arrive in exactly serialize's order. Returns the number of bytes consumed.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int d_offset = offset;
            int __lmap = 0;
            string __key = "";
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, d_offset);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += base.deserialize(src, d_offset);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            string __ref_key = "";
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            d_offset += xde_ref.deserialize(src, ref m_httpGetter_id, d_offset);
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            d_offset += xde_ref.deserialize(src, ref m_part_id, d_offset);
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            // The array header overwrites this with the element count; a count of 0 skips the loop
            // and leaves the id list empty.
            int len_assemblyParts = -1;
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, d_offset, ref len_assemblyParts);
            long __assemblyParts_id = -1;
            // Grows the capacity only when it is too small, so a long list is allocated once; the
            // capacity is never reduced, and Clear then drops the ids from the previous read.
            if (m_assemblyParts_id.Capacity < len_assemblyParts)
            {
                m_assemblyParts_id.Capacity = len_assemblyParts;
            }
            m_assemblyParts_id.Clear();
            for (int __i = 0; __i < len_assemblyParts; __i++)
            {
                // The same scratch long is reused for each element; Add stores its current value,
                // so each list entry keeps its own id.
                d_offset += xde_ref.deserialize(src, ref __assemblyParts_id, d_offset);
                m_assemblyParts_id.Add(__assemblyParts_id);
            }
            // Reads the sub_components header but no entries, which matches the empty map that
            // serialize writes.
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            string __params_key = "";
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_string.deserialize(src, ref p_part_state_pointer, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_double.deserialize(src, ref p_part_state_scale, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_double.deserialize(src, ref p_part_state_offset, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_float.deserialize(src, ref p_part_tolerance, d_offset);
            return d_offset - offset;
        }
        /// <summary>
        /// Clears assemblyParts, then fills it from the stored ids. Calling this twice leaves only
        /// the entries from the last call. A -1 id is passed to
        /// getComponent as it is.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            httpGetter = (HttpGetter) m_client.getComponent(m_httpGetter_id);
            // Each explicit cast here and in the loop throws InvalidCastException if an id maps to
            // a component of another type.
            part = (WeldableJoint) m_client.getComponent(m_part_id);
            int len_assemblyParts = this.m_assemblyParts_id.Count;
            assemblyParts.Clear();
            for (int __i = 0; __i < len_assemblyParts; __i++)
            {
                assemblyParts.Add((RigidBody) m_client.getComponent(m_assemblyParts_id[__i]));
            }
        }
        /// <summary>
        /// Consumes no bytes of buffer and changes no state, so a caller that advances by the
        /// return value stays at offset.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

        /// <summary>
        /// Plain get and set over new_published, with no side effects.
        /// </summary>
        public bool Published
        {
            get
            {
                return new_published;
            }
            set
            {
                new_published = value;
            }
        }

    /// <summary>
    /// Raises onOperationStarted, awaits the boolean result of the weld operation under this
    /// instance's key, then raises onOperationEnded. If the awaited call throws, the exception
    /// reaches the caller and onOperationEnded is not raised.
    /// </summary>
    public async Task<bool> call_weldAsync()
    {
        m_client.onOperationStarted.Invoke("weld");
        bool _result = await m_client.XsmClient.call_operation<bool>(op_key_weld);
        m_client.onOperationEnded.Invoke("weld");
        return _result;
    }

    /// <summary>
    /// Follows the same sequence as call_weldAsync, using the unweld key and passing the name
    /// unweld to both notifications.
    /// </summary>
    public async Task<bool> call_unweldAsync()
    {
        m_client.onOperationStarted.Invoke("unweld");
        bool _result = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
        m_client.onOperationEnded.Invoke("unweld");
        return _result;
    }
    }
}
