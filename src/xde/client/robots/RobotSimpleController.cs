/*
 * Links a core robot, a gripper robot and a gripper controller by id, carries one boolean
 * parameter, and exposes the simulator's start, stop and gripper operations as async calls. The
 * component is written and read as a five-key map with fixed positions, and size predicts the byte
 * count that serialize produces. deserialize stores only the three ids, and setup_references turns
 * them into objects once all components exist. Each operation goes through the client's XsmClient
 * under a key built from this component's id, with start and end events on the client around it.
 */
using System.Collections.Generic;
using Component = xde.client.IClientComponent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using xde.client.core;


namespace xde.client.robots
{

    /// <summary>
    /// Client-side controller that links a core robot, a gripper robot and a gripper controller,
    /// and calls start, stop and gripper operations remotely.
    /// </summary>
    public class RobotSimpleController : Component
    {
        /// <summary>
        /// core and gripper share the Robot type, so only the key names "core" and "gripper" and
        /// their fixed positions in the references map tell them apart.
        /// </summary>
        public Robot core;
        public Robot gripper;
        /// <summary>
        /// Typed GripperController, unlike the other two references, and resolved by its own cast
        /// in setup_references.
        /// </summary>
        public GripperController gripper_controller;
        /// <summary>
        /// Set only in the constructor, where every operation key is built from it, so a later
        /// change would leave the keys pointing at the old id.
        /// </summary>
        protected long m_id;
        /// <summary>
        /// Used to look up referenced components, to raise the operation events and to reach
        /// XsmClient for remote calls.
        /// </summary>
        protected XdeClient m_client;
        protected int m_client_id;
        /// <summary>
        /// All three ids stay -1 until deserialize reads them. They are resolved by
        /// setup_references.
        /// </summary>
        public long m_core_id = -1;
        public long m_gripper_id = -1;
        public long m_gripper_controller_id = -1;
        /// <summary>
        /// Each operation key embeds this component's id and is built once in the constructor.
        /// </summary>
        private string op_key_set_gripper_controller;
        private string op_key_lock_gripper;
        private string op_key_unlock_gripper;
        private string op_key_set_gripper;
        private string op_key_stop;
        private string op_key_start;
        private string op_key_set_device_opening_angles;

        /// <summary>
        /// Written first under component_data and replaced wholesale by FillComponentData or
        /// deserialize.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }

        /// <summary>
        /// getType returns this value, and because getType is virtual a subclass can report a
        /// different type string.
        /// </summary>
        public static string Type { get { return "robots/RobotSimpleController"; } }
        public virtual string getType()
        {
            return  Type ;
        }
        
        /// <summary>
        /// The only parameter. It is sent under parameters as connect_at_startup.
        /// </summary>
        public bool p_connect_at_startup =  xde_types.xde_bool.default_value();

        /// <summary>
        /// Replaces the data that size and serialize use for the component_data entry.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The references start null, so until setup_references runs or a caller assigns them,
        /// serialize writes -1 for each one.
        /// </summary>
        public RobotSimpleController(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            core = null;
            gripper = null;
            gripper_controller = null;
            // For id 7 this key is
            // "xsm.robots.RobotSimpleController.7.operation.set_gripper_controller", and the other
            // keys differ only in the last segment.
            op_key_set_gripper_controller= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.set_gripper_controller";
            op_key_lock_gripper= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.lock_gripper";
            op_key_unlock_gripper= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.unlock_gripper";
            op_key_set_gripper= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.set_gripper";
            op_key_stop= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.stop";
            op_key_start= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.start";
            op_key_set_device_opening_angles= "xsm.robots.RobotSimpleController."+getId().ToString()+".operation.set_device_opening_angles";
        }
        /// <summary>
        /// Returns a new empty list on each call, which matches the empty sub_components map that
        /// serialize writes.
        /// </summary>
        public virtual List<Component> getSubComponents()
        {
            return new List<Component>();
        }

        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Backs the Published property. Nothing else in this class reads or sets it.
        /// </summary>
        private bool new_published = false;


        /// <summary>
        /// This count must match serialize byte for byte. The references header counts three
        /// entries, and the parameters header counts one.
        /// </summary>
        public virtual int size()
        {
            int base_size = 0;

            // The top-level count of 5 covers component_data, parent, references, sub_components
            // and parameters.
            base_size+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __component_data = "component_data"; base_size+=xde_types.xde_string.size(ref __component_data)+xde_types.xde_component_data.size(ref m_xsm_component_data);
            __component_data = "parent"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            __component_data = "references"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(3);
            // Each null reference is counted as the id -1, the same value serialize writes.
            string _core = "core";base_size+=xde_types.xde_string.size(ref _core);{long r = core != null ? core.getId() : -1; base_size+=xde_types.xde_ref.size(ref r);}
            // The gripper and gripper_controller entries are counted the same way as core, each as
            // a key string plus a reference id.
            string _gripper = "gripper";base_size+=xde_types.xde_string.size(ref _gripper);{long r = gripper != null ? gripper.getId() : -1; base_size+=xde_types.xde_ref.size(ref r);}
            string _gripper_controller = "gripper_controller";base_size+=xde_types.xde_string.size(ref _gripper_controller);{long r = gripper_controller != null ? gripper_controller.getId() : -1; base_size+=xde_types.xde_ref.size(ref r);}
            __component_data = "sub_components"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            __component_data = "parameters"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            // The single parameter adds its key string plus the encoded bool, and this is the last
            // item serialize writes.
            string _connect_at_startup = "connect_at_startup";base_size+=xde_types.xde_string.size(ref _connect_at_startup); base_size+=xde_types.xde_bool.size(ref p_connect_at_startup);

            return base_size;
        }

        public virtual int serialize(byte[] dest, int offset)
        {
            // d starts at offset and the result is d - offset, so a write from offset 10 that ends
            // at 90 returns 80. dest needs at least size() bytes free from offset.
            int d = offset;
            // This count must equal the number of key/value pairs written below, five in all.
            d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d);
            d+=xde_types.xde_string.serialize(dest, "component_data", d); d+=xde_types.xde_component_data.serialize(dest, m_xsm_component_data, d);
            // parent is always written as an empty map.
            d+=xde_types.xde_string.serialize(dest, "parent", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            // References are written in the fixed order core, gripper, gripper_controller, and
            // deserialize reads them in that same order.
            d+=xde_types.xde_string.serialize(dest, "references", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, d);
            // A null reference is written as the id -1.
            d+=xde_types.xde_string.serialize(dest, "core", d); {long r = core != null ? core.getId() : -1; d+=xde_types.xde_ref.serialize(dest, r ,d );}
            d+=xde_types.xde_string.serialize(dest, "gripper", d); {long r = gripper != null ? gripper.getId() : -1; d+=xde_types.xde_ref.serialize(dest, r ,d );}
            d+=xde_types.xde_string.serialize(dest, "gripper_controller", d); {long r = gripper_controller != null ? gripper_controller.getId() : -1; d+=xde_types.xde_ref.serialize(dest, r ,d );}
            // sub_components is always an empty map.
            d+=xde_types.xde_string.serialize(dest, "sub_components", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            // The count of 1 matches the one connect_at_startup entry that follows.
            d+=xde_types.xde_string.serialize(dest, "parameters", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, d);
            d+=xde_types.xde_string.serialize(dest, "connect_at_startup", d); d+=xde_types.xde_bool.serialize(dest, p_connect_at_startup, d);
            return d - offset;
        }

        /// <summary>
        /// Keys are read by position, not by name. Swapping reference entries in the input would
        /// assign ids to the wrong fields.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            // As in serialize, the result counts bytes from offset, and the caller can use it to
            // move to the next item in src.
            int d = offset;
            int size_map = 0;
            string key_name = "";
            // size_map is read here but never checked, and later header reads overwrite it.
            d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, d);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            // The references count in the input is ignored, and exactly three ids are read next no
            // matter what it says.
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            // Only the ids are filled in here. The core, gripper and gripper_controller fields
            // keep their old values until setup_references runs.
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_ref.deserialize(src, ref m_core_id, d);
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_ref.deserialize(src, ref m_gripper_id, d);
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_ref.deserialize(src, ref m_gripper_controller_id, d);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            // Writes straight into the public parameter field, replacing its current value.
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_bool.deserialize(src,ref p_connect_at_startup ,d );

            
            return d - offset;
        }
        /// <summary>
        /// Run this after every component has been deserialized. A component of the wrong type for
        /// any of the three casts throws.
        /// </summary>
        public virtual void setup_references()
        {
            // Resolution runs in the order core, gripper, gripper_controller. If a later cast
            // throws, the fields already assigned keep their new objects and the rest keep their
            // old ones.
            core = (Robot)m_client.getComponent(m_core_id);
            gripper = (Robot)m_client.getComponent(m_gripper_id);
            gripper_controller = (GripperController)m_client.getComponent(m_gripper_controller_id);
        }

        /// <summary>
        /// No state is published for this component, so the result is 0.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int d = 0 ;
            
            return d;
        }

        public bool Published
		{
			// The getter and setter only read and write new_published.
			get { return new_published; }
			set { new_published = value; }
		}
        

        /// <summary>
        /// Each operation raises onOperationStarted before the remote call and onOperationEnded
        /// after it. If the awaited call throws, onOperationEnded is not raised.
        /// </summary>
        public async Task< bool> call_set_gripper_controllerAsync(long arg_1)
        {
            // The name passed to both events is the operation's short name, which is also the last
            // segment of its key.
            m_client.onOperationStarted.Invoke("set_gripper_controller");
            // Sends the single long argument and returns the bool result from the remote side.
            bool result = await m_client.XsmClient.call_operation<bool, long>(op_key_set_gripper_controller , arg_1) ;
            m_client.onOperationEnded.Invoke("set_gripper_controller");
            return result;
        }
        
        public async Task< bool> call_lock_gripperAsync()
        {
            // Takes no argument, so only the key is sent.
            m_client.onOperationStarted.Invoke("lock_gripper");
            bool result = await m_client.XsmClient.call_operation<bool>(op_key_lock_gripper ) ;
            m_client.onOperationEnded.Invoke("lock_gripper");
            return result;
        }
        
        public async Task< bool> call_unlock_gripperAsync()
        {
            // Works like lock_gripper, with no argument and a bool result.
            m_client.onOperationStarted.Invoke("unlock_gripper");
            bool result = await m_client.XsmClient.call_operation<bool>(op_key_unlock_gripper ) ;
            m_client.onOperationEnded.Invoke("unlock_gripper");
            return result;
        }
        
        public async Task< bool> call_set_gripperAsync(long arg_1)
        {
            // Sends one long to the remote side. The local gripper field is not changed here,
            // because only setup_references assigns it.
            m_client.onOperationStarted.Invoke("set_gripper");
            bool result = await m_client.XsmClient.call_operation<bool, long>(op_key_set_gripper , arg_1) ;
            m_client.onOperationEnded.Invoke("set_gripper");
            return result;
        }
        
        public async Task< bool> call_stopAsync()
        {
            // Takes no argument and returns the remote bool result. The local state of this object
            // does not change.
            m_client.onOperationStarted.Invoke("stop");
            bool result = await m_client.XsmClient.call_operation<bool>(op_key_stop ) ;
            m_client.onOperationEnded.Invoke("stop");
            return result;
        }
        
        public async Task< bool> call_startAsync()
        {
            // Works like stop, under its own key and event name.
            m_client.onOperationStarted.Invoke("start");
            bool result = await m_client.XsmClient.call_operation<bool>(op_key_start ) ;
            m_client.onOperationEnded.Invoke("start");
            return result;
        }
        
        /// <summary>
        /// arg_1 and arg_2 are passed to the remote operation in that order.
        /// </summary>
        public async Task< bool> call_set_device_opening_anglesAsync(double arg_1, double arg_2)
        {
            // Both doubles are sent as they are, with no range check on this side.
            m_client.onOperationStarted.Invoke("set_device_opening_angles");
            bool result = await m_client.XsmClient.call_operation<bool, double, double>(op_key_set_device_opening_angles , arg_1, arg_2) ;
            m_client.onOperationEnded.Invoke("set_device_opening_angles");
            return result;
        }
    }
}
