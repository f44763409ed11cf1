/*
 * Decodes a published pair of buttons and state from the server and can publish a state value
 * back. update_state reads an array holding a vector_int and a Displacementd/Twistd pair into
 * fields that read_buttons and read_state hand out. write_state sends a value under a key built
 * from the component id, once the owning client reports its components registered. Its own
 * serialized form is a five-entry map with empty parent, references, sub_components and parameters
 * maps, and size, serialize and deserialize must keep that order.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core
{
    public class StateProvider : IClientComponent
    {
        protected long m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Stored by setClientId and returned by getClientId; nothing here derives it from m_id.
        /// </summary>
        protected int m_client_id;
        public long getId() { return m_id; }
        public int getClientId()
        {
            return m_client_id;
        }
      
        public void setClientId(int id)
        {
            m_client_id = id;
        }

        public static string Type { get => "core/StateProvider"; }
        public virtual string getType() { return Type; }
        
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        

        /// <summary>
        /// Starts from the type's default value, so serialize has a value to write before
        /// FillComponentData or deserialize is called.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        
        public StateProvider(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            // With id 7 the key is xsm.core.StateProvider.7.subscribe.state; write_state sends
            // under it.
            subscription_key_state = "xsm.core.StateProvider." + m_id.ToString() + ".subscribe.state";
            
        }
       
        //------------------------------------------------------
        //-------- list of sub-components as strings ---------
        public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public virtual List<string> getSubComponentsEntities() { return new List<string>(); }//creates components on client if needed
        
        /// <summary>
        /// Must match serialize byte for byte; the parent entry is only an empty map header here
        /// because this class has no base component.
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
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);
          return size;
        }

        /// <summary>
        /// Returns the number of bytes written, cs_t_0 minus offset, not the end position.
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
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          return cs_t_0 - offset;
        }

        /// <summary>
        /// Positional decode: keys are read into a scratch string without checking and map counts
        /// are discarded, so entries must come in exactly this order and the four trailing maps
        /// must be empty.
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
          // Unlike serialize, positions count from zero and are added to offset on each read, so
          // the return is bytes consumed; with offset 50 the first read is at 50 and each later
          // one starts where the last ended.
          int cs_t_0 = 0;
          int cs_t_1 = 0;
          // The array count is read into cs_t_1 and not checked; two elements, buttons then state,
          // are assumed.
          cs_t_0 += xsm_headers.deserializeArrayHeader(buffer, offset + cs_t_0, ref cs_t_1);//array
          cs_t_0 += xde_types.xde_vector_int.deserialize(buffer, ref m_published_buttons, offset + cs_t_0);
          cs_t_0 += xde_types.xde_pair_Displacementd_Twistd.deserialize(buffer, ref m_published_state, offset + cs_t_0);
          return cs_t_0;
        }
        
        
        
        xde_types.vector_int m_published_buttons = xde_types.xde_vector_int.default_value();

        xde_types.pair_Displacementd_Twistd m_published_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
        bool new_published = false;

        /// <summary>
        /// Plain flag read and written by callers; update_state here does not change it.
        /// </summary>
        public bool Published
        {
            get => new_published;
            set => new_published = value;
        }
        
        public  void read_buttons( ref xde_types.vector_int value) 
        {
          // Returns the last buttons decoded by update_state, or the default until one arrives.
          value = m_published_buttons;
        }
        
        public  void read_state( ref xde_types.pair_Displacementd_Twistd value) 
        {
          value = m_published_state;
        }
        
        //-------- state variables ------------
        private string subscription_key_state;
        /// <summary>
        /// Stays true until a write passes the registration check, so the first write after
        /// registration goes out regardless of value or force.
        /// </summary>
        private bool state_first_write = true;
        private xde_types.pair_Displacementd_Twistd previous_value_state = xde_types.xde_pair_Displacementd_Twistd.default_value();
        /// <summary>
        /// Scratch buffer for the copy step; 255 bytes to start, replaced by a bigger array when a
        /// value needs more, never shrunk.
        /// </summary>
        private byte[] clone_state = new byte[255];

        public  void write_state(xde_types.pair_Displacementd_Twistd value , bool force = false)
        {
          if (!m_client.ComponentsRegistered)
          {return;}
          
          // After the first write, a null value is skipped even when force is set; otherwise a
          // value is sent when forced or when it differs from the last one sent.
          if (((value != null) && (force || value != this.previous_value_state))
              || this.state_first_write)
          {
            this.state_first_write = false;
            var size = xde_types.xde_pair_Displacementd_Twistd.size(ref value);
            if(clone_state.Length < size)
            {
              clone_state = new byte[size];
            }
            
            xde_types.xde_pair_Displacementd_Twistd.serialize(clone_state, value, 0);
            
            // The previous value is rebuilt from the bytes just encoded, not assigned from value,
            // so the next comparison is against what was encoded.
            xde_types.xde_pair_Displacementd_Twistd.deserialize(clone_state, ref this.previous_value_state, 0);
            m_client.XsmClient.send_subscribe(subscription_key_state, value);
            
          }
        }
        }
}
