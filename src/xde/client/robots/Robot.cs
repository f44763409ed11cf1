/*
 * Client-side mirror of a remote robot component. It keeps the robot's parameters and references,
 * writes and reads them as a msgpack map, and forwards six named operations to the server through
 * the client's XsmClient. deserialize fills the parameter fields and three id lists plus
 * m_root_id, and setup_references later turns those ids into component objects. size and serialize
 * walk the same five-key layout in the same order, and serialize writes each reference as its id.
 * Each call_*Async method wraps its remote call between the client's onOperationStarted and
 * onOperationEnded events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using almedor.serialization.msgpack;

using xde.client;
using xde.unity.math;
using xde_types;
using xde_types.robots;

namespace xde.client.robots
{
	public class Robot : IClientComponent
	{
		
		// ---------------- Base component ---------------
		protected long m_id;
        /// <summary>
        /// m_id is assigned only in the constructor, so the operation keys built from it there stay
        /// valid for the object's lifetime.
        /// </summary>
        public long getId(){return m_id;}
        
        protected XdeClient m_client;
		
	    /// <summary>
	    /// The client id is kept apart from m_id and is only stored and returned here; nothing else
	    /// in this class reads it.
	    /// </summary>
	    protected int m_client_id;
	    public int getClientId() {
            return m_client_id;
	    }
	    public void setClientId(int id) {
	        m_client_id = id;
	    }

        /// <summary>
        /// getType returns this static string unless a subclass overrides it; the same literal
        /// appears nowhere else in this class.
        /// </summary>
        public static string Type{get{ return "robots/Robot";} }
		public virtual string getType() { return Type; }

		/// <summary>
		/// Replaces the component_data block, which is the first value serialize writes and size
		/// counts; a later deserialize overwrites it again from the buffer.
		/// </summary>
		public void FillComponentData(component_data data)
		{
		    m_xsm_component_data = data;
		}
		// ------------- Generated attributes ---------------
        
        public string p_name = xde_string.default_value();
        /// <summary>
        /// Every parameter starts at its type's default_value; deserialize overwrites each one in
        /// place through ref, in the order listed here.
        /// </summary>
        public robot_body_parameters p_robot_body_parameters = xde_robot_body_parameters.default_value();
        public vector_string p_runtime_connections_names = xde_vector_string.default_value();
        public robot_slots p_female_slots_parameters = xde_robot_slots.default_value();
        public robot_slots p_male_slots_parameters = xde_robot_slots.default_value();
        public vector_double p_max_velocities = xde_vector_double.default_value();
        public vector_double p_max_torques = xde_vector_double.default_value();
        
        /// <summary>
        /// Holds the root id read by deserialize and stays -1 until then; the root object below
        /// stays null until setup_references resolves this id.
        /// </summary>
        public long m_root_id = -1;
        public xde.client.core.RigidBody root;
        /// <summary>
        /// Each reference is held twice: size and serialize read the object list, deserialize fills
        /// only the matching id list, and setup_references copies ids into objects.
        /// </summary>
        public List<xde.client.core.Joint> robot_joints;
        public List<long> m_robot_joints_id;
        
        public List<Robot> runtime_connections;
        public List<long> m_runtime_connections_id;
        
        public List<xde.client.core.RigidBody> male_slots_support;
        public List<long> m_male_slots_support_id;
        
        // --------------------------------------------------------

        protected component_data m_xsm_component_data = xde_component_data.default_value();
        
        // Operation keys
        string op_key_weld;
        string op_key_connect;
        string op_key_getJointPositions;
        string op_key_getSegmentJointsOrder;
        string op_key_setJointPositions;
        string op_key_disconnect;

        /// <summary>
        /// Backs the Published property; no other member of this class reads or writes it.
        /// </summary>
        bool new_published = false;

		public Robot(XdeClient client, long id)
		{
		    m_client = client;
            m_id = id;
			// --------------- references ----------------
			root = null;
			robot_joints = new List<xde.client.core.Joint>();
			m_robot_joints_id = new List<long>();
			
			runtime_connections = new List<Robot>();
			m_runtime_connections_id = new List<long>();
			
			male_slots_support = new List<xde.client.core.RigidBody>();
			m_male_slots_support_id = new List<long>();
			
	        // Keys follow "xsm.robots.Robot.<id>.operation.<name>"; for an id of 42 the weld key
	        // is "xsm.robots.Robot.42.operation.weld". They are built once because the id never
	        // changes afterwards.
	        op_key_weld = "xsm.robots.Robot." + getId().ToString() + ".operation.weld";
	        op_key_connect = "xsm.robots.Robot." + getId().ToString() + ".operation.connect";
	        op_key_getJointPositions = "xsm.robots.Robot." + getId().ToString() + ".operation.getJointPositions";
	        op_key_getSegmentJointsOrder = "xsm.robots.Robot." + getId().ToString() + ".operation.getSegmentJointsOrder";
	        op_key_setJointPositions = "xsm.robots.Robot." + getId().ToString() + ".operation.setJointPositions";
	        op_key_disconnect = "xsm.robots.Robot." + getId().ToString() + ".operation.disconnect";

		}

	    /// <summary>
	    /// Returns a new empty list on each call; Robot has no sub-components, which matches the
	    /// empty sub_components map that serialize writes.
	    /// </summary>
	    public virtual List<IClientComponent> getSubComponents()
        {
            var subs = new List<IClientComponent>();
            
            
            return subs;
        }

	    public virtual List<string> getSubComponentsEntities()
        {
            var subs = new List<string>();
            
            
            return subs;
        }

		/// <summary>
		/// Adds up, key by key, the same strings, headers and values that serialize writes, in the
		/// same order. Any key or field added to serialize needs a matching term here, or the two
		/// no longer describe the same layout.
		/// </summary>
		public virtual int size()
		{
		    int result = 0;
		    // size map header
	        result += xsm_headers.headerSize3(5);
	        // data
		    string key = "component_data"; // key
	        result += xde_string.size(ref key);
	        result += xde_component_data.size(ref m_xsm_component_data);
		    key = "parent"; // key
	        result += xde_string.size(ref key);
	        // parent is always counted as an empty map, matching serialize.
	        result += xsm_headers.headerSize3(0);
		    key = "references"; // key
	        result += xde_string.size(ref key);
	        // Four reference entries follow: root, robot_joints, runtime_connections and
	        // male_slots_support.
	        result += xsm_headers.headerSize3(4);
 	            // --------- sizing references
		        key = "root"; // key
	            result += xde_string.size(ref key);
		 		
                        // A null root is counted as the id -1, the same value serialize writes for
                        // it.
                        var root_id = root != null ? root.getId() : -1;
                        result += xde_ref.size(ref root_id);
                        
		        key = "robot_joints"; // key
	            result += xde_string.size(ref key);
		 		
                        // Counts come from the current object lists, not the id lists, so only
                        // entries that setup_references or a caller put there are counted; each
                        // null element adds the size of id -1.
                        result += xsm_headers.headerSize3(robot_joints.Count);
                        for(int i = 0; i < robot_joints.Count; i++)
                        {
                            long id = robot_joints[i] != null ? robot_joints[i].getId() : -1;
                             result += xde_ref.size(ref id);
                        }
                        
		        key = "runtime_connections"; // key
	            result += xde_string.size(ref key);
		 		
                        result += xsm_headers.headerSize3(runtime_connections.Count);
                        for(int i = 0; i < runtime_connections.Count; i++)
                        {
                            long id = runtime_connections[i] != null ? runtime_connections[i].getId() : -1;
                             result += xde_ref.size(ref id);
                        }
                        
		        key = "male_slots_support"; // key
	            result += xde_string.size(ref key);
		 		
                        result += xsm_headers.headerSize3(male_slots_support.Count);
                        for(int i = 0; i < male_slots_support.Count; i++)
                        {
                            long id = male_slots_support[i] != null ? male_slots_support[i].getId() : -1;
                             result += xde_ref.size(ref id);
                        }
                        
		        key = "sub_components"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(0);
		    key = "parameters"; // key
	        result += xde_string.size(ref key);
	        // Seven parameter entries follow, in the same order as the fields are declared.
	        result += xsm_headers.headerSize3(7);
 	            // --------- sizing parameters
		        key = "name"; // key
	            result += xde_string.size(ref key);
			    result += xde_string.size(ref p_name);
		 		
		        key = "robot_body_parameters"; // key
	            result += xde_string.size(ref key);
			    result += xde_robot_body_parameters.size(ref p_robot_body_parameters);
		 		
		        key = "runtime_connections_names"; // key
	            result += xde_string.size(ref key);
			    result += xde_vector_string.size(ref p_runtime_connections_names);
		 		
		        key = "female_slots_parameters"; // key
	            result += xde_string.size(ref key);
			    result += xde_robot_slots.size(ref p_female_slots_parameters);
		 		
		        key = "male_slots_parameters"; // key
	            result += xde_string.size(ref key);
			    result += xde_robot_slots.size(ref p_male_slots_parameters);
		 		
		        key = "max_velocities"; // key
	            result += xde_string.size(ref key);
			    result += xde_vector_double.size(ref p_max_velocities);
		 		
		        key = "max_torques"; // key
	            result += xde_string.size(ref key);
			    result += xde_vector_double.size(ref p_max_torques);
		 		
		    return result;
		}

		/// <summary>
		/// d is the next write position; each helper returns the bytes it wrote, and d advances by
		/// that amount. dest must already have room from offset onward for everything written.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
		    var d = offset;
		    // Each map header count must equal the number of key/value pairs that follow it: 5
		    // here, 0 for parent and sub_components, 4 for references and 7 for parameters.
		    d += xsm_headers.serializeMapHeader(dest, 5, d);
		    // --------- serializing data
		    d += xde_string.serialize(dest, "component_data", d);
	        d += xde_component_data.serialize(dest, m_xsm_component_data, d);
		    d += xde_string.serialize(dest, "parent", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "references", d);
	        d += xsm_headers.serializeMapHeader(dest, 4, d);
		            
		        // --------- serializing references
                d += xde_string.serialize(dest, "root", d);
                        // References go out as ids, not objects; a null root is written as -1.
                        var root_id = root != null ? root.getId() : -1;
                        d += xde_ref.serialize(dest, root_id, d);
                        
		            
                d += xde_string.serialize(dest, "robot_joints", d);
                        var robot_joints_count = robot_joints.Count;
                        // Writes an array header carrying the element count, then one id per
                        // element in list order; for three joints, the header says 3 and three ids
                        // follow.
                        d += xsm_headers.serializeArrayHeader(dest, robot_joints_count, d);
                        for(int i = 0; i < robot_joints_count; i++)
                        {
                            long id = robot_joints[i] != null ? robot_joints[i].getId() : -1;
                            d += xde_ref.serialize(dest, id, d);
                        }
                        
		            
                d += xde_string.serialize(dest, "runtime_connections", d);
                        var runtime_connections_count = runtime_connections.Count;
                        d += xsm_headers.serializeArrayHeader(dest, runtime_connections_count, d);
                        for(int i = 0; i < runtime_connections_count; i++)
                        {
                            long id = runtime_connections[i] != null ? runtime_connections[i].getId() : -1;
                            d += xde_ref.serialize(dest, id, d);
                        }
                        
		            
                d += xde_string.serialize(dest, "male_slots_support", d);
                        var male_slots_support_count = male_slots_support.Count;
                        d += xsm_headers.serializeArrayHeader(dest, male_slots_support_count, d);
                        for(int i = 0; i < male_slots_support_count; i++)
                        {
                            long id = male_slots_support[i] != null ? male_slots_support[i].getId() : -1;
                            d += xde_ref.serialize(dest, id, d);
                        }
                        
            
		    d += xde_string.serialize(dest, "sub_components", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "parameters", d);
	        d += xsm_headers.serializeMapHeader(dest, 7, d);
		            
		        // --------- serializing parameters
                d += xde_string.serialize(dest, "name", d);
			            d += xde_string.serialize(dest, p_name, d);
			            
                d += xde_string.serialize(dest, "robot_body_parameters", d);
			            d += xde_robot_body_parameters.serialize(dest, p_robot_body_parameters, d);
			            
                d += xde_string.serialize(dest, "runtime_connections_names", d);
			            d += xde_vector_string.serialize(dest, p_runtime_connections_names, d);
			            
                d += xde_string.serialize(dest, "female_slots_parameters", d);
			            d += xde_robot_slots.serialize(dest, p_female_slots_parameters, d);
			            
                d += xde_string.serialize(dest, "male_slots_parameters", d);
			            d += xde_robot_slots.serialize(dest, p_male_slots_parameters, d);
			            
                d += xde_string.serialize(dest, "max_velocities", d);
			            d += xde_vector_double.serialize(dest, p_max_velocities, d);
			            
                d += xde_string.serialize(dest, "max_torques", d);
			            d += xde_vector_double.serialize(dest, p_max_torques, d);
			            
			// Returns the number of bytes written, not the end position; for a start offset of 10
			// and an end at 250 it returns 240.
			return d - offset;
		}

		/// <summary>
		/// Reads fields strictly in the order serialize writes them. Key strings are read into key
		/// and key_temp but never compared, and the map counts in nitems are never checked, so the
		/// buffer must follow exactly this layout.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
		    var d = offset;
		    int nitems = 0;
		    var key = "";
		    // deserialize map header
		    d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
		    
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
	        // component_data is replaced from the buffer, overwriting anything FillComponentData
	        // set.
	        d += xde_component_data.deserialize(src, ref m_xsm_component_data, d);
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
		            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
 	            // --------- deserializing references
	                var key_temp = "";
		        // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
		        
                        d += xde_ref.deserialize(src, ref m_root_id, d);
			            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
                        int num_items = -1;
                        // num_items starts at -1; unless the header sets it, both the capacity
                        // check and the loop below are skipped.
                        d += xsm_headers.deserializeArrayHeader(src, d, ref num_items);
                        // This one id variable is reused by all three reference loops.
                        long id= -1;
                        // Capacity only ever grows. Clear then Add means a repeated deserialize
                        // replaces the ids instead of appending; a list that held 3 ids ends with
                        // 2 if the buffer carries 2.
                        if(m_robot_joints_id.Capacity < num_items)
                            m_robot_joints_id.Capacity = num_items;
                        m_robot_joints_id.Clear();
                        
                        for(int i = 0; i < num_items; i++)
                        {
                            d += xde_ref.deserialize(src, ref id, d);
                            m_robot_joints_id.Add(id);
                        }
                        
			            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
                        num_items = -1;
                        d += xsm_headers.deserializeArrayHeader(src, d, ref num_items);
                        if(m_runtime_connections_id.Capacity < num_items)
                            m_runtime_connections_id.Capacity = num_items;
                        m_runtime_connections_id.Clear();
                        
                        for(int i = 0; i < num_items; i++)
                        {
                            d += xde_ref.deserialize(src, ref id, d);
                            m_runtime_connections_id.Add(id);
                        }
                        
			            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
                        num_items = -1;
                        d += xsm_headers.deserializeArrayHeader(src, d, ref num_items);
                        if(m_male_slots_support_id.Capacity < num_items)
                            m_male_slots_support_id.Capacity = num_items;
                        m_male_slots_support_id.Clear();
                        
                        for(int i = 0; i < num_items; i++)
                        {
                            d += xde_ref.deserialize(src, ref id, d);
                            m_male_slots_support_id.Add(id);
                        }
                        
					            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
		            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
 	            // --------- deserializing parameters
	                key_temp = "";
		        // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_string.deserialize(src, ref p_name, d);
							            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_robot_body_parameters.deserialize(src, ref p_robot_body_parameters, d);
							            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_vector_string.deserialize(src, ref p_runtime_connections_names, d);
							            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_robot_slots.deserialize(src, ref p_female_slots_parameters, d);
							            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_robot_slots.deserialize(src, ref p_male_slots_parameters, d);
							            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_vector_double.deserialize(src, ref p_max_velocities, d);
							            
			    // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_vector_double.deserialize(src, ref p_max_torques, d);
							            
			// Returns the bytes consumed, so a caller can continue reading right after this
			// component.
			return d - offset;		
		}

		/// <summary>
		/// Resolves the ids read by deserialize into objects, so it must be called after
		/// deserialize and after the referenced components exist. The lists are cleared and
		/// refilled, so calling it twice duplicates no entry; root is overwritten.
		/// </summary>
		public virtual void setup_references()
		{
			// If getComponent returns null, root becomes null. If it returns a component that is
			// not a RigidBody, the cast throws InvalidCastException, and the lists below are not
			// rebuilt.
			root = (xde.client.core.RigidBody)m_client.getComponent(m_root_id);
            robot_joints.Clear();
            for(int i = 0; i < m_robot_joints_id.Count; i++)
            {
                robot_joints.Add((xde.client.core.Joint)m_client.getComponent(m_robot_joints_id[i]));
            }

            runtime_connections.Clear();
            for(int i = 0; i < m_runtime_connections_id.Count; i++)
            {
                runtime_connections.Add((Robot)m_client.getComponent(m_runtime_connections_id[i]));
            }

            male_slots_support.Clear();
            for(int i = 0; i < m_male_slots_support_id.Count; i++)
            {
                male_slots_support.Add((xde.client.core.RigidBody)m_client.getComponent(m_male_slots_support_id[i]));
            }

		}

		/// <summary>
		/// Robot reads no published state: nothing is consumed and 0 is returned, so the buffer
		/// offset does not move.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
	        var size = 0;

			return size;
		}
		
	    /// <summary>
	    /// A plain flag with no side effects on get or set.
	    /// </summary>
	    public bool Published
	    {
	        get
	        {
	            return new_published;
	        }
	        set
	        {
	           new_published = value;
	        }
	    }

        

        // Client side operation


        public async Task<bool> call_weldAsync(string arg_1, bool arg_2 )
        {
            // The started event fires with the operation name before the remote call, and the
            // ended event fires after the result arrives. If the awaited call throws, the ended
            // event is not raised.
            m_client.onOperationStarted.Invoke("weld");
            // The type arguments give the result type first, then the argument types in order,
            // matching the arguments passed after the key.
            var result = await m_client.XsmClient.call_operation<bool, string, bool>(op_key_weld, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("weld");
            return result;
        }
        public async Task<bool> call_connectAsync(long arg_1, string arg_2, Displacementd arg_3)
        {
            m_client.onOperationStarted.Invoke("connect");
            var result = await m_client.XsmClient.call_operation<bool, long, string, Displacementd>(op_key_connect, arg_1, arg_2, arg_3);
            m_client.onOperationEnded.Invoke("connect");
            return result;
        }
        /// <summary>
        /// Each call asks the server again; the returned joint positions are not stored on this
        /// object.
        /// </summary>
        public async Task<vector_double> call_getJointPositionsAsync()
        {
            m_client.onOperationStarted.Invoke("getJointPositions");
            var result = await m_client.XsmClient.call_operation<vector_double>(op_key_getJointPositions);
            m_client.onOperationEnded.Invoke("getJointPositions");
            return result;
        }
        public async Task<vector_pair_int_int> call_getSegmentJointsOrderAsync()
        {
            m_client.onOperationStarted.Invoke("getSegmentJointsOrder");
            var result = await m_client.XsmClient.call_operation<vector_pair_int_int>(op_key_getSegmentJointsOrder);
            m_client.onOperationEnded.Invoke("getSegmentJointsOrder");
            return result;
        }
        /// <summary>
        /// Sends the whole vector in one call and returns the server's bool result unchanged.
        /// </summary>
        public async Task<bool> call_setJointPositionsAsync(vector_double arg_1)
        {
            m_client.onOperationStarted.Invoke("setJointPositions");
            var result = await m_client.XsmClient.call_operation<bool, vector_double>(op_key_setJointPositions, arg_1);
            m_client.onOperationEnded.Invoke("setJointPositions");
            return result;
        }
        public async Task<bool> call_disconnectAsync(long arg_1)
        {
            m_client.onOperationStarted.Invoke("disconnect");
            var result = await m_client.XsmClient.call_operation<bool, long>(op_key_disconnect, arg_1);
            m_client.onOperationEnded.Invoke("disconnect");
            return result;
        }
        

	}
}
