/*
 * Extends PositionProvider with an outgoing Displacement that it pushes to the server under a
 * per-instance subscription key. write_position sends only after the owning client reports its
 * components registered, and then on the first call, when forced, or when the value changed since
 * the last send. Its wire form is a five-entry map nesting the PositionProvider encoding under
 * parent; incoming state is not decoded.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core
{
    public class TransformDevice : PositionProvider
    {
        public static new string Type { get => "core/TransformDevice"; }
        public override string getType() { return Type; }
        
        /// <summary>
        /// Declared with new, so which version runs depends on the static type of the reference the
        /// caller holds.
        /// </summary>
        public new void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        
        bool new_published = false;

        /// <summary>
        /// Declared with new, so this flag is seen only through a TransformDevice reference.
        /// </summary>
        public new bool Published
        {
            get => new_published;
            set => new_published = value;
        }
        
        
        
        //-------- state variables ------------
        private string subscription_key_position;
        /// <summary>
        /// True until a write gets past the registration check, so the first send after
        /// registration happens whatever the value.
        /// </summary>
        private bool position_first_write = true;
        private xde.unity.math.Displacement previous_value_position = xde_types.xde_displacementf.default_value();
        /// <summary>
        /// 255 bytes to start; replaced by a larger array when a displacement encodes to more,
        /// never shrunk.
        /// </summary>
        private byte[] clone_position = new byte[255];

        public  void write_position(xde.unity.math.Displacement value , bool force = false)
        {
          if (!m_client.ComponentsRegistered)
          {return;}
          
          // Unchanged values are dropped unless force is set or this is the first write.
          if (force || value != this.previous_value_position
              || this.position_first_write)
          {
            this.position_first_write = false;
            var size = xde_types.xde_displacementf.size(ref value);
            if(clone_position.Length < size)
            {
              clone_position = new byte[size];
            }
            
            xde_types.xde_displacementf.serialize(clone_position, value, 0);
            
            // previous_value_position comes from decoding the bytes just written, so later
            // comparisons are against the encoded form.
            xde_types.xde_displacementf.deserialize(clone_position, ref this.previous_value_position, 0);
            m_client.XsmClient.send_subscribe(subscription_key_position, value);
            
          }
        }
        public TransformDevice(XdeClient client, long id) : base(client, id)
        {
            // m_id was set by the base constructor; id 3 gives
            // xsm.core.TransformDevice.3.subscribe.position.
            subscription_key_position = "xsm.core.TransformDevice." + m_id.ToString() + ".subscribe.position";
        }
       
        //------------------------------------------------------
        //-------- list of sub-components as strings ---------
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public override List<string> getSubComponentsEntities() { return new List<string>(); }//creates components on client if needed
        
        /// <summary>
        /// Must count exactly what serialize writes; the parent value is whatever the
        /// PositionProvider size reports for its own nested map.
        /// </summary>
        public override int size()
        { 
          int size = 0;
          size += xsm_headers.headerSize3(5);
          string  cs_t_1 = "component_data";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_component_data.size(ref m_xsm_component_data);

          cs_t_1 = "parent";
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
        /// Returns bytes written, not the end position; the parent entry is the base class encoding
        /// written in place.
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
        /// Positional decode: key strings are read and not checked, map counts are ignored, and
        /// references, sub_components and parameters are read as headers only, so they must be
        /// empty and in this order. base.deserialize consumes the parent entry and reports its
        /// length.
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
            // Consumes nothing and returns zero.
            return 0;
        }
        
        }
}
