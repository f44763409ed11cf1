/*
 * Client-side proxy for a controller attached to a SerialHinge: it carries vector-valued gains and
 * start settings and encodes them with the joint reference as a five-entry map. It sends commands
 * to the remote component over keys derived from its id. deserialize records the joint's id,
 * setup_references turns it into the SerialHinge object, and serialize writes the id back or -1 if
 * unset. size is kept in step with serialize so buffers can be sized first. At runtime
 * write_desired_state publishes a vector of double pairs when it changes, and call_enableAsync and
 * call_disableAsync pass an Int32 to remote operations that answer with a bool.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using xde_types;
namespace xde.client.core
{
public class SerialHingeController : IClientComponent
{
    
/// <summary>
/// Null until setup_references runs, and encoded as -1 while null.
/// </summary>
public SerialHinge target_joint; 
    
    
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    
    /// <summary>
    /// Built once in the constructor from m_id and never rebuilt, like the two operation keys.
    /// </summary>
    private string subscription_key_desired_state;
    
    private string op_key_enable;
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
        get { return "core/SerialHingeController"; }
    }
    // Property to expose the XsmType
    public virtual string getType()
    {
        return SerialHingeController.Type;
    }
    // Function for setting a defult componend data when not deserializable by parent
    public void FillComponentData(component_data data) 
    {
        m_xsm_component_data = data;
    }

    // attributes
    public vector_double p_initial_desired_position = xde_vector_double.default_value();
    public vector_double p_proportional_gain = xde_vector_double.default_value();
    public vector_double p_derived_gain = xde_vector_double.default_value();
    public xde_types.core.coupling_mode p_mode = xde_types.core.xde_coupling_mode.default_value();
    public vector_bool p_enable_at_start = xde_vector_bool.default_value();
    /// <summary>
    /// Id read by deserialize for target_joint; it is -1 until then.
    /// </summary>
    public long m_target_joint_id = -1;
    
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    
	// Constructor
	public SerialHingeController(XdeClient client, long id) 
	{
        m_client = client;
        m_id = id;
        target_joint = null;
        // With id 3 this gives xsm.core.SerialHingeController.3.subscribe.desired_state; the
        // enable and disable keys put operation.enable and operation.disable in the same place.
        subscription_key_desired_state = "xsm.core.SerialHingeController." + m_id.ToString() + ".subscribe.desired_state";
        op_key_enable = "xsm.core.SerialHingeController." + getId().ToString() + ".operation.enable";
        op_key_disable = "xsm.core.SerialHingeController." + getId().ToString() + ".operation.disable";
	}

    
    // sub components
    public virtual List<IClientComponent> getSubComponents() 
    {
        // Always a new empty list; serialize writes sub_components as an empty map to match.
        return new List<IClientComponent>();
    }
    
    public virtual List<string> getSubComponentsEntities() 
    {
        return new List<string>();
    }

    // serialisation / deserialization
	public virtual int size() 
	{
        // Sums the same items serialize writes: the five-entry outer header, then each key and
        // value. The vector parameters add whatever their current length needs, so the result
        // changes as those vectors change and must be recomputed before each serialize.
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
                // Counts an encoded -1 when no joint is set, matching serialize.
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
		    // Five parameter entries, the same count serialize writes.
		    s += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
		    {
			    string key_ref = "initial_desired_position";
			    s += xde_string.size(ref key_ref);
			    s += xde_vector_double.size(ref p_initial_desired_position);
		    }
		    {
			    string key_ref = "proportional_gain";
			    s += xde_string.size(ref key_ref);
			    s += xde_vector_double.size(ref p_proportional_gain);
		    }
		    {
			    string key_ref = "derived_gain";
			    s += xde_string.size(ref key_ref);
			    s += xde_vector_double.size(ref p_derived_gain);
		    }
		    {
			    string key_ref = "mode";
			    s += xde_string.size(ref key_ref);
			    s += xde_types.core.xde_coupling_mode.size(ref p_mode);
		    }
		    {
			    string key_ref = "enable_at_start";
			    s += xde_string.size(ref key_ref);
			    s += xde_vector_bool.size(ref p_enable_at_start);
		    }
        }
		return s;
	}
	public virtual int serialize(byte[] dest, int offset) 
	{
        // Each write goes at bytes_written, which starts at offset; the return subtracts offset to
        // give the length written.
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
			    // -1 marks that no joint is set; deserialize reads it back into m_target_joint_id.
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
		    // This header count of five must equal the number of parameter blocks that follow,
		    // since a map header declares how many key and value pairs come next.
		    bytes_written += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, bytes_written);
		    {
			    string key_attr = "initial_desired_position";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_vector_double.serialize(dest, p_initial_desired_position, bytes_written);
            }
		    {
			    string key_attr = "proportional_gain";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_vector_double.serialize(dest, p_proportional_gain, bytes_written);
            }
		    {
			    string key_attr = "derived_gain";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_vector_double.serialize(dest, p_derived_gain, bytes_written);
            }
		    {
			    string key_attr = "mode";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_types.core.xde_coupling_mode.serialize(dest, p_mode, bytes_written);
            }
		    {
			    string key_attr = "enable_at_start";
			    bytes_written += xde_string.serialize(dest, key_attr, bytes_written);
                bytes_written += xde_vector_bool.serialize(dest, p_enable_at_start, bytes_written);
            }
        }
		return bytes_written - offset;
	}
	public virtual int deserialize(byte[] src, int offset)
	{
        // Entries are taken by position: keys are read into scratch strings and ignored, and
        // header counts are not checked, so the input must follow serialize's order exactly.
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
        // Only the id is kept; setup_references must run afterwards to fill target_joint.
        bytes_read += xde_ref.deserialize(src, ref m_target_joint_id, bytes_read);
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // sub_components
        
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        
        
        bytes_read += xde_string.deserialize(src, ref key, bytes_read); // parameters
        
        // Reads the five parameters in the fixed order serialize uses.
        bytes_read += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, bytes_read, ref element_count);
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_vector_double.deserialize(src, ref p_initial_desired_position, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_vector_double.deserialize(src, ref p_proportional_gain, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_vector_double.deserialize(src, ref p_derived_gain, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_types.core.xde_coupling_mode.deserialize(src, ref p_mode, bytes_read);
        }
        {
            string key_p = "";
            bytes_read += xde_string.deserialize(src, ref key_p, bytes_read);
            bytes_read += xde_vector_bool.deserialize(src, ref p_enable_at_start, bytes_read);
        }
        return bytes_read - offset;
	}

    public virtual void setup_references()
    {
		// The cast throws InvalidCastException when the component for this id is not a
		// SerialHinge; a null result leaves target_joint null.
		target_joint = (SerialHinge) m_client.getComponent(m_target_joint_id);
    }
    public virtual int update_state(byte[] buffer, int offset)
    {
        // Nothing is decoded for this controller here, so 0 bytes are reported as consumed.
        return 0;
    }

    /// <summary>
    /// Only stored here; nothing else in this class reads or sets it.
    /// </summary>
    private bool new_published = false;
    public bool Published
    {
        get { return new_published; }
        set { new_published = value; }
    }
    
    public void write_desired_state(vector_pair_double_double value, bool force = false) 
    {
        // Writes before registration are dropped and leave the first-write flag set, so the first
        // call after registration is always sent.
        if (!m_client.ComponentsRegistered) 
        {
            return;
        }

        // && binds tighter than ||, so the test reads (value not null and (forced or changed)) or
        // first write. The first call goes through whatever value is, and later calls need a
        // non-null value that is forced or differs from the last one sent.
        if(((value != null) && (force || value != previous_value_desired_state) || desired_state_first_write)) 
        {
            desired_state_first_write = false;
            // The buffer grows only when the encoded value needs more than it holds; it starts at
            // 255 bytes and never shrinks.
            int bytes_needed = xde_vector_pair_double_double.size(ref value);
            if(clone_desired_state.Length < bytes_needed) 
            {
                clone_desired_state = new byte[bytes_needed];
            }
            xde_vector_pair_double_double.serialize(clone_desired_state, value, 0);
            // previous_value_desired_state is refreshed by decoding the bytes just encoded rather
            // than by assigning value, so later comparisons are made against the decoded object.
            xde_vector_pair_double_double.deserialize(clone_desired_state, ref previous_value_desired_state, 0);
            m_client.XsmClient.send_subscribe<vector_pair_double_double>(subscription_key_desired_state, value);
        }
    }
    
    private bool desired_state_first_write = true;
    private vector_pair_double_double previous_value_desired_state = xde_vector_pair_double_double.default_value();
    private byte[] clone_desired_state = new byte[255];
    
    
    public async System.Threading.Tasks.Task<bool> call_enableAsync(Int32 arg_1)
    {
        // Start listeners on the client get the operation name before the remote call, and end
        // listeners get it after the call completes; an exception from the call propagates before
        // the end event is raised.
        m_client.onOperationStarted.Invoke("enable");
        // arg_1 is forwarded unchanged, and the bool the operation returns is passed back.
        var res = await m_client.XsmClient.call_operation<Boolean, Int32>(op_key_enable, arg_1);
        m_client.onOperationEnded.Invoke("enable");
        return res;
    }
    

    public async System.Threading.Tasks.Task<bool> call_disableAsync(Int32 arg_1)
    {
        // Same sequence as call_enableAsync, on the disable key.
        m_client.onOperationStarted.Invoke("disable");
        var res = await m_client.XsmClient.call_operation<Boolean, Int32>(op_key_disable, arg_1);
        m_client.onOperationEnded.Invoke("disable");
        return res;
    }
    
    



}
}
