/*
 * Pushes a single Twist value from the client to the server under a per-instance subscription key,
 * on top of the VelocityProvider encoding. Its wire form is a five-entry map whose parent entry is
 * the full VelocityProvider map, so size, serialize and deserialize must walk the same keys in the
 * same order. Incoming state is not decoded: update_state consumes nothing.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core
{
    public class ClientVelocityProvider : VelocityProvider
    {
        public static new string Type { get => "core/ClientVelocityProvider"; }
        public override string getType() { return Type; }
        
        /// <summary>
        /// Declared with new, not override, but both versions store into the same inherited field,
        /// so the effect is the same whichever one a caller's reference type selects.
        /// </summary>
        public new void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        
        

       
        //------------------------------------------------------
        //-------- list of sub-components as strings ---------
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public override List<string> getSubComponentsEntities() { return new List<string>(); }//creates components on client if needed
        
        /// <summary>
        /// Must count exactly the bytes serialize writes; add or remove an entry in size, serialize
        /// and deserialize together.
        /// </summary>
        public override int size()
        { 
          int size = 0;
          size += xsm_headers.headerSize3(5);
          string  cs_t_1 = "component_data";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_component_data.size(ref m_xsm_component_data);

          cs_t_1 = "parent";
          // The parent value is the whole nested VelocityProvider map, its one-entry parameters
          // map included.
          size += xde_types.xde_string.size(ref  cs_t_1) + base.size();

          cs_t_1 = "references";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "sub_components";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "parameters";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);
          return size;
        }

        /// <summary>
        /// Writes at absolute positions from offset and returns only the byte count. The inherited
        /// m_xsm_component_data is written twice, here and again inside the parent map written by
        /// base.serialize.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        { 
          int cs_t_0 = offset;
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 5, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "component_data", cs_t_0);
          cs_t_0 += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "parent", cs_t_0);
          cs_t_0 += base.serialize(dest, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "references", cs_t_0);
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "sub_components", cs_t_0);
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "parameters", cs_t_0);
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 0, cs_t_0);
          return cs_t_0 - offset;
        }

        /// <summary>
        /// Decoding is positional: key strings land in a scratch variable unchecked and map counts
        /// are ignored, and the last three maps are read as headers only, which relies on them
        /// being empty. The parent entry refills m_xsm_component_data, so its copy replaces the one
        /// read just before.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        { 
          int cs_t_0 = offset;
          int cs_t_1 = 0;
          string cs_t_2 = "";
          cs_t_0 += xsm_headers.deserializeMapHeader(src, cs_t_0, ref cs_t_1);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // component_data
          cs_t_0 += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cs_t_0);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_2, cs_t_0); // parent
          cs_t_0 += base.deserialize(src, cs_t_0);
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
        public override void setup_references() {base.setup_references();}
        //deserialize state and update local state variables
        //returns number of bytes processed
         public override int update_state(byte[] buffer, int offset)
        {
            // Reads nothing and returns zero, leaving Published unchanged.
            return 0;
        }
        
                
        bool new_published = false;

        /// <summary>
        /// Hides the base property, so code holding a VelocityProvider reference reads the base
        /// class flag instead of this one.
        /// </summary>
        public new bool Published
        {
            get => new_published;
            set => new_published = value;
        }
        
        
        //-------- state variables ------------
        private string subscription_key_velocity;
        /// <summary>
        /// Stays true until a write gets past the registration check, so the first write after
        /// registration is sent even if it equals the default value.
        /// </summary>
        private bool velocity_first_write = true;
        private xde.unity.math.Twist previous_value_velocity = xde_types.xde_twistd.default_value();
        /// <summary>
        /// Starts at 255 bytes and is replaced by a larger array when a value needs more, for
        /// example 300 bytes; it is never shrunk.
        /// </summary>
        private byte[] clone_velocity = new byte[255];

        public  void write_velocity(xde.unity.math.Twist value , bool force = false)
        {
          if (!m_client.ComponentsRegistered)
          {return;}
          
          if (force || value != this.previous_value_velocity
              || this.velocity_first_write)
          {
            this.velocity_first_write = false;
            var size = xde_types.xde_twistd.size(ref value);
            if(clone_velocity.Length < size)
            {
              clone_velocity = new byte[size];
            }
            
            // previous_value_velocity is rebuilt from the encoded bytes rather than assigned from
            // value, so the next comparison is against what was encoded.
            xde_types.xde_twistd.serialize(clone_velocity, value, 0);
            
            xde_types.xde_twistd.deserialize(clone_velocity, ref this.previous_value_velocity, 0);
            m_client.XsmClient.send_subscribe(subscription_key_velocity, value);
            
          }
        }
        public ClientVelocityProvider(XdeClient client, long id) : base(client, id)
        {
            // The base constructor has already set m_id; id 42 yields
            // xsm.core.ClientVelocityProvider.42.subscribe.velocity.
            subscription_key_velocity = "xsm.core.ClientVelocityProvider." + m_id.ToString() + ".subscribe.velocity";
        }}
}
