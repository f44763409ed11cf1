/*
 * Mirrors a remote position monitor on the client. It encodes and decodes the component's
 * description, resolves its robot reference, and keeps the latest position vector the remote side
 * publishes. update_state decodes each published update into m_published_position, and
 * read_position hands that stored vector to the caller. deserialize fills only m_robot_id, so
 * setup_references must follow it before size or serialize report the real robot id.
 */
using System.Collections.Generic;
using Component = xde.client.IClientComponent;
using System.Runtime.CompilerServices;
using System;
using xde.client.core;


namespace xde.client.robots
{
    public class RobotPositionMonitor : Component
    {
        /// <summary>
        /// Null until setup_references runs; while null, size and serialize encode it as -1.
        /// </summary>
        public Robot robot;
        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;
        /// <summary>
        /// Robot id read by deserialize, and -1 before that.
        /// </summary>
        public long m_robot_id = -1;

        protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }

        public static string Type { get { return "robots/RobotPositionMonitor"; } }
        public virtual string getType()
        {
            return  Type ;
        }
        

        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        public RobotPositionMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            robot = null;
        }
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
        /// Latest published position, replaced on every update_state call. It holds the default
        /// vector until the first update arrives.
        /// </summary>
        private  xde_types.vector_double m_published_position = xde_types.xde_vector_double.default_value();


        /// <summary>
        /// Counts the same layout serialize writes. The parameters map is empty here, so the outer
        /// map still has five entries, but parameters adds only its key and an empty-map header.
        /// </summary>
        public virtual int size()
        {
            int base_size = 0;

            base_size+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string __component_data = "component_data"; base_size+=xde_types.xde_string.size(ref __component_data)+xde_types.xde_component_data.size(ref m_xsm_component_data);
            __component_data = "parent"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            __component_data = "references"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            string _robot = "robot";base_size+=xde_types.xde_string.size(ref _robot);{long r = robot != null ? robot.getId() : -1; base_size+=xde_types.xde_ref.size(ref r);}
            __component_data = "sub_components"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            __component_data = "parameters"; base_size+=xde_types.xde_string.size(ref __component_data)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);

            return base_size;
        }

        public virtual int serialize(byte[] dest, int offset)
        {
            int d = offset;
            // Five top-level keys, matching the count in size and the order deserialize expects.
            d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d);
            d+=xde_types.xde_string.serialize(dest, "component_data", d); d+=xde_types.xde_component_data.serialize(dest, m_xsm_component_data, d);
            d+=xde_types.xde_string.serialize(dest, "parent", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            d+=xde_types.xde_string.serialize(dest, "references", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, d);
            d+=xde_types.xde_string.serialize(dest, "robot", d); {long r = robot != null ? robot.getId() : -1; d+=xde_types.xde_ref.serialize(dest, r ,d );}
            d+=xde_types.xde_string.serialize(dest, "sub_components", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            d+=xde_types.xde_string.serialize(dest, "parameters", d); d+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d);
            return d - offset;
        }

        /// <summary>
        /// Reads by position and checks neither key names nor map sizes, so the input must follow
        /// serialize's key order. Returns the bytes consumed from offset.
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
            // Stores only the id; setup_references resolves it into robot.
            key_name = ""; d+= xde_types.xde_string.deserialize(src, ref key_name,d ); d+= xde_types.xde_ref.deserialize(src, ref m_robot_id, d);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);
            d+= xde_types.xde_string.deserialize(src, ref key_name, d); d+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, d, ref size_map);

            
            return d - offset;
        }
        /// <summary>
        /// Resolves m_robot_id through the client. The cast requires any non-null result to be a
        /// Robot.
        /// </summary>
        public virtual void setup_references()
        {
            robot = (Robot)m_client.getComponent(m_robot_id);
        }

        /// <summary>
        /// Reads one update: an array header whose element count is not checked, then the position
        /// vector. Unlike serialize, d counts from 0 and is added to offset, so the value returned
        /// is the bytes consumed.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int d = 0 ;
            
            int size_array = 0; d+= almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer , offset+d, ref size_array);
            d+= xde_types.xde_vector_double.deserialize(buffer, ref m_published_position, offset + d);
            return d;
        }

        public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
        
        	
        /// <summary>
        /// Assigns the stored vector itself to value, so the caller's variable then refers to the
        /// field's object rather than to a copy made here.
        /// </summary>
        public void read_position(ref xde_types.vector_double value)
        {
            value = m_published_position;
        }
        
        

    }
}
