/*
 * Mirrors a grasp-manipulator monitor on the client by keeping one reference to a GraspManipulator
 * and two published lists of attach points. The description is a five-key msgpack map written by
 * serialize, measured by size and read by deserialize in the same fixed order. deserialize keeps
 * only the manipulator's id, so setup_references must run afterwards to resolve the object through
 * the client. update_state refreshes both point lists from a state buffer, and the two read_
 * methods return what it stored last.
 */
using System;
using System.Collections.Generic;

namespace xde.client.core {

 public class GraspManipulatorMonitor: IClientComponent {

        /// <summary>
        /// Null until setup_references resolves it; size and serialize take the id from this
        /// object, not from m_manipulator_id, so before resolution they write -1.
        /// </summary>
        public GraspManipulator manipulator;
	
        protected long m_id = -1;
        protected XdeClient m_client;
        protected int m_client_id;
        /// <summary>
        /// Id read by deserialize and consumed by setup_references; -1 until a description has been
        /// read.
        /// </summary>
        public long m_manipulator_id = -1;

        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int  id) { m_client_id = id; }


        /// <summary>
        /// Type string that getType returns and that the devices factory compares against to build
        /// this class.
        /// </summary>
        public static string Type 
        {
            get { return "core/GraspManipulatorMonitor"; }
        }

        public virtual string getType() { return Type; }

        /// <summary>
        /// Component metadata with the library default until FillComponentData or deserialize
        /// overwrite it.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
        
        private bool new_published = false;

        /// <summary>
        /// Attach points on the grasp side, replaced by each update_state call; library default
        /// before the first one.
        /// </summary>
        private xde_types.vector_displacementd m_published_grasp_body_attach_points = xde_types.xde_vector_displacementd.default_value();
        /// <summary>
        /// Attach points on the coupled side, read second in update_state, right after the
        /// grasp-side list.
        /// </summary>
        private xde_types.vector_displacementd m_published_coupled_body_attach_points = xde_types.xde_vector_displacementd.default_value();

        public GraspManipulatorMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            manipulator = null;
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
            // Must match serialize byte for byte because the caller allocates from it. It counts
            // the five-entry map header and then each key with its value: an empty parent map, a
            // one-entry references map holding the manipulator ref, and empty sub_components and
            // parameters maps.
            s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                string component_data_key = "component_data"; s_xsm_size_counter += xde_types.xde_string.size(ref component_data_key); s_xsm_size_counter += xde_types.xde_component_data.size(ref m_xsm_component_data);
                string parent_key = "parent"; s_xsm_size_counter += xde_types.xde_string.size(ref parent_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
                string references_key = "references"; s_xsm_size_counter += xde_types.xde_string.size(ref references_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(1); 
                string manipulator_key = "manipulator"; s_xsm_size_counter += xde_types.xde_string.size(ref manipulator_key);
                // Mirrors the null test in serialize, so a missing manipulator is sized as the ref
                // value -1.
                long m_manipulator_id_ref = manipulator == null ? -1 : manipulator.getId() ; s_xsm_size_counter += xde_types.xde_ref.size(ref m_manipulator_id_ref);
                string sub_components_key = "sub_components"; s_xsm_size_counter += xde_types.xde_string.size(ref sub_components_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
                string parameters_key = "parameters"; s_xsm_size_counter += xde_types.xde_string.size(ref parameters_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            return s_xsm_size_counter;
        }

        /// <summary>
        /// dest must have size() bytes free from offset; the result is the byte count written.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            
            int idx = offset;
            idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, idx);
                idx += xde_types.xde_string.serialize(dest, "component_data", idx); idx += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, idx);
                idx += xde_types.xde_string.serialize(dest, "parent", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                // The one entry of the references map is the manipulator key followed by its ref.
                idx += xde_types.xde_string.serialize(dest, "references", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, idx); 
                idx += xde_types.xde_string.serialize(dest, "manipulator", idx);
                long m_manipulator_id_ref = manipulator == null ? -1 : manipulator.getId() ; idx += xde_types.xde_ref.serialize(dest, m_manipulator_id_ref, idx);
                idx += xde_types.xde_string.serialize(dest, "sub_components", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                idx += xde_types.xde_string.serialize(dest, "parameters", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
            return idx - offset;
        }

        /// <summary>
        /// Assumes the layout serialize produces: keys are read into scratch strings and never
        /// checked, so reordered or extra entries would shift every later read.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            
            int idx = offset;
            
            int __xsm_sz = 0;
            string __xsm_attribute_name = "";
            // Each map header's count lands in __xsm_sz and is not used to drive the loop, since
            // the entry order is fixed.
            idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, idx);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                    
                    string manipulator_key = "manipulator"; 
                    idx += xde_types.xde_string.deserialize(src, ref manipulator_key, idx);
                    // Stores only the id here; the object lookup waits for setup_references, once
                    // every component exists on the client.
                    idx += xde_types.xde_ref.deserialize(src, ref m_manipulator_id, idx);
                    idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                    idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                    idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                    idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
            // Returns bytes consumed from offset, the same convention as serialize.
            return idx - offset;
        }

        public virtual void setup_references()
        {

            // Call after deserialize; the cast throws if the id maps to a component of another
            // type, while a null lookup leaves manipulator null.
            manipulator = (GraspManipulator)m_client.getComponent(m_manipulator_id);

        }

        public virtual int update_state(byte[] buffer, int offset)
        {
            
            // Counting from 0 and reading at offset + idx makes the return value the number of
            // bytes consumed, not an absolute position.
            int idx = 0;
            
            int __xsm_sz = 0;
            // The array header's count is read but not checked; the two lists are then read in a
            // fixed order, grasp first and coupled second.
            idx += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset+idx, ref __xsm_sz);
            idx += xde_types.xde_vector_displacementd.deserialize(buffer, ref m_published_grasp_body_attach_points, offset + idx);
            idx += xde_types.xde_vector_displacementd.deserialize(buffer, ref m_published_coupled_body_attach_points, offset + idx);
            return idx;
        }

        /// <summary>
        /// Simple flag with no behaviour in this class; it neither triggers nor reflects
        /// update_state.
        /// </summary>
        public bool Published { get { return new_published; } set { new_published = value; } }

        
            /// <summary>
            /// Hands back through the ref argument the grasp-side points from the last
            /// update_state.
            /// </summary>
            public void read_grasp_body_attach_points(ref xde_types.vector_displacementd value) { value = m_published_grasp_body_attach_points; }
            /// <summary>
            /// Same for the coupled-side points, which update_state stores second.
            /// </summary>
            public void read_coupled_body_attach_points(ref xde_types.vector_displacementd value) { value = m_published_coupled_body_attach_points; }
       }

} // end of namespace xde
