using System;
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math; // Rotationd + Displacementd.

using xde_types; // generated.
using xde.client.core;



namespace xde.client.core
{
    /// <summary>
    /// Component with no parameters, references or state; it exists so a WeldableJoint can refer to
    /// it by id as its controller.
    /// </summary>
    public class Welder : IClientComponent
    {
        public long getId() { return m_id; }

        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }

        public static string Type { get { return "core/Welder"; } } // The static Type is the key in the factory.
        public virtual string getType() { return Type; } // The virtual getType allows to retrieve the type from the object.

        public void FillComponentData(component_data data) { m_xsm_component_data = data; }

        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        protected long m_id;

        protected XdeClient m_client;
        protected int m_client_id;
        private bool new_published = false;

        public Welder(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            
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
        /// Five fixed entries, each an empty map after its key; must stay equal to what serialize
        /// writes.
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
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
            {
                string key = "sub_components";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
            {
                string key = "parameters";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
            
            return size_result; // Return the total size taken by the serialiation.
        }

        /// <summary>
        /// Keeps the same five-entry layout as parameterised components, with empty maps, so one
        /// reader shape fits all of them.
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
                    size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size_result); // Parameterless component do not serialize references.
            }
            {
                string key = "sub_components";
                size_result += xde_string.serialize(dest, key, size_result); 
                    size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size_result); // Parameterless component doesn't serialize sub_components.
            }
            {
                string key = "parameters";
                size_result += xde_string.serialize(dest, key, size_result); 
                    size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size_result); // Parameterless doesn't serialize parameters.
            }
            
            return size_result - offset; // Return the number of bytes written.
        }

        /// <summary>
        /// Consumes the empty maps in the order serialize wrote them; keys are read but not
        /// checked.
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
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'sub_components'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the sub_components map size
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'parameters'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the parameters map size
            }
            return size_result - offset; // Return the number of bytes read.
        }

        /// <summary>
        /// Nothing to resolve, since no references are serialized.
        /// </summary>
        public virtual void setup_references()
        {
        }

        /// <summary>
        /// Reads nothing and returns 0, so the state stream holds no bytes for this component.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset) 
        {
            int size = 0;

            return size;
        }

        public bool Published 
        { 
            get { return new_published; }    
            set { new_published = value; } 
        }
    }
}
