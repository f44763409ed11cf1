/*
 * Holds the client-side state of an OpenVR skeleton device and converts it to and from a
 * five-entry map. Its parent entry nests the SkeletonDevice base state, and its parameters entry
 * holds device_id and use_tracker_roles. size() reports the byte count that serialize() writes,
 * and deserialize() reads the same layout back field by field, so a change to one method needs the
 * same change in the other two. The class has no operations, references or sub-components of its
 * own.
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
    /// OpenVR skeleton device with two parameters, device_id and use_tracker_roles, written after
    /// the base state.
    /// </summary>
    public  class OpenVRSkeletonDevice : SkeletonDevice
    {
    /// <summary>
    /// getType() returns this static string, so code holding a SkeletonDevice reference gets the
    /// derived type.
    /// </summary>
    public static String           Type { get { return "human/OpenVRSkeletonDevice"; } }
    public  override string                getType ()        { return Type; }      
    /// <summary>
    /// Sets the value that serialize() writes under component_data until deserialize() replaces it.
    /// </summary>
    public void FillComponentData( component_data data )
    {
      m_xsm_component_data = data;
    }
    /// <summary>
    /// Both start at the xde type defaults and are public; serialize() writes their current values
    /// and deserialize() overwrites them.
    /// </summary>
    public  int    p_device_id          = xde_int.default_value();
    public  bool   p_use_tracker_roles  = xde_bool.default_value();



    private bool new_published = false;
    /// <summary>
    /// Passes client and id to the base; this class adds no setup of its own.
    /// </summary>
    public OpenVRSkeletonDevice (XdeClient client,long id) : base (client, id) {
    
    
    }

        
    #region sub_componenets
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
    /// Sums the map header, every key string and every value, including base.size() for the nested
    /// state; serialize() needs a buffer at least this long past offset.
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
        // Two parameters; keep this count in step with the header in serialize() and the fields
        // read in deserialize().
        s+= almedor.serialization.msgpack.xsm_headers.headerSize3(2);
        ss = "device_id";
        s+= xde_string.size(ref ss);
        s+= xde_int.size(ref p_device_id);
        ss = "use_tracker_roles";
        s+= xde_string.size(ref ss);
        s+= xde_bool.size(ref p_use_tracker_roles);

      }

      return s;
    }

    /// <summary>
    /// Returns b - offset, the number of bytes written starting at offset.
    /// </summary>
    public override int serialize(byte[] dest,int offset)
    {
      int b = offset;


      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, b);
      b+= xde_string.serialize( dest, "component_data", b);
      b+= xde_component_data.serialize(dest, m_xsm_component_data, b);

      b+= xde_string.serialize( dest, "parent", b);
      // The base state goes under "parent" and must use the same layout that base.size() measures.
      b+= base.serialize(dest, b);

      b+= xde_string.serialize( dest, "references", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "sub_components", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "parameters", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, b);

      b+= xde_string.serialize( dest, "device_id", b);

      b+= xde_int.serialize(dest, p_device_id, b);

      b+= xde_string.serialize( dest, "use_tracker_roles", b);

      b+= xde_bool.serialize(dest, p_use_tracker_roles, b);

      return b-offset;
    }

    public override int deserialize(byte[] src, int offset)
    {
      int b = offset;

      // size takes each header's entry count and is overwritten without a check; tmps and tmps1
      // receive keys that are discarded.
      int size=0; string tmps = "";

      //map header

      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b += xde_component_data.deserialize(src, ref m_xsm_component_data, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // base.deserialize() returns the length of the nested parent map, which moves the cursor on
      // to the references key.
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



      //map header

      b+= xde_string.deserialize(src, ref tmps,  b);
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      String tmps1= "";//internal
      b+= xde_string.deserialize(src, ref tmps1,  b);
      // device_id is read before use_tracker_roles because fields are read by position and the
      // keys are ignored.
      b+= xde_int.deserialize(src, ref p_device_id, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_bool.deserialize(src, ref p_use_tracker_roles, b);


      // Returns the bytes read from offset, so the caller can move past this component.
      return b-offset;
    }

      public override void setup_references()
      {
          // This class has no references of its own, so only the base links are resolved.
          base.setup_references();



      }




    
       
    /// <summary>
    /// Reports 0 and leaves the buffer unread.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        return 0;
    }
    
    /// <summary>
    /// A plain flag kept for other code; this class neither sets nor reads it.
    /// </summary>
    public bool Published{
    get{  return new_published; }
    set{ new_published = value; }
    }


}


    #endregion


}
