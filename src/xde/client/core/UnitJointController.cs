using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using xde_types;
using xde_types.core;
using almedor;
using almedor.serialization.msgpack;
using almedor.serialization;
namespace xde.client.core
{ /// <summary>
/// This class provides a generated SDK to provide commands to the  `/xde/core/UnitJointController` (uid: 25) server and clients
/// </summary>
public class UnitJointController : IClientComponent
{ /// <summary>
  /// represents `/xde/core/UnitJointController[].parameters.target_joint`, uid: 30
  /// </summary>
  public UnitJoint target_joint; //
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
  /// full component name - `/xde/core/UnitJointController`
  /// </summary>
  public static string Type
  { get { return "core/UnitJointController"; } }
  /// <summary>
  /// koinecore function to get the full component name - `/xde/core/UnitJointController`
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
   /// `/xde/core/UnitJointController.parameters.initial_desired_position`, uid: 70
   /// </summary>
  public double p_initial_desired_position = xde_double.default_value();// 
                                                                        /// <summary>
                                                                        /// `/xde/core/UnitJointController.parameters.initial_desired_velocity`, uid: 69
                                                                        /// </summary>
  public double p_initial_desired_velocity = xde_double.default_value();
  /// <summary>
  /// `/xde/core/UnitJointController.parameters.initial_integrated_desired_joint_position`, uid: 71
  /// </summary>
  public double p_initial_integrated_desired_joint_position = xde_double.default_value();
  /// <summary>
  /// `/xde/core/UnitJointController.parameters.proportional_gain`, uid: 73
  /// </summary>
  public double p_proportional_gain = xde_double.default_value();
  /// <summary>
  /// `/xde/core/UnitJointController.parameters.derived_gain`, uid: 72
  /// </summary>
  public double p_derived_gain = xde_double.default_value();
  /// <summary>
  /// `/xde/core/UnitJointController.parameters.mode`, uid: 61
  /// </summary>
  public xde_types.core.coupling_mode p_mode = xde_coupling_mode.default_value();
  /// <summary>
  /// `/xde/core/UnitJointController.parameters.enable_at_start`, uid: 60
  /// </summary>
  public bool p_enable_at_start = xde_bool.default_value();
  /// <summary>
  /// Used to match with the server-side, uid: 28
  /// </summary>
  public long m_target_joint_id = -1;// 
  /// <summary>
  /// Used to match with the server-side, uid: 13
  /// </summary>
  protected component_data m_xsm_component_data = xde_component_data.default_value(); //
  /// <summary>
  /// Subscription key
  /// </summary>
  private string subscription_key_desired_velocity = "";
  /// <summary>
  /// Used for optimised subscription publication
  /// </summary>
  private bool desired_velocity_first_write = true;
  private double previous_value_desired_velocity = xde_double.default_value();
  private byte[] clone_desired_velocity = new byte[255];
  /// <summary>
  /// Subscription key
  /// </summary>
  private string subscription_key_desired_position = "";
  /// <summary>
  /// Used for optimised subscription publication
  /// </summary>
  private bool desired_position_first_write = true;
  private double previous_value_desired_position = xde_double.default_value();
  private byte[] clone_desired_position = new byte[255];
  /// <summary>
  /// Subscription key
  /// </summary>
  private string subscription_key_desired_state = "";
  /// <summary>
  /// Used for optimised subscription publication
  /// </summary>
  private bool desired_state_first_write = true;
  private pair_double_double previous_value_desired_state = xde_pair_double_double.default_value();
  private byte[] clone_desired_state = new byte[255];
  /// <summary>
  /// Constructor - UnitJointController
  /// </summary>
  public UnitJointController(XdeClient client, long id)
  {
    m_client = client;
    m_id = id;/// Properties
    target_joint = null;/// subscription keys
    // Subscription and operation keys embed this component's id, so the id given to the
    // constructor must match the server-side id. Changing it later leaves the keys stale.
    subscription_key_desired_velocity = "xsm.core.UnitJointController." + m_id.ToString() + ".subscribe.desired_velocity";
    subscription_key_desired_position = "xsm.core.UnitJointController." + m_id.ToString() + ".subscribe.desired_position";
    subscription_key_desired_state = "xsm.core.UnitJointController." + m_id.ToString() + ".subscribe.desired_state";
    /// Operation keys
    op_key_enable = "xsm.core.UnitJointController." + getId().ToString() + ".operation.enable";
    op_key_set_gains = "xsm.core.UnitJointController." + getId().ToString() + ".operation.set_gains";
    op_key_disable = "xsm.core.UnitJointController." + getId().ToString() + ".operation.disable";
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
    long target_joint_useful_id = target_joint != null ? target_joint.getId() : -1;
    size += xde_ref.size(ref target_joint_useful_id);
    // Sub Components
    StructuralDataKey = "sub_components";
    size += xde_string.size(ref StructuralDataKey) + xsm_headers.headerSize3(0); // empty map
                                                                                                              // Parameters
    StructuralDataKey = "parameters";
    // The count of 7 must equal the number of key/value pairs written below. size, serialize and
    // deserialize must list the parameters in the same order.
    size += xde_string.size(ref StructuralDataKey) + xsm_headers.headerSize3(7);
    string initial_desired_position = "initial_desired_position";
    size += xde_string.size(ref initial_desired_position) + xde_double.size(ref p_initial_desired_position);
    string initial_desired_velocity = "initial_desired_velocity";
    size += xde_string.size(ref initial_desired_velocity) + xde_double.size(ref p_initial_desired_velocity);
    string initial_integrated_desired_joint_position = "initial_integrated_desired_joint_position";
    size += xde_string.size(ref initial_integrated_desired_joint_position) + xde_double.size(ref p_initial_integrated_desired_joint_position);
    string proportional_gain = "proportional_gain";
    size += xde_string.size(ref proportional_gain) + xde_double.size(ref p_proportional_gain);
    string derived_gain = "derived_gain";
    size += xde_string.size(ref derived_gain) + xde_double.size(ref p_derived_gain);
    string mode = "mode";
    size += xde_string.size(ref mode) + xde_coupling_mode.size(ref p_mode);
    string enable_at_start = "enable_at_start";
    size += xde_string.size(ref enable_at_start) + xde_bool.size(ref p_enable_at_start);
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
    // An unset joint is written as id -1. size must use the same rule so the computed length
    // matches the bytes written.
    long target_joint_useful_id = target_joint != null ? target_joint.getId() : -1;
    index += xde_ref.serialize(dest, target_joint_useful_id, index);
    StructuralDataKey = "sub_components";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xsm_headers.serializeMapHeader(dest, 0, index); //empty map

    StructuralDataKey = "parameters";
    index += xde_string.serialize(dest, StructuralDataKey, index);
    index += xsm_headers.serializeMapHeader(dest, 7, index);
    string initial_desired_position = "initial_desired_position";
    index += xde_string.serialize(dest, initial_desired_position, index);
    index += xde_double.serialize(dest, p_initial_desired_position, index);
    string initial_desired_velocity = "initial_desired_velocity";
    index += xde_string.serialize(dest, initial_desired_velocity, index);
    index += xde_double.serialize(dest, p_initial_desired_velocity, index);
    string initial_integrated_desired_joint_position = "initial_integrated_desired_joint_position";
    index += xde_string.serialize(dest, initial_integrated_desired_joint_position, index);
    index += xde_double.serialize(dest, p_initial_integrated_desired_joint_position, index);
    string proportional_gain = "proportional_gain";
    index += xde_string.serialize(dest, proportional_gain, index);
    index += xde_double.serialize(dest, p_proportional_gain, index);
    string derived_gain = "derived_gain";
    index += xde_string.serialize(dest, derived_gain, index);
    index += xde_double.serialize(dest, p_derived_gain, index);
    string mode = "mode";
    index += xde_string.serialize(dest, mode, index);
    index += xde_coupling_mode.serialize(dest, p_mode, index);
    string enable_at_start = "enable_at_start";
    index += xde_string.serialize(dest, enable_at_start, index);
    index += xde_bool.serialize(dest, p_enable_at_start, index);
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
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    
    // references
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    string targetStructuralKeyTarget_joint = "";
    index += xde_string.deserialize(src, ref targetStructuralKeyTarget_joint, index);
    // Only the id is kept here; the joint object is resolved later in setup_references, after all
    // components exist.
    index += xde_ref.deserialize(src, ref m_target_joint_id, index);
    // Component Sub Components
    index += xde_string.deserialize(src, ref key, index);
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    // Component Parameters
    index += xde_string.deserialize(src, ref key, index);
    // Parameters are read by position, not by key. The map count read here is not checked against
    // 7.
    index += xsm_headers.deserializeMapHeader(src, index, ref containerSize);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_double.deserialize(src, ref p_initial_desired_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_double.deserialize(src, ref p_initial_desired_velocity, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_double.deserialize(src, ref p_initial_integrated_desired_joint_position, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_double.deserialize(src, ref p_proportional_gain, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_double.deserialize(src, ref p_derived_gain, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_coupling_mode.deserialize(src, ref p_mode, index);
    index += xde_string.deserialize(src, ref key, index);
    index += xde_bool.deserialize(src, ref p_enable_at_start, index);
    return index - offset;
  }
  /// <summary>
  /// core function to setup client-side references
  /// </summary>
  public virtual void setup_references()
  {
    // This cast throws if the referenced component is not a UnitJoint. If no component has that
    // id, the result depends on getComponent.
    target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
  }
  /// <summary>
  /// core function to de-serialise the state from a byte array, also used for the initial pull at startup
  /// </summary>
  public virtual int update_state(byte[] buffer, int offset)
  {
    // This component publishes no state, so it consumes no bytes.
    return 0;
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
  /// method to write to `/xde/core/UnitJointController[].subscribe.desired_velocity`, uid: 29
  /// </summary>
  public void write_desired_velocity(double value, bool force = false)
  {
    // Writes made before the client has registered its components are dropped, and they do not
    // count as the first write.
    if (!m_client.ComponentsRegistered)
    {
      return;
    }
    // Only a changed value is sent, unless the call is forced or this is the first write. For
    // example, writing 1.5 twice sends once, and forcing the second write sends twice.
    if (force || value != previous_value_desired_velocity || desired_velocity_first_write)
    {
      desired_velocity_first_write = false;
      int size = xde_double.size(ref value);
      // The scratch buffer starts at 255 bytes and only grows, so an oversized value reallocates
      // once and the larger buffer is kept.
      if (clone_desired_velocity.Length < size)
      {
        clone_desired_velocity = new byte[size];
      }
      // The previous value is stored by serializing and reading back through the scratch buffer,
      // so the comparison sees exactly what the wire format carries.
      xde_double.serialize(clone_desired_velocity, value, 0);
      xde_double.deserialize(clone_desired_velocity, ref previous_value_desired_velocity, 0);
      m_client.XsmClient.send_subscribe<double>(subscription_key_desired_velocity, value);
    }
  }
  /// <summary>
  /// method to write to `/xde/core/UnitJointController[].subscribe.desired_position`, uid: 31
  /// </summary>
  public void write_desired_position(double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
    {
      return;
    }
    // The same change filter as velocity applies, with its own first-write flag and cached value,
    // so position and velocity are filtered independently.
    if (force || value != previous_value_desired_position || desired_position_first_write)
    {
      desired_position_first_write = false;
      int size = xde_double.size(ref value);
      if (clone_desired_position.Length < size)
      {
        clone_desired_position = new byte[size];
      }
      xde_double.serialize(clone_desired_position, value, 0);
      xde_double.deserialize(clone_desired_position, ref previous_value_desired_position, 0);
      m_client.XsmClient.send_subscribe<double>(subscription_key_desired_position, value);
    }
  }
  /// <summary>
  /// method to write to `/xde/core/UnitJointController[].subscribe.desired_state`, uid: 32
  /// </summary>
  public void write_desired_state(pair_double_double value, bool force = false)
  {
    if (!m_client.ComponentsRegistered)
    {
      return;
    }
    if ((value != null) && (force || value != previous_value_desired_state) || desired_state_first_write)
    {
      desired_state_first_write = false;
      int size = xde_pair_double_double.size(ref value);
      if (clone_desired_state.Length < size)
      {
        clone_desired_state = new byte[size];
      }
      xde_pair_double_double.serialize(clone_desired_state, value, 0);
      // The cached pair is rebuilt from the serialized bytes, so the next comparison uses a
      // separate copy rather than the caller's object.
      xde_pair_double_double.deserialize(clone_desired_state, ref previous_value_desired_state, 0);
      m_client.XsmClient.send_subscribe<pair_double_double>(subscription_key_desired_state, value);
    }
  }
  private bool new_published = false;
  /// <summary>
  ///  The operation key for enable
  /// </summary>
  private string op_key_enable;
  /// <summary>
  /// method to call `/xde/core/UnitJointController[].operation.enable`, uid: 43
  /// </summary>
  public async Task<bool> call_enableAsync()
  {
    // Invoke callback
    m_client.onOperationStarted.Invoke("enable");
    // If the operation throws, the ended callback is never invoked, so started and ended callbacks
    // can become unbalanced.
    var result = await m_client.XsmClient.call_operation<bool>(op_key_enable);
// Invoke callback
    m_client.onOperationEnded.Invoke("enable");
    return result;
  }
  /// <summary>
  ///  The operation key for set_gains
  /// </summary>
  private string op_key_set_gains;
  /// <summary>
  /// method to call `/xde/core/UnitJointController[].operation.set_gains`, uid: 50
  /// </summary>
  public async Task<bool> call_set_gainsAsync(double arg_1, double arg_2)
  {
    // Invoke callback
    m_client.onOperationStarted.Invoke("set_gains");
    // The arguments are passed in the order the server operation expects. Swapping them swaps the
    // two gains.
    var result = await m_client.XsmClient.call_operation<bool, double, double>(op_key_set_gains, arg_1, arg_2);
// Invoke callback
    m_client.onOperationEnded.Invoke("set_gains");
    return result;
  }
  /// <summary>
  ///  The operation key for disable
  /// </summary>
  private string op_key_disable;
  /// <summary>
  /// method to call `/xde/core/UnitJointController[].operation.disable`, uid: 51
  /// </summary>
  public async Task<bool> call_disableAsync()
  {
    // Invoke callback
    m_client.onOperationStarted.Invoke("disable");
    var result = await m_client.XsmClient.call_operation<bool>(op_key_disable);
// Invoke callback
    m_client.onOperationEnded.Invoke("disable");
    return result;
  }
}
}
