/*
 * Client component that watches a Beam and keeps the velocity values last published for it. Its
 * layout is the same five-entry map of component_data, parent, references, sub_components and
 * parameters, with one beam reference and an empty parameters map. deserialize() records the beam
 * id, and setup_references() resolves it through the client. update_state() reads an array header
 * and then one beam_velocities value from a state buffer into a private field, which
 * read_velocities() hands to callers.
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
/// The only data that changes per update is m_published_velocities; everything else comes from
/// deserialize and setup_references.
/// </summary>
public class BeamVelocityMonitor : IClientComponent
{

    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;

    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }

    /// <summary>
    /// Resolved beam; null until setup_references runs, and written as -1 while null.
    /// </summary>
    public Beam beam; 

    // Build-in Component Type
    public static string Type { get { return "core/BeamVelocityMonitor" ; } } 
    public virtual string getType() { return Type; }


    // Component data
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
    /// <summary>
    /// Replaces the stored data outright; size and serialize then emit this value.
    /// </summary>
    public void FillComponentData(xde_types.component_data data){
        m_xsm_component_data = data;
    }

    // reference
    public long m_beam_id = -1;

    /// <summary>
    /// Records the client and id only; the beam link is filled later.
    /// </summary>
    public BeamVelocityMonitor(XdeClient client, long id) { 
        m_client = client; 
        m_id = id; 

        beam = null; 

    }

    /// <summary>
    /// Returns a new empty list on each call, in line with the empty sub_components map.
    /// </summary>
    public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() {
        return new System.Collections.Generic.List<IClientComponent>();

    }
    public virtual System.Collections.Generic.List<string> getSubComponentsEntities() {
        return new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// Mirrors serialize step for step, so the total equals the bytes serialize writes from its
    /// offset.
    /// </summary>
    public virtual int size()
    {
        int size = 0;
        
        size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 ); // the fields number
        {
            string key = "component_data";
            size += xde_types.xde_string.size(ref key);
            size += xde_types.xde_component_data.size(ref m_xsm_component_data);
        }
        {
            string key = "parent";
            size += xde_types.xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        {
            string key = "references";
            size += xde_types.xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            {
                string key2 = "beam";
                size += xde_types.xde_string.size(ref key2);
            }
            {
                // Sizes the resolved beam's id, or -1 when beam is null, the same value serialize
                // writes.
                long r = (beam!=null ? beam.getId() : -1);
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
            // A count of zero: there are no parameters, so only the empty map header is counted.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // the fields number
        }


        return size;
    }

    /// <summary>
    /// Returns bytes written, e.g. offset 0 ending at 40 returns 40; dest must have size() bytes
    /// free from offset.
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
        write_size += xde_types.xde_string.serialize(dest,"beam", write_size);
        {
            long r = (beam!=null ? beam.getId() : -1);
            write_size += xde_types.xde_ref.serialize(dest,r, write_size);
        }
        write_size += xde_types.xde_string.serialize(dest,"sub_components", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, write_size);
        write_size += xde_types.xde_string.serialize(dest,"parameters", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, write_size);

        return write_size-offset;
    }

    /// <summary>
    /// Reads by position, discarding keys into tmp_key and map counts into sz, so the entries must
    /// come in serialize order with exactly one reference.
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
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                // Keeps only the id; beam is set later by setup_references.
                write_size += xde_types.xde_ref.deserialize(src, ref m_beam_id, write_size);
            }
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        }
        {
            // Only the parameters header is read, because this component writes no parameter
            // entries.
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        }


        return write_size-offset;
    }


    /// <summary>
    /// The cast throws InvalidCastException if the component with that id is not a Beam.
    /// </summary>
    public virtual void setup_references()
    {
        beam = (Beam)m_client.getComponent(m_beam_id);
    }

    /// <summary>
    /// The array count in sz is read but not checked; exactly one beam_velocities value is then
    /// read after it. The return value is the bytes consumed, e.g. offset 20 ending at 52 returns
    /// 32, so the caller can move on to the next component's state.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
        int write_size = offset;

        int sz = 0;
        write_size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, write_size, ref sz);


        // Published State Variables


        write_size += xde_types.core.xde_beam_velocities.deserialize(buffer,ref m_published_velocities, write_size);

        return write_size-offset;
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
    
    /// <summary>
    /// Overwrites the caller's variable with the values from the latest update_state, or with the
    /// default before any update has arrived.
    /// </summary>
    public void read_velocities(ref xde_types.core.beam_velocities value){
        value = m_published_velocities;
    }
    /// <summary>
    /// Starts at the library default so read_velocities has a value before the first update.
    /// </summary>
    private xde_types.core.beam_velocities m_published_velocities = xde_types.core.xde_beam_velocities.default_value();

}
}
