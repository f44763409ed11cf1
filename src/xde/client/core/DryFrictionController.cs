/*
 * Client-side proxy for one dry-friction controller component: it holds the controller's
 * parameters and a joint reference, encodes them as a five-entry map, and reaches the remote
 * component through string keys built from its id. deserialize stores only the joint's id.
 * setup_references must run after it to turn that id into the UnitJoint object through the client.
 * serialize writes the object's id back, or -1 when none is set, and size mirrors serialize entry
 * by entry so a caller can size the buffer first. At runtime, write_desired_velocity pushes a
 * value on a subscription key when it changes, and the three call_*Async methods run remote
 * operations between the client's start and end events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using xde_types;
namespace xde.client.core
{
public class DryFrictionController : IClientComponent
{
    
/// <summary>
/// Resolved object for the reference named target_joint; it is null until setup_references runs,
/// and while null it is encoded as id -1.
/// </summary>
public UnitJoint target_joint; 
    
    
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    
    /// <summary>
    /// This key and the three operation keys are built once in the constructor from m_id, so each
    /// instance addresses only its own remote component.
    /// </summary>
    private string subscription_key_desired_velocity;
    
    private string op_key_enable;
    private string op_key_getForce;
    private string op_key_disable;
    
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
        get { return "core/DryFrictionController"; }
    }
    // Property to expose the XsmType
    public virtual string getType()
    {
        return DryFrictionController.Type;
    }
    // Function for setting a defult componend data when not deserializable by parent
    public void FillComponentData(component_data data) 
    {
        m_xsm_component_data = data;
    }

    // attributes
    public bool p_enable_on_start = xde_bool.default_value();
    public double p_initial_desired_velocity = xde_double.default_value();
    public bool p_auto_brake_mode = xde_bool.default_value();
    public double p_auto_brake_friction_limit = xde_double.default_value();
    /// <summary>
    /// Raw id read by deserialize for target_joint; it stays -1 until then and only
    /// setup_references turns it into an object.
    /// </summary>
    public long m_target_joint_id = -1;
    
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    
	// Constructor
	public DryFrictionController(XdeClient client, long id) 
	{
        m_client = client;
        m_id = id;
        target_joint = null;
        // With id 7 this yields xsm.core.DryFrictionController.7.subscribe.desired_velocity; the
        // operation keys below follow the same pattern ending in operation.enable,
        // operation.getForce and operation.disable.
        subscription_key_desired_velocity = "xsm.core.DryFrictionController." + m_id.ToString() + ".subscribe.desired_velocity";
        op_key_enable = "xsm.core.DryFrictionController." + getId().ToString() + ".operation.enable";
        op_key_getForce = "xsm.core.DryFrictionController." + getId().ToString() + ".operation.getForce";
        op_key_disable = "xsm.core.DryFrictionController." + getId().ToString() + ".operation.disable";
	}

    
    // sub components
    public virtual List<IClientComponent> getSubComponents() 
    {
        // A new empty list on every call; this component has no children, which matches the empty
        // sub_components map that serialize writes.
        return new List<IClientComponent>();
    }
    
    public virtual List<string> getSubComponentsEntities() 
    {
        return new List<string>();
    }

    // serialisation / deserialization
	public virtual int size() 
	{
        // Adds up the same items serialize writes, in the same order: the outer map header for
        // five entries, then each key and value. An entry added to serialize must be added here
        // too, or a buffer sized from this result would be too small.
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
                // A missing joint still costs the size of an encoded -1, so the count matches
                // serialize whether or not the reference is set.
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
		    // Four parameter entries, matching the four written under parameters in serialize.
		    s += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
		    {
			    string key_ref = "enable_on_start";
			    s += xde_string.size(ref key_ref);
			    s += xde_bool.size(ref p_enable_on_start);
		    }
		    {
			    string key_ref = "initial_desired_velocity";
			    s += xde_string.size(ref key_ref);
			    s += xde_double.size(ref p_initial_desired_velocity);
		    }
		    {
			    string key_ref = "auto_brake_mode";
			    s += xde_string.size(ref key_ref);
			    s += xde_bool.size(ref p_auto_brake_mode);
		    }
		    {
			    string key_ref = "auto_brake_friction_limit";
			    s += xde_string.size(ref key_ref);
			    s += xde_double.size(ref p_auto_brake_friction_limit);
		    }
        }
		return s;
	}
	public virtual int serialize(byte[] dest, int offset) 
	{
        // bytes_written starts at offset and serves as the write position for each call;
        // subtracting offset at the end gives the length, so with offset 10 and 120 bytes of
        // content it ends at 130 and 120 is returned.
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
		    // parent is always written as an empty map, so size counts only its header.
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, bytes_written);
		}
		{
            string key = "references";
		    bytes_written += xde_string.serialize(dest, key, bytes_written);
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, bytes_written);
		    {
			    string key_ref = "target_joint";
			    bytes_written += xde_string.serialize(dest, key_ref, bytes_written);
			    // -1 stands for no joint; a reader gets back -1 in m_target_joint_id.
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
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, bytes_written);
		    {
			    string key_attr = "enable_on_start";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_bool.serialize(dest, p_enable_on_start, bytes_written);
            }
		    {
			    string key_attr = "initial_desired_velocity";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_double.serialize(dest, p_initial_desired_velocity, bytes_written);
            }
		    {
			    string key_attr = "auto_brake_mode";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_bool.serialize(dest, p_auto_brake_mode, bytes_written);
            }
		    {
			    string key_attr = "auto_brake_friction_limit";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_double.serialize(dest, p_auto_brake_friction_limit, bytes_written);
            }
        }
		return bytes_written - offset;
	}
	public virtual int deserialize(byte[] src, int offset)
	{
        // Reads entries by position, not by key: each key string is read into a scratch variable
        // and discarded, and each header overwrites element_count without a check. The input must
        // therefore have exactly the layout and order serialize produces.
        int bytes_read = offset;
        int element_count = 0;
        string key = "";
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // component_data
        bytes_read += xde_component_data.deserialize(src, ref m_xsm_component_data, bytes_read);
        
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // parent
        
        // parent and sub_components are empty maps in this layout, so only their headers are read.
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // references
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        string key_ref = "";
        bytes_read += xde_string.deserialize(src, ref key_ref, bytes_read);
        // Only the id is stored; target_joint keeps its old value until setup_references is
        // called, which must come after deserialize.
        bytes_read += xde_ref.deserialize(src, ref m_target_joint_id, bytes_read);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // sub_components
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // parameters
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_bool.deserialize(src, ref p_enable_on_start, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_double.deserialize(src, ref p_initial_desired_velocity, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_bool.deserialize(src, ref p_auto_brake_mode, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_double.deserialize(src, ref p_auto_brake_friction_limit, bytes_read);
        }
        // Returns the count consumed from offset, the same convention serialize uses for bytes
        // written.
        return bytes_read - offset;
	}

    public virtual void setup_references()
    {
		// The explicit cast throws InvalidCastException if the component found for that id is not
		// a UnitJoint; a null result leaves target_joint null.
		target_joint = (UnitJoint) m_client.getComponent(m_target_joint_id);
    }
    public virtual int update_state(byte[] buffer, int offset)
    {
        // Nothing is decoded for this controller here, so 0 bytes are reported as consumed.
        return 0;
    }

    /// <summary>
    /// A flag that this class only stores; nothing in it reads or sets the flag apart from the
    /// Published property.
    /// </summary>
    private bool new_published = false;
    public bool Published
    {
        get { return new_published; }
        set { new_published = value; }
    }
    
    public void write_desired_velocity(double value, bool force = false) 
    {
        // Until the client reports its components registered, writes are dropped without error and
        // the first-write flag stays set, so the first call after registration always sends.
        if (!m_client.ComponentsRegistered) 
        {
            return;
        }

        // Sends on the first call, when forced, or when the value differs from the last one sent;
        // writing 0.5 twice sends once, and then 0.6 sends again. NaN never compares equal to
        // anything, so a NaN value is sent on every call.
        if (force || value != previous_value_desired_velocity || desired_velocity_first_write) 
        {
            desired_velocity_first_write = false;
            int bytes_needed = xde_double.size(ref value);
            if(clone_desired_velocity.Length < bytes_needed) 
            {
                clone_desired_velocity = new byte[bytes_needed];
            }
            // The last value is kept by encoding it into clone_desired_velocity and decoding it
            // back, so the next comparison uses the value as it comes out of the encoding.
            xde_double.serialize(clone_desired_velocity, value, 0);
            xde_double.deserialize(clone_desired_velocity, ref previous_value_desired_velocity, 0);
            m_client.XsmClient.send_subscribe<double>(subscription_key_desired_velocity, value);
        }
    }
    
    private bool desired_velocity_first_write = true;
    private double previous_value_desired_velocity = xde_double.default_value();
    /// <summary>
    /// Scratch buffer for that round trip; it starts at 255 bytes and is replaced only when a value
    /// needs more.
    /// </summary>
    private byte[] clone_desired_velocity = new byte[255];
    
    
    public async System.Threading.Tasks.Task<int> call_enableAsync()
    {
        // Client listeners get the operation name before the remote call and again after it
        // returns; if the awaited call throws, the exception propagates and the end event is not
        // raised.
        m_client.onOperationStarted.Invoke("enable");
        // The Int32 the remote enable operation returns is passed back unchanged.
        var res = await m_client.XsmClient.call_operation<Int32>(op_key_enable );
        m_client.onOperationEnded.Invoke("enable");
        return res;
    }
    

    public async System.Threading.Tasks.Task<double> call_getForceAsync()
    {
        m_client.onOperationStarted.Invoke("getForce");
        // Same start, await and end sequence as call_enableAsync, but this operation answers with
        // a double.
        var res = await m_client.XsmClient.call_operation<Double>(op_key_getForce );
        m_client.onOperationEnded.Invoke("getForce");
        return res;
    }
    

    public async System.Threading.Tasks.Task<int> call_disableAsync()
    {
        m_client.onOperationStarted.Invoke("disable");
        // Same sequence as call_enableAsync, using the disable key.
        var res = await m_client.XsmClient.call_operation<Int32>(op_key_disable );
        m_client.onOperationEnded.Invoke("disable");
        return res;
    }
    
    



}
}
