/*
 * Mirrors a remote "control/RobotMonitor" component: it encodes and decodes its two references
 * (model, body) and three parameters in a five-entry map, receives published state through
 * update_state and hands it out through the read_ accessors, pushes two subscribed inputs (motion
 * direction and frame) to the server only when they change, and forwards three remote operations.
 * deserialize stores only reference ids, which setup_references later resolves through the
 * client's registry. The write_ methods send nothing until the client reports its components
 * registered. Each operation call tells the client when it starts and ends around the awaited
 * remote result.
 */
using System;
using System.Collections.Generic;
using xde_types;
using almedor;
using almedor.serialization;
using almedor.serialization.msgpack;
using xde.unity.math;
using xde.client.core;
using UnityEngine;
using System.Threading.Tasks;

namespace xde.client.control {
  public class RobotMonitor : IClientComponent {
    public double p_default_max_torque = xde_double.default_value();
    public vector_pair_ref_double p_max_torques = xde_vector_pair_ref_double.default_value();
    public bool p_compute_force_polytope = xde_bool.default_value();
    /// <summary>
    /// Reference ids as last read by deserialize, -1 until then; size and serialize do not read
    /// these fields but use model and body.
    /// </summary>
    public long m_model_id = -1;
    public long m_body_id = -1;
    /// <summary>
    /// Resolved objects set by setup_references; serialize writes their ids, or -1 when they are
    /// null.
    /// </summary>
    public Model model;
    public RigidBody body;

    #region component_data
    /**
     * Direct access not recommended.
     * Copy the content to modify any field,
     * Modifying this structure won't trigger an update
     * to the remote client.
     */
    protected component_data m_xsm_component_data = xde_component_data.default_value();
    #endregion // component_data

    /// <summary>
    /// Component id set in the constructor; every subscription and operation key embeds it.
    /// </summary>
    protected long m_id;
    protected XdeClient m_client;
    /** Client id given by the server */
    protected int m_client_id;

    /* variables needed for subscription */
    private string subscription_key_motion_direction;
    /// <summary>
    /// Built once from the id, so for id 3 this holds "xsm.control.RobotMonitor.3.subscribe.frame".
    /// </summary>
    private string subscription_key_frame;
    /* variables needed for operations (like rpc) */
    private string op_key_setMaxTorques;
    private string op_key_setAllMaxTorques;
    /// <summary>
    /// Operation keys follow the same pattern, ending in ".operation." and the operation name.
    /// </summary>
    private string op_key_enableForcePolytopeComputation;


    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) {
      m_client_id = id;
    }
    /// <summary>
    /// Type string returned by getType for this class.
    /// </summary>
    public static string Type { get { return "control/RobotMonitor"; } }
    public virtual string getType() { return Type; }

    #region component_data
    /**
     * Fill the component_data structure with the parameter.
     * Normally done by other classes. SHOULDN'T be used by user.
     */
    public void FillComponentData(component_data data) {
      // Stores the value as given; nothing is sent to the remote side from here.
      m_xsm_component_data = data;
    }
    #endregion // component_data

    /// <summary>
    /// model and body stay null until deserialize and setup_references fill them.
    /// </summary>
    public RobotMonitor(XdeClient client, long id) {
      m_client = client;
      m_id = id;
      model = null;
      body = null;
      /* variables needed for subscription */
      subscription_key_motion_direction = "xsm.control.RobotMonitor."+m_id.ToString()+".subscribe.motion_direction";
      subscription_key_frame = "xsm.control.RobotMonitor."+m_id.ToString()+".subscribe.frame";

      /* variables needed for operations (like rpc) */
      op_key_setMaxTorques = "xsm.control.RobotMonitor."+getId().ToString()+".operation.setMaxTorques";
      op_key_setAllMaxTorques = "xsm.control.RobotMonitor."+getId().ToString()+".operation.setAllMaxTorques";
      op_key_enableForcePolytopeComputation = "xsm.control.RobotMonitor."+getId().ToString()+".operation.enableForcePolytopeComputation";

    }

    /// <summary>
    /// RobotMonitor has no sub components; each call returns a new empty list.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents() {
      return new List<IClientComponent>();
    }
    public virtual List<string> getSubComponentsEntities() {
      return new List<string>();
    }

    /// <summary>
    /// Adds up the encoded size of every header, key and value in the order serialize writes them:
    /// two references and three parameters, with parent and sub_components as empty maps.
    /// </summary>
    public virtual int size() {
      int bytes_written = 0;
      bytes_written += xsm_headers.headerSize3(5); // map of 5 elements
      {
        string str = "component_data";
        bytes_written += xde_string.size(ref str);
      }
      bytes_written += xde_component_data.size(ref m_xsm_component_data);
      {
        string str = "parent";
        bytes_written += xde_string.size(ref str);
      }
      bytes_written += xsm_headers.headerSize3(0); // map of 0 elements
      {
        string str = "references";
        bytes_written += xde_string.size(ref str);
      }
      bytes_written += xsm_headers.headerSize3(2); // map of 2 elements
      {
        string str = "model";
        bytes_written += xde_string.size(ref str);
        // This local shadows the field m_model_id, so the size follows the resolved model, giving
        // -1 when it is null.
        long m_model_id = model != null ? model.getId() : -1;
        bytes_written += xde_ref.size(ref m_model_id);
      }
      {
        string str = "body";
        bytes_written += xde_string.size(ref str);
        long m_body_id = body != null ? body.getId() : -1;
        bytes_written += xde_ref.size(ref m_body_id);
      }
      {
        string str = "sub_components";
        bytes_written += xde_string.size(ref str);
      }
      bytes_written += xsm_headers.headerSize3(0); // map of 0 elements
      {
        string str = "parameters";
        bytes_written += xde_string.size(ref str);
      }
      // Three parameter entries: default_max_torque, max_torques and compute_force_polytope, in
      // that order.
      bytes_written += xsm_headers.headerSize3(3); // map of 3 elements
      {
        string str = "default_max_torque";
        bytes_written += xde_string.size(ref str);
        bytes_written += xde_double.size(ref p_default_max_torque);
      }
      {
        string str = "max_torques";
        bytes_written += xde_string.size(ref str);
        bytes_written += xde_vector_pair_ref_double.size(ref p_max_torques);
      }
      {
        string str = "compute_force_polytope";
        bytes_written += xde_string.size(ref str);
        bytes_written += xde_bool.size(ref p_compute_force_polytope);
      }
      return bytes_written;
    }
    /// <summary>
    /// Writes into dest starting at offset and returns the number of bytes written; dest needs room
    /// for size() bytes from offset.
    /// </summary>
    public virtual int serialize(byte[] dest, int offset) {
      int bytes_written = offset;
      bytes_written += xsm_headers.serializeMapHeader(dest, 5, bytes_written); // map of 5 elements
      {
        string str = "component_data";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
      }
      bytes_written += xde_component_data.serialize(dest, m_xsm_component_data, bytes_written);
      {
        string str = "parent";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
      }
      bytes_written += xsm_headers.serializeMapHeader(dest, 0, bytes_written); // map of 0 elements
      {
        string str = "references";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
      }
      bytes_written += xsm_headers.serializeMapHeader(dest, 2, bytes_written); // map of 2 elements
      {
        string str = "model";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        // A missing model is encoded as -1; the same holds for body below.
        long model_id = model != null ? model.getId() : -1;
        bytes_written += xde_ref.serialize(dest, model_id, bytes_written);
      }
      {
        string str = "body";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        long body_id = body != null ? body.getId() : -1;
        bytes_written += xde_ref.serialize(dest, body_id, bytes_written);
      }
      {
        string str = "sub_components";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
      }
      bytes_written += xsm_headers.serializeMapHeader(dest, 0, bytes_written); // map of 0 elements
      {
        string str = "parameters";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
      }
      // The parameter order here must stay aligned with size() and deserialize().
      bytes_written += xsm_headers.serializeMapHeader(dest, 3, bytes_written); // map of 3 elements
      {
        string str = "default_max_torque";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        bytes_written += xde_double.serialize(dest, p_default_max_torque, bytes_written);
      }
      {
        string str = "max_torques";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        bytes_written += xde_vector_pair_ref_double.serialize(dest, p_max_torques, bytes_written);
      }
      {
        string str = "compute_force_polytope";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        bytes_written += xde_bool.serialize(dest, p_compute_force_polytope, bytes_written);
      }
      return (bytes_written - offset);
    }
    /// <summary>
    /// Reads strictly by position: key strings are dropped and map lengths are not checked, so
    /// fields must arrive in exactly the order serialize writes them. Returns the number of bytes
    /// consumed.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset) {
      int bytes_read = offset;
      int fixed_map_length = 0;
      string deserialized_string = "";
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);}
      bytes_read += xde_component_data.deserialize(src, ref m_xsm_component_data, bytes_read);
      {bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);}
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);}
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {
        string deserialized_member_or_reference_name = "";
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        // Only the id is stored; model keeps its old object until setup_references runs, and the
        // same holds for body.
        bytes_read += xde_ref.deserialize(src, ref m_model_id, bytes_read);
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        bytes_read += xde_ref.deserialize(src, ref m_body_id, bytes_read);
      }
      // Key for the sub_components map, whose empty header follows.
      bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);}
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {
        string deserialized_member_or_reference_name = "";
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        // Parameters are decoded straight into the public fields in wire order.
        bytes_read += xde_double.deserialize(src, ref p_default_max_torque, bytes_read);
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        bytes_read += xde_vector_pair_ref_double.deserialize(src, ref p_max_torques, bytes_read);
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        bytes_read += xde_bool.deserialize(src, ref p_compute_force_polytope, bytes_read);
      }
      return (bytes_read - offset);
    }

    /// <summary>
    /// Must run after the referenced components are registered with the client; a cast throws if an
    /// id resolves to a component of another type, and a null result stays null.
    /// </summary>
    public virtual void setup_references() {
      model = (Model)m_client.getComponent(m_model_id);
      body = (RigidBody)m_client.getComponent(m_body_id);
    }
    /// <summary>
    /// Latest published state; each update_state call overwrites all ten fields, and before the
    /// first call they hold default_value().
    /// </summary>
    private vector_vector3f m_published_manipulability_eigenvectors = xde_vector_vector3f.default_value();
    private Vector3 m_published_max_force_in_motion_direction = xde_vector3f.default_value();
    private vector_double m_published_mass_eigenvalues = xde_vector_double.default_value();
    private mesh_batch m_published_force_polytope = xde_mesh_batch.default_value();
    private Vector3 m_published_max_force = xde_vector3f.default_value();
    private double m_published_effective_mass = xde_double.default_value();
    private xde.unity.math.Twist m_published_frame_velocity = xde_twistd.default_value();
    private double m_published_kinetic_energy = xde_double.default_value();
    private vector_double m_published_manipulability_eigenvalues = xde_vector_double.default_value();
    private vector_vector3f m_published_mass_eigenvectors = xde_vector_vector3f.default_value();
    /// <summary>
    /// Reads an array header, whose length is not checked, then ten values in a fixed order that
    /// must match the publisher's layout. Positions are offset plus bytes_read, and the return
    /// value is the number of bytes consumed from offset.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset) {
      int bytes_read = 0;
      int array_length = 0;
      bytes_read += xsm_headers.deserializeArrayHeader(buffer, offset+bytes_read, ref array_length);
      bytes_read += xde_vector_vector3f.deserialize(buffer, ref m_published_manipulability_eigenvectors, offset+bytes_read);
      bytes_read += xde_vector3f.deserialize(buffer, ref m_published_max_force_in_motion_direction, offset+bytes_read);
      bytes_read += xde_vector_double.deserialize(buffer, ref m_published_mass_eigenvalues, offset+bytes_read);
      bytes_read += xde_mesh_batch.deserialize(buffer, ref m_published_force_polytope, offset+bytes_read);
      bytes_read += xde_vector3f.deserialize(buffer, ref m_published_max_force, offset+bytes_read);
      bytes_read += xde_double.deserialize(buffer, ref m_published_effective_mass, offset+bytes_read);
      bytes_read += xde_twistd.deserialize(buffer, ref m_published_frame_velocity, offset+bytes_read);
      bytes_read += xde_double.deserialize(buffer, ref m_published_kinetic_energy, offset+bytes_read);
      bytes_read += xde_vector_double.deserialize(buffer, ref m_published_manipulability_eigenvalues, offset+bytes_read);
      bytes_read += xde_vector_vector3f.deserialize(buffer, ref m_published_mass_eigenvectors, offset+bytes_read);
      // Bytes consumed, not the end position.
      return bytes_read;
    }

    private bool new_published;
    /// <summary>
    /// This class only stores the flag; no member shown here reads or sets it.
    /// </summary>
    public bool Published { get { return new_published; } set { new_published = value; } }

    /// <summary>
    /// Each read_ accessor assigns the last value received by update_state to the caller's variable
    /// and does not touch the network.
    /// </summary>
    public void read_manipulability_eigenvectors(ref vector_vector3f value) { value = m_published_manipulability_eigenvectors; }
    public void read_max_force_in_motion_direction(ref Vector3 value) { value = m_published_max_force_in_motion_direction; }
    public void read_mass_eigenvalues(ref vector_double value) { value = m_published_mass_eigenvalues; }
    public void read_force_polytope(ref mesh_batch value) { value = m_published_force_polytope; }
    public void read_max_force(ref Vector3 value) { value = m_published_max_force; }
    public void read_effective_mass(ref double value) { value = m_published_effective_mass; }
    public void read_frame_velocity(ref xde.unity.math.Twist value) { value = m_published_frame_velocity; }
    public void read_kinetic_energy(ref double value) { value = m_published_kinetic_energy; }
    public void read_manipulability_eigenvalues(ref vector_double value) { value = m_published_manipulability_eigenvalues; }
    public void read_mass_eigenvectors(ref vector_vector3f value) { value = m_published_mass_eigenvectors; }
    /// <summary>
    /// Makes the first write send even when the value equals the initial default held in
    /// previous_value_motion_direction.
    /// </summary>
    private bool motion_direction_first_write = true;
    private Vector3d previous_value_motion_direction = xde_vector3d.default_value();
    /// <summary>
    /// Scratch buffer for encoding the value; it starts at 255 bytes and is replaced by a larger
    /// one only when the encoded size exceeds its length.
    /// </summary>
    private byte[] clone_motion_direction = new byte[255];
    /// <summary>
    /// Returns without sending or recording anything until the client reports its components
    /// registered, so a later call with the same value still sends. After that it sends when
    /// forced, on the first write, or when the value differs from the last one sent.
    /// </summary>
    public void write_motion_direction(Vector3d value, bool force = false) {
      if(!m_client.ComponentsRegistered) {
        return;
      }
      if(force || (value != previous_value_motion_direction) || motion_direction_first_write) {
        motion_direction_first_write = false;
        int size = xde_vector3d.size(ref value);
        // Grows the buffer only when needed, so later calls reuse it.
        if(clone_motion_direction.Length < size) clone_motion_direction = new byte[size];
        xde_vector3d.serialize(clone_motion_direction, value, 0);
        // Records the last sent value by encoding it and decoding it back, so the next comparison
        // is against the value as encoded.
        xde_vector3d.deserialize(clone_motion_direction, ref previous_value_motion_direction, 0);
        // The new value goes to the server under this instance's motion_direction subscription
        // key.
        m_client.XsmClient.send_subscribe<Vector3d>(subscription_key_motion_direction, value);
      }
    }
    private bool frame_first_write = true;
    private Displacementd previous_value_frame = xde_displacementd.default_value();
    private byte[] clone_frame = new byte[255];
    /// <summary>
    /// Same pattern as write_motion_direction for the frame input, with its own flag, last value
    /// and buffer.
    /// </summary>
    public void write_frame(Displacementd value, bool force = false) {
      if(!m_client.ComponentsRegistered) {
        return;
      }
      // For example, the first call sends; a second call with an equal value and force false sends
      // nothing; the same call with force true sends again.
      if(force || (value != previous_value_frame) || frame_first_write) {
        frame_first_write = false;
        int size = xde_displacementd.size(ref value);
        if(clone_frame.Length < size) clone_frame = new byte[size];
        xde_displacementd.serialize(clone_frame, value, 0);
        xde_displacementd.deserialize(clone_frame, ref previous_value_frame, 0);
        // The new value goes to the server under this instance's frame subscription key.
        m_client.XsmClient.send_subscribe<Displacementd>(subscription_key_frame, value);
      }
    }
    /// \brief set max torques of the robot associated to this model
  
    public async Task<int> call_setMaxTorquesAsync(vector_pair_ref_double arg_1/* ref operation value*/) {
      // Reports the start, awaits the remote call addressed by this instance's key, then reports
      // the end; if the await throws, the exception reaches the caller before onOperationEnded
      // runs.
      m_client.onOperationStarted("setMaxTorques");
      int op_ret = await m_client.XsmClient.call_operation<int, vector_pair_ref_double>(op_key_setMaxTorques, /*send values*/arg_1);
      m_client.onOperationEnded("setMaxTorques");
      return (op_ret/*return values*/);
    }
    
    /// \brief set max torque of each joint of the robot to the same value
  
    public async Task<int> call_setAllMaxTorquesAsync(double arg_1/* ref operation value*/) {
      // Same start, await, end sequence, sending one double and returning the int the remote side
      // answers.
      m_client.onOperationStarted("setAllMaxTorques");
      int op_ret = await m_client.XsmClient.call_operation<int, double>(op_key_setAllMaxTorques, /*send values*/arg_1);
      m_client.onOperationEnded("setAllMaxTorques");
      return (op_ret/*return values*/);
    }
    
    /// \brief Enable or disable the computation of the max force polytope
  
    public async Task<int> call_enableForcePolytopeComputationAsync(bool arg_1/* ref operation value*/) {
      // Same start, await, end sequence, sending the bool and returning the int result.
      m_client.onOperationStarted("enableForcePolytopeComputation");
      int op_ret = await m_client.XsmClient.call_operation<int, bool>(op_key_enableForcePolytopeComputation, /*send values*/arg_1);
      m_client.onOperationEnded("enableForcePolytopeComputation");
      return (op_ret/*return values*/);
    }
  }
}
