/*
 * Client-side copy of a WsComponent subtype that links to an HttpGetter and a WeldableJoint,
 * carries pos_state parameters and a vector of part positions, and can send a setPosition
 * operation. Serialization nests the base component under parent and writes both references as
 * ids, -1 when unset. deserialize reads the same layout by position and keeps only the ids.
 * setup_references resolves them after the base resolves its own. update_state consumes no bytes.
 * call_setPositionAsync sends an int through the client's XsmClient and reports the operation's
 * start and end to the client.
 */
#pragma warning disable 0105

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using xde_types;


namespace xde.client.core
{

  public class WsToSetPosition : WsComponent
  {

    /// <summary>
    /// Filled from m_httpGetter_id by setup_references; written as -1 while null.
    /// </summary>
    public HttpGetter httpGetter;
    
    /// <summary>
    /// Filled from m_part_id by setup_references as a WeldableJoint; written as -1 while null.
    /// </summary>
    public WeldableJoint part;
    
    
    public static string Type
    {
      get
      {
        return "core/WsToSetPosition";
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
    public string p_pos_state_pointer = xde_string.default_value();
        
    public double p_pos_state_scale = xde_double.default_value();
        
    public double p_pos_state_offset = xde_double.default_value();
        
    /// <summary>
    /// Encoded last among the parameters. size() reads it too, so size() must be recomputed after
    /// it changes before a buffer is sized for serialize.
    /// </summary>
    public vector_displacementd p_part_positions = xde_vector_displacementd.default_value();
        
    
    //
    //references
    //
    
    public long m_httpGetter_id = -1;
    
    /// <summary>
    /// Id read by deserialize; setup_references looks it up and casts it to WeldableJoint.
    /// </summary>
    public long m_part_id = -1;
    
    
    //
    //Operations
    //
    
    string op_key_setPosition;
    
    
    //
    //Constructor
    //
    public WsToSetPosition(XdeClient client, long id) : base(client,id)
    {
      httpGetter = null;
      part = null;
      
      // Fixed per instance from the id; an id of 12, for example, gives
      // "xsm.core.WsToSetPosition.12.operation.setPosition".
      op_key_setPosition = "xsm.core.WsToSetPosition."+getId().ToString()+".operation.setPosition";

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
    /// Must count exactly what serialize writes, in the same order, including the base encoding
    /// under parent and both reference ids.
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
      // The base's entire encoding sits under parent, so its size is whatever base.size() gives.
      acc += base.size();
      
      key = "references";
      acc += xde_string.size(ref key);
      
      // Two reference entries, httpGetter then part, in the order serialize writes them.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(2);


      key = "httpGetter";
      acc += xde_string.size(ref key);
      long httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
      acc += xde_ref.size(ref httpGetter_id);
                    
      key = "part";
      acc += xde_string.size(ref key);
      long part_id = part != null ? part.getId() : -1;
      acc += xde_ref.size(ref part_id);
                
      key = "sub_components";
      acc += xde_string.size(ref key);
      
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(0);


      key = "parameters";
      acc += xde_string.size(ref key);
      
      // Four parameter entries, the vector included.
      acc += almedor.serialization.msgpack.xsm_headers.headerSize3(4);

        key = "pos_state_pointer";
        acc += xde_string.size(ref key);
        acc += xde_string.size(ref p_pos_state_pointer);
                        
        key = "pos_state_scale";
        acc += xde_string.size(ref key);
        acc += xde_double.size(ref p_pos_state_scale);
                        
        key = "pos_state_offset";
        acc += xde_string.size(ref key);
        acc += xde_double.size(ref p_pos_state_offset);
                        
        key = "part_positions";
        acc += xde_string.size(ref key);
        acc += xde_vector_displacementd.size(ref p_part_positions);
                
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
      acc += base.serialize(dest,acc);
      
      acc += xde_string.serialize(dest,"references",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,2,acc);

      
      acc += xde_string.serialize(dest,"httpGetter",acc);
      long httpGetter_id = httpGetter != null ? httpGetter.getId() : -1;
      acc += xde_ref.serialize(dest,httpGetter_id,acc);
                
      acc += xde_string.serialize(dest,"part",acc);
      // A missing part is written as -1, the same value size() counted.
      long part_id = part != null ? part.getId() : -1;
      acc += xde_ref.serialize(dest,part_id,acc);
        
      acc += xde_string.serialize(dest,"sub_components",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,acc);

      
      acc += xde_string.serialize(dest,"parameters",acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,4,acc);

        acc += xde_string.serialize(dest,"pos_state_pointer",acc);
        acc += xde_string.serialize(dest,p_pos_state_pointer,acc);
                
        acc += xde_string.serialize(dest,"pos_state_scale",acc);
        acc += xde_double.serialize(dest,p_pos_state_scale,acc);
                
        acc += xde_string.serialize(dest,"pos_state_offset",acc);
        acc += xde_double.serialize(dest,p_pos_state_offset,acc);
                
        acc += xde_string.serialize(dest,"part_positions",acc);
        acc += xde_vector_displacementd.serialize(dest,p_part_positions,acc);
                
      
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
      acc += base.deserialize(src,acc);
      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      key = "";
      acc += xde_string.deserialize(src,ref key,acc);
      // Reference ids are read in the fixed order httpGetter then part. Changing that order in
      // serialize without changing it here would swap the two ids.
      acc += xde_ref.deserialize(src,ref m_httpGetter_id,acc);                
      key = "";
      acc += xde_string.deserialize(src,ref key,acc);
      acc += xde_ref.deserialize(src,ref m_part_id,acc);
      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);

      
      acc += xde_string.deserialize(src,ref key,acc);
      
      acc += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,acc,ref map_header_size);


      key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_string.deserialize(src,ref p_pos_state_pointer,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_double.deserialize(src,ref p_pos_state_scale,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_double.deserialize(src,ref p_pos_state_offset,acc);
                        
        key = "";
        acc += xde_string.deserialize(src,ref key,acc);
        acc += xde_vector_displacementd.deserialize(src,ref p_part_positions,acc);
                
      
      int read_bytes = acc-offset;
      return read_bytes;
    }
    
                              
    /// <summary>
    /// Base references are resolved first, then httpGetter and part from the ids read by
    /// deserialize. Each cast throws if its id maps to another component type.
    /// </summary>
    public override void setup_references()
    {
      base.setup_references();
      
      httpGetter = (HttpGetter)m_client.getComponent(m_httpGetter_id);
      
      part = (WeldableJoint)m_client.getComponent(m_part_id);
      
    }
    

    /// <summary>
    /// No published state is decoded for this type; returning 0 means no bytes of buffer are
    /// consumed.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
      return 0;
    }


    bool new_published;
    public bool Published
    {
      get { return new_published; }
      set { new_published = value; }
    }
    
    //
    //Operations
    //
    
    public async Task<bool> call_setPositionAsync(int arg_1)
    {
      // onOperationStarted and onOperationEnded bracket the awaited call. The end call is reached
      // only when call_operation completes normally.
      m_client.onOperationStarted("setPosition");
      
      bool r;
      
      // arg_1 is sent under op_key_setPosition, and the awaited bool is returned unchanged.
      r = await m_client.XsmClient.call_operation<bool,int>(op_key_setPosition, arg_1);
      
      m_client.onOperationEnded("setPosition");
      return r;
    }
#pragma warning restore 0105

  } //class

} //namespace
