/*
 * Client component that links to a rigid body and carries a node index parameter. It converts
 * itself to and from a five-entry map whose entries are, in order, component_data, parent,
 * references, sub_components and parameters. size() adds up exactly the pieces serialize() writes,
 * so its result gives the bytes needed from the write offset. deserialize() only records the body
 * id; setup_references() must run afterwards to turn that id into the body object through the
 * client. update_state() reads nothing.
 */
using System;
using System.Collections.Generic;

using almedor;
using almedor.serialization;
using almedor.serialization.msgpack;
using xde.unity.math;
using xde_types;
using xde_types.core;


using xde.client.core;

namespace xde.client.core
{
/// <summary>
/// Holds no per-frame state; only the resolved body reference, the stored component data and the
/// node index change the serialized form.
/// </summary>
public class BeamAttach : IClientComponent
{

    /// <summary>
    /// Identifier passed to the constructor and returned by getId.
    /// </summary>
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;

    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }

    /// <summary>
    /// Resolved body; stays null until setup_references runs, and is written as -1 while null.
    /// </summary>
    public RigidBody body; 

    // Build-in Component Type
    public static string Type { get { return "core/BeamAttach" ; } } 
    public virtual string getType() { return Type; }


    // Component data
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
    /// <summary>
    /// Replaces the stored data outright; the new value is what size and serialize then emit under
    /// component_data.
    /// </summary>
    public void FillComponentData(xde_types.component_data data){
        m_xsm_component_data = data;
    }

    // Component parameters
    public int p_node_index = xde_types.xde_int.default_value();

    // reference
    public long m_body_id = -1;

    /// <summary>
    /// Only records the client and id; the body link is filled later by deserialize plus
    /// setup_references.
    /// </summary>
    public BeamAttach(XdeClient client, long id) { 
        m_client = client; 
        m_id = id; 

        body = null; 

    }

    /// <summary>
    /// Returns a new empty list on each call, in line with the empty sub_components map written by
    /// serialize.
    /// </summary>
    public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() {
        return new System.Collections.Generic.List<IClientComponent>();

    }
    public virtual System.Collections.Generic.List<string> getSubComponentsEntities() {
        return new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// Each block adds the key string size and then the value size, in the same order serialize
    /// writes them.
    /// </summary>
    public virtual int size()
    {
        int size = 0;
        
        // Five entries, matching the header count written by serialize.
        size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 ); // the fields number
        {
            string key = "component_data";
            size += xde_types.xde_string.size(ref key);
            size += xde_types.xde_component_data.size(ref m_xsm_component_data);
        }
        {
            string key = "parent";
            size += xde_types.xde_string.size(ref key);
            // The parent map is always empty, so only its header is counted.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        {
            string key = "references";
            size += xde_types.xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            {
                string key2 = "body";
                size += xde_types.xde_string.size(ref key2);
            }
            {
                // Uses the resolved body rather than m_body_id, so before setup_references this
                // counts the size of -1, the same value serialize writes.
                long r = (body!=null ? body.getId() : -1);
                size += xde_types.xde_ref.size(ref r);
            }
        }
        {
            string key = "sub_components";
            size += xde_types.xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        {
            string key = "parameters";
            size += xde_types.xde_string.size(ref key);
            // One parameter entry, node_index.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1); // the fields number
            {
                string key2 = "node_index";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_int.size(ref p_node_index);
            }
        }


        return size;
    }

    /// <summary>
    /// write_size starts at offset and moves forward by each returned byte count; the result is the
    /// bytes written, e.g. offset 10 ending at 58 returns 48. dest needs size() bytes of room from
    /// offset, as nothing here checks the length.
    /// </summary>
    public virtual int serialize(byte[] dest, int offset)
    {

        int write_size = offset;

        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, write_size);
        write_size += xde_types.xde_string.serialize(dest,"component_data", write_size);
        write_size += xde_types.xde_component_data.serialize(dest,m_xsm_component_data, write_size);
        write_size += xde_types.xde_string.serialize(dest,"parent", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, write_size);
        write_size += xde_types.xde_string.serialize(dest,"references", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, write_size);
        write_size += xde_types.xde_string.serialize(dest,"body", write_size);
        {
            long r = (body!=null ? body.getId() : -1);
            write_size += xde_types.xde_ref.serialize(dest,r, write_size);
        }
        write_size += xde_types.xde_string.serialize(dest,"sub_components", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, write_size);
        write_size += xde_types.xde_string.serialize(dest,"parameters", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, write_size);
        write_size += xde_types.xde_string.serialize(dest,"node_index", write_size);
        write_size += xde_types.xde_int.serialize(dest,p_node_index, write_size);

        return write_size-offset;
    }

    /// <summary>
    /// Reads by position: key strings go into tmp_key and are discarded, and map counts go into sz
    /// without being checked. The input must therefore list the entries in the exact order
    /// serialize writes them, with one reference and one parameter.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset)
    {
        int write_size = offset;
        int sz = 0;
        string tmp_key = "";

        write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, write_size);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            // Only the parent header is read; no entries follow it here, so a non-empty parent map
            // would misalign the reads that come after.
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                // Stores only the id; body is left unchanged until setup_references is called.
                write_size += xde_types.xde_ref.deserialize(src, ref m_body_id, write_size);
            }
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_int.deserialize(src, ref p_node_index, write_size);
            }
        }


        return write_size-offset;
    }


    /// <summary>
    /// Looks the id up through the client; the cast throws InvalidCastException if the component
    /// found is not a RigidBody.
    /// </summary>
    public virtual void setup_references()
    {
        body = (RigidBody)m_client.getComponent(m_body_id);
    }

    /// <summary>
    /// Consumes no bytes and returns 0, so a caller that advances by the result stays at the same
    /// offset.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
        return 0;
    }
    private bool new_published;

    /// <summary>
    /// Plain stored flag; nothing in this class reads it.
    /// </summary>
    public bool Published
    {
        set {  new_published = value; }
        get { return (this.new_published); }
    }

}
}
