/*
 * Holds the client-side copy of a component with one HttpGetter reference, a list of WsComponent
 * references and four filter parameters, and moves it to and from the msgpack-based layout of
 * xsm_headers. size adds up the same fields, in the same order, that serialize writes, so a caller
 * can size the buffer first. deserialize reads them back in that order. References travel as ids:
 * serialize writes each referenced object's id, or -1 when it is null. deserialize stores only the
 * ids, and setup_references later turns them into objects through the client. call_cullAsync sends
 * the cull operation through the client's XsmClient under a key built from this component's id.
 */
#pragma warning disable 0105

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using xde_types;


namespace xde.client.core
{

  public class WsCuller : IClientComponent
  {

    /// <summary>
    /// Filled from m_httpGetter_id by setup_references and null until then; serialize writes it as
    /// id -1 while it is null.
    /// </summary>
    public HttpGetter httpGetter;
    
    /// <summary>
    /// Rebuilt by setup_references from m_ws_components_id, one entry per id and in the same order;
    /// a null entry is written as id -1.
    /// </summary>
    public List<WsComponent> ws_components;
    
    
    
    
    /// <summary>
    /// Ids read by deserialize, in wire order; they stay plain ids until setup_references looks
    /// them up.
    /// </summary>
    public List<long> m_ws_components_id;
    
    //core component
    protected long m_id;
    /// <summary>
    /// Used both to look up components by id and to send operations and report when they start and
    /// end.
    /// </summary>
    protected XdeClient m_client;
    protected int m_client_id;
    
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }
    

    
    public static string Type
    {
      get
      {
        return "core/WsCuller";
      }
    }
    
    public virtual string getType()
    {
      return Type;
    }
    
    public void FillComponentData( component_data data )
    {
      m_xsm_component_data = data;
    }
    
    
    
    //
    //parameters
    //    
    public string p_filter_state_pointer = xde_string.default_value();
        
    public double p_filter_state_scale = xde_double.default_value();
        
    public double p_filter_state_offset = xde_double.default_value();
        
    public int p_filter_id = xde_int.default_value();
        
    
    //
    //references
    //
    
    public long m_httpGetter_id = -1;
    
    
    //
    //Operations
    //
    string op_key_cull;
    
    //
    //m_xsm_component_data
    //
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    //
    
    //
    //Constructor
    //
    public WsCuller(XdeClient client, long id)
    {
      m_client = client;
      m_id = id;
      httpGetter = null;
      ws_components = new List <WsComponent>();
      
      
      m_ws_components_id = new List <long> ();
      

      // Fixed per instance from the id; an id of 7, for example, gives
      // "xsm.core.WsCuller.7.operation.cull".
      op_key_cull = "xsm.core.WsCuller."+getId().ToString()+".operation.cull";

    }
    
    
    /// <summary>
    /// Returns a new empty list on each call.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents()
    {
      List<IClientComponent> l = new List<IClientComponent>();
            
      return l;
    }
    
    public virtual List<string> getSubComponentsEntities()
    {
      List<string> l = new List<string>();
      
      return l;
    }
    
    /// <summary>
    /// Must match serialize byte for byte: every key string, header and value written there is
    /// counted here in the same order, so a field added to one method must be added to the other.
    /// </summary>
    public virtual int size()
    {
      int acc = 0;
      string key;
      
      // Five top-level entries, the same as in serialize: component_data, parent, references,
      // sub_components and parameters.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                
      key = "component_data";
      acc += xde_string.size(ref key);
      acc += xde_component_data.size(ref m_xsm_component_data);
      
      key = "parent";
      acc += xde_string.size(ref key);
      
      // This class has no parent, so parent holds an empty map and only its header costs bytes.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(0);


      key = "references";
      acc += xde_string.size(ref key);
      
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(2);


      key = "httpGetter";
      acc += xde_string.size(ref key);
      // The size helper is given the value itself, so it gets the same id serialize will write: -1
      // when httpGetter is null.
      long httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
      acc += xde_ref.size(ref httpGetter_id);
                    
      key = "ws_components";
      acc += xde_string.size(ref key);
      
      // The header is sized for the current count. With three components, this adds the header for
      // 3, and the loop then adds three ref sizes.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(ws_components.Count);

      for(int i=0; i<ws_components.Count; ++i)
      {
        long ws_components_id = ws_components[i] != null ? ws_components[i].getId() : -1;
        acc += xde_ref.size(ref ws_components_id);
      }
        
      key = "sub_components";
      acc += xde_string.size(ref key);
      
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(0);


      key = "parameters";
      acc += xde_string.size(ref key);
      
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(4);

        key = "filter_state_pointer";
        acc += xde_string.size(ref key);
        acc += xde_string.size(ref p_filter_state_pointer);
                        
        key = "filter_state_scale";
        acc += xde_string.size(ref key);
        acc += xde_double.size(ref p_filter_state_scale);
                        
        key = "filter_state_offset";
        acc += xde_string.size(ref key);
        acc += xde_double.size(ref p_filter_state_offset);
                        
        key = "filter_id";
        acc += xde_string.size(ref key);
        acc += xde_int.size(ref p_filter_id);
                
      return acc;
    }
    
    /// <summary>
    /// Writes into dest from offset onward and returns the number of bytes written, not the end
    /// position: with offset 10 and a final position of 74 it returns 64. dest needs room for
    /// size() bytes from offset, with size() computed on the same state.
    /// </summary>
    public virtual int serialize(byte[] dest, int offset)
    {
      int acc = offset;
      
      // Each helper returns the bytes it wrote, so acc always points at the next free byte.
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,acc);
      
      
                  
      acc += xde_string.serialize(dest,"component_data",acc);
      acc += xde_component_data.serialize(dest,m_xsm_component_data,acc);
      
      acc += xde_string.serialize(dest,"parent",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,acc);

      
      acc += xde_string.serialize(dest,"references",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,2,acc);

      
      acc += xde_string.serialize(dest,"httpGetter",acc);
      long httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
      acc += xde_ref.serialize(dest,httpGetter_id,acc);
                
      acc += xde_string.serialize(dest,"ws_components",acc);
      // The count is read once, so the array header and the loop agree on how many refs follow.
      int ws_components_tab_size = ws_components.Count;
      acc += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,ws_components_tab_size,acc);

      
      for(int i=0; i<ws_components_tab_size; ++i)
      {
        long ws_components_id = ws_components[i] != null ? ws_components[i].getId() : -1;
        acc += xde_ref.serialize(dest,ws_components_id,acc);
      }
              acc += xde_string.serialize(dest,"sub_components",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,acc);

      
      acc += xde_string.serialize(dest,"parameters",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,4,acc);

        acc += xde_string.serialize(dest,"filter_state_pointer",acc);
        acc += xde_string.serialize(dest,p_filter_state_pointer,acc);
                
        acc += xde_string.serialize(dest,"filter_state_scale",acc);
        acc += xde_double.serialize(dest,p_filter_state_scale,acc);
                
        acc += xde_string.serialize(dest,"filter_state_offset",acc);
        acc += xde_double.serialize(dest,p_filter_state_offset,acc);
                
        acc += xde_string.serialize(dest,"filter_id",acc);
        acc += xde_int.serialize(dest,p_filter_id,acc);
                
      
      int written_bytes = acc-offset;
      return written_bytes;
    }
    
    /// <summary>
    /// Reads strictly by position. Key strings are read into key and dropped, and map header counts
    /// land in map_header_size without being checked, so the field order here must stay identical
    /// to serialize. Returns the bytes consumed from offset.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset)
    {
      int acc = offset;
      int tab_size = 0;
      
      string key = "";
      int map_header_size = 0;
            
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);
      
      
                  
      acc += xde_string.deserialize(src,ref key,acc);
      acc += xde_component_data.deserialize(src,ref m_xsm_component_data,acc);
      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      key = "";
      acc += xde_string.deserialize(src,ref key,acc);
      // Only the id is kept; httpGetter itself is left as it is until setup_references runs.
      acc += xde_ref.deserialize(src,ref m_httpGetter_id,acc);
                
      key = "";
      acc += xde_string.deserialize(src,ref key,acc);
      acc += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,acc,ref tab_size);
      long tmp_ws_components_id = -1;
      // Raising the capacity before the adds lets a long list be allocated once instead of growing
      // step by step.
      if (m_ws_components_id.Capacity < tab_size)
      {
        m_ws_components_id.Capacity = tab_size;
      }
      // Clear drops ids from an earlier deserialize, so afterwards the list holds exactly tab_size
      // ids.
      m_ws_components_id.Clear();
      for(int i=0; i<tab_size; ++i)
      {
        acc += xde_ref.deserialize(src,ref tmp_ws_components_id,acc);
        m_ws_components_id.Add(tmp_ws_components_id);
      }
              
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);


      key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_string.deserialize(src,ref p_filter_state_pointer,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_double.deserialize(src,ref p_filter_state_scale,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_double.deserialize(src,ref p_filter_state_offset,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_int.deserialize(src,ref p_filter_id,acc);
                
      
      int read_bytes = acc-offset;
      return read_bytes;
    }
    
                              
    /// <summary>
    /// Resolves ids only after all components are loaded. ws_components is cleared before it is
    /// filled, so calling this twice does not duplicate the entries. A -1 id resolves to whatever
    /// getComponent returns for it.
    /// </summary>
    public virtual void setup_references()
    {
      
      // The cast throws if the id maps to a component of another type; a null result stays null.
      httpGetter = (HttpGetter)m_client.getComponent(m_httpGetter_id);
      ws_components.Clear();
      for (int i = 0; i < m_ws_components_id.Count; ++i)
      {
        ws_components.Add((WsComponent)m_client.getComponent(m_ws_components_id[i]));
      }
    }
    

    /// <summary>
    /// No published state is decoded for this type; returning 0 means no bytes of buffer are
    /// consumed.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
      return 0;
    }


    bool new_published;
    /// <summary>
    /// A plain flag; nothing else in this class reads or sets it.
    /// </summary>
    public bool Published
    {
      get { return new_published; }
      set { new_published = value; }
    }
    
    //
    //Operations
    //
    
    public async Task<bool> call_cullAsync(bool arg_1)
    {
      // onOperationStarted and onOperationEnded bracket the awaited call. The end call is reached
      // only when call_operation completes normally.
      m_client.onOperationStarted("cull");
      
      bool r;
      
      // arg_1 is sent under op_key_cull, and the awaited bool comes back to the caller unchanged.
      r = await m_client.XsmClient.call_operation<bool,bool>(op_key_cull, arg_1);
      
      m_client.onOperationEnded("cull");
      return r;
    }
#pragma warning restore 0105

  } //class

} //namespace
