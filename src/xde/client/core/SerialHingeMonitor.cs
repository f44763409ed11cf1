/*
 * Client-side proxy for a monitor of a SerialHinge: its configuration holds only the joint
 * reference, and at runtime it receives the joint's published state as a vector of double pairs.
 * deserialize keeps the joint's id, setup_references swaps it for the object, and serialize writes
 * it back, or -1 if unset. update_state decodes each published state into m_published_state, and
 * read_state hands that value to callers.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using xde_types;
namespace xde.client.core
{
public class SerialHingeMonitor : IClientComponent
{
    
/// <summary>
/// Null until setup_references runs, and encoded as -1 while null.
/// </summary>
public SerialHinge target_joint; 
    
    
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    
    
    
    // Property to expose the ID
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
        m_client_id = id;
    }

    // Property to expose the XsmType
    public static string Type 
    {
        get { return "core/SerialHingeMonitor"; }
    }
    // Property to expose the XsmType
    public virtual string getType()
    {
        return SerialHingeMonitor.Type;
    }
    // Function for setting a defult componend data when not deserializable by parent
    public void FillComponentData(component_data data) 
    {
        m_xsm_component_data = data;
    }

    // attributes
    public long m_target_joint_id = -1;
    
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    
	// Constructor
	public SerialHingeMonitor(XdeClient client, long id) 
	{
        m_client = client;
        m_id = id;
        target_joint = null;
	}

    
    // sub components
    public virtual List<IClientComponent> getSubComponents() 
    {
        return new List<IClientComponent>();
    }
    
    public virtual List<string> getSubComponentsEntities() 
    {
        return new List<string>();
    }

    // serialisation / deserialization
	public virtual int size() 
	{
        // Follows serialize item by item; with no parameters, the last entry is just its key and
        // an empty map header.
        int s = 0;
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
		{
            string key = "component_data";
		    s += xde_string.size(ref key);
		    s += xde_component_data.size(ref m_xsm_component_data);
		}
		{
            string key = "parent";
		    s += xde_string.size(ref key);
		    s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		}
		{
            string key = "references";
		    s += xde_string.size(ref key);
		    s += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
		    {
			    string key_ref = "target_joint";
			    s += xde_string.size(ref key_ref);
                // A missing joint is counted as an encoded -1, so the sum matches serialize.
                long __id_target_joint = target_joint != null ? target_joint.getId() : -1;
			    s+= xde_ref.size(ref __id_target_joint);
		    }
		}
		{
            string key = "sub_components";
		    s += xde_string.size(ref key);
		    s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
		{
            string key = "parameters";
		    s += xde_string.size(ref key);
		    s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
		return s;
	}
	public virtual int serialize(byte[] dest, int offset) 
	{
        // bytes_written is an absolute position starting at offset, and the method returns the
        // length written.
        int bytes_written = offset;
        
        bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, bytes_written);
		
		{
            string key = "component_data";
		    bytes_written += xde_string.serialize(dest, key, bytes_written);
		    bytes_written += xde_component_data.serialize(dest, m_xsm_component_data, bytes_written);
		}
		{
            string key = "parent";
		    bytes_written += xde_string.serialize(dest, key, bytes_written);
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, bytes_written);
		}
		{
            string key = "references";
		    bytes_written += xde_string.serialize(dest, key, bytes_written);
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, bytes_written);
		    {
			    string key_ref = "target_joint";
			    bytes_written += xde_string.serialize(dest, key_ref, bytes_written);
			    long __id_target_joint = target_joint != null ? target_joint.getId() : -1;
			    bytes_written += xde_ref.serialize(dest, __id_target_joint, bytes_written);
		    }
		}
		{
            string key = "sub_components";
		    bytes_written += xde_string.serialize(dest, key, bytes_written);
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, bytes_written);
        }
		{
            string key = "parameters";
		    bytes_written += xde_string.serialize(dest, key, bytes_written);
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, bytes_written);
        }
		return bytes_written - offset;
	}
	public virtual int deserialize(byte[] src, int offset)
	{
        // Positional read: keys are read and ignored and counts go unchecked, so the input layout
        // must match serialize.
        int bytes_read = offset;
        int element_count = 0;
        string key = "";
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // component_data
        bytes_read += xde_component_data.deserialize(src, ref m_xsm_component_data, bytes_read);
        
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // parent
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // references
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        string key_ref = "";
        bytes_read += xde_string.deserialize(src, ref key_ref, bytes_read);
        // Keeps only the id; setup_references must run afterwards to get the object.
        bytes_read += xde_ref.deserialize(src, ref m_target_joint_id, bytes_read);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // sub_components
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // parameters
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        return bytes_read - offset;
	}

    public virtual void setup_references()
    {
		// Throws InvalidCastException if the component for this id is not a SerialHinge; a null
		// result stays null.
		target_joint = (SerialHinge) m_client.getComponent(m_target_joint_id);
    }
    public virtual int update_state(byte[] buffer, int offset)
    {
        // Returns the bytes consumed from offset: with offset 40 the array header is read at 40
        // and the state vector right after it, and their combined size is returned. The array's
        // element count is read but not used, and only one element is decoded.
        int bytes_read = 0;
        int element_count = 0;
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + bytes_read, ref element_count);
        bytes_read += xde_vector_pair_double_double.deserialize(buffer, ref m_published_state, offset + bytes_read);
        return bytes_read;
    }

    /// <summary>
    /// Only stored here; nothing in the class reads or sets it apart from the Published property.
    /// </summary>
    private bool new_published = false;
    public bool Published
    {
        get { return new_published; }
        set { new_published = value; }
    }
    
    public void read_state(ref vector_pair_double_double value) 
    {
        // Gives the caller the last state decoded by update_state, or the type's default value
        // before any update has arrived.
        value = m_published_state;
    }
    
    private vector_pair_double_double m_published_state = xde_vector_pair_double_double.default_value();
    



}
}
