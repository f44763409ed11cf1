/*
 * Holds the client-side state of an Optitrack skeleton device as a five-entry map. Only
 * component_data and the nested SkeletonDevice base state under parent carry data; references,
 * sub_components and parameters are empty maps. size(), serialize() and deserialize() walk the
 * same keys in the same order, so the byte count from size() is what serialize() writes and what
 * deserialize() reads.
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

    /// <summary>
    /// Optitrack skeleton device with no parameters of its own; every entry apart from the base
    /// state is an empty map.
    /// </summary>
    public  class OptitrackSkeletonDevice : SkeletonDevice
    {
    /// <summary>
    /// getType() returns this string, so callers see the derived type through a base reference.
    /// </summary>
    public static String           Type { get { return "human/OptitrackSkeletonDevice"; } }
    public  override string                getType ()        { return Type; }      
    /// <summary>
    /// Replaces the data that serialize() writes under component_data.
    /// </summary>
    public void FillComponentData( component_data data )
    {
      m_xsm_component_data = data;
    }



    private bool new_published = false;
    /// <summary>
    /// Only the base constructor does work; this class has no fields of its own to set.
    /// </summary>
    public OptitrackSkeletonDevice (XdeClient client,long id) : base (client, id) {
    
    
    }

        
    #region sub_componenets
    /// <summary>
    /// Returns a fresh empty list on each call, so this device reports no sub-components.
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
    /// Adds the header for five entries plus each key string and value; only the component data and
    /// base.size() vary with state, and the other entries add a fixed amount.
    /// </summary>
    public override int size()
    {
      int s = 0;

      s+= almedor.serialization.msgpack.xsm_headers.headerSize3(5);
      {
        String ss = "component_data";
        s+= xde_string.size(ref ss);
        s += xde_component_data.size(ref m_xsm_component_data);
      }

      {
        String ss = "parent";
        s+= xde_string.size(ref ss) ;
        s += base.size();
      }

      {
        String ss = "references";
        s+= xde_string.size(ref ss);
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
        // "parameters" is written as an empty map, so only its header counts toward the size.
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
      }

      return s;
    }

    public override int serialize(byte[] dest,int offset)
    {
      int b = offset;


      // Writes from offset and returns b - offset, the number of bytes written, which should equal
      // size().
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, b);
      b+= xde_string.serialize( dest, "component_data", b);
      b+= xde_component_data.serialize(dest, m_xsm_component_data, b);

      b+= xde_string.serialize( dest, "parent", b);
      b+= base.serialize(dest, b);

      b+= xde_string.serialize( dest, "references", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "sub_components", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "parameters", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      return b-offset;
    }

    public override int deserialize(byte[] src, int offset)
    {
      int b = offset;

      // size holds each map's entry count and is overwritten without a check; tmps receives keys
      // that are discarded.
      int size=0; string tmps = "";

      //map header

      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b += xde_component_data.deserialize(src, ref m_xsm_component_data, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // The base reads its own nested map and returns its length, which moves the cursor on to the
      // references key.
      b+= base.deserialize(src, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // The empty parameters map is still read so the cursor ends past it and the returned length
      // equals what serialize() wrote.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }

      return b-offset;
    }

      public override void setup_references()
      {
          // The references map is empty, so only the base's references need resolving.
          base.setup_references();



      }




    
       
    /// <summary>
    /// Returns 0 and reads nothing from the buffer.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        return 0;
    }
    
    /// <summary>
    /// A flag stored for other code; nothing in this class sets it.
    /// </summary>
    public bool Published{
    get{  return new_published; }
    set{ new_published = value; }
    }


}


    #endregion


}
