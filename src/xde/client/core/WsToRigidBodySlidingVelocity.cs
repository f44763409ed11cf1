/*
 * Holds references to an HttpGetter and a RigidBodySlidingVelocity, plus three desired-velocity
 * parameters, and converts them to and from a msgpack-style byte map. size() predicts the exact
 * byte count that serialize() writes, so both must walk the same five top-level entries in the
 * same order. deserialize() reads that order back by position, discards the key text, and keeps
 * the referenced components only as ids. setup_references() must run after deserialize() to turn
 * those ids into objects, because size() and serialize() take ids from the live references rather
 * than the stored ids. update_state() consumes nothing, and Published is a flag that this class
 * never reads itself.
 */
using System;
using System.Collections.Generic;
using almedor;
using UnityEngine;
using xde_types;

namespace xde.client.core
{
    public class WsToRigidBodySlidingVelocity : WsComponent
    {
        /// <summary>
        /// Set by setup_references from m_httpGetter_id and null until then; while it is null, size
        /// and serialize encode it as id -1.
        /// </summary>
        public HttpGetter httpGetter;
        public RigidBodySlidingVelocity rbSlidingVelocity;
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
                return "core/WsToRigidBodySlidingVelocity";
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
        /// Written under the parameters map in the order pointer, scale, offset, and read back by
        /// position, so any reordering must be mirrored in size, serialize and deserialize alike.
        /// </summary>
        public string p_desired_velocity_pointer = xde_string.default_value();
        public double p_desired_velocity_scale = xde_double.default_value();
        public double p_desired_velocity_offset = xde_double.default_value();

        /// <summary>
        /// Ids written by deserialize and consumed by setup_references; they stay -1 until a
        /// deserialize runs, and size and serialize never read them.
        /// </summary>
        public long m_httpGetter_id = -1;
        public long m_rbSlidingVelocity_id = -1;
        /// <summary>
        /// Both references start null, so serializing a fresh instance writes -1 for each of them.
        /// </summary>
        public WsToRigidBodySlidingVelocity(XdeClient client, long id) : base(client, id)
        {
            httpGetter = null;
            rbSlidingVelocity = null;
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
        /// Sums header, key and value sizes in the same order serialize writes them, which keeps
        /// the count exact; for example, a null rbSlidingVelocity is sized as id -1 here and
        /// serialize writes that same -1.
        /// </summary>
        public override int size()
        {
            int _size = 0;
            // Five top-level entries: component_data, parent, references, sub_components and
            // parameters.
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __component_data = "component_data";
            _size += xde_string.size(ref __component_data) + xde_component_data.size(ref m_xsm_component_data);
            string __parent = "parent";
            // The parent entry is the base class's own encoded form, so its size comes from
            // base.size().
            _size += xde_string.size(ref __parent) + base.size();
            string __references = "references";
            _size += xde_string.size(ref __references) + almedor.serialization.msgpack.xsm_headers.headerSize3(2);
            string __httpGetter = "httpGetter";
            _size += xde_string.size(ref __httpGetter);
            long _m_httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
            _size += xde_ref.size(ref _m_httpGetter_id);
            string __rbSlidingVelocity = "rbSlidingVelocity";
            _size += xde_string.size(ref __rbSlidingVelocity);
            long _m_rbSlidingVelocity_id = rbSlidingVelocity != null ? rbSlidingVelocity.getId() : -1;
            _size += xde_ref.size(ref _m_rbSlidingVelocity_id);
            string __sub_components = "sub_components";
            _size += xde_string.size(ref __sub_components) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            string __parameters = "parameters";
            _size += xde_string.size(ref __parameters) + almedor.serialization.msgpack.xsm_headers.headerSize3(3);
            string __desired_velocity_pointer = "desired_velocity_pointer";
            _size += xde_string.size(ref __desired_velocity_pointer) + xde_string.size(ref p_desired_velocity_pointer);
            string __desired_velocity_scale = "desired_velocity_scale";
            _size += xde_string.size(ref __desired_velocity_scale) + xde_double.size(ref p_desired_velocity_scale);
            string __desired_velocity_offset = "desired_velocity_offset";
            _size += xde_string.size(ref __desired_velocity_offset) + xde_double.size(ref p_desired_velocity_offset);
            return _size;
        }
        /// <summary>
        /// Writes from offset onward and returns the number of bytes written, which equals size();
        /// dest needs that much room past offset.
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
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, d_offset);
            d_offset += xde_string.serialize(dest, "httpGetter", d_offset);
            // A null reference is encoded as -1, the same value the constructor gives the stored
            // ids.
            long _m_httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
            d_offset += xde_ref.serialize(dest, _m_httpGetter_id, d_offset);
            d_offset += xde_string.serialize(dest, "rbSlidingVelocity", d_offset);
            long _m_rbSlidingVelocity_id = rbSlidingVelocity != null ? rbSlidingVelocity.getId() : -1;
            d_offset += xde_ref.serialize(dest, _m_rbSlidingVelocity_id, d_offset);
            d_offset += xde_string.serialize(dest, "sub_components", d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d_offset);
            d_offset += xde_string.serialize(dest, "parameters", d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, d_offset);
            d_offset += xde_string.serialize(dest, "desired_velocity_pointer", d_offset);
            d_offset += xde_string.serialize(dest, p_desired_velocity_pointer, d_offset);
            d_offset += xde_string.serialize(dest, "desired_velocity_scale", d_offset);
            d_offset += xde_double.serialize(dest, p_desired_velocity_scale, d_offset);
            d_offset += xde_string.serialize(dest, "desired_velocity_offset", d_offset);
            d_offset += xde_double.serialize(dest, p_desired_velocity_offset, d_offset);
            return d_offset - offset;
        }
        /// <summary>
        /// Reads every key into a scratch string and discards it, and ignores the map lengths left
        /// in __lmap, so the fields must arrive in exactly serialize's order. Returns the number of
        /// bytes consumed.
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
            // Only the id is stored here; the httpGetter field itself stays as it was until
            // setup_references runs.
            d_offset += xde_ref.deserialize(src, ref m_httpGetter_id, d_offset);
            d_offset += xde_string.deserialize(src, ref __ref_key, d_offset);
            d_offset += xde_ref.deserialize(src, ref m_rbSlidingVelocity_id, d_offset);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            // Reads the sub_components header but no entries, which matches the empty map that
            // serialize writes.
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            d_offset += xde_string.deserialize(src, ref __key, d_offset);
            d_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d_offset, ref __lmap);
            string __params_key = "";
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_string.deserialize(src, ref p_desired_velocity_pointer, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_double.deserialize(src, ref p_desired_velocity_scale, d_offset);
            d_offset += xde_string.deserialize(src, ref __params_key, d_offset);
            d_offset += xde_double.deserialize(src, ref p_desired_velocity_offset, d_offset);
            return d_offset - offset;
        }
        /// <summary>
        /// Call this after deserialize; if either id maps to a component of another type, the
        /// explicit cast throws InvalidCastException.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            httpGetter = (HttpGetter) m_client.getComponent(m_httpGetter_id);
            rbSlidingVelocity = (RigidBodySlidingVelocity) m_client.getComponent(m_rbSlidingVelocity_id);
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

    }
}
