using System;
using System.Collections.Generic;
using xde.client;
using xde.client.core;
using xde_types;
using almedor;
using almedor.serialization.msgpack;
using almedor.serialization;
namespace xde.client.core
{ /// <summary>
/// This class provides a generated SDK to receive the state of `/xde/core/MappedJointMonitor` (uid: 17) clients
/// </summary>
public class MappedJointMonitor : IClientComponent
{ /// <summary>
  /// represents `/xde/core/MappedJointMonitor[].parameters.target_joint`, uid: 22
  /// </summary>
  public MappedJoint target_joint; //
  /// <summary>
  ///  core unique internal id
  /// </summary>
  protected long m_id;
  /// <summary>
  ///  core reference to xde client 
  /// </summary>
  protected XdeClient m_client;
  /// <summary>
  ///  core unique internal id of the client 
  /// </summary>
  protected int m_client_id;
  /// <summary>
  ///  getter for the core unique internal id
  /// </summary>
  /// <returns> core unique internal id </returns>
  public long getId() { return m_id; }
  /// <summary>
  ///  getter for the core unique internal id of the client
  /// </summary>
  /// <returns> core unique internal id of the client</returns>
  public int getClientId() { return m_client_id; }
  /// <summary>
  ///  setter for the core unique internal id of the client
  /// </summary>
  /// <param name="id"> core unique internal id of the client</param>
  public void setClientId(int id) { m_client_id = id; }
  /// <summary>
  /// full component name - `/xde/core/MappedJointMonitor`
  /// </summary>
  public static string Type
  { get { return "core/MappedJointMonitor"; } }
  /// <summary>
  /// koinecore function to get the full component name - `/xde/core/MappedJointMonitor`
  /// </summary>
  public virtual string getType()
  { return Type; }
  /// <summary>
  ///  core function to serialize the structural data
  /// </summary>
  public void FillComponentData(xde_types.component_data data)
  {
    m_xsm_component_data = data;
  }/// <summary>
   /// Used to match with the server-side, uid: 20
   /// </summary>
  public long m_target_joint_id = -1;// 
  /// <summary>
  /// Used to match with the server-side, uid: 13
  /// </summary>
  protected component_data m_xsm_component_data = xde_component_data.default_value(); //
  private double m_published_position = xde_double.default_value();
  /// <summary>
  /// Constructor - MappedJointMonitor
  /// </summary>
  public MappedJointMonitor(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;/// Properties
    target_joint = null;
  }
  /// <summary>
  ///  getter for any koine subcomponents
  /// </summary>
  /// <returns> subcomponents </returns>
  public virtual List<IClientComponent> getSubComponents()
  {
    return new List<IClientComponent>();
  }
  ///<summary>
  ///return a list of entities subcomponents
  /// </summary>
  /// <returns> list of entities subcomponents </returns>
  public virtual List<string> getSubComponentsEntities() {
    return new List<string>();
  }
  /// <summary>
  ///  core function to serialise the data and the references
  /// </summary>
  public virtual int size()
  {
    int size = 0;
    // Component ComponentData
    size += xsm_headers.headerSize3(5);
    string StructuralDataKey = "component_data";
    size += xde_string.size(ref StructuralDataKey) + xde_component_data.size(ref m_xsm_component_data);
    // Component Parent
    StructuralDataKey = "parent";
    size += xde_string.size(ref StructuralDataKey) + xsm_headers.headerSize3(0); //empty

    // Component references
    StructuralDataKey = "references";
    size += xde_string.size(ref StructuralDataKey) + xsm_headers.headerSize3(1);
    string targetStructuralKeyTarget_joint = "target_joint";
    size += xde_string.size(ref targetStructuralKeyTarget_joint);
    // An unset joint contributes id -1. This must mirror serialize so the size matches the bytes
    // written.
    long target_joint_useful_id = target_joint != null ? target_joint.getId() : -1;
    size += xde_ref.size(ref target_joint_useful_id);
    // Sub Components
    StructuralDataKey = "sub_components";
    size += xde_string.size(ref StructuralDataKey) + xsm_headers.headerSize3(0); // empty map
                                                                                                              // Parameters
    StructuralDataKey = "parameters";
    size += xde_string.size(ref StructuralDataKey) + xsm_headers.headerSize3(0); // empty map
    return size;
  }
  /// <summary>
  /// core function to serialise a string into a byte array
  /// </summary>
  public virtual int serialize(byte[] dest, int offset)
  {
    int index = offset;
    // Component Component data
    index += xsm_headers.serializeMapHeader(dest, 5, index);
    string StructuralDataKey = "component_data";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xde_component_data.serialize(dest, m_xsm_component_data, index);
    StructuralDataKey = "parent";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xsm_headers.serializeMapHeader(dest, 0, index); // empty

    // Component references
    StructuralDataKey = "references";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xsm_headers.serializeMapHeader(dest, 1, index); // size 1
    string targetStructuralKeyTarget_joint = "target_joint";
    index += xde_string.serialize(dest, targetStructuralKeyTarget_joint, index);
    long target_joint_useful_id = target_joint != null ? target_joint.getId() : -1;
    index += xde_ref.serialize(dest, target_joint_useful_id, index);
    StructuralDataKey = "sub_components";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xsm_headers.serializeMapHeader(dest, 0, index); //empty map

    StructuralDataKey = "parameters";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xsm_headers.serializeMapHeader(dest, 0, index); //empty map

    return index - offset;
  }
  /// <summary>
  /// core function to de-serialise a string from a byte array
  /// </summary>
  public virtual int deserialize(byte[] src, int offset)
  {
    int index = offset;
    int containerSize = 0;
    string key = "";
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    // Component component_data
    index += xde_string.deserialize(src, ref key, index);
    index += xde_component_data.deserialize(src, ref m_xsm_component_data, index);
    //Parent
    index += xde_string.deserialize(src, ref key, index);
    // Parent, sub_components and parameters are expected to be empty maps. Their counts are read
    // but not used, so non-empty content would shift every later read.
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    
    // references
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    string targetStructuralKeyTarget_joint = "";
    index += xde_string.deserialize(src, ref targetStructuralKeyTarget_joint, index);
    // The referenced id is kept until setup_references, because the target component may not be
    // loaded yet during deserialization.
    index += xde_ref.deserialize(src, ref m_target_joint_id, index);
    // Component Sub Components
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    // Component Parameters
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    return index - offset;
  }
  /// <summary>
  /// core function to setup client-side references
  /// </summary>
  public virtual void setup_references()
  {
    // This cast throws if the id refers to a component that is not a MappedJoint.
    target_joint = (MappedJoint)m_client.getComponent(m_target_joint_id);
  }
  /// <summary>
  /// core function to de-serialise the state from a byte array, also used for the initial pull at startup
  /// </summary>
  public virtual int update_state(byte[] buffer, int offset)
  {
    // The returned count is relative to offset, while reads happen at offset plus index.
    int index = 0;
    int size = 0;
    // The published state is an array whose first element is the position. Any remaining elements
    // are not consumed, and the array length is not checked.
    index += xsm_headers.deserializeArrayHeader(buffer, offset + index, ref size);
    index += xde_double.deserialize(buffer, ref m_published_position, offset + index);
    return index;
  }
  /// <summary>
  /// mark the publications as received
  /// </summary>
  public bool Published
  {
    set { new_published = value; }
    get { return new_published; }
  }
  /// <summary>
  /// read `/xde/core/MappedJointMonitor[].published_data.position`, uid: 24
  /// </summary>
  public void read_position(ref double value)
  {
    // This returns the last value received, or the default if no state has been read yet. It does
    // not change Published.
    value = m_published_position;
  }
  private bool new_published = false;
}
}
