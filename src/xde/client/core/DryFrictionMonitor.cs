/*
 * Client-side proxy for a dry-friction monitor that points at one DryFrictionController and
 * receives one published double. Its configuration is a five-entry map with an empty parameters
 * map and a single controller reference. deserialize keeps only the controller's id, and
 * setup_references resolves it into the object afterwards. At runtime update_state decodes the
 * published value from a buffer, and read_applied_effort hands out the last value decoded.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using xde_types;
namespace xde.client.core
{
public class DryFrictionMonitor : IClientComponent
{
    
/// <summary>
/// Null until setup_references runs; size and serialize encode it as id -1 while null.
/// </summary>
public DryFrictionController controller; 
    
    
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
        get { return "core/DryFrictionMonitor"; }
    }
    // Property to expose the XsmType
    public virtual string getType()
    {
        return DryFrictionMonitor.Type;
    }
    // Function for setting a defult componend data when not deserializable by parent
    public void FillComponentData(component_data data) 
    {
        m_xsm_component_data = data;
    }

    // attributes
    public long m_controller_id = -1;
    
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    
	// Constructor
	public DryFrictionMonitor(XdeClient client, long id) 
	{
        m_client = client;
        m_id = id;
        controller = null;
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
        // Mirrors serialize item by item; with no parameters, the parameters entry costs only its
        // key and an empty map header.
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
			    string key_ref = "controller";
			    s += xde_string.size(ref key_ref);
                // A null controller is counted as an encoded -1, so size and serialize agree.
                long __id_controller = controller != null ? controller.getId() : -1;
			    s+= xde_ref.size(ref __id_controller);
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
        // The write position advances from offset, and the value returned is the length written,
        // not the end position.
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
			    string key_ref = "controller";
			    bytes_written += xde_string.serialize(dest, key_ref, bytes_written);
			    long __id_controller = controller != null ? controller.getId() : -1;
			    bytes_written += xde_ref.serialize(dest, __id_controller, bytes_written);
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
        // Reads positionally: keys are read and discarded and header counts go unchecked, so the
        // order must match serialize exactly.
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
        // Stores the id only; setup_references must be called after this to get the controller
        // object.
        bytes_read += xde_ref.deserialize(src, ref m_controller_id, bytes_read);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // sub_components
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // parameters
        
        // The parameters map is empty here, so reading its header ends the component.
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        return bytes_read - offset;
	}

    public virtual void setup_references()
    {
		// Throws InvalidCastException if the component under this id is not a
		// DryFrictionController; a null result stays null.
		controller = (DryFrictionController) m_client.getComponent(m_controller_id);
    }
    public virtual int update_state(byte[] buffer, int offset)
    {
        // Unlike deserialize, bytes_read starts at 0 and offset is added at each read, so the
        // return value is the count consumed. With offset 40, the array header is read at 40 and
        // the double right after it, and the sum of their sizes is returned. The array's element
        // count is read but not checked, and only one double is taken.
        int bytes_read = 0;
        int element_count = 0;
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + bytes_read, ref element_count);
        bytes_read += xde_double.deserialize(buffer, ref m_published_applied_effort, offset + bytes_read);
        return bytes_read;
    }

    /// <summary>
    /// Stored only; this class never reads or changes it outside the Published property.
    /// </summary>
    private bool new_published = false;
    public bool Published
    {
        get { return new_published; }
        set { new_published = value; }
    }
    
    public void read_applied_effort(ref double value) 
    {
        // Returns the last value decoded by update_state, or the type's default value if none has
        // arrived yet.
        value = m_published_applied_effort;
    }
    
    private double m_published_applied_effort = xde_double.default_value();
    



}
}
