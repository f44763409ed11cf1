/*
 * Holds a rigid-body reference and a sliding direction and velocity, and encodes them as a
 * five-entry map. The map holds component_data, an empty parent, references with body, empty
 * sub_components, and parameters. size, serialize and deserialize walk the same keys in the same
 * order. After deserialize, only the body id is stored, and setup_references turns that id into
 * the body object through the client. write_velocity sends a changed velocity to the client's
 * XsmClient under a key built from this component's id.
 */
using System.Collections.Generic;

using almedor;
using xde_types;
using xde.unity.math;

namespace xde.client.core
{
    public class RigidBodySlidingVelocity : IClientComponent
    {
        /// <summary>
        /// Stays null until setup_references runs; while null, size and serialize encode the body
        /// reference as -1.
        /// </summary>
        public RigidBody body;

        /// <summary>
        /// Encoded under the parameters map together with p_sliding_velocity.
        /// </summary>
        public Vector3d p_sliding_direction = xde_vector3d.default_value();
        public float p_sliding_velocity = xde_float.default_value();

        public long getId()
        {
            return m_id;
        }
        public int getClientId()
        {
            return m_client_id;
        }
        public void setClientId(int id)
        {
            m_client_id = id;
        }

        public static string Type { get { return "core/RigidBodySlidingVelocity"; } }

        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Filled by deserialize and read by setup_references; stays -1 until a deserialize has
        /// run.
        /// </summary>
        public long m_body_id = -1;
        protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();
        public RigidBodySlidingVelocity(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            body = null;
            // For id 7 the key is "xsm.core.RigidBodySlidingVelocity.7.subscribe.velocity".
            subscription_key_velocity = "xsm.core.RigidBodySlidingVelocity." + m_id.ToString() + ".subscribe.velocity";
        }


        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Must count exactly the bytes serialize writes, so each key and value here mirrors a
        /// write there. Map header counts are 5 for the outer map, 1 for references, 2 for
        /// parameters and 0 for parent and sub_components.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string str_size;
            str_size = "component_data";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_component_data.size(ref m_xsm_component_data);
            str_size = "parent";
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            str_size = "references";
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            str_size = "body";
            // Uses the same null-to-minus-one rule as serialize so the two totals agree.
            long body_id = body == null ? -1 : body.getId();
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_ref.size(ref body_id);
            str_size = "sub_components";
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            str_size = "parameters";
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(2);
            str_size = "sliding_direction";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_vector3d.size(ref p_sliding_direction);
            str_size = "sliding_velocity";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_float.size(ref p_sliding_velocity);
            return size;
        }
        /// <summary>
        /// Returns the number of bytes written, not the end offset. The count equals size(), which
        /// tells how much room dest needs from offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int size = offset;
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, size);
            size += xde_types.xde_string.serialize(dest, "component_data", size);
            size += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, size);
            size += xde_types.xde_string.serialize(dest, "parent", size);
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size);
            size += xde_types.xde_string.serialize(dest, "references", size);
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, size);
            size += xde_types.xde_string.serialize(dest, "body", size);
            size += xde_types.xde_ref.serialize(dest, body == null ? -1 : body.getId(), size);
            size += xde_types.xde_string.serialize(dest, "sub_components", size);
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size);
            size += xde_types.xde_string.serialize(dest, "parameters", size);
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, size);
            size += xde_types.xde_string.serialize(dest, "sliding_direction", size);
            size += xde_types.xde_vector3d.serialize(dest, p_sliding_direction, size);
            size += xde_types.xde_string.serialize(dest, "sliding_velocity", size);
            size += xde_types.xde_float.serialize(dest, p_sliding_velocity, size);
            return size - offset;
        }
        /// <summary>
        /// Reads strictly by position. Key strings land in str_size and map counts in size_map, and
        /// neither is checked. The input therefore has to list its keys in exactly this order with
        /// these counts.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int size = offset;
            int size_map = 0;
            string str_size = "";
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // Only the id is kept here; body is not touched until setup_references runs.
            size += xde_types.xde_ref.deserialize(src, ref m_body_id, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_vector3d.deserialize(src, ref p_sliding_direction, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_float.deserialize(src, ref p_sliding_velocity, size);
            return size - offset;
        }
        /// <summary>
        /// Call this after deserialize has set m_body_id. The cast throws InvalidCastException if
        /// the looked-up component is not a RigidBody.
        /// </summary>
        public virtual void setup_references()
        {
            body = (RigidBody)m_client.getComponent(m_body_id);
        }

        /// <summary>
        /// Reports zero bytes consumed and leaves the buffer unread.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

        bool new_published;
        public bool Published { get { return new_published; } set { new_published = value; } }

        protected XdeClient m_client;
        protected long m_id;
        protected int m_client_id;
        string subscription_key_velocity;

        /// <summary>
        /// With previous_value_velocity, this lets write_velocity skip sends when the value has not
        /// changed. The first call always sends, even when the value equals the default.
        /// </summary>
        bool velocity_first_write = true;
        float previous_value_velocity = xde_float.default_value();
        byte[] clone_velocity = new byte[255];
        /// <summary>
        /// With force set, the value is sent even when it matches the last one.
        /// </summary>
        public void write_velocity(float value, bool force = false)
        {
            // Before the client's components are registered, nothing is sent and the
            // change-detection state stays as it was.
            if (!m_client.ComponentsRegistered)
                return;
            if (force || value != previous_value_velocity || velocity_first_write)
            {
                velocity_first_write = false;
                int size = xde_float.size(ref value);
                if (clone_velocity.Length < size)
                    clone_velocity = new byte[size];
                // The value goes through the float encoding and back, so previous_value_velocity
                // holds the decoded form. Later comparisons are made against that decoded form.
                xde_float.serialize(clone_velocity, value, 0);
                xde_float.deserialize(clone_velocity, ref previous_value_velocity, 0);
                // The raw argument is sent, not the round-tripped copy.
                m_client.XsmClient.send_subscribe(subscription_key_velocity, value);
            }
        }
    }
}
