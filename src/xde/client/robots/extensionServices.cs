/*
 * Client-side counterpart of a RobotMove component, plus a factory that creates it from its type
 * string. The component refers to a list of Robot components, mirrors one published boolean and
 * forwards three motion operations to the server. The robots list is written as ids, read back
 * into m_robots_id by deserialize, and turned into Robot objects by setup_references. update_state
 * copies the published moving flag into m_published_moving, which read_moving returns. Each
 * call_*Async method raises the client's started event, awaits the remote call and raises the
 * ended event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using almedor.serialization.msgpack;

using xde.client;
using xde_types;

namespace xde.client.robots
{
	public class RobotMove : IClientComponent
	{
		
		// ---------------- Base component ---------------
		protected long m_id;
        public long getId(){return m_id;}
        
        protected XdeClient m_client;
		
	    protected int m_client_id;
	    public int getClientId() {
            return m_client_id;
	    }
	    public void setClientId(int id) {
	        m_client_id = id;
	    }

        public static string Type{get{ return "robots/RobotMove";} }
		public virtual string getType() { return Type; }

		public void FillComponentData(component_data data)
		{
		    m_xsm_component_data = data;
		}
		// ------------- Generated attributes ---------------
        
        
        
        public List<Robot> robots;
        /// <summary>
        /// deserialize fills this id list, and setup_references resolves it into robots; size and
        /// serialize read only the robots object list.
        /// </summary>
        public List<long> m_robots_id;
        
        // --------------------------------------------------------

        protected component_data m_xsm_component_data = xde_component_data.default_value();
        
        // State
        bool m_published_moving = xde_bool.default_value();

        // Operation keys
        string op_key_moveJ_duration;
        /// <summary>
        /// Built in the constructor from the fixed id, like the other operation keys.
        /// </summary>
        string op_key_moveJ_velocity;
        string op_key_abort_motion;

        /// <summary>
        /// Backs Published; nothing else in this class reads it.
        /// </summary>
        bool new_published = false;

		public RobotMove(XdeClient client, long id)
		{
		    m_client = client;
            m_id = id;
			// --------------- references ----------------
			
			robots = new List<Robot>();
			m_robots_id = new List<long>();
			
	        // For an id of 7 this key is "xsm.robots.RobotMove.7.operation.moveJ_duration"; the
	        // other two keys differ only in their last segment.
	        op_key_moveJ_duration = "xsm.robots.RobotMove." + getId().ToString() + ".operation.moveJ_duration";
	        op_key_moveJ_velocity = "xsm.robots.RobotMove." + getId().ToString() + ".operation.moveJ_velocity";
	        op_key_abort_motion = "xsm.robots.RobotMove." + getId().ToString() + ".operation.abort_motion";

		}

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
		/// Counts the same layout serialize writes: one reference entry, robots, and an empty
		/// parameters map. A null robot is counted as id -1.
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
	        result += xsm_headers.headerSize3(0);
		    key = "references"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(1);
 	            // --------- sizing references
		        key = "robots"; // key
	            result += xde_string.size(ref key);
		 		
                        // Sized from the robots object list as it stands now, so it matches what
                        // serialize writes only if the list is not changed between the two calls.
                        result += xsm_headers.headerSize3(robots.Count);
                        for(int i = 0; i < robots.Count; i++)
                        {
                            long id = robots[i] != null ? robots[i].getId() : -1;
                             result += xde_ref.size(ref id);
                        }
                        
		        key = "sub_components"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(0);
		    key = "parameters"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(0);
		    return result;
		}

		/// <summary>
		/// Writes at offset and returns the bytes written. Each robot is written by id, and a null
		/// entry is written as -1.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
		    var d = offset;
		    d += xsm_headers.serializeMapHeader(dest, 5, d);
		    // --------- serializing data
		    d += xde_string.serialize(dest, "component_data", d);
	        d += xde_component_data.serialize(dest, m_xsm_component_data, d);
		    d += xde_string.serialize(dest, "parent", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "references", d);
	        d += xsm_headers.serializeMapHeader(dest, 1, d);
		            
		        // --------- serializing references
                d += xde_string.serialize(dest, "robots", d);
                        var robots_count = robots.Count;
                        // An array header with the count, then one id per robot; for two robots
                        // the header says 2 and two ids follow.
                        d += xsm_headers.serializeArrayHeader(dest, robots_count, d);
                        for(int i = 0; i < robots_count; i++)
                        {
                            long id = robots[i] != null ? robots[i].getId() : -1;
                            d += xde_ref.serialize(dest, id, d);
                        }
                        
            
		    d += xde_string.serialize(dest, "sub_components", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "parameters", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
			return d - offset;
		}

		/// <summary>
		/// Reads in serialize's fixed order and ignores both the key strings and the map counts, so
		/// the buffer must match that layout exactly.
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
		        
                        int num_items = -1;
                        // num_items starts at -1; unless the header sets it, the capacity check
                        // and the loop are both skipped.
                        d += xsm_headers.deserializeArrayHeader(src, d, ref num_items);
                        long id= -1;
                        // Capacity only grows. Clear then Add means the ids from a previous
                        // deserialize are replaced, not appended to.
                        if(m_robots_id.Capacity < num_items)
                            m_robots_id.Capacity = num_items;
                        m_robots_id.Clear();
                        
                        for(int i = 0; i < num_items; i++)
                        {
                            d += xde_ref.deserialize(src, ref id, d);
                            m_robots_id.Add(id);
                        }
                        
					            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
		            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
			            
			// Returns the bytes consumed, not the end position.
			return d - offset;		
		}

		/// <summary>
		/// Must run after every referenced component has been created on the client, since ids are
		/// resolved to objects here. The list is cleared and refilled, so a second call does not
		/// add each robot again.
		/// </summary>
		public virtual void setup_references()
		{
			
            // If getComponent returns something other than a Robot, the cast throws; if it returns
            // null, a null entry is added.
            robots.Clear();
            for(int i = 0; i < m_robots_id.Count; i++)
            {
                robots.Add((Robot)m_client.getComponent(m_robots_id[i]));
            }

		}

		/// <summary>
		/// Expects an array header followed by one bool and reads both at offset + size. The
		/// element count in sub_numitems is not checked. It returns the bytes consumed so the
		/// caller can move on, and the bool it stores is what read_moving returns.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
	        var size = 0;
            int sub_numitems = 0;
            //begin struct
            size += xsm_headers.deserializeArrayHeader(buffer, offset + size, ref sub_numitems);
            // Overwrites the mirrored moving flag on each update, with no check of the array count
            // read just before.
            size += xde_bool.deserialize(buffer , ref m_published_moving, offset + size);
            //end struct

			return size;
		}
		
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

        

        // Client side state variables
        public void read_moving(ref bool value) {value = m_published_moving;}  

        // Client side operation


        public async Task<int> call_moveJ_durationAsync(vector_double arg_1, double arg_2 )
        {
            // The ended event fires only once the awaited call returns; if the call throws, the
            // exception propagates and the ended event is not raised.
            m_client.onOperationStarted.Invoke("moveJ_duration");
            // The server's int result is returned unchanged, with no interpretation here.
            var result = await m_client.XsmClient.call_operation<int, vector_double, double>(op_key_moveJ_duration, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("moveJ_duration");
            return result;
        }
        public async Task<int> call_moveJ_velocityAsync(vector_double arg_1, double arg_2, double arg_3)
        {
            m_client.onOperationStarted.Invoke("moveJ_velocity");
            var result = await m_client.XsmClient.call_operation<int, vector_double, double, double>(op_key_moveJ_velocity, arg_1, arg_2, arg_3);
            m_client.onOperationEnded.Invoke("moveJ_velocity");
            return result;
        }
        /// <summary>
        /// Takes no arguments, so only the operation key is sent.
        /// </summary>
        public async Task<int> call_abort_motionAsync()
        {
            m_client.onOperationStarted.Invoke("abort_motion");
            var result = await m_client.XsmClient.call_operation<int>(op_key_abort_motion);
            m_client.onOperationEnded.Invoke("abort_motion");
            return result;
        }
        

	}

	// Factory -----------------------------------------
	public class robot_moveModuleFactory : IModuleFactory
	{

        static robot_moveModuleFactory()
        {
		}

		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			
		    // Only the exact string "robots/RobotMove" produces a component; any other type gives
		    // null.
		    if(type == "robots/RobotMove")
		        return new RobotMove(client, id);
		    return null;
		}
	}
}
