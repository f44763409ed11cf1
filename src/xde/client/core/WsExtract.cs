/*
 * Client-side mirror of a remote component that holds a list of pointer strings and a reference to
 * an HttpGetter, and receives published extracted data. Its configuration travels as a five-key
 * map: component_data, an empty parent, a references map with the httpGetter id, an empty
 * sub_components map and a parameters map with pointers; size, serialize and deserialize walk
 * those keys in the same order. deserialize records only the HttpGetter id, which setup_references
 * later turns into the object through the client. update_state reads the published string list
 * into a private field that read_extracted_data hands out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using xde.unity.math;
using xde_types;


namespace xde.client.core
{
    /// <summary>
    /// Implements IClientComponent directly with no base class, so it keeps its id, client and
    /// component data in its own fields.
    /// </summary>
    public class WsExtract : IClientComponent
    {
        public long getId() { return m_id; }

        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }

        public static string Type { get { return "core/WsExtract"; } } // The static Type is the key in the factory.
        public virtual string getType() { return Type; } // The virtual getType allows to retrieve the type from the object.

        /// <summary>
        /// The only parameter, serialized as the single entry of the "parameters" map.
        /// </summary>
        public xde_types.vector_string p_pointers = xde_vector_string.default_value();

        public void FillComponentData(component_data data) { m_xsm_component_data = data; }

        /// <summary>
        /// Null until setup_references resolves m_httpGetter_id; serialize writes -1 while it is
        /// null.
        /// </summary>
        public HttpGetter httpGetter;

        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        protected long m_id;

        protected XdeClient m_client;
        protected int m_client_id;

        /// <summary>
        /// Stays -1 until deserialize reads a reference id.
        /// </summary>
        public long m_httpGetter_id = -1;
        private bool new_published = false;
        /// <summary>
        /// Latest published extracted_data, replaced by each update_state call and returned by
        /// read_extracted_data.
        /// </summary>
        private vector_string m_published_extracted_data = xde_types.xde_vector_string.default_value();

        public WsExtract(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            httpGetter= null;
            
        }

        public virtual List<IClientComponent> getSubComponents()
        {
            // Virtual methods should be overriden in order to return objects of the same class.
            // The reason is that the core library (that invokes this method) does not know about class extensions in serialisation.
            return new List<IClientComponent>();
        }

        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();;
        }


        /// <summary>
        /// Must add up to the bytes serialize writes; the counts of 1 for references and parameters
        /// match their single entries.
        /// </summary>
        public virtual int size() // Size of the serialisation. 
        {
            int size_result = 0;

            size_result += almedor.serialization.msgpack.xsm_headers.headerSize3(5);

            {
                string key = "component_data";
                size_result += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
            }
            {
                string key = "parent";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
            {
                string key = "references";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(1);
                {
                    // Uses the same -1 fallback as serialize, so both agree on the value that is
                    // written.
                    string submap_key = "httpGetter"; long value = (httpGetter!=null)? httpGetter.getId() : -1;
                    size_result += xde_string.size(ref submap_key) + xde_ref.size(ref value); // Submap size.
                }
            }
            {
                string key = "sub_components";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
            {
                string key = "parameters";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(1);
                {
                    string submap_key = "pointers";
                    size_result += xde_string.size(ref submap_key) + xde_vector_string.size(ref p_pointers); // Submap size.
                }
            }
            
            return size_result; // Return the total size taken by the serialiation.
        }

        /// <summary>
        /// size_result tracks the absolute write position in dest; the return value subtracts
        /// offset to give the byte count.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset) // Fill dest starting from offset using serialisation.
        {
            int size_result = offset;

            size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, size_result);
            {
                string key = "component_data";
                size_result += xde_string.serialize(dest, key, size_result); size_result += xde_component_data.serialize(dest, m_xsm_component_data, size_result);
            }
            {
                string key = "parent";
                size_result += xde_string.serialize(dest, key, size_result); 
                    size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size_result); // Parameterless component do not serialize parent.
            }
            {
                string key = "references";
                size_result += xde_string.serialize(dest, key, size_result); 
                size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, size_result); // References map size.
                {
                    string submap_key = "httpGetter";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    long value = (httpGetter!=null)? httpGetter.getId() : -1;
                    size_result += xde_ref.serialize(dest, value, size_result);
                }
            }
            {
                string key = "sub_components";
                size_result += xde_string.serialize(dest, key, size_result); 
                    size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size_result); // Parameterless component doesn't serialize sub_components.
            }
            {
                string key = "parameters";
                size_result += xde_string.serialize(dest, key, size_result); 
                size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, size_result); // Parameter map size.
                {
                    string submap_key = "pointers";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_vector_string.serialize(dest, p_pointers, size_result);
                }
            }
            
            return size_result - offset; // Return the number of bytes written.
        }

        /// <summary>
        /// Reads keys by position without checking their names, so the input must follow
        /// serialize's order; of the decoded values, only component data, the httpGetter id and
        /// pointers are stored in fields.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset) // Update the object from the serialisation contained in src starting from offset.
        {
            int size_result = offset; int submap_size_max = 0; string key = "";

            size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the map size
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'component_data'
                size_result += xde_component_data.deserialize(src, ref m_xsm_component_data, size_result);
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'parent'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the parent map size
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'references'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the references map size
                {
                    string submap_key = ""; size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'httpGetter'
                    // Stores the id only; httpGetter keeps its previous object until
                    // setup_references runs.
                    size_result += xde_ref.deserialize(src, ref m_httpGetter_id, size_result);
                    
                }
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'sub_components'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the sub_components map size
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'parameters'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the parameters map size
                {
                    string submap_key = ""; size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'pointers'
                    size_result += xde_vector_string.deserialize(src, ref p_pointers, size_result);

                }
            }
            return size_result - offset; // Return the number of bytes read.
        }

        /// <summary>
        /// Call after deserialize; the cast throws if the component returned for the id is not an
        /// HttpGetter.
        /// </summary>
        public virtual void setup_references()
        {
            httpGetter = (HttpGetter)m_client.getComponent(m_httpGetter_id);
        }

        /// <summary>
        /// Reads this component's slice of published state at offset: an array header, then the
        /// extracted_data string list. The returned size covers both, so if the header takes 1 byte
        /// and the list 40, it returns 41 and the caller's next read starts at offset + 41.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset) 
        {
            int size = 0; int list_size = 0;

            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + size, ref list_size); 
            // Deserialise  extracted_data
            size += xde_types.xde_vector_string.deserialize(buffer, ref m_published_extracted_data,  offset +size); 
            

            return size;
        }

        /// <summary>
        /// Plain flag with no side effects in this class.
        /// </summary>
        public bool Published 
        { 
            get { return new_published; }    
            set { new_published = value; } 
        }

        /// <summary>
        /// Gives the caller the list stored by the last update_state, or the default list if none
        /// has been read yet.
        /// </summary>
        public void read_extracted_data(ref vector_string value) { value = m_published_extracted_data; }
    }
}
