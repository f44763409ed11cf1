/*
 * Base client component for velocity sources, carrying one parameter, right_handed_inputs, besides
 * the shared component data. Its wire form is a five-entry map: component_data, empty parent,
 * references and sub_components maps, and a one-entry parameters map. size, serialize and
 * deserialize walk these in the same order, and subclasses nest this whole map under their own
 * parent key. It decodes no incoming state and sends nothing itself.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core
{
    public class VelocityProvider : IClientComponent
    {
        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;
        public long getId() { return m_id; }
        public int getClientId()
        {
            return m_client_id;
        }
      
        /// <summary>
        /// Only stores the value; getClientId returns it and nothing here relates it to m_id.
        /// </summary>
        public void setClientId(int id)
        {
            m_client_id = id;
        }

        public static string Type { get => "core/VelocityProvider"; }
        public virtual string getType() { return Type; }
        
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        
        /// <summary>
        /// Public and encoded under parameters; deserialize overwrites it with the decoded value.
        /// </summary>
        public bool p_right_handed_inputs = xde_types.xde_bool.default_value();
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        
        /// <summary>
        /// Unlike the subclasses, builds no subscription or operation key here.
        /// </summary>
        public VelocityProvider(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
        }
       
        //------------------------------------------------------
        //-------- list of sub-components as strings ---------
        public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public virtual List<string> getSubComponentsEntities() { return new List<string>(); }//creates components on client if needed
        
        /// <summary>
        /// Must count exactly the bytes serialize writes; the parameters header is sized for one
        /// entry, matching the single right_handed_inputs pair.
        /// </summary>
        public virtual int size()
        { 
          int size = 0;
          size += xsm_headers.headerSize3(5);
          string  cs_t_1 = "component_data";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_component_data.size(ref m_xsm_component_data);

          cs_t_1 = "parent";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "references";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "sub_components";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "parameters";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(1);

          cs_t_1 = "right_handed_inputs";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_bool.size(ref this.p_right_handed_inputs);

          return size;
        }

        /// <summary>
        /// Returns bytes written, not the end position; a subclass calling this inside its parent
        /// entry advances by this count.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        { 
          int cs_t_0 = offset;
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 5, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "component_data", cs_t_0);
          cs_t_0 += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "parent", cs_t_0);
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "references", cs_t_0);
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "sub_components", cs_t_0);
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "parameters", cs_t_0);
          // The count of one must equal the number of key/value pairs written after it.
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 1, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "right_handed_inputs", cs_t_0);
          cs_t_0 += xde_types.xde_bool.serialize(dest, this.p_right_handed_inputs, cs_t_0);
          return cs_t_0 - offset;
        }

        /// <summary>
        /// Positional decode: keys are read and not checked and map counts are dropped, so
        /// right_handed_inputs must be the first entry after the parameters header and the
        /// preceding maps must be empty. A separate scratch string holds parameter keys.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        { 
          int cs_t_0 = offset;
          int cs_t_1 = 0;
          string cs_t_2 = "";
          cs_t_0 += xsm_headers.deserializeMapHeader(src, cs_t_0, ref cs_t_1);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // component_data
          cs_t_0 += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cs_t_0);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // parent
          cs_t_0 += xsm_headers.deserializeMapHeader(src, cs_t_0, ref cs_t_1);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // references
          cs_t_0 += xsm_headers.deserializeMapHeader(src, cs_t_0, ref cs_t_1);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // sub_components
          cs_t_0 += xsm_headers.deserializeMapHeader(src, cs_t_0, ref cs_t_1);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // parameters
          cs_t_0 += xsm_headers.deserializeMapHeader(src, cs_t_0, ref cs_t_1);
          string cs_t_3 = "";
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_3, cs_t_0); // right_handed_inputs
          cs_t_0 += xde_types.xde_bool.deserialize(src, ref this.p_right_handed_inputs, cs_t_0);
          return cs_t_0 - offset;
        }

        //---- override setup_references if your component have references to other components ----
        //---- typically override this for components with state variables                    -----
        //------------------------------------------------------
        public virtual void setup_references() {}
        
        //deserialize state and update local state variables
        //returns number of bytes processed
        public virtual int update_state(byte[] buffer, int offset)
        {
            // Reads nothing and returns zero; subclasses that receive state override this.
            return 0;
        }

        private bool new_published = false;

        /// <summary>
        /// Plain flag left to callers; subclasses declaring their own Published with new keep
        /// separate flags that this property does not see.
        /// </summary>
        public bool Published
        {
            get => new_published;
            set => new_published = value;
        }}

}
