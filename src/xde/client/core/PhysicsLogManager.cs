/*
 * A client-side proxy for a physics-log component that turns its state into a msgpack-style map
 * and rebuilds it from one. size() adds up the same pieces, in the same order, that serialize()
 * writes, so a caller can size a buffer before writing. deserialize() reads the fields by position
 * and stores only the ids of the selected components. setup_references() must run afterwards, once
 * the client can look those ids up, to turn them back into component objects. call_csv_namesAsync
 * sends a single named operation through the client and reports its start and end.
 */
using System;using System.Collections.Generic;using System.Threading.Tasks;
using xde_types;

namespace xde.client.core {
/// <summary>
/// Proxy with references to other components, written as ids and resolved after loading.
/// </summary>
public class PhysicsLogManager : IClientComponent {
    /// <summary>
    /// These live component objects are the form serialize() writes; each one is written as its id.
    /// </summary>
    public List<IClientComponent> selected_components;
    /// <summary>
    /// Holds the ids read by deserialize() until setup_references() turns them into entries of
    /// selected_components.
    /// </summary>
    public List<long> m_selected_components_id;
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public  int getClientId() { return m_client_id; }
    public  void setClientId(int id) { this.m_client_id = id;}
    public static string Type { get { return "core/PhysicsLogManager"; } }
    public virtual string getType() { return Type; }
    /// <summary>
    /// The stored data is the first value written and read, under the component_data key.
    /// </summary>
    public void FillComponentData(component_data data) { this.m_xsm_component_data = data; }
    /// <summary>
    /// Sits inside parameters in the wire form.
    /// </summary>
    public bool p_enabled = xde_bool.default_value();
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    public PhysicsLogManager(XdeClient client, long id) {
        m_client = client;
        m_id = id;
    selected_components = new List<IClientComponent> ();
        m_selected_components_id = new List<long>();
        // The operation key is built once from the id, and m_id is set only here, so the key stays
        // valid; for id 7 it reads xsm.core.PhysicsLogManager.7.operation.csv_names.
        op_key_csv_names = "xsm.core.PhysicsLogManager." + getId().ToString() + ".operation.csv_names";
    }
    public virtual List<IClientComponent> getSubComponents() { return new List<IClientComponent>(); }
    public virtual List<string> getSubComponentsEntities() { return new List<string>();}
    /// <summary>
    /// Every term here must match the bytes serialize() writes, or a buffer sized by this method
    /// will be wrong.
    /// </summary>
    public virtual int size() {
        int size = 0;
        // The count of five covers component_data, parent, references, sub_components and
        // parameters. selected_components and enabled sit inside nested maps, so they are not
        // counted here.
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
        {
            string key = "component_data";
            size += xde_string.size(ref key);
            size += xde_component_data.size(ref m_xsm_component_data);
        }
        {
            string key = "parent";
            size += xde_string.size(ref key);
            // parent is always written as an empty map, so only a zero-count header adds to the
            // size.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0 );
        }
        {
            string key = "references";
            size += xde_string.size(ref key);
            // references has one entry, selected_components, so its header counts 1.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1 );
        }
        {
            string key = "selected_components";
            size += xde_string.size(ref key);
            // The header size depends on the count, and each id is then measured separately; three
            // selected components give a three-entry array header plus three ref sizes.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(selected_components.Count);
            for(int i=0;i<selected_components.Count;i++)
            {
                // A null entry is written as id -1 so array length still matches the list.
                long posi = selected_components[i] != null ? selected_components[i].getId() : -1;
                size += xde_ref.size(ref posi);
            }
        }
        {
            string key = "sub_components";
            size += xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0 );
        }
        {
            string key = "parameters";
            size += xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1 );
        }
        {   
            string key = "enabled";
            size += xde_string.size(ref key);
            // parameters has one entry, enabled, written after its key.
            size += xde_bool.size(ref p_enabled);
        }
        
        return size;
    }
    /// <summary>
    /// Returns the number of bytes written from offset, which equals size() as long as the list is
    /// not changed between the two calls.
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
            // An empty map stands for parent, matching the zero-count header measured in size().
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0 , heap_offset);
        }
        {
            string key = "references";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            // This one-entry header makes the selected_components key and array that follow the
            // contents of the references map.
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1 , heap_offset);
        }
        {
            string key = "selected_components";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            // Array header count must equal the number of ids written below.
            int size = selected_components.Count;
            // A null entry still takes a slot and is written as id -1, exactly as size() counted
            // it.
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, size, heap_offset);
            for(int i=0;i<size;i++)
            {
                long posi =selected_components[i]!= null ? selected_components[i].getId() : -1;
                heap_offset += xde_ref.serialize(dest, posi, heap_offset);
            }
        }
        {
            string key = "sub_components";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            // sub_components is an empty map, matching the empty list that getSubComponents()
            // returns.
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0 , heap_offset);
        }
        {
            string key = "parameters";
            heap_offset += xde_string.serialize(dest,key, heap_offset);
            // The single entry of this map is the enabled key and value written next.
            heap_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, heap_offset);
        }
        {   
            string key = "enabled";
            heap_offset += xde_string.serialize(dest, key, heap_offset);
            heap_offset += xde_bool.serialize(dest, p_enabled, heap_offset);
        }
        
        return heap_offset - offset;
    }
    /// <summary>
    /// Reads positionally; the selected ids go to m_selected_components_id, not to
    /// selected_components.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset) {
        int heap_offset = offset;
        int map_size = 0;
        string key = "";
        // The keys and map counts read here do not steer the reading, so the fields must arrive in
        // exactly the order serialize() writes them.
        heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, heap_offset);
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            // The value read into map_size is overwritten by each later header read and is not
            // used.
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size );
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size );
        }
        {
            key = "";
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            // Starts at -1 so a failed header read leaves the loop empty.
            int size = -1;
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, heap_offset, ref size);
            long posi = -1;
            // Grows capacity only, then clears, so earlier ids are dropped before refilling.
            if(m_selected_components_id.Capacity < size)
                m_selected_components_id.Capacity = size;
            m_selected_components_id.Clear();
            for (int i = 0; i < size; i++)
            {
                // Each id is kept as read, so a -1 written for a null slot comes back as -1 in the
                // id list.
                heap_offset += xde_ref.deserialize(src, ref posi, heap_offset);
                m_selected_components_id.Add( posi);
            }
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size );
        }
        {
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            heap_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, heap_offset, ref map_size);
        }
        {
            key = "";
            heap_offset += xde_string.deserialize(src, ref key, heap_offset);
            // The value read replaces p_enabled, which is the only parameter this component
            // carries.
            heap_offset += xde_bool.deserialize(src, ref p_enabled, heap_offset);
        }
        
        return heap_offset - offset;
    }
    /// <summary>
    /// Call after deserialize; resolves each id to a component via the client, into the cleared
    /// list.
    /// </summary>
    public virtual void setup_references() {
        // The list is cleared and rebuilt from the ids so that its length and order match them;
        // ids [4, 9] give two entries, in that order, each from getComponent.
        selected_components.Clear();
        for (int i=0; i<m_selected_components_id.Count; i++)
            selected_components.Add(m_client.getComponent(m_selected_components_id[i]));
    }
    
        /// <summary>
        /// No published state, so it reads no bytes.
        /// </summary>
        public virtual int update_state ( byte[] buffer, int offset){ return 0; }
    //! publication state accessor
    public bool Published
    {
        // The property only stores and returns the flag, and nothing else in this class reads it.
        get{ return new_published; }
        set{ new_published = value; }
    }
    private string op_key_csv_names;
    bool new_published;
    /// <summary>
    /// The ended callback runs only when the call finishes normally.
    /// </summary>
    public async Task<vector_string> call_csv_namesAsync ( ) {
        // The operation name is passed to the started callback before the request is awaited, and
        // the result is returned unchanged after the ended callback.
        m_client.onOperationStarted.Invoke("csv_names");
        vector_string r = await m_client.XsmClient.call_operation<vector_string>(op_key_csv_names);
        m_client.onOperationEnded.Invoke("csv_names");
        return r;
    }
}
}
