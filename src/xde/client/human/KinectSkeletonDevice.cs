/*
 * Holds the client-side state of a Kinect skeleton device and converts it to and from a five-entry
 * map. The entries are component_data, parent (the SkeletonDevice base state), empty references
 * and sub_components maps, and parameters with device_id, auto_choose_body_id and body_id. size()
 * gives the byte count that serialize() then writes at an offset, and deserialize() reads the same
 * layout back by position, so all three must change together. The async operation methods send
 * requests through the client's XsmClient, using keys that the constructor builds from the
 * component id.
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
    /// Kinect skeleton device with three parameters and remote operations: morphological
    /// parameters, body selection and calibration.
    /// </summary>
    public  class KinectSkeletonDevice : SkeletonDevice
    {
    /// <summary>
    /// Static, so the type string can be read without an instance; getType() returns the same value
    /// through the virtual call.
    /// </summary>
    public static String           Type { get { return "human/KinectSkeletonDevice"; } }
    public  override string                getType ()        { return Type; }      
    /// <summary>
    /// Replaces the value that the next serialize() writes under component_data; a later
    /// deserialize() overwrites it with what was read.
    /// </summary>
    public void FillComponentData( component_data data )
    {
      m_xsm_component_data = data;
    }
    /// <summary>
    /// Public and set from the xde type defaults; serialize() writes whatever they hold at that
    /// moment, and deserialize() overwrites them in place.
    /// </summary>
    public  int    p_device_id             = xde_int.default_value();
    public  bool   p_auto_choose_body_id   = xde_bool.default_value();
    public  int    p_body_id               = xde_int.default_value();
    /// <summary>
    /// Null until the constructor fills them; each one addresses a single remote operation.
    /// </summary>
    private string      op_key_getMorphoParams        = null;
    private string      op_key_autoChooseBodyId       = null;
    private string      op_key_setBodyId              = null;
    private string      op_key_calibrate              = null;



    private bool new_published = false;
    /// <summary>
    /// The base constructor runs before this body, so the base state is set up before getId() is
    /// called here. For example, id 42 gives the key
    /// xsm.human.KinectSkeletonDevice.42.operation.calibrate.
    /// </summary>
    public KinectSkeletonDevice (XdeClient client,long id) : base (client, id) {
    
        // Operation keys include this component's id, so each instance calls operations on its own
        // remote device. They are built once here because the id does not change.
        op_key_getMorphoParams = "xsm.human.KinectSkeletonDevice." + this.getId().ToString() + ".operation.getMorphoParams" ;
        op_key_autoChooseBodyId = "xsm.human.KinectSkeletonDevice." + this.getId().ToString() + ".operation.autoChooseBodyId" ;
        op_key_setBodyId = "xsm.human.KinectSkeletonDevice." + this.getId().ToString() + ".operation.setBodyId" ;
        op_key_calibrate = "xsm.human.KinectSkeletonDevice." + this.getId().ToString() + ".operation.calibrate" ;
    
    }

        
    #region sub_componenets
    /// <summary>
    /// A new empty list is returned on every call, so this device reports no sub-components and a
    /// caller that changes the list changes nothing stored.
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
    /// Adds the five-entry map header, then the encoded key string and value of each entry; a
    /// caller uses the total to size the buffer passed to serialize().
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
        // Three parameters: device_id, auto_choose_body_id, body_id. The count must match
        // serialize() and deserialize().
        s+= almedor.serialization.msgpack.xsm_headers.headerSize3(3);
        ss = "device_id";
        s+= xde_string.size(ref ss);
        s+= xde_int.size(ref p_device_id);
        ss = "auto_choose_body_id";
        s+= xde_string.size(ref ss);
        s+= xde_bool.size(ref p_auto_choose_body_id);
        ss = "body_id";
        s+= xde_string.size(ref ss);
        s+= xde_int.size(ref p_body_id);

      }

      return s;
    }

    /// <summary>
    /// Writes from offset onward and returns b - offset, the number of bytes written, which matches
    /// size() when no field changes between the two calls; dest must hold that many bytes past
    /// offset.
    /// </summary>
    public override int serialize(byte[] dest,int offset)
    {
      int b = offset;


      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, b);
      b+= xde_string.serialize( dest, "component_data", b);
      b+= xde_component_data.serialize(dest, m_xsm_component_data, b);

      b+= xde_string.serialize( dest, "parent", b);
      // base.serialize() returns the length of the nested state, and adding it moves the cursor to
      // the references key.
      b+= base.serialize(dest, b);

      b+= xde_string.serialize( dest, "references", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "sub_components", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, b);

      b+= xde_string.serialize( dest, "parameters", b);
      b+= almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, b);

      b+= xde_string.serialize( dest, "device_id", b);

      b+= xde_int.serialize(dest, p_device_id, b);

      b+= xde_string.serialize( dest, "auto_choose_body_id", b);

      b+= xde_bool.serialize(dest, p_auto_choose_body_id, b);

      b+= xde_string.serialize( dest, "body_id", b);

      b+= xde_int.serialize(dest, p_body_id, b);

      return b-offset;
    }

    public override int deserialize(byte[] src, int offset)
    {
      int b = offset;

      // size receives the entry count of each map header read below and is overwritten each time
      // without being compared to the expected count; tmps collects keys that are thrown away.
      int size=0; string tmps = "";

      //map header

      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b += xde_component_data.deserialize(src, ref m_xsm_component_data, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b+= base.deserialize(src, b);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      // Only the header of the references map is read, matching the empty map that serialize()
      // writes.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }
      {
      
      b+= xde_string.deserialize(src, ref tmps,  b);
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);
      }



      //map header

      b+= xde_string.deserialize(src, ref tmps,  b);
      // Header of the three-entry parameters map; the count it stores in size is not used.
      b+= almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,b, ref size);

      String tmps1= "";//internal
      b+= xde_string.deserialize(src, ref tmps1,  b);
      // The order of device_id, auto_choose_body_id and body_id has to match serialize(), because
      // the key strings are read and then discarded.
      b+= xde_int.deserialize(src, ref p_device_id, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_bool.deserialize(src, ref p_auto_choose_body_id, b);
      b+= xde_string.deserialize(src, ref tmps1,  b);
      b+= xde_int.deserialize(src, ref p_body_id, b);


      // Returns the bytes consumed from offset, so a caller reading several components in a row
      // can advance by this value.
      return b-offset;
    }

      public override void setup_references()
      {
          // This class has no references of its own, as the empty references map shows, so
          // resolving is left to the base class.
          base.setup_references();



      }




    
       
    /// <summary>
    /// Returns 0 without reading the buffer.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        return 0;
    }
    
    /// <summary>
    /// Stores a flag for other code to set and read; nothing in this class changes it.
    /// </summary>
    public bool Published{
    get{  return new_published; }
    set{ new_published = value; }
    }

    #region Operations

    /// <summary>
    /// Each operation call is wrapped in onOperationStarted and onOperationEnded notifications. If
    /// the awaited call throws, the end notification is skipped.
    /// </summary>
    public async System.Threading.Tasks.Task<xde_types.human.morphological_parameters> call_getMorphoParamsAsync()
      {
        m_client.onOperationStarted("getMorphoParams");
        // No argument is sent and the reply comes back as morphological_parameters; the start and
        // end notifications get the bare operation name, not the full key.
        xde_types.human.morphological_parameters  ret = await m_client.XsmClient.call_operation<xde_types.human.morphological_parameters >(op_key_getMorphoParams);
        m_client.onOperationEnded("getMorphoParams");
        return ret;
      }
      public async System.Threading.Tasks.Task<int> call_autoChooseBodyIdAsync(bool  arg_1)
      {
        m_client.onOperationStarted("autoChooseBodyId");
        // Sends the flag to the remote autoChooseBodyId operation and returns its integer result
        // unchanged.
        int ret = await m_client.XsmClient.call_operation<int, bool >(op_key_autoChooseBodyId, arg_1);
        m_client.onOperationEnded("autoChooseBodyId");
        return ret;
      }
      public async System.Threading.Tasks.Task<int> call_setBodyIdAsync(int  arg_1)
      {
        m_client.onOperationStarted("setBodyId");
        // Asks the remote device to use the given body id and returns the integer reply unchanged.
        // p_body_id is not updated locally.
        int ret = await m_client.XsmClient.call_operation<int, int >(op_key_setBodyId, arg_1);
        m_client.onOperationEnded("setBodyId");
        return ret;
      }
      public async System.Threading.Tasks.Task<int> call_calibrateAsync(bool  arg_1)
      {
        m_client.onOperationStarted("calibrate");
        // Starts calibration on the remote device with the given flag and returns the integer
        // result unchanged.
        int ret = await m_client.XsmClient.call_operation<int, bool >(op_key_calibrate, arg_1);
        m_client.onOperationEnded("calibrate");
        return ret;
      }


    #endregion

}


    #endregion


}
