/*
 * Client-side copy of a WsComponent subtype that adds an HttpGetter reference and three bool_state
 * parameters, and receives one published bool value. Its byte layout has the same five top-level
 * entries as WsCuller. Here, though, parent holds the full encoding of the base WsComponent,
 * produced by the base's own size, serialize and deserialize. deserialize keeps only the reference
 * id, and setup_references resolves it after the base resolves its own. update_state decodes the
 * latest published bool, and read_bool_state hands it out.
 */
#pragma warning disable 0105

using System;
using System.Collections.Generic;

using xde_types;


namespace xde.client.core
{
  public class WsToBool : WsComponent
  {

    /// <summary>
    /// Filled from m_httpGetter_id by setup_references; serialize writes -1 while it is null.
    /// </summary>
    public HttpGetter httpGetter;
    
    
    
    public static string Type
    {
      get
      {
        return "core/WsToBool";
      }
    }
    
    public override string getType()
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
    public string p_bool_state_pointer = xde_string.default_value();
        
    public double p_bool_state_scale = xde_double.default_value();
        
    public double p_bool_state_offset = xde_double.default_value();
        
    
    //
    //references
    //
    
    public long m_httpGetter_id = -1;
    
    
    //
    // State
    //
    private bool m_published_bool_state = xde_bool.default_value();
    

    //
    //Constructor
    //
    public WsToBool(XdeClient client, long id) : base(client,id)
    {
      httpGetter = null;
      
    }
    
    
    public override List<IClientComponent> getSubComponents()
    {
      List<IClientComponent> l = new List<IClientComponent>();
            
      return l;
    }
    
    public override List<string> getSubComponentsEntities()
    {
      List<string> l = new List<string>();
      
      return l;
    }
    
    /// <summary>
    /// Must count exactly what serialize writes, in the same order, including the whole base
    /// encoding under parent.
    /// </summary>
    public override int size()
    {
      int acc = 0;
      string key;
      
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                
      key = "component_data";
      acc += xde_string.size(ref key);
      acc += xde_component_data.size(ref m_xsm_component_data);
      
      key = "parent";
      acc += xde_string.size(ref key);
      // parent is the base class's entire encoding, so its size is whatever base.size() gives for
      // the base's current state.
      acc += base.size();
      
      key = "references";
      acc += xde_string.size(ref key);
      
      // One reference entry, httpGetter, as in serialize.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(1);


      key = "httpGetter";
      acc += xde_string.size(ref key);
      long httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
      acc += xde_ref.size(ref httpGetter_id);
                
      key = "sub_components";
      acc += xde_string.size(ref key);
      
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(0);


      key = "parameters";
      acc += xde_string.size(ref key);
      
      // Three parameter entries, each a key string followed by its value.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(3);

        key = "bool_state_pointer";
        acc += xde_string.size(ref key);
        acc += xde_string.size(ref p_bool_state_pointer);
                        
        key = "bool_state_scale";
        acc += xde_string.size(ref key);
        acc += xde_double.size(ref p_bool_state_scale);
                        
        key = "bool_state_offset";
        acc += xde_string.size(ref key);
        acc += xde_double.size(ref p_bool_state_offset);
                
      return acc;
    }
    
    /// <summary>
    /// Returns bytes written from offset; dest needs room for size() bytes computed on the same
    /// state.
    /// </summary>
    public override int serialize(byte[] dest, int offset)
    {
      int acc = offset;
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,acc);
      
      
                  
      acc += xde_string.serialize(dest,"component_data",acc);
      acc += xde_component_data.serialize(dest,m_xsm_component_data,acc);
      
      acc += xde_string.serialize(dest,"parent",acc);
      // base.serialize returns its own byte count, which moves acc past the nested parent block
      // before references are written.
      acc += base.serialize(dest,acc);
      
      acc += xde_string.serialize(dest,"references",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,1,acc);

      
      acc += xde_string.serialize(dest,"httpGetter",acc);
      long httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
      acc += xde_ref.serialize(dest,httpGetter_id,acc);
        
      acc += xde_string.serialize(dest,"sub_components",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,acc);

      
      acc += xde_string.serialize(dest,"parameters",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,3,acc);

        acc += xde_string.serialize(dest,"bool_state_pointer",acc);
        acc += xde_string.serialize(dest,p_bool_state_pointer,acc);
                
        acc += xde_string.serialize(dest,"bool_state_scale",acc);
        acc += xde_double.serialize(dest,p_bool_state_scale,acc);
                
        acc += xde_string.serialize(dest,"bool_state_offset",acc);
        acc += xde_double.serialize(dest,p_bool_state_offset,acc);
                
      
      int written_bytes = acc-offset;
      return written_bytes;
    }
    
    /// <summary>
    /// Reads by position, in the same order serialize writes. Keys and header counts are read but
    /// not checked. Returns the bytes consumed from offset.
    /// </summary>
    public override int deserialize(byte[] src, int offset)
    {
      int acc = offset;
      
      string key = "";
      int map_header_size = 0;
            
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);
      
      
                  
      acc += xde_string.deserialize(src,ref key,acc);
      acc += xde_component_data.deserialize(src,ref m_xsm_component_data,acc);
      
      acc += xde_string.deserialize(src,ref key,acc);
      // The base reads its part of the stream and returns the bytes it consumed, so acc lands on
      // the references key.
      acc += base.deserialize(src,acc);
      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      key = "";
      acc += xde_string.deserialize(src,ref key,acc);
      // Only the id is stored; setup_references turns it into httpGetter.
      acc += xde_ref.deserialize(src,ref m_httpGetter_id,acc);
      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);


      key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_string.deserialize(src,ref p_bool_state_pointer,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_double.deserialize(src,ref p_bool_state_scale,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_double.deserialize(src,ref p_bool_state_offset,acc);
                
      
      int read_bytes = acc-offset;
      return read_bytes;
    }
    
                              
    /// <summary>
    /// Base references are resolved first, then httpGetter from the id read by deserialize. The
    /// cast throws if that id maps to another component type.
    /// </summary>
    public override void setup_references()
    {
      base.setup_references();
      
      httpGetter = (HttpGetter)m_client.getComponent(m_httpGetter_id);
      
    }
    

    /// <summary>
    /// Expects an array header followed by one bool. For example, a one-element array holding true
    /// sets m_published_bool_state to true and returns the header size plus the bool size.
    /// state_size is read but does not drive a loop, so only the first element is decoded.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
      
      
      int du = 0;
      
      int state_size = 0;
      // offset+du keeps each read right after the previous one while du counts the bytes consumed.
      du += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer,offset+du,ref state_size);          
      du += xde_bool.deserialize(buffer,ref m_published_bool_state,offset+du);      
              
      return du;
    }


    bool new_published;
    public bool Published
    {
      get { return new_published; }
      set { new_published = value; }
    }

    /// <summary>
    /// Copies the value stored by the last update_state; before any update it yields the default.
    /// </summary>
    public void read_bool_state(ref bool value)
    {
      value = m_published_bool_state;
    }
    
    
#pragma warning restore 0105

  } //class

} //namespace
