/*
 * Ties a skeleton device and a skeleton tracker to attach and detach settings, and encodes them as
 * the same five-entry map used by the other client components. This class implements
 * IClientComponent directly, so its parent entry is an empty map. Loading takes two steps. First,
 * deserialize stores the two referenced component ids in m_art_device_id and
 * m_skeleton_tracker_id. Then setup_references looks them up through the XdeClient to fill
 * art_device and skeleton_tracker. size, serialize and deserialize must keep the same entry order,
 * because keys are read back by position.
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

    public  class ARTSkeletonSmartAttach : IClientComponent
    {
    /// <summary>
    /// Returns the id given to the constructor; the client id is separate and only changes through
    /// setClientId.
    /// </summary>
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId( int id ) {  m_client_id = id; }
    public static String           Type { get { return "human/ARTSkeletonSmartAttach"; } }
    public virtual string                getType ()        { return Type; }      
    public void FillComponentData( component_data data )
    {
      m_xsm_component_data = data;
    }
    /// <summary>
    /// Tuning values written under the parameters key. p_skeleton_id is encoded with xde_ref, like
    /// the reference ids.
    /// </summary>
    public  long     p_skeleton_id              = xde_ref.default_value();
    public  bool     p_detach_when_not_visible    = xde_bool.default_value();
    public  double   p_attach_timer              = xde_double.default_value();
    public  double   p_detach_timer              = xde_double.default_value();



    /// <summary>
    /// Resolved objects; the constructor sets both to null, and only setup_references assigns them
    /// from stored ids.
    /// </summary>
    public ARTSkeletonDevice art_device;
    public xde.client.core.SkeletonTracker skeleton_tracker;
    /// <summary>
    /// Ids read by deserialize, -1 until then. setup_references turns them into the objects above.
    /// </summary>
    public long m_art_device_id = -1;
    public long m_skeleton_tracker_id = -1;
    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    /// <summary>
    /// Encoded as the first map entry; FillComponentData replaces it.
    /// </summary>
    protected xde_types.component_data m_xsm_component_data  = xde_types.xde_component_data.default_value();
    /// <summary>
    /// Backing field for Published; it is not part of the encoding, so deserialize leaves it
    /// unchanged.
    /// </summary>
    private bool new_published = false;
    /// <summary>
    /// Keeps the client for later lookups in setup_references. Until then the null references make
    /// size and serialize use -1 for both ids.
    /// </summary>
    public ARTSkeletonSmartAttach (XdeClient client,long id) {
    
      m_client = client;
      m_id = id;
      art_device = null;
      skeleton_tracker = null;

    }
    #region sub_componenets
    /// <summary>
    /// Returns a new empty list each call, matching the empty sub_components map.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents()
    {
      List<IClientComponent> ret = new List<IClientComponent>();
      return ret;
    }

    public virtual List<string> getSubComponentsEntities()
    {
      List<string> ret = new List<string>();
      return ret;
    }
    #endregion


    /// <summary>
    /// Adds up headers, keys and values in serialize's exact order so the result equals the bytes
    /// serialize writes.
    /// </summary>
    public virtual int size()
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
        // With no base class to nest, parent costs only an empty-map header.
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
      }

      {
        String ss = "references";
        s+= xde_string.size(ref ss);
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
        {
          String ss1 = "art_device";
          s+= xde_string.size(ref ss1);
          // A null reference is sized as id -1, the same value serialize writes, so both methods
          // agree whether or not references are resolved.
          long y = this.art_device == null?-1L:this.art_device.getId();
          s+=xde_ref.size(ref y); 
          ss1 = "skeleton_tracker";
          s+= xde_string.size(ref ss1);
          y = this.skeleton_tracker == null?-1L:this.skeleton_tracker.getId();
          s+=xde_ref.size(ref y); 
        }
      }

      {
        String ss = "sub_components";
        s+= xde_string.size(ref ss);
        s += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
      }

      {
        String ss = "parameters";
        s+= xde_string.size(ref ss);
        // Four parameter pairs follow, so the header is sized for 4.
        s+= almedor.serialization.msgpack.xsm_headers.headerSize3(4);
        ss = "skeleton_id";
        s+= xde_string.size(ref ss);
        s+= xde_ref.size(ref p_skeleton_id);
        ss = "detach_when_not_visible";
        s+= xde_string.size(ref ss);
        s+= xde_bool.size(ref p_detach_when_not_visible);
        ss = "attach_timer";
        s+= xde_string.size(ref ss);
        s+= xde_double.size(ref p_attach_timer);
        ss = "detach_timer";
        s+= xde_string.size(ref ss);
        s+= xde_double.size(ref p_detach_timer);

      }

      return s;
    }

    /// <summary>
    /// Writes the map starting at offset and returns b minus offset, the number of bytes written.
    /// </summary>
    public virtual int serialize(byte[] dest,int offset)
    {
      int b = offset;


      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, b);
      b+= xde_string.serialize( dest, "component_data", b);
      b+= xde_component_data.serialize(dest, m_xsm_component_data, b);

      b+= xde_string.serialize( dest, "parent", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "references", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, b);
      b+= xde_string.serialize( dest, "art_device", b);
      // The id is taken from art_device itself, not from m_art_device_id. Ids loaded by
      // deserialize are only written back after setup_references resolves them, and while
      // art_device is null, -1 is written.
      long y = this.art_device == null?-1L:this.art_device.getId();
      b+=xde_ref.serialize(dest, y, b); 
      b+= xde_string.serialize( dest, "skeleton_tracker", b);
      y = this.skeleton_tracker == null?-1L:this.skeleton_tracker.getId();
      b+=xde_ref.serialize(dest, y, b); 

      b+= xde_string.serialize( dest, "sub_components", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "parameters", b);
      // The header count 4 must match the four key/value pairs written after it.
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, b);

      b+= xde_string.serialize( dest, "skeleton_id", b);

      b+= xde_ref.serialize(dest, p_skeleton_id, b);

      b+= xde_string.serialize( dest, "detach_when_not_visible", b);

      b+= xde_bool.serialize(dest, p_detach_when_not_visible, b);

      b+= xde_string.serialize( dest, "attach_timer", b);

      b+= xde_double.serialize(dest, p_attach_timer, b);

      b+= xde_string.serialize( dest, "detach_timer", b);

      b+= xde_double.serialize(dest, p_detach_timer, b);

      return b-offset;
    }

    /// <summary>
    /// Mirrors serialize: each helper's returned length advances b, and the total consumed is
    /// returned. Keys are read and discarded and map counts are not checked, so the fields depend
    /// entirely on the fixed entry order.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset)
    {
      int b = offset;

      int size=0; string tmps = "";

      //map header

      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b += xde_component_data.deserialize(src, ref m_xsm_component_data, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // The parent entry is an empty map, so only its key and header are consumed.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }

      //map header

      b+= xde_string.deserialize(src, ref tmps,  b);
      // Two key/id pairs follow, art_device then skeleton_tracker. The ids are only stored here;
      // the objects stay as they were until setup_references.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      string tmps2 = "";//internal
      b+= xde_string.deserialize(src, ref tmps2,  b);
      b+= xde_ref.deserialize(src, ref m_art_device_id,  b);
      b+= xde_string.deserialize(src, ref tmps2,  b);
      b+= xde_ref.deserialize(src, ref m_skeleton_tracker_id,  b);



      //map header

      b+= xde_string.deserialize(src, ref tmps,  b);
      // sub_components is an empty map, so only its key and header are consumed.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);



      //map header

      b+= xde_string.deserialize(src, ref tmps,  b);
      // Parameters are read in the order skeleton_id, detach_when_not_visible, attach_timer,
      // detach_timer, matching serialize.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      string tmps1= "";//internal
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_ref.deserialize(src, ref p_skeleton_id, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_bool.deserialize(src, ref p_detach_when_not_visible, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_double.deserialize(src, ref p_attach_timer, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_double.deserialize(src, ref p_detach_timer, b);


      return b-offset;
    }

      /// <summary>
      /// Call this after deserialize, once the client holds the referenced components. Each stored
      /// id is looked up with m_client.getComponent and cast to its expected type. A component of a
      /// different type under that id makes the cast throw InvalidCastException.
      /// </summary>
      public virtual void setup_references()
      {

          art_device = (ARTSkeletonDevice)m_client.getComponent(m_art_device_id);
          skeleton_tracker = (xde.client.core.SkeletonTracker)m_client.getComponent(m_skeleton_tracker_id);


      }




    
    

  
    /// <summary>
    /// Returns 0, so no bytes of buffer are counted as consumed by a state update.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
        return 0;
    }
    
    /// <summary>
    /// Exposes the unencoded published flag.
    /// </summary>
    public bool Published{
    get{  return new_published; }
    set{ new_published = value; }
    }


}


    #endregion


}
