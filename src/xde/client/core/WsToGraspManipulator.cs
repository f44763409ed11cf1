/*
 * Mirrors a grasping component on the client. It holds an HTTP getter, a gripper body, lists of
 * part bodies and part joints, and five parameters. size, serialize and deserialize all walk one
 * fixed layout: a five-entry map of component_data, parent, references, sub_components and
 * parameters. deserialize stores only numeric ids for the references, so setup_references has to
 * run after it to turn those ids into component objects through the client. call_graspAsync and
 * call_ungraspAsync send operations keyed by this component's id and report them through the
 * client's started and ended events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor;
using UnityEngine;
using xde_types;

namespace xde.client.core
{
    /// <summary>
    /// Links a value read through an HTTP getter to a gripper body, its part bodies and their
    /// joints. It can ask the server to grasp or ungrasp.
    /// </summary>
    public class WsToGraspManipulator : WsComponent
    {
        /// <summary>
        /// Set only by setup_references from m_httpGetter_id. size and serialize read this object,
        /// not the stored id, and write -1 when it is null.
        /// </summary>
        public HttpGetter httpGetter;
        /// <summary>
        /// Resolved from m_gripper_id by setup_references and written as -1 when null, the same way
        /// as httpGetter.
        /// </summary>
        public RigidBody gripper;
        /// <summary>
        /// Entries may be null. Each null entry is written as a -1 ref, so the array length still
        /// equals the list count.
        /// </summary>
        public List<RigidBody> gripperParts;
        /// <summary>
        /// Filled in the same order as m_gripperPartsJoints_id. Every element is cast to Joint in
        /// setup_references.
        /// </summary>
        public List<Joint> gripperPartsJoints;

        /// <summary>
        /// Built once in the constructor from getId(). For id 7 the grasp key becomes
        /// "xsm.core.WsToGraspManipulator.7.operation.grasp".
        /// </summary>
        private string op_key_grasp;
        private string op_key_ungrasp;

        /// <summary>
        /// Backing field for Published. No other member of this class reads or writes it.
        /// </summary>
        private bool new_published;

        /// <summary>
        /// getType returns this same string, and the static form lets callers read it without an
        /// instance.
        /// </summary>
        public static string Type
        {
            get
            {
                return "core/WsToGraspManipulator";
            }
        }

        public override string getType()
        {
            return Type;
        }
        /// <summary>
        /// Replaces the value that size and serialize write under the component_data key and that
        /// deserialize overwrites.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// There are five parameters: a pointer string, a scale, an offset, a float tolerance and
        /// the weldParts flag. They are saved in this order.
        /// </summary>
        public string p_gripper_state_pointer = xde_string.default_value();
        public double p_gripper_state_scale = xde_double.default_value();
        public double p_gripper_state_offset = xde_double.default_value();
        public float p_gripper_tolerance = xde_float.default_value();
        public bool p_weldParts = xde_bool.default_value();

        /// <summary>
        /// Stays -1 until deserialize reads a ref into it. setup_references passes whatever value
        /// is stored to getComponent.
        /// </summary>
        public long m_httpGetter_id = -1;
        public long m_gripper_id = -1;
        /// <summary>
        /// The two id lists are kept separately. gripperParts and gripperPartsJoints are not
        /// required to be the same length anywhere in this code.
        /// </summary>
        public List<long> m_gripperParts_id;
        /// <summary>
        /// Holds the ids for gripperPartsJoints in array order, as deserialize read them.
        /// </summary>
        public List<long> m_gripperPartsJoints_id;
        /// <summary>
        /// All four lists start empty rather than null, so size and serialize can read Count before
        /// any load or setup.
        /// </summary>
        public WsToGraspManipulator(XdeClient client, long id) : base(client, id)
        {
            httpGetter = null;
            gripper = null;
            gripperParts = new List<RigidBody>();
            m_gripperParts_id = new List<long>();
            gripperPartsJoints = new List<Joint>();
            m_gripperPartsJoints_id = new List<long>();
            // getId() is called after the base constructor has run. The keys therefore carry the
            // id passed in, and they never change afterwards.
            op_key_grasp = "xsm.core.WsToGraspManipulator." + getId().ToString() + ".operation.grasp";
            op_key_ungrasp = "xsm.core.WsToGraspManipulator." + getId().ToString() + ".operation.ungrasp";
        }

        /// <summary>
        /// Returns a fresh empty list, which matches the empty sub_components map that serialize
        /// writes.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }

        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Must match serialize exactly. Both arrays add one header sized for their count plus one
        /// ref per entry, with null entries counted as -1.
        /// </summary>
        public override int size()
        {
            int _size = 0;
            // Five top-level entries: component_data, parent, references, sub_components and
            // parameters.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __component_data = "component_data";
            _size += xde_string.size(ref __component_data);
            _size += xde_component_data.size(ref m_xsm_component_data);
            string __parent = "parent";
            _size += xde_string.size(ref __parent);
            // The parent section is whatever base.size reports, so base.size and base.serialize
            // must agree for the total to be right.
            _size += base.size();
            string __references = "references";
            _size += xde_string.size(ref __references);
            // Four references: httpGetter, gripper and the two arrays.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
            string __httpGetter = "httpGetter";
            _size += xde_string.size(ref __httpGetter);
            // The id is worked out the same way serialize does it, null giving -1, so the ref
            // sizes here and the bytes written match.
            long _m_httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
            _size += xde_ref.size(ref _m_httpGetter_id);
            string __gripper = "gripper";
            _size += xde_string.size(ref __gripper);
            long _m_gripper_id = gripper != null ? gripper.getId() : -1;
            _size += xde_ref.size(ref _m_gripper_id);
            string __gripperParts = "gripperParts";
            _size += xde_string.size(ref __gripperParts);
            // The header size depends on the count. For example, two parts add a header sized for
            // 2 plus two ref sizes, and an empty list adds only the header for 0.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(gripperParts.Count);
            for (int i= 0; i < gripperParts.Count; i++)
            {
                long _m_gripperParts_id = gripperParts[i] != null ? gripperParts[i].getId() : -1;
                _size += xde_ref.size(ref _m_gripperParts_id);
            }
            string __gripperPartsJoints = "gripperPartsJoints";
            _size += xde_string.size(ref __gripperPartsJoints);
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(gripperPartsJoints.Count);
            for (int i= 0; i < gripperPartsJoints.Count; i++)
            {
                long _m_gripperPartsJoints_id = gripperPartsJoints[i] != null ? gripperPartsJoints[i].getId() : -1;
                _size += xde_ref.size(ref _m_gripperPartsJoints_id);
            }
            string __sub_components = "sub_components";
            _size += xde_string.size(ref __sub_components);
            // sub_components is written as an empty map, so only a header for a count of 0 is
            // added.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            string __parameters = "parameters";
            _size += xde_string.size(ref __parameters);
            // Five parameters. Keep this count in step with the header in serialize and the reads
            // in deserialize.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __gripper_state_pointer = "gripper_state_pointer";
            _size += xde_string.size(ref __gripper_state_pointer);
            _size += xde_string.size(ref p_gripper_state_pointer);
            string __gripper_state_scale = "gripper_state_scale";
            _size += xde_string.size(ref __gripper_state_scale);
            _size += xde_double.size(ref p_gripper_state_scale);
            string __gripper_state_offset = "gripper_state_offset";
            _size += xde_string.size(ref __gripper_state_offset);
            _size += xde_double.size(ref p_gripper_state_offset);
            string __gripper_tolerance = "gripper_tolerance";
            _size += xde_string.size(ref __gripper_tolerance);
            _size += xde_float.size(ref p_gripper_tolerance);
            string __weldParts = "weldParts";
            _size += xde_string.size(ref __weldParts);
            _size += xde_bool.size(ref p_weldParts);
            // The total is the exact number of bytes serialize writes for the same state.
            return _size;
        }
        /// <summary>
        /// Writes into dest starting at offset and returns the number of bytes used. size() gives
        /// that number beforehand, so a caller can allocate dest first.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int d_offset = offset;
            // Every writer returns the bytes it used, and adding that moves d_offset to the start
            // of the next field.
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d_offset);
            d_offset += xde_string.serialize(dest, "component_data", d_offset);
            d_offset += xde_component_data.serialize(dest, m_xsm_component_data, d_offset);
            d_offset += xde_string.serialize(dest, "parent", d_offset);
            d_offset += base.serialize(dest, d_offset);
            d_offset += xde_string.serialize(dest, "references", d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, d_offset);
            d_offset += xde_string.serialize(dest, "httpGetter", d_offset);
            // Null references are written as -1, matching what size counted.
            long _m_httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
            d_offset += xde_ref.serialize(dest, _m_httpGetter_id, d_offset);
            d_offset += xde_string.serialize(dest, "gripper", d_offset);
            long _m_gripper_id = gripper != null ? gripper.getId() : -1;
            d_offset += xde_ref.serialize(dest, _m_gripper_id, d_offset);
            d_offset += xde_string.serialize(dest, "gripperParts", d_offset);
            // Counting once keeps the array header and the number of refs written equal.
            int len_gripperParts = gripperParts.Count;
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, len_gripperParts, d_offset);
            for (int i= 0; i < len_gripperParts; i++)
            {
                long _m_gripperParts_id = gripperParts[i] != null ? gripperParts[i].getId() : -1;
                d_offset += xde_ref.serialize(dest, _m_gripperParts_id, d_offset);
            }
            d_offset += xde_string.serialize(dest, "gripperPartsJoints", d_offset);
            int len_gripperPartsJoints = gripperPartsJoints.Count;
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, len_gripperPartsJoints, d_offset);
            for (int i= 0; i < len_gripperPartsJoints; i++)
            {
                long _m_gripperPartsJoints_id = gripperPartsJoints[i] != null ? gripperPartsJoints[i].getId() : -1;
                d_offset += xde_ref.serialize(dest, _m_gripperPartsJoints_id, d_offset);
            }
            d_offset += xde_string.serialize(dest, "sub_components", d_offset);
            // An empty sub_components map is written because getSubComponents returns no
            // components.
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d_offset);
            d_offset += xde_string.serialize(dest, "parameters", d_offset);
            // The header count is 5, which matches the five key and value pairs below it and the
            // headerSize3(5) in size.
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d_offset);
            d_offset += xde_string.serialize(dest, "gripper_state_pointer", d_offset);
            d_offset += xde_string.serialize(dest, p_gripper_state_pointer, d_offset);
            d_offset += xde_string.serialize(dest, "gripper_state_scale", d_offset);
            d_offset += xde_double.serialize(dest, p_gripper_state_scale, d_offset);
            d_offset += xde_string.serialize(dest, "gripper_state_offset", d_offset);
            d_offset += xde_double.serialize(dest, p_gripper_state_offset, d_offset);
            d_offset += xde_string.serialize(dest, "gripper_tolerance", d_offset);
            d_offset += xde_float.serialize(dest, p_gripper_tolerance, d_offset);
            d_offset += xde_string.serialize(dest, "weldParts", d_offset);
            d_offset += xde_bool.serialize(dest, p_weldParts, d_offset);
            // Returns the bytes written, not the end offset.
            return d_offset - offset;
        }
        /// <summary>
        /// Reads fields in the exact order serialize writes them. Key strings go into scratch
        /// variables and are thrown away, and map lengths read into __lmap are never checked.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int d_offset = offset;
            int __lmap = 0;
            string __key = "";
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            // Overwrites the component data that FillComponentData may have set.
            d_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, d_offset);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += base.deserialize(src, d_offset);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            string __ref_key = "";
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            // Only ids are stored here. httpGetter and gripper keep their old objects until
            // setup_references runs.
            d_offset += xde_ref.deserialize(src, ref m_httpGetter_id, d_offset);
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            d_offset += xde_ref.deserialize(src, ref m_gripper_id, d_offset);
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            // Each array is read with the same pattern: grow the capacity, clear, then append.
            // Reloading replaces the stored ids instead of adding to them.
            int len_gripperParts = -1;
            // The array length comes from the header that serialize wrote from gripperParts.Count.
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, d_offset, ref len_gripperParts);
            long __gripperParts_id = -1;
            if (m_gripperParts_id.Capacity < len_gripperParts)
            {
                m_gripperParts_id.Capacity = len_gripperParts;
            }
            m_gripperParts_id.Clear();
            for (int __i = 0; __i < len_gripperParts; __i++)
            {
                d_offset += xde_ref.deserialize(src, ref __gripperParts_id, d_offset);
                m_gripperParts_id.Add(__gripperParts_id);
            }
            // Skips the "gripperPartsJoints" key. Only the order of keys matters, not their text.
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            int len_gripperPartsJoints = -1;
            // This length is independent of len_gripperParts, since the two arrays are written
            // from separate lists.
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, d_offset, ref len_gripperPartsJoints);
            long __gripperPartsJoints_id = -1;
            if (m_gripperPartsJoints_id.Capacity < len_gripperPartsJoints)
            {
                m_gripperPartsJoints_id.Capacity = len_gripperPartsJoints;
            }
            m_gripperPartsJoints_id.Clear();
            for (int __i = 0; __i < len_gripperPartsJoints; __i++)
            {
                d_offset += xde_ref.deserialize(src, ref __gripperPartsJoints_id, d_offset);
                m_gripperPartsJoints_id.Add(__gripperPartsJoints_id);
            }
            // Reads the sub_components key and map header. serialize writes no entries under it,
            // so nothing more is read there.
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            string __params_key = "";
            // Parameters are read by position: pointer, scale, offset, tolerance, then weldParts.
            // Reordering serialize without changing this would load values into the wrong fields.
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_string.deserialize(src, ref p_gripper_state_pointer, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_double.deserialize(src, ref p_gripper_state_scale, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_double.deserialize(src, ref p_gripper_state_offset, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_float.deserialize(src, ref p_gripper_tolerance, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_bool.deserialize(src, ref p_weldParts, d_offset);
            // Returns the bytes consumed, so a caller can continue reading right after this
            // component.
            return d_offset - offset;
        }
        /// <summary>
        /// Clears and refills both lists from the stored ids each time it runs.
        /// Casts are checked against RigidBody and Joint respectively.
        /// </summary>
        public override void setup_references()
        {
            // Base references are resolved first, before this class's own.
            base.setup_references();
            // A component of another type makes the cast throw InvalidCastException, while a null
            // result stays null.
            httpGetter = (HttpGetter) m_client.getComponent(m_httpGetter_id);
            gripper = (RigidBody) m_client.getComponent(m_gripper_id);
            // The count comes from the id list that deserialize filled, not from the current
            // gripperParts.
            int len_gripperParts = this.m_gripperParts_id.Count;
            gripperParts.Clear();
            for (int __i = 0; __i < len_gripperParts; __i++)
            {
                gripperParts.Add((RigidBody) m_client.getComponent(m_gripperParts_id[__i]));
            }
            int len_gripperPartsJoints = this.m_gripperPartsJoints_id.Count;
            gripperPartsJoints.Clear();
            for (int __i = 0; __i < len_gripperPartsJoints; __i++)
            {
                gripperPartsJoints.Add((Joint) m_client.getComponent(m_gripperPartsJoints_id[__i]));
            }
        }
        /// <summary>
        /// Consumes no bytes from buffer, so returning 0 tells the caller nothing of this
        /// component's state was read.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

        /// <summary>
        /// Only stores and returns the flag. Setting it triggers nothing in this class.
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
    /// onOperationEnded is raised only when call_operation returns normally. An exception skips it.
    /// </summary>
    public async Task<bool> call_graspAsync()
    {
        // The started event fires before the request is sent, with the plain operation name rather
        // than the full key.
        m_client.onOperationStarted.Invoke("grasp");
        // Awaits the server's bool result for this instance's grasp key.
        bool _result = await m_client.XsmClient.call_operation<bool>(op_key_grasp);
        m_client.onOperationEnded.Invoke("grasp");
        return _result;
    }

    /// <summary>
    /// Mirrors grasp with the ungrasp key fixed at construction.
    /// </summary>
    public async Task<bool> call_ungraspAsync()
    {
        // The event name here is "ungrasp", while the request goes out with the id-specific
        // op_key_ungrasp.
        m_client.onOperationStarted.Invoke("ungrasp");
        bool _result = await m_client.XsmClient.call_operation<bool>(op_key_ungrasp);
        // Reached only after the awaited call returns a value.
        m_client.onOperationEnded.Invoke("ungrasp");
        return _result;
    }
    }
}
