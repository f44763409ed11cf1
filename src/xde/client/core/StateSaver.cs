/*
 * A client-side proxy for a remote core/StateSaver component that carries one parameter,
 * initialPhyTime, and offers a save_state operation. Its description is a five-entry map in which
 * parameters, unlike the other nested maps, holds one entry with that double. size(), serialize()
 * and deserialize() handle the entries in the same order, and size() gives the exact byte count.
 * update_state() consumes nothing, because this component publishes no values.
 * call_save_stateAsync() fetches a byte array from the remote side through the shared client.
 */
using System;using System.Collections.Generic;using System.Threading.Tasks;
using xde_types;

namespace xde.client.core {
public class StateSaver : IClientComponent {
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public  int getClientId() { return m_client_id; }
    public  void setClientId(int id) { this.m_client_id = id;}
    public static string Type { get { return "core/StateSaver"; } }
    public virtual string getType() { return Type; }
    public void FillComponentData(component_data data) { this.m_xsm_component_data = data; }
    /// <summary>
    /// The one parameter. It is written inside the parameters map and overwritten by deserialize.
    /// </summary>
    public double p_initialPhyTime = xde_double.default_value();
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    public StateSaver(XdeClient client, long id) {
        m_client = client;
        m_id = id;

        // For id 12 the key becomes "xsm.core.StateSaver.12.operation.save_state".
        op_key_save_state = "xsm.core.StateSaver." + getId().ToString() + ".operation.save_state";
    }
    public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
    public virtual List<string> getSubComponentsEntities() { return new List<string>();}
    /// <summary>
    /// The parameters value is a one-entry map, so its header counts 1 entry, and the
    /// initialPhyTime key and double are added after it.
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
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
        }
        {   
            string key = "initialPhyTime";
            size += xde_string.size(ref key);
            size += xde_double.size(ref p_initialPhyTime);
        }
        
        return size;
    }
    public virtual int serialize(byte[] dest, int offset) {
        int heap_offset = offset;
        // The outer header still declares 5 entries, because initialPhyTime is nested inside
        // parameters rather than being a sixth top-level entry.
        heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, heap_offset);
        {
            string key = "component_data";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += xde_component_data.serialize(dest, m_xsm_component_data, heap_offset);
        }
        {
            string key = "parent";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, heap_offset);
        }
        {
            string key = "references";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, heap_offset);
        }
        {
            string key = "sub_components";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, heap_offset);
        }
        {
            string key = "parameters";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, heap_offset);
        }
        {   
            string key = "initialPhyTime";
            heap_offset += xde_string.serialize(dest, key, heap_offset);
            heap_offset += xde_double.serialize(dest, p_initialPhyTime, heap_offset);
        }
        
        return heap_offset - offset;
    }
    /// <summary>
    /// Keys are skipped by position, not checked. The parameters header is read in the last
    /// numbered block, and the block after it reads initialPhyTime's key and value from inside that
    /// map. Any other layout would leave heap_offset misaligned.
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
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        }
        {
            key = "";
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += xde_double.deserialize(src, ref p_initialPhyTime, heap_offset);
        }
        
        return heap_offset - offset;
    }
    public virtual void setup_references() {}
    
        /// <summary>
        /// Returns 0 bytes consumed. There is no published state to decode, and the buffer is left
        /// untouched.
        /// </summary>
        public virtual int update_state ( byte[] buffer, int offset){ return 0; }
    //! publication state accessor
    public bool Published
    {
        // A plain stored flag that this class never changes by itself.
        get{ return new_published; }
        set{ new_published = value; }
    }
    private string op_key_save_state;
    bool new_published;
    /// <summary>
    /// Raises onOperationStarted, awaits the remote save_state call, raises onOperationEnded and
    /// returns the bytes it received. If the await throws, onOperationEnded is skipped.
    /// </summary>
    public async Task<byte []> call_save_stateAsync ( ) {
        m_client.onOperationStarted.Invoke("save_state");
        byte [] r = await m_client.XsmClient.call_operation<byte []>(op_key_save_state);
        m_client.onOperationEnded.Invoke("save_state");
        return r;
    }
}
}
