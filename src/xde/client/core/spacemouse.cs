/*
 * Client proxy for a device that publishes a spacemouse_state and exposes six remote operations.
 * update_state decodes the published state into a field and raises Published, which callers can
 * read and clear; read_buttons returns that state. Each call_*Async method fires the client's
 * start callback, awaits a call on XsmClient under a key built from the component id, fires the
 * end callback and returns the result. The wire form nests the VelocityProvider map under parent
 * and carries five speed and mode parameters, in one fixed order shared by size, serialize and
 * deserialize.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core
{
    public class SpaceMouse : VelocityProvider
    {
        public static new string Type { get => "core/SpaceMouse"; }
        public override string getType() { return Type; }
        
        /// <summary>
        /// Declared with new; both versions write the same inherited field, so the effect does not
        /// depend on the caller's reference type.
        /// </summary>
        public new void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }
        
        /// <summary>
        /// Public parameters, written under the parameters map and overwritten by deserialize;
        /// changing them here only changes what serialize writes next.
        /// </summary>
        public double p_linear_speed = xde_types.xde_double.default_value();
        public double p_angular_speed = xde_types.xde_double.default_value();
        public bool p_translation_on = xde_types.xde_bool.default_value();
        public bool p_rotation_on = xde_types.xde_bool.default_value();
        public bool p_dominating_mode_on = xde_types.xde_bool.default_value();
        
        private string op_key_set_linear_speed;
        private string op_key_enable_translation;
        private string op_key_enable_dominating_mode;
        private string op_key_get_type;
        private string op_key_enable_rotation;
        private string op_key_set_angular_speed;
        public SpaceMouse(XdeClient client, long id) : base(client, id)
        {
            // Keys are built once from getId(), which returns m_id already set by the base
            // constructor; id 5 gives xsm.core.SpaceMouse.5.operation.set_linear_speed.
            op_key_set_linear_speed = "xsm.core.SpaceMouse."+ getId() +".operation.set_linear_speed";
            op_key_enable_translation = "xsm.core.SpaceMouse."+ getId() +".operation.enable_translation";
            op_key_enable_dominating_mode = "xsm.core.SpaceMouse."+ getId() +".operation.enable_dominating_mode";
            op_key_get_type = "xsm.core.SpaceMouse."+ getId() +".operation.get_type";
            op_key_enable_rotation = "xsm.core.SpaceMouse."+ getId() +".operation.enable_rotation";
            op_key_set_angular_speed = "xsm.core.SpaceMouse."+ getId() +".operation.set_angular_speed";
        }
       
        //------------------------------------------------------
        //-------- list of sub-components as strings ---------
        public override List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
        public override List<string> getSubComponentsEntities() { return new List<string>(); }//creates components on client if needed
        
        public override int size()
        { 
          int size = 0;
          size += xsm_headers.headerSize3(5);
          string  cs_t_1 = "component_data";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_component_data.size(ref m_xsm_component_data);

          cs_t_1 = "parent";
          // The parent value is the full VelocityProvider map, including its own one-entry
          // parameters map.
          size += xde_types.xde_string.size(ref  cs_t_1) + base.size();

          cs_t_1 = "references";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "sub_components";
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(0);

          cs_t_1 = "parameters";
          // Header sized for five entries, matching the five parameter pairs counted below.
          size += xde_types.xde_string.size(ref  cs_t_1) + xsm_headers.headerSize3(5);

          cs_t_1 = "linear_speed";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_double.size(ref this.p_linear_speed);

          cs_t_1 = "angular_speed";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_double.size(ref this.p_angular_speed);

          cs_t_1 = "translation_on";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_bool.size(ref this.p_translation_on);

          cs_t_1 = "rotation_on";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_bool.size(ref this.p_rotation_on);

          cs_t_1 = "dominating_mode_on";
          size += xde_types.xde_string.size(ref  cs_t_1) + xde_types.xde_bool.size(ref this.p_dominating_mode_on);
          return size;
        }

        /// <summary>
        /// Returns bytes written, not the end position. The inherited m_xsm_component_data appears
        /// twice, here and inside the parent map from base.serialize.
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
          // The count five must equal the number of key/value pairs that follow; the decoder reads
          // pairs by position.
          cs_t_0 += xsm_headers.serializeMapHeader(dest, 5, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "linear_speed", cs_t_0);
          cs_t_0 += xde_types.xde_double.serialize(dest, this.p_linear_speed, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "angular_speed", cs_t_0);
          cs_t_0 += xde_types.xde_double.serialize(dest, this.p_angular_speed, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "translation_on", cs_t_0);
          cs_t_0 += xde_types.xde_bool.serialize(dest, this.p_translation_on, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "rotation_on", cs_t_0);
          cs_t_0 += xde_types.xde_bool.serialize(dest, this.p_rotation_on, cs_t_0);
          cs_t_0 += xde_types.xde_string.serialize(dest, "dominating_mode_on", cs_t_0);
          cs_t_0 += xde_types.xde_bool.serialize(dest, this.p_dominating_mode_on, cs_t_0);
          return cs_t_0 - offset;
        }

        /// <summary>
        /// Positional decode: key strings go into scratch variables unchecked and map counts are
        /// ignored, so the five parameters must arrive in exactly this order. base.deserialize
        /// refills m_xsm_component_data from the parent entry, so that copy replaces the one read
        /// just before.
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
          string cs_t_3 = "";
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_3, cs_t_0); // linear_speed
          cs_t_0 += xde_types.xde_double.deserialize(src, ref this.p_linear_speed, cs_t_0);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_3, cs_t_0); // angular_speed
          cs_t_0 += xde_types.xde_double.deserialize(src, ref this.p_angular_speed, cs_t_0);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_3, cs_t_0); // translation_on
          cs_t_0 += xde_types.xde_bool.deserialize(src, ref this.p_translation_on, cs_t_0);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_3, cs_t_0); // rotation_on
          cs_t_0 += xde_types.xde_bool.deserialize(src, ref this.p_rotation_on, cs_t_0);
          cs_t_0 += xde_types.xde_string.deserialize(src, ref  cs_t_3, cs_t_0); // dominating_mode_on
          cs_t_0 += xde_types.xde_bool.deserialize(src, ref this.p_dominating_mode_on, cs_t_0);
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
          // Positions count from zero and are added to offset, so the return is bytes consumed;
          // with offset 50 the array header is read at 50 and the state right after it.
          int cs_t_0 = 0;
          int cs_t_1 = 0;
          // The array count is read and not checked; one element is assumed.
          cs_t_0 += xsm_headers.deserializeArrayHeader(buffer, offset + cs_t_0, ref cs_t_1);//array
          cs_t_0 += xde_types.core.xde_spacemouse_state.deserialize(buffer, ref m_published_buttons, offset + cs_t_0);
          // Set after each decode so a reader polling Published can tell new data has arrived and
          // reset it through the setter.
          new_published = true;
          return cs_t_0;
        }
        
        
        
        /// <summary>
        /// Holds the last decoded state; starts at the type default so read_buttons has a value
        /// before any update arrives.
        /// </summary>
        xde_types.core.spacemouse_state m_published_buttons = xde_types.core.xde_spacemouse_state.default_value();
        bool new_published = false;

        /// <summary>
        /// Declared with new, so this flag, which update_state raises, is seen only through a
        /// SpaceMouse reference; a VelocityProvider reference reads the base flag.
        /// </summary>
        public new bool Published
        {
            get => new_published;
            set => new_published = value;
        }
        
        public  void read_buttons( ref xde_types.core.spacemouse_state value) 
        {
          // Hands back the stored state field; no decoding happens here.
          value = m_published_buttons;
        }
        
        
        //-------- operations ------------
        public  async Task<int> call_set_linear_speedAsync(double arg_1)
        {
          // The name passed to both callbacks is the bare operation name, not the full key. If the
          // awaited call throws, the exception propagates and onOperationEnded is not invoked.
          m_client.onOperationStarted.Invoke("set_linear_speed");
          int r = await m_client.XsmClient.call_operation<int, double>(op_key_set_linear_speed, arg_1);
          m_client.onOperationEnded.Invoke("set_linear_speed");
          return r;
        }
        public  async Task<int> call_enable_translationAsync(bool arg_1)
        {
          // Same start, await, end order; the bool is sent as the single operation argument and
          // the int reply is returned unchanged.
          m_client.onOperationStarted.Invoke("enable_translation");
          int r = await m_client.XsmClient.call_operation<int, bool>(op_key_enable_translation, arg_1);
          m_client.onOperationEnded.Invoke("enable_translation");
          return r;
        }
        public  async Task<int> call_enable_dominating_modeAsync(bool arg_1)
        {
          // Same pattern with a bool argument; callers see the int reply as it comes back.
          m_client.onOperationStarted.Invoke("enable_dominating_mode");
          int r = await m_client.XsmClient.call_operation<int, bool>(op_key_enable_dominating_mode, arg_1);
          m_client.onOperationEnded.Invoke("enable_dominating_mode");
          return r;
        }
        public  async Task<string> call_get_typeAsync()
        {
          m_client.onOperationStarted.Invoke("get_type");
          // Takes no argument, so it uses the call_operation overload with a single type
          // parameter, which yields the string reply.
          string r = await m_client.XsmClient.call_operation<string>(op_key_get_type);
          m_client.onOperationEnded.Invoke("get_type");
          return r;
        }
        public  async Task<int> call_enable_rotationAsync(bool arg_1)
        {
          m_client.onOperationStarted.Invoke("enable_rotation");
          int r = await m_client.XsmClient.call_operation<int, bool>(op_key_enable_rotation, arg_1);
          m_client.onOperationEnded.Invoke("enable_rotation");
          return r;
        }
        public  async Task<int> call_set_angular_speedAsync(double arg_1)
        {
          m_client.onOperationStarted.Invoke("set_angular_speed");
          // Last of the six operations; its double argument and int reply pass through unchanged,
          // with the same callback order as the others.
          int r = await m_client.XsmClient.call_operation<int, double>(op_key_set_angular_speed, arg_1);
          m_client.onOperationEnded.Invoke("set_angular_speed");
          return r;
        }
        
        }
}
