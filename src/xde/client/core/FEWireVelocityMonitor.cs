/*
 * Mirrors a wire-velocity monitor on the client by holding one reference to an FEWire and the last
 * wire_velocities value received. Its description travels as a five-key msgpack map. serialize
 * writes that map, size predicts its length, and deserialize reads it back in the same key order.
 * deserialize stores only the wire's id, and setup_references later turns that id into the FEWire
 * object through the client. update_state reads the changing state from a separate buffer, and
 * read_velocities hands out the latest value.
 */
using System;
using System.Collections.Generic;

namespace xde.client.core {

 public class FEWireVelocityMonitor: IClientComponent {

        /// <summary>
        /// Resolved target of the reference; it stays null until setup_references runs, and size
        /// and serialize write its id (or -1 when null) rather than m_wire_id.
        /// </summary>
        public FEWire wire;
	
        protected long m_id = -1;
        protected XdeClient m_client;
        protected int m_client_id;
        /// <summary>
        /// Wire id filled in by deserialize and kept only for setup_references; -1 means no id has
        /// been read yet.
        /// </summary>
        public long m_wire_id = -1;

        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int  id) { m_client_id = id; }


        /// <summary>
        /// Fixed type string that getType returns unless a subclass overrides getType.
        /// </summary>
        public static string Type 
        {
            get { return "core/FEWireVelocityMonitor"; }
        }

        public virtual string getType() { return Type; }

        /// <summary>
        /// Generic component metadata starting at the library default; FillComponentData or
        /// deserialize replace it as a whole.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
        
        private bool new_published = false;

        /// <summary>
        /// Holds the library default until the first update_state call stores real velocities.
        /// </summary>
        private xde_types.core.wire_velocities m_published_velocities = xde_types.core.xde_wire_velocities.default_value();

        public FEWireVelocityMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            wire = null;
        }

        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        public virtual int size()
        {
            
            int s_xsm_size_counter = 0;
            // The count must equal what serialize writes, since callers size the buffer from it.
            // It adds a header for the five-entry map, then each key string plus its value:
            // parent, sub_components and parameters are empty maps, and references is a one-entry
            // map.
            s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                string component_data_key = "component_data"; s_xsm_size_counter += xde_types.xde_string.size(ref component_data_key); s_xsm_size_counter += xde_types.xde_component_data.size(ref m_xsm_component_data);
                string parent_key = "parent"; s_xsm_size_counter += xde_types.xde_string.size(ref parent_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
                string references_key = "references"; s_xsm_size_counter += xde_types.xde_string.size(ref references_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(1); 
                string wire_key = "wire"; s_xsm_size_counter += xde_types.xde_string.size(ref wire_key);
                // Same null rule as serialize, so both agree on the size of the ref encoding; a
                // null wire is counted as ref -1.
                long m_wire_id_ref = wire == null ? -1 : wire.getId() ; s_xsm_size_counter += xde_types.xde_ref.size(ref m_wire_id_ref);
                string sub_components_key = "sub_components"; s_xsm_size_counter += xde_types.xde_string.size(ref sub_components_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
                string parameters_key = "parameters"; s_xsm_size_counter += xde_types.xde_string.size(ref parameters_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            return s_xsm_size_counter;
        }

        /// <summary>
        /// Writes from offset onward, so dest must hold at least size() bytes past offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            
            int idx = offset;
            idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, idx);
                idx += xde_types.xde_string.serialize(dest, "component_data", idx); idx += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, idx);
                idx += xde_types.xde_string.serialize(dest, "parent", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                idx += xde_types.xde_string.serialize(dest, "references", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, idx); 
                idx += xde_types.xde_string.serialize(dest, "wire", idx);
                long m_wire_id_ref = wire == null ? -1 : wire.getId() ; idx += xde_types.xde_ref.serialize(dest, m_wire_id_ref, idx);
                idx += xde_types.xde_string.serialize(dest, "sub_components", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                idx += xde_types.xde_string.serialize(dest, "parameters", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
            // Returns the length written, not the end position, so callers add it to their own
            // offset.
            return idx - offset;
        }

        public virtual int deserialize(byte[] src, int offset)
        {
            
            int idx = offset;
            
            int __xsm_sz = 0;
            string __xsm_attribute_name = "";
            // Key strings are read only to move idx forward and are never compared, so src must
            // carry the entries in exactly the order serialize writes them. Each map size lands in
            // __xsm_sz and is overwritten by the next one.
            idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, idx);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                    
                    string wire_key = "wire"; 
                    idx += xde_types.xde_string.deserialize(src, ref wire_key, idx);
                    // Only the numeric id is kept; the FEWire object is looked up later in
                    // setup_references.
                    idx += xde_types.xde_ref.deserialize(src, ref m_wire_id, idx);
                    idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                    idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                    idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                    idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
            return idx - offset;
        }

        public virtual void setup_references()
        {

            // Must run after deserialize has set m_wire_id. The explicit cast throws if the client
            // returns a component of another type, and a null result leaves wire null.
            wire = (FEWire)m_client.getComponent(m_wire_id);

        }

        public virtual int update_state(byte[] buffer, int offset)
        {
            
            // idx starts at 0 and every read is at offset + idx, so the value returned is the
            // number of bytes consumed.
            int idx = 0;
            
            int __xsm_sz = 0;
            // The element count of the array header goes into __xsm_sz, but the code reads exactly
            // one value after it whatever the count is.
            idx += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset+idx, ref __xsm_sz);
            idx += xde_types.core.xde_wire_velocities.deserialize(buffer, ref m_published_velocities, offset + idx);
            return idx;
        }

        /// <summary>
        /// Plain flag with no logic in this class; reading or setting it leaves the stored
        /// velocities untouched.
        /// </summary>
        public bool Published { get { return new_published; } set { new_published = value; } }

        
            /// <summary>
            /// Copies out through the ref argument whatever update_state last stored, or the
            /// default before any update.
            /// </summary>
            public void read_velocities(ref xde_types.core.wire_velocities value) { value = m_published_velocities; }
       }

} // end of namespace xde
