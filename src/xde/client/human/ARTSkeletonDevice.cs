/*
 * Extends SkeletonDevice with two boolean parameters and encodes the component as a five-entry map
 * keyed component_data, parent, references, sub_components and parameters. size computes the exact
 * byte count that serialize then writes, and deserialize reads the same layout back in the same
 * order. These three methods must stay in step whenever an entry is added or reordered. The parent
 * entry nests the base class's own encoding inside this one. Apart from the two flags, the only
 * state added here is a published flag that is never encoded.
 */
using System;
using System.Collections.Generic;
using almedor.serialization;

using xde.client.core;
using almedor;

using xde_types;
using System.Diagnostics.CodeAnalysis;

namespace xde.client.human
{
    #region C# CLIENT COMPONENT CLASS

    public  class ARTSkeletonDevice : SkeletonDevice
    {
    /// <summary>
    /// Shared by all instances; getType returns it so callers can tell this component apart when
    /// they hold it through the base type.
    /// </summary>
    public static String           Type { get { return "human/ARTSkeletonDevice"; } }
    public  override string                getType ()        { return Type; }      
    /// <summary>
    /// Stores the block that size and serialize handle as the first map entry.
    /// </summary>
    public void FillComponentData( component_data data )
    {
      m_xsm_component_data = data;
    }
    /// <summary>
    /// Both flags start at the xde_bool default and are overwritten by deserialize. They are
    /// encoded under the keys is_y_up and use_art_human.
    /// </summary>
    public  bool   p_is_y_up        = xde_bool.default_value();
    public  bool   p_use_art_human  = xde_bool.default_value();



    /// <summary>
    /// Backing field for Published; it is not part of the encoded map, so deserialize leaves it
    /// unchanged.
    /// </summary>
    private bool new_published = false;
    public ARTSkeletonDevice (XdeClient client,long id) : base (client, id) {
    
    
    }

        
    #region sub_componenets
    /// <summary>
    /// Returns a new empty list on each call, matching the empty sub_components map that serialize
    /// writes.
    /// </summary>
    public override List<IClientComponent> getSubComponents()
    {
      List<IClientComponent> ret = new List<IClientComponent>();
      return ret;
    }

    public override List<string> getSubComponentsEntities()
    {
      List<string> ret = new List<string>();
      return ret;
    }
    #endregion


    /// <summary>
    /// Sums the byte size of every header, key string and value in the same order serialize writes
    /// them, so a buffer of this length fits the encoding.
    /// </summary>
    public override int size()
    {
      int s = 0;

      // Header for the outer map; the count 5 must equal the number of keyed blocks that follow.
      s+= almedor.serialization.msgpack.xsm_headers.headerSize3(5);
      {
        String ss = "component_data";
        s+= xde_string.size(ref ss);
        s += xde_component_data.size(ref m_xsm_component_data);
      }

      {
        String ss = "parent";
        s+= xde_string.size(ref ss) ;
        // The parent value is the whole base-class encoding, so its length comes from
        // SkeletonDevice.size.
        s += base.size();
      }

      {
        String ss = "references";
        s+= xde_string.size(ref ss);
        // The references and sub_components entries are both empty maps, costing only a key and a
        // header with count 0.
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
      }

      {
        String ss = "sub_components";
        s+= xde_string.size(ref ss);
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
      }

      {
        String ss = "parameters";
        s+= xde_string.size(ref ss);
        // The parameters map holds two key/value pairs, so its header is sized for 2.
        s+= almedor.serialization.msgpack.xsm_headers.headerSize3(2);
        ss = "is_y_up";
        s+= xde_string.size(ref ss);
        s+= xde_bool.size(ref p_is_y_up);
        ss = "use_art_human";
        s+= xde_string.size(ref ss);
        s+= xde_bool.size(ref p_use_art_human);

      }

      return s;
    }

    /// <summary>
    /// Writes the map into dest starting at offset and returns the bytes written. Each helper
    /// returns its own byte count, which advances b. For offset 10 and a final position of 58 it
    /// returns 48.
    /// </summary>
    public override int serialize(byte[] dest,int offset)
    {
      int b = offset;


      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, b);
      b+= xde_string.serialize( dest, "component_data", b);
      b+= xde_component_data.serialize(dest, m_xsm_component_data, b);

      b+= xde_string.serialize( dest, "parent", b);
      // base.serialize writes the inherited fields as the value of the parent key.
      b+= base.serialize(dest, b);

      b+= xde_string.serialize( dest, "references", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "sub_components", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "parameters", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, b);

      b+= xde_string.serialize( dest, "is_y_up", b);

      b+= xde_bool.serialize(dest, p_is_y_up, b);

      b+= xde_string.serialize( dest, "use_art_human", b);

      b+= xde_bool.serialize(dest, p_use_art_human, b);

      return b-offset;
    }

    /// <summary>
    /// Reads the layout serialize produces, advancing b by each helper's returned length and
    /// returning the total consumed. Key strings are read into scratch variables and discarded, and
    /// map counts land in size without driving the parse, so entries must arrive in exactly the
    /// serialized order.
    /// </summary>
    public override int deserialize(byte[] src, int offset)
    {
      int b = offset;

      int size=0; string tmps = "";

      //map header

      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      {
      
      // The component_data key is skipped, and its value replaces the stored block.
      b+= xde_string.deserialize(src, ref tmps,  b);
      b += xde_component_data.deserialize(src, ref m_xsm_component_data, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // The parent value is handed to SkeletonDevice.deserialize to restore the inherited fields.
      b+= base.deserialize(src, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // references and sub_components carry no data here; only their keys and empty map headers
      // are consumed.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }



      //map header

      b+= xde_string.deserialize(src, ref tmps,  b);
      // Reads the parameters header; the flags follow in the order is_y_up, then use_art_human.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      String tmps1= "";//internal
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_bool.deserialize(src, ref p_is_y_up, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_bool.deserialize(src, ref p_use_art_human, b);


      return b-offset;
    }

      /// <summary>
      /// Adds no references of its own and leaves resolution to the base class.
      /// </summary>
      public override void setup_references()
      {
          base.setup_references();



      }




    
       
    /// <summary>
    /// Returns 0, so no bytes of buffer are counted as consumed by a state update.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        return 0;
    }
    
    public bool Published{
    get{  return new_published; }
    set{ new_published = value; }
    }


}


    #endregion


}
