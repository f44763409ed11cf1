/*
 * A client-side proxy for a remote core/PhysicalTimeMonitor component, which publishes two
 * doubles, rtime and ptime, and exposes no remote operations. Its description is serialized as a
 * five-entry map, with component_data followed by four empty maps. size(), serialize() and
 * deserialize() all follow that same fixed order. update_state() decodes the two published doubles
 * from a state buffer, and read_rtime() and read_ptime() return the last decoded values. The
 * client id and the component data can be set from outside.
 */
using System;using System.Collections.Generic;using System.Threading.Tasks;
using xde_types;

namespace xde.client.core {
public class PhysicalTimeMonitor : IClientComponent {
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public  int getClientId() { return m_client_id; }
    public  void setClientId(int id) { this.m_client_id = id;}
    public static string Type { get { return "core/PhysicalTimeMonitor"; } }
    public virtual string getType() { return Type; }
    /// <summary>
    /// Replaces the data sent as the first map entry the next time serialize runs.
    /// </summary>
    public void FillComponentData(component_data data) { this.m_xsm_component_data = data; }
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    /// <summary>
    /// Both published times start at the default double and change only when update_state decodes a
    /// buffer.
    /// </summary>
    private double m_published_rtime = xde_double.default_value();
    private double m_published_ptime = xde_double.default_value();
    /// <summary>
    /// No operation keys are built here, since this type offers no remote calls.
    /// </summary>
    public PhysicalTimeMonitor(XdeClient client, long id) {
        m_client = client;
        m_id = id;
    }
    /// <summary>
    /// Always a fresh empty list, so callers walking children find none here.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
    public virtual List<string> getSubComponentsEntities() { return new List<string>();}
    /// <summary>
    /// Must mirror serialize step for step, because its result is the exact byte length that
    /// serialize produces for the same state.
    /// </summary>
    public virtual int size() {
        int size = 0;
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
        {
            string key = "component_data";
            size += xde_string.size(ref key);
            size += xde_component_data.size(ref m_xsm_component_data);
        }
        {
            string key = "parent";
            size += xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0 );
        }
        {
            string key = "references";
            size += xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0 );
        }
        {
            string key = "sub_components";
            size += xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0 );
        }
        {
            string key = "parameters";
            size += xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        
        return size;
    }
    /// <summary>
    /// Writes component_data, then the key and an empty map header for each of the four remaining
    /// entries. Returns the byte count.
    /// </summary>
    public virtual int serialize(byte[] dest, int offset) {
        int heap_offset = offset;
        heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, heap_offset);
        {
            string key = "component_data";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += xde_component_data.serialize(dest, m_xsm_component_data, heap_offset);
        }
        {
            string key = "parent";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0 , heap_offset);
        }
        {
            string key = "references";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0 , heap_offset);
        }
        {
            string key = "sub_components";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0 , heap_offset);
        }
        {
            string key = "parameters";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, heap_offset);
        }
        
        return heap_offset - offset;
    }
    /// <summary>
    /// Reads the entries back positionally, decoding and discarding each key. The four nested maps
    /// are taken as empty, because only their headers are consumed before moving on.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset) {
        int heap_offset = offset;
        int map_size = 0;
        string key = "";
        heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, heap_offset);
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size );
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size );
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size );
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        }
        
        return heap_offset - offset;
    }
    public virtual void setup_references() {}
    /// <summary>
    /// Decodes rtime before ptime, matching their order in the buffer. Swapping these two lines
    /// would exchange the values. The array count is read but not used.
    /// </summary>
    public virtual int update_state ( byte[] buffer, int offset)
    {
        int high_index = 0;
        int array_size = 0;
        high_index += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + high_index, ref array_size);
        high_index += xde_double.deserialize(buffer, ref m_published_rtime, offset + high_index);
        high_index += xde_double.deserialize(buffer, ref m_published_ptime, offset + high_index);
        return high_index;
    }
    //! publication state accessor
    public bool Published
    {
        // Only stores and returns new_published. Nothing in this class sets it.
        get{ return new_published; }
        set{ new_published = value; }
    }
    //! accessor to published value "rtime"
    public void read_rtime (ref double value)
    {
        // Before any update_state, both accessors give the default double.
        value = m_published_rtime;
    }
    //! accessor to published value "ptime"
    public void read_ptime (ref double value)
    {
        value = m_published_ptime;
    }
    bool new_published;
}
}
