/*
 * Client-side mirror of a trajectory player component. It holds configuration parameters and
 * references to RobotPDController components, writes and reads them as a msgpack map, receives
 * playback timing and index through update_state, and forwards commands to the server as named
 * remote operations. Loading happens in two steps: deserialize fills the parameter fields and a
 * list of controller ids, then setup_references turns those ids into component objects through the
 * client. size and serialize walk the same fields in the same order, so a caller can size a buffer
 * before writing. Each operation key embeds this component's id and is built once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor.serialization.msgpack;


namespace xde.client.robots
{
    /// <summary>
    /// Implements IClientComponent directly rather than deriving from another component class, so
    /// its serialization writes an empty 'parent' map instead of calling a base serializer.
    /// </summary>
    public class TrajectoryPlayer : IClientComponent
    {

        /// <summary>
        /// Resolved controller objects, rebuilt only by setup_references from m_controllers_id.
        /// serialize writes each entry's id, and a null entry is written as -1.
        /// </summary>
        public List<RobotPDController> controllers;
        /// <summary>
        /// Controller ids read by deserialize, in array order. They stay ids until setup_references
        /// looks them up, after which both lists line up index by index.
        /// </summary>
        public List<Int64> m_controllers_id;

        // Internals
        protected Int64 m_id;
        /// <summary>
        /// Set once in the constructor and embedded in every operation key.
        /// </summary>
        public Int64 getId() { return m_id; }

        /// <summary>
        /// Client used to look up referenced components and to send operations; assigned once in
        /// the constructor.
        /// </summary>
        protected XdeClient m_client;

        /// <summary>
        /// Kept apart from m_id; this class only stores it through setClientId and never uses it in
        /// serialization or in operation keys.
        /// </summary>
        protected Int32 m_client_id;
        public Int32 getClientId() { return m_client_id; }
        public void setClientId(Int32 id) { m_client_id = id; }

        /// <summary>
        /// Type string identifying this component kind; the virtual getType lets a subclass report
        /// its own.
        /// </summary>
        public static String Type { get { return "robots/TrajectoryPlayer"; } }
        public virtual String getType() { return Type; }

       
        /**
        \brief Fills the component_data attribute, containing all data used to create a new component from the GIU
        \param data the component_data to be filled
        */
        public void FillComponentData(xde_types.component_data data)
        {
            // Replaces the component_data that serialize writes first; the next deserialize
            // overwrites it again.
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Configuration parameters, written under the 'parameters' map as seven entries in exactly
        /// this order. deserialize reads them back by position, so reordering or adding fields here
        /// requires changing size, serialize and deserialize together.
        /// </summary>
        public String p_filename = xde_types.xde_string.default_value();
                public xde_types.vector_double p_time = xde_types.xde_vector_double.default_value();
                public xde_types.matrix_double p_positions = xde_types.xde_matrix_double.default_value();
                public xde_types.matrix_double p_velocities = xde_types.xde_matrix_double.default_value();
                public bool p_enable_at_startup = xde_types.xde_bool.default_value();
                public bool p_loop = xde_types.xde_bool.default_value();
                public bool p_enable_smoothing = xde_types.xde_bool.default_value();
        /// <summary>
        /// Written first by serialize; holds the default value until FillComponentData or
        /// deserialize replaces it.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

        // Subscription keys
    private String op_key_enable_loop;private String op_key_play;private String op_key_pause;private String op_key_enable_smoothing;private String op_key_started;private String op_key_load_trajectory;private String op_key_stop;private String op_key_set_keypoints;private String op_key_get_joints_values_at_index;private String op_key_get_trajectory_summary;private String op_key_load_recorded_trajectory;        

        /// <summary>
        /// Exposed only through Published; nothing else in this class reads or sets it.
        /// </summary>
        private Boolean new_published = false;
        
        /// Internal variables for data cloning
        private double m_published_timing = xde_types.xde_double.default_value();
        /// <summary>
        /// Together with m_published_timing, this holds the latest playback state pushed by
        /// update_state; read_timing and read_index simply return these last received values.
        /// </summary>
        private int m_published_index = xde_types.xde_int.default_value();
        
        /// Constructor
        
        public TrajectoryPlayer(XdeClient client, Int64 id)
        {
            // m_id must be assigned before the key strings below, because they are built from
            // getId().
            m_client = client;
            m_id = id;

            // Both lists start empty so that size and serialize work before any deserialize; with
            // no controllers, an empty array is written.
            this.controllers = new List<RobotPDController>();
            this.m_controllers_id = new List<Int64>();

            // Each key has the form 'xsm.robots.TrajectoryPlayer.<id>.operation.<name>'; for id
            // 12, the play key is 'xsm.robots.TrajectoryPlayer.12.operation.play'. The keys are
            // built once, so a later change to m_id would not be reflected in them.
            op_key_enable_loop = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.enable_loop";
            op_key_play = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.play";
            op_key_pause = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.pause";
            op_key_enable_smoothing = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.enable_smoothing";
            op_key_started = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.started";
            op_key_load_trajectory = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.load_trajectory";
            op_key_stop = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.stop";
            op_key_set_keypoints = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.set_keypoints";
            op_key_get_joints_values_at_index = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.get_joints_values_at_index";
            op_key_get_trajectory_summary = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.get_trajectory_summary";
            op_key_load_recorded_trajectory = "xsm.robots.TrajectoryPlayer." + this.getId().ToString() + ".operation.load_recorded_trajectory";
        }
                
        /// Query information:
       
        /// List up all direct sub components of this object
        public virtual List<IClientComponent> getSubComponents()
        {
            // No sub components: a new empty list is returned on each call, so a caller may modify
            // it without affecting later calls.
            return new List<IClientComponent>();
        }
        
        /// List up entity path of all direct sub components of this object
       
        public virtual List<string> getSubComponentsEntities()
        {
            // Same as getSubComponents: a fresh empty list on each call.
            return new List<string>();
        }
        
        /* Serialization functions */
        public virtual int size()
        {
            // Sums the byte lengths of everything serialize writes, in the same order: the
            // five-entry top map, component_data, an empty parent map, the references map with the
            // controllers array, an empty sub_components map and the seven parameters.
            int total_size = 0;

            // Header: map with 5 element(s)
            total_size += xsm_headers.headerSize3(5);

            // Size of component_data
            String var_name_component_data = "component_data";
            total_size += xde_types.xde_string.size(ref var_name_component_data);
            total_size += xde_types.xde_component_data.size(ref m_xsm_component_data);

            // Size of parent
            String var_name_ability = "parent";
            total_size += xde_types.xde_string.size(ref var_name_ability);
            // Empty map for 'parent', because this class has no base component to serialize.
            total_size += xsm_headers.headerSize3(0);

            // Size of references structure named references
            String var_name_references = "references";
            total_size += xde_types.xde_string.size(ref var_name_references);

            // Header: map with 1 element(s)
            total_size += xsm_headers.headerSize3(1);

            // Size of controllers
            String var_name_controllers = "controllers";
            total_size += xde_types.xde_string.size(ref var_name_controllers);
            // One header plus one reference per controller; a null entry counts as the id -1,
            // matching what serialize writes.
            total_size += xsm_headers.headerSize3((int)controllers.Count);
            for(int i = 0; i < controllers.Count; ++i) {
                long id = (controllers[i] != null ? controllers[i].getId() : -1);
                total_size += xde_types.xde_ref.size(ref id);
            }


            // Size of sub_components structure named sub_components
            String var_name_sub_components = "sub_components";
            total_size += xde_types.xde_string.size(ref var_name_sub_components);

            // Header: map with 0 elements(s)
            total_size += xsm_headers.headerSize3(0);

            
            // Size of attribute 'parameters'
            String var_name_parameters = "parameters";
            total_size += xde_types.xde_string.size(ref var_name_parameters);

            // Header: map with 7 element(s)
            total_size += xsm_headers.headerSize3(7);

                // Size of 'filename'
                String tmpParamType0= "filename";
                total_size += xde_types.xde_string.size(ref tmpParamType0);
                // String, vector and matrix sizes depend on their current contents, so size must
                // be called again after any of these parameters change.
                total_size += xde_types.xde_string.size(ref p_filename);
                // Size of 'time'
                String tmpParamType1= "time";
                total_size += xde_types.xde_string.size(ref tmpParamType1);
                total_size += xde_types.xde_vector_double.size(ref p_time);
                // Size of 'positions'
                String tmpParamType2= "positions";
                total_size += xde_types.xde_string.size(ref tmpParamType2);
                total_size += xde_types.xde_matrix_double.size(ref p_positions);
                // Size of 'velocities'
                String tmpParamType3= "velocities";
                total_size += xde_types.xde_string.size(ref tmpParamType3);
                total_size += xde_types.xde_matrix_double.size(ref p_velocities);
                // Size of 'enable_at_startup'
                String tmpParamType4= "enable_at_startup";
                total_size += xde_types.xde_string.size(ref tmpParamType4);
                total_size += xde_types.xde_bool.size(ref p_enable_at_startup);
                // Size of 'loop'
                String tmpParamType5= "loop";
                total_size += xde_types.xde_string.size(ref tmpParamType5);
                total_size += xde_types.xde_bool.size(ref p_loop);
                // Size of 'enable_smoothing'
                String tmpParamType6= "enable_smoothing";
                total_size += xde_types.xde_string.size(ref tmpParamType6);
                total_size += xde_types.xde_bool.size(ref p_enable_smoothing);

            return total_size;
        }
        /// <summary>
        /// Writes into dest starting at offset and returns the number of bytes written. dest must
        /// already hold at least size() bytes past offset, with size computed from the same current
        /// state.
        /// </summary>
        public virtual int serialize(Byte[] dest, Int32 offset)
        {
            int offset_dest = offset;

            // Header: map with 5 element(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 5, offset_dest);

            // Name of component_data
            offset_dest +=xde_types.xde_string.serialize(dest, "component_data", offset_dest);

            offset_dest += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, offset_dest);

            // Name of attribute 'parent'
            offset_dest +=xde_types.xde_string.serialize(dest, "parent", offset_dest);

            // Empty 'parent' map, matching headerSize3(0) in size.
            offset_dest +=xsm_headers.serializeMapHeader(dest, 0, offset_dest);

            // Name of attribute 'references'
            offset_dest += xde_types.xde_string.serialize(dest, "references", offset_dest);

            // Header: map with 1 elements(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 1, offset_dest);

            // Name of controllers structure
            offset_dest +=xde_types.xde_string.serialize(dest, "controllers", offset_dest);

            // Header: array
            int controllers_size = controllers.Count;
            // Controllers are written as an array of reference ids. For controllers [one with id
            // 4, null, one with id 9], the array holds 4, -1, 9.
            offset_dest +=xsm_headers.serializeArrayHeader(dest, controllers_size, offset_dest);
            for(int i = 0; i < controllers_size; ++i) {
                long id = (controllers[i] != null ? controllers[i].getId() : -1);
                offset_dest += xde_types.xde_ref.serialize(dest, id, offset_dest);
            }

            // Name of attribute 'sub_components'
            offset_dest +=xde_types.xde_string.serialize(dest, "sub_components", offset_dest);

            // Header: map with 0 elements(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 0, offset_dest);

            // Name of attribute 'parameters'
            offset_dest += xde_types.xde_string.serialize(dest, "parameters", offset_dest);

            // Header: map with 7 element(s)
            offset_dest +=xsm_headers.serializeMapHeader(dest, 7, offset_dest);

                // Name of attribute 'filename'
                offset_dest +=xde_types.xde_string.serialize(dest, "filename", offset_dest);
                offset_dest += xde_types.xde_string.serialize(dest, p_filename, offset_dest);
                // Name of attribute 'time'
                offset_dest +=xde_types.xde_string.serialize(dest, "time", offset_dest);
                offset_dest += xde_types.xde_vector_double.serialize(dest, p_time, offset_dest);
                // Name of attribute 'positions'
                offset_dest +=xde_types.xde_string.serialize(dest, "positions", offset_dest);
                offset_dest += xde_types.xde_matrix_double.serialize(dest, p_positions, offset_dest);
                // Name of attribute 'velocities'
                offset_dest +=xde_types.xde_string.serialize(dest, "velocities", offset_dest);
                offset_dest += xde_types.xde_matrix_double.serialize(dest, p_velocities, offset_dest);
                // Name of attribute 'enable_at_startup'
                offset_dest +=xde_types.xde_string.serialize(dest, "enable_at_startup", offset_dest);
                offset_dest += xde_types.xde_bool.serialize(dest, p_enable_at_startup, offset_dest);
                // Name of attribute 'loop'
                offset_dest +=xde_types.xde_string.serialize(dest, "loop", offset_dest);
                offset_dest += xde_types.xde_bool.serialize(dest, p_loop, offset_dest);
                // Name of attribute 'enable_smoothing'
                offset_dest +=xde_types.xde_string.serialize(dest, "enable_smoothing", offset_dest);
                offset_dest += xde_types.xde_bool.serialize(dest, p_enable_smoothing, offset_dest);

            // Returns the byte count written, not the new absolute offset.
            return offset_dest - offset;
        }
        /// <summary>
        /// Reads fields strictly by position: attribute names and map header counts are read only
        /// to advance the offset and are never checked, so the input must follow exactly the layout
        /// serialize produces. Returns the bytes consumed from offset.
        /// </summary>
        public virtual int deserialize(Byte[] src, Int32 offset)
        {
            int offset_src = offset;

            // Header
            int _header_size = 0;
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of component_data
        	String name_of_attribute = ""; // We don't need this value so we load it in the same variable as we'll load name_of_attribute_next
            offset_src += xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            offset_src += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, offset_src);

            // Name of attribute 'parent'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Skips over the empty 'parent' map.
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of attribute 'references'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Header
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of the 'controllers' entry; read and ignored.
            String var_next_name = "";
            offset_src += xde_types.xde_string.deserialize(src, ref var_next_name, offset_src);

            int _controllers_size = -1;
            // The element count of the controllers array decides how many reference ids follow.
            offset_src +=xsm_headers.deserializeArrayHeader(src, offset_src, ref _controllers_size);
            Int64 controllers_tmp_component_id = -1;
            // Grows capacity once, up front, so the Add calls below do not reallocate; capacity is
            // never shrunk.
            if(this.m_controllers_id.Capacity < _controllers_size) {
                this.m_controllers_id.Capacity = _controllers_size;
            }
            // Old ids are dropped, so deserializing twice leaves only the latest set. The
            // controllers list itself is untouched until setup_references runs.
            this.m_controllers_id.Clear();
            for(int i = 0; i < _controllers_size; ++i) {
                // controllers_tmp_component_id is reused across iterations; each Add stores the
                // value read in that same iteration.
                offset_src += xde_types.xde_ref.deserialize(src, ref controllers_tmp_component_id, offset_src);
                this.m_controllers_id.Add (controllers_tmp_component_id);
            }

            // Name of attribute 'sub_components'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Header
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

            // Name of attribute 'parameters'
            offset_src +=xde_types.xde_string.deserialize(src, ref name_of_attribute, offset_src);

            // Header
            offset_src +=xsm_headers.deserializeMapHeader(src, offset_src, ref _header_size);

                // Parameter names are read into throwaway strings and ignored. Values land in the
                // p_ fields in the fixed order filename, time, positions, velocities,
                // enable_at_startup, loop, enable_smoothing.
                String tmpParamType0="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType0, offset_src);
                offset_src += xde_types.xde_string.deserialize(src, ref p_filename, offset_src);
                String tmpParamType1="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType1, offset_src);
                offset_src += xde_types.xde_vector_double.deserialize(src, ref p_time, offset_src);
                String tmpParamType2="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType2, offset_src);
                offset_src += xde_types.xde_matrix_double.deserialize(src, ref p_positions, offset_src);
                String tmpParamType3="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType3, offset_src);
                offset_src += xde_types.xde_matrix_double.deserialize(src, ref p_velocities, offset_src);
                String tmpParamType4="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType4, offset_src);
                offset_src += xde_types.xde_bool.deserialize(src, ref p_enable_at_startup, offset_src);
                String tmpParamType5="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType5, offset_src);
                offset_src += xde_types.xde_bool.deserialize(src, ref p_loop, offset_src);
                String tmpParamType6="";
                offset_src += xde_types.xde_string.deserialize(src, ref tmpParamType6, offset_src);
                offset_src += xde_types.xde_bool.deserialize(src, ref p_enable_smoothing, offset_src);

            return offset_src - offset;
        }

        /// <summary>
        /// Must run after deserialize and after the referenced components exist on the client. The
        /// list is cleared and refilled, so a second call adds no duplicate entries.
        /// </summary>
        public virtual void setup_references()
        {
        
            this.controllers.Clear();
            for(int i=0; i<m_controllers_id.Count; ++i) {
                // The explicit cast throws InvalidCastException if an id resolves to a component
                // of another type; a null result is stored as a null entry.
                this.controllers.Add((xde.client.robots.RobotPDController)m_client.getComponent(m_controllers_id[i]));
            }
            
        }
        /// Internal update functions:

        public virtual int update_state(byte[] buffer, int offset)
        {
            // offset_src counts bytes relative to offset, so the returned value is the number of
            // bytes consumed, not an absolute position.
            Int32 offset_src = 0;
           
            int _header_size = 0;
            
            // Header
            offset_src += xsm_headers.deserializeArrayHeader(buffer, offset + offset_src, ref _header_size);

            // The array header count is read but not checked. The payload is taken as the timing
            // double followed by the index int, in that order.
            offset_src += xde_types.xde_double.deserialize(buffer, ref this.m_published_timing , offset + offset_src);

            offset_src += xde_types.xde_int.deserialize(buffer, ref this.m_published_index , offset + offset_src);

            return offset_src;
        }
       
        // Published events and serialize
        public Boolean Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

        
        
        ///  Reader functions:

        public void read_timing(ref Double value) 
        {
            // Returns the last value stored by update_state, or the double default value if no
            // update has arrived yet.
            value = m_published_timing;
        }
        public void read_index(ref Int32 value) 
        {
            // Returns the last index stored by update_state, or the int default value before the
            // first update.
            value = m_published_index;
        }



        ///  Operations:

        public async Task<bool> call_enable_loopAsync(Boolean arg_1)
        {
            // Every operation follows the same pattern: notify the client that the named operation
            // started, await the remote call on its key, notify that it ended, then return the
            // result. If the awaited call throws, the exception propagates and onOperationEnded is
            // not reached.
            m_client.onOperationStarted("enable_loop");
            // The generic arguments give the result type first, then the argument types; here that
            // is a Boolean result and one Boolean argument.
            bool ret = await m_client.XsmClient.call_operation<Boolean, Boolean>(op_key_enable_loop, arg_1);
            m_client.onOperationEnded("enable_loop");
            return ret;
        }
        public async Task<bool> call_playAsync()
        {
            m_client.onOperationStarted("play");
            // No-argument form: only the result type is given.
            bool ret = await m_client.XsmClient.call_operation<Boolean>(op_key_play);
            m_client.onOperationEnded("play");
            return ret;
        }
        public async Task<bool> call_pauseAsync()
        {
            m_client.onOperationStarted("pause");
            bool ret = await m_client.XsmClient.call_operation<Boolean>(op_key_pause);
            m_client.onOperationEnded("pause");
            return ret;
        }
        public async Task<bool> call_enable_smoothingAsync(Boolean arg_1)
        {
            m_client.onOperationStarted("enable_smoothing");
            bool ret = await m_client.XsmClient.call_operation<Boolean, Boolean>(op_key_enable_smoothing, arg_1);
            m_client.onOperationEnded("enable_smoothing");
            return ret;
        }
        public async Task<bool> call_startedAsync()
        {
            m_client.onOperationStarted("started");
            bool ret = await m_client.XsmClient.call_operation<Boolean>(op_key_started);
            m_client.onOperationEnded("started");
            return ret;
        }
        public async Task<xde_types.pair_int_double> call_load_trajectoryAsync(String arg_1)
        {
            m_client.onOperationStarted("load_trajectory");
            // The result is the pair_int_double returned by the server for this operation.
            xde_types.pair_int_double ret = await m_client.XsmClient.call_operation<xde_types.pair_int_double, String>(op_key_load_trajectory, arg_1);
            m_client.onOperationEnded("load_trajectory");
            return ret;
        }
        public async Task<bool> call_stopAsync()
        {
            m_client.onOperationStarted("stop");
            bool ret = await m_client.XsmClient.call_operation<Boolean>(op_key_stop);
            m_client.onOperationEnded("stop");
            return ret;
        }
        public async Task<xde_types.pair_int_double> call_set_keypointsAsync(xde_types.vector_double arg_1, xde_types.matrix_double arg_2, xde_types.matrix_double arg_3)
        {
            m_client.onOperationStarted("set_keypoints");
            // The three arguments are sent in the order given: one vector_double followed by two
            // matrix_double values.
            xde_types.pair_int_double ret = await m_client.XsmClient.call_operation<xde_types.pair_int_double, xde_types.vector_double, xde_types.matrix_double, xde_types.matrix_double>(op_key_set_keypoints, arg_1, arg_2, arg_3);
            m_client.onOperationEnded("set_keypoints");
            return ret;
        }
        public async Task<xde_types.vector_double> call_get_joints_values_at_indexAsync(Int32 arg_1)
        {
            m_client.onOperationStarted("get_joints_values_at_index");
            // arg_1 is passed through unchanged; no range check is done on the client side.
            xde_types.vector_double ret = await m_client.XsmClient.call_operation<xde_types.vector_double, Int32>(op_key_get_joints_values_at_index, arg_1);
            m_client.onOperationEnded("get_joints_values_at_index");
            return ret;
        }
        public async Task<xde_types.pair_int_double> call_get_trajectory_summaryAsync()
        {
            m_client.onOperationStarted("get_trajectory_summary");
            xde_types.pair_int_double ret = await m_client.XsmClient.call_operation<xde_types.pair_int_double>(op_key_get_trajectory_summary);
            m_client.onOperationEnded("get_trajectory_summary");
            return ret;
        }
        public async Task<xde_types.pair_int_double> call_load_recorded_trajectoryAsync(Int64 arg_1)
        {
            m_client.onOperationStarted("load_recorded_trajectory");
            // The Int64 argument is sent as is, and the server's pair_int_double is returned.
            xde_types.pair_int_double ret = await m_client.XsmClient.call_operation<xde_types.pair_int_double, Int64>(op_key_load_recorded_trajectory, arg_1);
            m_client.onOperationEnded("load_recorded_trajectory");
            return ret;
        }
    }
}
