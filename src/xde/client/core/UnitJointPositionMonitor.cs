/*
 * Client-side proxy for a monitor that reports one double for a UnitJoint. The map layout and
 * reference handling match the other joint monitor: deserialize stores the target id,
 * setup_references resolves it into target_joint, and size and serialize encode the resolved id,
 * or -1 while it is unresolved. update_state reads one published double from a state buffer into
 * m_published_position, and read_position returns the last value read.
 */
using System;

using UnityEngine;

using xde.unity;
using xde.unity.math;

namespace xde.client.core
{
public class UnitJointPositionMonitor : IClientComponent
{
	public static string Type { get{ return "core/UnitJointPositionMonitor";} }
	/// <summary>
	/// getType is virtual, so a subclass can report its own type string.
	/// </summary>
	public virtual string getType () { return Type;}
    protected long m_id;
    protected XdeClient m_client; // reference on XdeClient
    /// <summary>
    /// The client id stays 0 until setClientId sets it and is separate from the component id m_id.
    /// </summary>
    protected int m_client_id = 0;

    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
    public void FillComponentData(xde_types.component_data data)
    {
            m_xsm_component_data = data;
    }
    /// <summary>
    /// m_target_joint_id stays -1 until deserialize sets it, and target_joint stays null until
    /// setup_references runs.
    /// </summary>
    public long m_target_joint_id = -1; public UnitJoint target_joint = null;
	/// <summary>
	/// Holds the last value read by update_state, or the xde_double default before the first
	/// update.
	/// </summary>
	private double m_published_position = xde_types.xde_double.default_value();
	private bool new_published; /// flag relaitf à la méthode "Published"
	


/* methods */
    
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }

        public UnitJointPositionMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            // The target reference stays unresolved until setup_references runs.
            target_joint = null;
        }

        public virtual System.Collections.Generic.List<IClientComponent> getSubComponents()
        {
            return new System.Collections.Generic.List<IClientComponent>() {  };
        }
        public virtual System.Collections.Generic.List<string> getSubComponentsEntities()
        {
            return new System.Collections.Generic.List<string>() {  };
        }

        
        
        /// <summary>
        /// Must equal the bytes serialize writes. Only "references" has content: the target_joint
        /// key and its ref, under a one-entry map header.
        /// </summary>
        public virtual int size()
        {
            int sz_msg = 0;
            sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // map of 5 

                string sz_key_component_data = ("component_data");
                sz_msg += xde_types.xde_string.size(ref sz_key_component_data);
                sz_msg += xde_types.xde_component_data.size(ref m_xsm_component_data);
            
                string sz_key_parent = ("parent");
                sz_msg += xde_types.xde_string.size(ref sz_key_parent);
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map of 0 
            
                string sz_key_references = ("references");
                sz_msg += xde_types.xde_string.size(ref sz_key_references) + almedor.serialization.msgpack.xsm_headers.headerSize3(1); // map of 1 
            
                        string sz_key_target_joint = ("target_joint");
                        sz_msg += xde_types.xde_string.size(ref sz_key_target_joint);
                        // Uses the resolved target, so -1 is counted until setup_references
                        // succeeds, the same choice serialize makes.
                        long sz_value_target_joint = target_joint != null ? target_joint.getId() : -1;
                        sz_msg += xde_types.xde_ref.size(ref sz_value_target_joint);
                    
                string sz_key_sub_components = ("sub_components");
                sz_msg += xde_types.xde_string.size(ref sz_key_sub_components);
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map of 0 
            
                string sz_key_parameters = ("parameters");
                sz_msg += xde_types.xde_string.size(ref sz_key_parameters);
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map of 0 
            

            return sz_msg;
        }

        public virtual int serialize(byte[] dest, int offset)
        {
            int cnt = offset;
            cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cnt); 

                        cnt += xde_types.xde_string.serialize(dest, "component_data", cnt);
                        cnt += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cnt);
                    
                        cnt += xde_types.xde_string.serialize(dest, "parent", cnt);
						// There is no base component, so "parent" is an empty map.
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "references", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, cnt);
							cnt += xde_types.xde_string.serialize(dest, "target_joint", cnt);
							// Uses the same id choice as size(), so the ref's encoded length
							// matches the count.
							long sz_value_target_joint = target_joint != null ? target_joint.getId() : -1;
							cnt += xde_types.xde_ref.serialize(dest, sz_value_target_joint, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "sub_components", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "parameters", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cnt);
                    
            return cnt - offset; // == sz - offset
        }
        
        /// <summary>
        /// Reads by position: key strings are discarded and map sizes are ignored, so the input
        /// must follow serialize's order.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int cnt = offset;
            
            // local vars related to headers
            int sz = 0;
            string s = "";

            cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
			
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cnt);
			
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
					
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					// Stores only the raw id; the lookup happens in setup_references.
					cnt += xde_types.xde_ref.deserialize(src, ref m_target_joint_id, cnt);
				
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
				
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
			
            return cnt - offset; // returns deserialized bytes count
        }

        /// <summary>
        /// Call after deserialize. If the id is not found and getComponent returns null,
        /// target_joint becomes null; a component of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public virtual void setup_references()
        {
            target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
        }
        public virtual int update_state(byte[] buffer, int offset)
        {
            // Reads an array header, ignoring its size, and then one double. Returns the bytes
            // consumed, header plus double, counted from offset.
            int tempOffsetFactor = 0;int sz =0;
            tempOffsetFactor += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + tempOffsetFactor, ref sz);
            tempOffsetFactor += xde_types.xde_double.deserialize(buffer, ref m_published_position, offset + tempOffsetFactor);

            return tempOffsetFactor;
        }

        public bool Published // accesseur "published"
        {
            get { return this.new_published; }
            set { this.new_published = value; }
        }
        
/*ops*/

        
        
        
        public void read_position(ref double value)
        {
            // Copies the last value stored by update_state into value; it does not request a new
            // reading.
            value = m_published_position;
        }
        
}

} // namespace xde.client.core
