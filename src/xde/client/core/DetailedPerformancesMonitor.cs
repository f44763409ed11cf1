/*
 * A client-side proxy for one remote component of type core/DetailedPerformancesMonitor,
 * identified by the id passed to the constructor. Its description is a five-entry map:
 * component_data first, then empty parent, references, sub_components and parameters maps. size()
 * predicts exactly the bytes that serialize() writes, and deserialize() reads them back in the
 * same order. Published state arrives separately: update_state() decodes a float vector, which
 * read_timer() then hands out. The timer_names operation runs remotely through the client, using a
 * key built from the id.
 */
using System;using System.Collections.Generic;using System.Threading.Tasks;
using xde_types;

namespace xde.client.core {
public class DetailedPerformancesMonitor : IClientComponent {
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public  int getClientId() { return m_client_id; }
    public  void setClientId(int id) { this.m_client_id = id;}
    public static string Type { get { return "core/DetailedPerformancesMonitor"; } }
    public virtual string getType() { return Type; }
    public void FillComponentData(component_data data) { this.m_xsm_component_data = data; }
    /// <summary>
    /// Replaced by FillComponentData or deserialize. This is the only map entry whose content
    /// varies; the other four are always written empty.
    /// </summary>
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    /// <summary>
    /// Last timer vector decoded by update_state. Before the first update it holds the type's
    /// default value.
    /// </summary>
    private vector_float m_published_timer = xde_vector_float.default_value();
    public DetailedPerformancesMonitor(XdeClient client, long id) {
        m_client = client;
        m_id = id;
        // Fixed for the object's lifetime. For id 7 it reads
        // "xsm.core.DetailedPerformancesMonitor.7.operation.timer_names".
        op_key_timer_names = "xsm.core.DetailedPerformancesMonitor." + getId().ToString() + ".operation.timer_names";
    }
    /// <summary>
    /// Builds a new empty list on every call, so this component reports no children.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
    public virtual List<string> getSubComponentsEntities() { return new List<string>();}
    /// <summary>
    /// Sums the five-entry map header and each key and value, in the order serialize writes them.
    /// Both methods must change together, or the computed size stops matching the bytes written.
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
    /// Returns the number of bytes written from offset. The entry order is fixed, and deserialize
    /// depends on it.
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
    /// Entries are matched by position, not by name. Each key is read only to step past it, and
    /// map_size is overwritten by every header without being used. Only the headers of the four
    /// nested maps are consumed, so they are expected to be empty.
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
    /// Reads an array header, whose count is ignored, then the timer vector. Returns the bytes
    /// consumed from offset.
    /// </summary>
    public virtual int update_state ( byte[] buffer, int offset)
    {
        int high_index = 0;
        int array_size = 0;
        high_index += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + high_index, ref array_size);
        high_index += xde_vector_float.deserialize(buffer, ref m_published_timer, offset + high_index);
        return high_index;
    }
    //! publication state accessor
    public bool Published
    {
        get{ return new_published; }
        set{ new_published = value; }
    }
    //! accessor to published value "timer"
    public void read_timer (ref vector_float value)
    {
        value = m_published_timer;
    }
    private string op_key_timer_names;
    bool new_published;
    /// <summary>
    /// Raises onOperationStarted, awaits the remote call, then raises onOperationEnded. If the
    /// awaited call throws, the ended callback is skipped.
    /// </summary>
    public async Task<vector_string> call_timer_namesAsync ( ) {
        m_client.onOperationStarted.Invoke("timer_names");
        vector_string r = await m_client.XsmClient.call_operation<vector_string>(op_key_timer_names);
        m_client.onOperationEnded.Invoke("timer_names");
        return r;
    }
}
}
