/*
 * Client-side proxy for a VelocityBasedManipulator component that sends its observation frame and
 * calls remote operations. It implements IClientComponent directly rather than through a base
 * class, so its parent entry is an empty map. It encodes a five-key map whose parameters hold only
 * tau. Observation frames go out through the client's XsmClient under a subscription key built
 * from the component id, and only when the value changed, when forced, or on the first write. Four
 * async operations (attach, detach, isAttached, setDevice) each bracket the remote call with the
 * client's operation-started and operation-ended callbacks.
 */
using System;
using System.Collections.Generic;

using almedor;
using almedor.serialization.msgpack;

using Vector2 = UnityEngine.Vector2;
// System data types
using time = System.Int64;
using size_t = System.Int32;

// Basic XDE data types
using xde_int32 = System.Int32;
using xde_int64 = System.Int64;

using xde_types;


using ObservationFrame = xde.unity.math.Displacementd;

namespace xde.client.core
{
    public class VelocityBasedManipulator : IClientComponent
	{

        /// <summary>
        /// Component id, set once in the constructor and embedded in every subscription and
        /// operation key.
        /// </summary>
        protected long m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Client id, kept separately from m_id. It is set only through setClientId, never by the
        /// constructor.
        /// </summary>
        protected int m_client_id;
        public long getId()
        {
            return m_id;
        }
        public int getClientId()
        {
            return m_client_id;
        }
        public void setClientId(int id)
        {
            this.m_client_id = id;
        }
        
        /// <summary>
        /// Backing field for Published. This class does not read it.
        /// </summary>
        bool new_published = false;

        // subscribe
        // subscribe's key's
        private string subscription_key_observation_frame;
        // operation's
        private string op_key_attach;
        /// <summary>
        /// Operation keys are built once in the constructor, so they keep the id the object was
        /// created with.
        /// </summary>
        private string op_key_detach;
        private string op_key_isAttached;
        private string op_key_setDevice;
        public static string Type { get => "core/VelocityBasedManipulator"; }
        public virtual string getType() => Type;
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

		/// <summary>
		/// The only parameter, encoded under tau in the parameters map.
		/// </summary>
		public double p_tau = xde_double.default_value();
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /// <summary>
        /// Makes the first write after registration go out even if the value equals the default
        /// held in previous_value_observation_frame.
        /// </summary>
        bool observation_frame_first_write = true;
        /// <summary>
        /// Last value sent. It is compared against each new value to skip unchanged writes.
        /// </summary>
        ObservationFrame previous_value_observation_frame = xde_displacementd.default_value();
        /// <summary>
        /// Scratch buffer used to copy a frame into previous_value_observation_frame. It starts at
        /// 255 bytes and is replaced by a larger one when a frame needs more.
        /// </summary>
        byte[] clone_observation_frame = new byte[255];
        // operation string keys
        public VelocityBasedManipulator(XdeClient client, long id)
        {
            // m_id must be assigned before the keys below are built, because they read it through
            // m_id and getId.
            m_client = client;
            m_id = id;
            // For id 7 this gives xsm.core.VelocityBasedManipulator.7.subscribe.observation_frame,
            // and the operation keys follow the same pattern with operation.attach and the other
            // operation names.
            subscription_key_observation_frame = $"xsm.core.VelocityBasedManipulator.{m_id}.subscribe.observation_frame";
            op_key_attach = $"xsm.core.VelocityBasedManipulator.{getId().ToString()}.operation.attach";
            op_key_detach = $"xsm.core.VelocityBasedManipulator.{getId().ToString()}.operation.detach";
            op_key_isAttached = $"xsm.core.VelocityBasedManipulator.{getId().ToString()}.operation.isAttached";
            op_key_setDevice = $"xsm.core.VelocityBasedManipulator.{getId().ToString()}.operation.setDevice";
        }

        public virtual List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> sub_components = new List<IClientComponent>();
            return sub_components;
        }

        public virtual List<string> getSubComponentsEntities()
        {
            List<string> entities = new List<string>();
            return entities;
        }

        /// <summary>
        /// Returns the byte length of serialize's output. Unlike the PositionProvider subtypes, the
        /// parent entry is only an empty map header.
        /// </summary>
        public virtual int size()
        {
            int sz = 0;
            sz += xsm_headers.headerSize3(5);
            string mem_key;
            mem_key = @"component_data";
            sz += xde_string.size(ref mem_key) + xde_component_data.size(ref m_xsm_component_data);
            mem_key = @"parent";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"references";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"sub_components";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(0);
            mem_key = @"parameters";
            sz += xde_string.size(ref mem_key) + xsm_headers.headerSize3(1);
            mem_key = "tau";
            sz += xde_string.size(ref mem_key) + xde_double.size(ref p_tau);
            return sz;
        }
 
        /// <summary>
        /// Writes the five-key map at offset and returns the bytes written. The parent, references
        /// and sub_components values are all empty maps.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int aux_offset = offset;
            aux_offset += xsm_headers.serializeMapHeader(dest, 5, aux_offset);
            aux_offset += xde_string.serialize(dest, "component_data", aux_offset);
            aux_offset += xde_component_data.serialize(dest, m_xsm_component_data, aux_offset);
            aux_offset += xde_string.serialize(dest, "parent", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "references", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "sub_components", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 0, aux_offset);
            aux_offset += xde_string.serialize(dest, "parameters", aux_offset);
            aux_offset += xsm_headers.serializeMapHeader(dest, 1, aux_offset);
            aux_offset += xde_string.serialize(dest, "tau", aux_offset);
            aux_offset += xde_double.serialize(dest, p_tau, aux_offset);
            return aux_offset - offset;
        }

        /// <summary>
        /// Reads serialize's layout by position, ignoring key names and map counts. It returns the
        /// bytes consumed, and only tau and the component data are kept.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int aux_offset = offset;
            int number_of_map_elements = 0;
            string mem_key = "";
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, aux_offset);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            aux_offset += xde_string.deserialize(src, ref mem_key, aux_offset);
            aux_offset += xsm_headers.deserializeMapHeader(src, aux_offset, ref number_of_map_elements);
            string map_key = "";
            // parameters
            aux_offset += xde_string.deserialize(src, ref map_key, aux_offset);
            aux_offset += xde_double.deserialize(src, ref p_tau, aux_offset);
            return aux_offset - offset;
        }

        /// <summary>
        /// Does nothing; there are no references to resolve.
        /// </summary>
        public virtual void setup_references()
        {

        }

        /// <summary>
        /// Consumes no bytes and returns 0.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

       public bool Published
       {
           get { return new_published; }
           set { new_published = value; }
       }

       /// <summary>
       /// Sends the frame to the subscription key when the client has registered its components. A
       /// write skipped before registration changes nothing, so the first write afterwards is still
       /// sent.
       /// </summary>
       public void write_observation_frame(ObservationFrame value, bool force = false)
       {
           if (!m_client.ComponentsRegistered)
           {
               return;
           }

           // Sends when forced, when the value differs from the last one sent, or on the very
           // first write. Otherwise nothing happens.
           if (force || value != previous_value_observation_frame || observation_frame_first_write)
           {
               observation_frame_first_write = false;
               int this_size = xde_displacementd.size(ref value);
               // Grows the scratch buffer only when a frame needs more than its current length. It
               // is never shrunk.
               if (clone_observation_frame.Length < this_size)
               {
                   clone_observation_frame = new byte[this_size];
               }
               // Copies the value by encoding it and decoding it into
               // previous_value_observation_frame. Later comparisons therefore use the value as it
               // round-trips through the encoding.
               xde_displacementd.serialize(clone_observation_frame, value, 0);
               xde_displacementd.deserialize(clone_observation_frame, ref previous_value_observation_frame, 0);
               // Sends the original value, not the decoded copy.
               m_client.XsmClient.send_subscribe<ObservationFrame>(subscription_key_observation_frame, value);
           }
       }

       /// <summary>
       /// Reports attach as started, awaits the remote operation under op_key_attach with arg_1,
       /// reports it ended, and returns the remote result. If the awaited call throws, the
       /// exception propagates and the ended callback does not run.
       /// </summary>
       public async System.Threading.Tasks.Task<bool> call_attachAsync(long arg_1)
       {
           m_client.onOperationStarted.Invoke("attach");
           bool return_value = await m_client.XsmClient.call_operation<bool, long>(op_key_attach, arg_1);
           m_client.onOperationEnded.Invoke("attach");
           return return_value;
       }
       /// <summary>
       /// Same bracket as call_attachAsync, with no argument, under op_key_detach.
       /// </summary>
       public async System.Threading.Tasks.Task<bool> call_detachAsync()
       {
           m_client.onOperationStarted.Invoke("detach");
           bool return_value = await m_client.XsmClient.call_operation<bool>(op_key_detach);
           m_client.onOperationEnded.Invoke("detach");
           return return_value;
       }
       /// <summary>
       /// Same bracket with no argument, under op_key_isAttached. It returns whatever boolean the
       /// remote side reports.
       /// </summary>
       public async System.Threading.Tasks.Task<bool> call_isAttachedAsync()
       {
           m_client.onOperationStarted.Invoke("isAttached");
           bool return_value = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
           m_client.onOperationEnded.Invoke("isAttached");
           return return_value;
       }
       /// <summary>
       /// Same bracket as call_attachAsync, passing arg_1 under op_key_setDevice.
       /// </summary>
       public async System.Threading.Tasks.Task<bool> call_setDeviceAsync(long arg_1)
       {
           m_client.onOperationStarted.Invoke("setDevice");
           bool return_value = await m_client.XsmClient.call_operation<bool, long>(op_key_setDevice, arg_1);
           m_client.onOperationEnded.Invoke("setDevice");
           return return_value;
       }
   }

}
