/*
 * Mirrors one remote PD controller component on the client. It encodes and decodes the component's
 * description, resolves its robot reference, pushes desired velocity and desired state values
 * through subscription keys, and calls the controller's enabled, enable and set_gains operations.
 * Every key string is built once in the constructor from the component id. The expected order is
 * deserialize, which fills m_robot_id, then setup_references, which turns that id into the robot
 * object that size and serialize read. size, serialize and deserialize walk the same five-entry
 * layout in the same order, so a change to one must be made in all three.
 */
using System.Collections.Generic;
using Component = xde.client.IClientComponent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using xde.client.core;


namespace xde.client.robots
{

    public class RobotPDController : Component
    {
        /// <summary>
        /// Resolved robot object. It stays null until setup_references runs, and while it is null,
        /// size and serialize write the reference as -1.
        /// </summary>
        public Robot robot;
        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;
        /// <summary>
        /// Robot id read by deserialize, and -1 until then. Only setup_references turns it into
        /// robot, so serialize never reads this field directly.
        /// </summary>
        public long m_robot_id = -1;
        /// <summary>
        /// Change-detection state for write_desired_velocity. The first-write flag forces the first
        /// send, the previous value holds what was last sent, and the 255-byte array is scratch
        /// space for copying it, grown when a value needs more bytes.
        /// </summary>
        private string subscription_key_desired_velocity;
        private bool desired_velocity_first_write = true;
        private xde_types.vector_double previous_value_desired_velocity = xde_types.xde_vector_double.default_value();
        private byte[] clone_desired_velocity = new byte[255];
        /// <summary>
        /// Same scheme as the desired_velocity fields, kept separate so the two streams are
        /// compared and sent independently.
        /// </summary>
        private string subscription_key_desired_state;
        private bool desired_state_first_write = true;
        private xde_types.vector_double previous_value_desired_state = xde_types.xde_vector_double.default_value();
        private byte[] clone_desired_state = new byte[255];
        /// <summary>
        /// Operation keys, built in the constructor from the component id and passed to
        /// call_operation by the matching call_*Async method.
        /// </summary>
        private string op_key_enabled;
        private string op_key_enable;
        private string op_key_set_gains;

        /// <summary>
        /// Set by FillComponentData or by deserialize, and written first by serialize.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }

        public static string Type { get { return "robots/RobotPDController"; } }
        public virtual string getType()
        {
            return  Type ;
        }
        
        /// <summary>
        /// Encoded inside the parameters map in the order proportional_gain, derived_gain,
        /// enable_at_start. deserialize refills them from that same order.
        /// </summary>
        public xde_types.vector_double p_proportional_gain =  xde_types.xde_vector_double.default_value();
        public xde_types.vector_double p_derived_gain =  xde_types.xde_vector_double.default_value();
        public xde_types.vector_bool p_enable_at_start =  xde_types.xde_vector_bool.default_value();

        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        public RobotPDController(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            robot = null;
            // The keys are fixed at construction and do not follow later changes to m_id. With id
            // 7 this key is xsm.robots.RobotPDController.7.subscribe.desired_velocity.
            subscription_key_desired_velocity= "xsm.robots.RobotPDController." + m_id.ToString() + ".subscribe.desired_velocity";
            subscription_key_desired_state= "xsm.robots.RobotPDController." + m_id.ToString() + ".subscribe.desired_state";
            op_key_enabled= "xsm.robots.RobotPDController."+getId().ToString()+".operation.enabled";
            op_key_enable= "xsm.robots.RobotPDController."+getId().ToString()+".operation.enable";
            op_key_set_gains= "xsm.robots.RobotPDController."+getId().ToString()+".operation.set_gains";
        }
        /// <summary>
        /// Returns an empty list, matching the empty sub_components map that serialize writes.
        /// </summary>
        public virtual List<Component> getSubComponents()
        {
            return new List<Component>();
        }

        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        private bool new_published = false;


        /// <summary>
        /// Returns the byte count serialize will write by adding header and key sizes in the same
        /// order. The layout is a five-entry outer map holding component_data, an empty parent map,
        /// a one-entry references map with robot, an empty sub_components map, and a three-entry
        /// parameters map. It must stay in step with serialize if it is used to size the
        /// destination array.
        /// </summary>
        public virtual int size()
        {
            int base_size = 0;

            base_size+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __component_data = "component_data"; base_size+=xde_types.xde_string.size(ref __component_data)+xde_types.xde_component_data.size(ref m_xsm_component_data);
            __component_data = "parent"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            __component_data = "references"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            // Uses the same rule as serialize, the robot id or -1, so the counted size matches the
            // bytes written.
            string _robot = "robot";base_size+=xde_types.xde_string.size(ref _robot);{long r = robot != null ? robot.getId() : -1; base_size+=xde_types.xde_ref.size(ref r);}
            __component_data = "sub_components"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            __component_data = "parameters"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(3);
            string _proportional_gain = "proportional_gain";base_size+=xde_types.xde_string.size(ref _proportional_gain); base_size+=xde_types.xde_vector_double.size(ref p_proportional_gain);
            string _derived_gain = "derived_gain";base_size+=xde_types.xde_string.size(ref _derived_gain); base_size+=xde_types.xde_vector_double.size(ref p_derived_gain);
            string _enable_at_start = "enable_at_start";base_size+=xde_types.xde_string.size(ref _enable_at_start); base_size+=xde_types.xde_vector_bool.size(ref p_enable_at_start);

            return base_size;
        }

        /// <summary>
        /// Writes the layout counted by size, starting at offset, and returns the number of bytes
        /// written. The destination needs room for size() bytes from offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int d = offset;
            // The 5 is the number of top-level keys written below. Changing the key list means
            // changing this count and the matching one in size.
            d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d);
            d+=xde_types.xde_string.serialize(dest, "component_data", d); d+=xde_types.xde_component_data.serialize(dest, m_xsm_component_data, d);
            d+=xde_types.xde_string.serialize(dest, "parent", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            d+=xde_types.xde_string.serialize(dest, "references", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, d);
            d+=xde_types.xde_string.serialize(dest, "robot", d); {long r = robot != null ? robot.getId() : -1; d+=xde_types.xde_ref.serialize(dest, r ,d );}
            d+=xde_types.xde_string.serialize(dest, "sub_components", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            d+=xde_types.xde_string.serialize(dest, "parameters", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, d);
            d+=xde_types.xde_string.serialize(dest, "proportional_gain", d); d+=xde_types.xde_vector_double.serialize(dest, p_proportional_gain, d);
            d+=xde_types.xde_string.serialize(dest, "derived_gain", d); d+=xde_types.xde_vector_double.serialize(dest, p_derived_gain, d);
            d+=xde_types.xde_string.serialize(dest, "enable_at_start", d); d+=xde_types.xde_vector_bool.serialize(dest, p_enable_at_start, d);
            return d - offset;
        }

        /// <summary>
        /// Reads entries strictly by position. Key names land in key_name and map sizes in
        /// size_map, but neither is checked, so the input must have the exact key order serialize
        /// writes. Returns the bytes consumed from offset.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int d = offset;
            int size_map = 0;
            string key_name = "";
            d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, d);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            // Only the robot id is stored here; the robot object is left for setup_references.
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_ref.deserialize(src, ref m_robot_id, d);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_vector_double.deserialize(src,ref p_proportional_gain ,d );
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_vector_double.deserialize(src,ref p_derived_gain ,d );
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_vector_bool.deserialize(src,ref p_enable_at_start ,d );

            
            return d - offset;
        }
        /// <summary>
        /// Turns m_robot_id into the robot object and must run after deserialize. The cast requires
        /// any non-null result of getComponent to be a Robot.
        /// </summary>
        public virtual void setup_references()
        {
            robot = (Robot)m_client.getComponent(m_robot_id);
        }

        /// <summary>
        /// Consumes no bytes and changes no field, returning 0, because this component holds no
        /// published values.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int d = 0 ;
            
            return d;
        }

        /// <summary>
        /// Plain flag: this class neither sets it nor reads it itself.
        /// </summary>
        public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
        
        	
        	
		/// <summary>
		/// Sends a desired velocity only once the client reports its components as registered. It
		/// then sends only when the value differs from the last one sent, when force is true, or
		/// when this is the first send.
		/// </summary>
		public void write_desired_velocity(xde_types.vector_double value, bool force=false)
        {
            // Before registration the call is dropped without touching the change state, so the
            // first call after registration still counts as the first write.
            if (m_client.ComponentsRegistered == false)
            {
                return;
            }
            // The first-write flag makes the first send happen even when value equals the default
            // held in previous_value_desired_velocity.
            if ((value != null && (force | value != previous_value_desired_velocity)) || desired_velocity_first_write )
            {
                desired_velocity_first_write = false;

                // Copies value into previous_value_desired_velocity by encoding it into the
                // scratch buffer and decoding it back. A value needing 300 bytes replaces the
                // 255-byte buffer with a 300-byte one, and the buffer never shrinks.
                int request_size = xde_types.xde_vector_double.size(ref value);
                if(clone_desired_velocity.Length < request_size)
                {
                    clone_desired_velocity = new byte[request_size];
                }
                xde_types.xde_vector_double.serialize(clone_desired_velocity, value, 0);
                xde_types.xde_vector_double.deserialize(clone_desired_velocity, ref previous_value_desired_velocity, 0);

                // The previous value is recorded before sending, so the next call compares against
                // this value.
                m_client.XsmClient.send_subscribe<xde_types.vector_double>(subscription_key_desired_velocity, value);
            }
        }
        
		/// <summary>
		/// Same rules as write_desired_velocity, applied to the desired_state key with its own
		/// first-write flag, previous value and buffer.
		/// </summary>
		public void write_desired_state(xde_types.vector_double value, bool force=false)
        {
            if (m_client.ComponentsRegistered == false)
            {
                return;
            }
            if ((value != null && (force | value != previous_value_desired_state)) || desired_state_first_write )
            {
                desired_state_first_write = false;

                int request_size = xde_types.xde_vector_double.size(ref value);
                if(clone_desired_state.Length < request_size)
                {
                    clone_desired_state = new byte[request_size];
                }
                xde_types.xde_vector_double.serialize(clone_desired_state, value, 0);
                xde_types.xde_vector_double.deserialize(clone_desired_state, ref previous_value_desired_state, 0);

                m_client.XsmClient.send_subscribe<xde_types.vector_double>(subscription_key_desired_state, value);
            }
        }
        

        /// <summary>
        /// Raises onOperationStarted, awaits the enabled operation and raises onOperationEnded with
        /// the same name. Ended is raised only if the awaited call completes without throwing.
        /// </summary>
        public async Task< xde_types.vector_bool> call_enabledAsync()
        {
            m_client.onOperationStarted.Invoke("enabled");
            xde_types.vector_bool result = await m_client.XsmClient.call_operation<xde_types.vector_bool>(op_key_enabled ) ;
            m_client.onOperationEnded.Invoke("enabled");
            return result;
        }
        
        /// <summary>
        /// Sends arg_1 as the only argument of the enable operation and returns its bool result,
        /// wrapped in the same started and ended notifications.
        /// </summary>
        public async Task< bool> call_enableAsync(xde_types.vector_bool arg_1)
        {
            m_client.onOperationStarted.Invoke("enable");
            bool result = await m_client.XsmClient.call_operation<bool, xde_types.vector_bool>(op_key_enable , arg_1) ;
            m_client.onOperationEnded.Invoke("enable");
            return result;
        }
        
        /// <summary>
        /// Passes arg_1 then arg_2 to set_gains in that order, unchanged, and returns the
        /// operation's bool result between the started and ended notifications.
        /// </summary>
        public async Task< bool> call_set_gainsAsync(xde_types.vector_double arg_1, xde_types.vector_double arg_2)
        {
            m_client.onOperationStarted.Invoke("set_gains");
            bool result = await m_client.XsmClient.call_operation<bool, xde_types.vector_double, xde_types.vector_double>(op_key_set_gains , arg_1, arg_2) ;
            m_client.onOperationEnded.Invoke("set_gains");
            return result;
        }
    }
}
