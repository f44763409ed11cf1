/*
 * Mirrors a remote "control/Model" component on the client: it encodes and decodes the component
 * as a five-entry map (component_data, parent, references, sub_components, parameters) with the
 * xsm msgpack helpers, turns stored reference ids into RigidBody objects, and forwards two remote
 * operations. size() walks the same entries in the same order as serialize(), so for the same
 * state its total equals the bytes serialize() writes. deserialize() records only the reference
 * ids, and setup_references() must run afterwards to resolve them through the client's component
 * registry. Each operation call tells the client when it starts and ends around the awaited remote
 * result.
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
  public class Model : IClientComponent {
    public string p_name = xde_string.default_value();
    public bool p_use_gravity = xde_bool.default_value();

    /// <summary>
    /// Root body id as last read by deserialize, -1 until then; setup_references resolves it, while
    /// size and serialize ignore it and use root_body instead.
    /// </summary>
    public long m_root_body_id = -1;
    public RigidBody root_body;
    /// <summary>
    /// Filled only by setup_references from m_rigid_bodies_id; serialize writes the id of each
    /// entry, or -1 for a null entry.
    /// </summary>
    public List<RigidBody> rigid_bodies;

    /// <summary>
    /// Rigid body ids in wire order; each deserialize clears and refills this list, so it holds
    /// only the latest decoded array.
    /// </summary>
    public List<long> m_rigid_bodies_id;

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
    /// Component id set in the constructor and used to build the operation keys.
    /// </summary>
    protected long m_id;
    protected XdeClient m_client;
    /** Client id given by the server */
    protected int m_client_id;

    /* variables needed for operations (like rpc) */
    private string op_key_getTauIndices;
    /// <summary>
    /// Keys are built once from the id, so for id 7 this holds
    /// "xsm.control.Model.7.operation.updateConfiguration".
    /// </summary>
    private string op_key_updateConfiguration;


    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) {
      m_client_id = id;
    }
    /// <summary>
    /// This string is the value modelModuleFactory compares against to create a Model.
    /// </summary>
    public static string Type { get { return "control/Model"; } }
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
    /// References start empty: root_body is null and both lists are empty until deserialize and
    /// setup_references fill them.
    /// </summary>
    public Model(XdeClient client, long id) {
      m_client = client;
      m_id = id;
      root_body = null;
      rigid_bodies = new List<RigidBody>();

      m_rigid_bodies_id = new List<long>();

      /* variables needed for operations (like rpc) */
      op_key_getTauIndices = "xsm.control.Model."+getId().ToString()+".operation.getTauIndices";
      op_key_updateConfiguration = "xsm.control.Model."+getId().ToString()+".operation.updateConfiguration";

    }

    /// <summary>
    /// Model has no sub components; each call returns a new empty list.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents() {
      return new List<IClientComponent>();
    }
    public virtual List<string> getSubComponentsEntities() {
      return new List<string>();
    }

    /// <summary>
    /// Adds up the encoded size of every map header, key and value in the order serialize writes
    /// them; parent and sub_components add only an empty map header.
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
        string str = "root_body";
        bytes_written += xde_string.size(ref str);
        // This local shadows the field of the same name, so the size follows the resolved
        // root_body, giving -1 when it is null, not the id last deserialized.
        long m_root_body_id = root_body != null ? root_body.getId() : -1;
        bytes_written += xde_ref.size(ref m_root_body_id);
      }
      {
        string str = "rigid_bodies";
        bytes_written += xde_string.size(ref str);
        // Array header for the number of rigid bodies, followed by one reference per entry.
        bytes_written += xsm_headers.headerSize3(rigid_bodies.Count);
        for(int i = 0; i < rigid_bodies.Count; ++i) {
          long m_body_id = rigid_bodies[i] != null ? rigid_bodies[i].getId() : -1;
          bytes_written += xde_ref.size(ref m_body_id);
        }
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
      bytes_written += xsm_headers.headerSize3(2); // map of 2 elements
      {
        string str = "name";
        bytes_written += xde_string.size(ref str);
        bytes_written += xde_string.size(ref p_name);
      }
      {
        string str = "use_gravity";
        bytes_written += xde_string.size(ref str);
        bytes_written += xde_bool.size(ref p_use_gravity);
      }
      return bytes_written;
    }
    /// <summary>
    /// Writes into dest starting at offset and returns the number of bytes written, the end
    /// position minus offset; dest needs room for size() bytes from offset.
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
        string str = "root_body";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        long root_body_id = root_body != null ? root_body.getId() : -1;
        // A missing root body is encoded as -1.
        bytes_written += xde_ref.serialize(dest, root_body_id, bytes_written);
      }
      {
        string str = "rigid_bodies";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        // Count read once so the header and the loop agree on the number of entries.
        int rigid_bodies_length = rigid_bodies.Count;
        bytes_written += xsm_headers.serializeArrayHeader(dest, rigid_bodies_length, bytes_written);
        for(int i = 0; i < rigid_bodies_length; ++i) {
          long rigid_bodies_id = rigid_bodies[i] != null ? rigid_bodies[i].getId() : -1;
          bytes_written += xde_ref.serialize(dest, rigid_bodies_id, bytes_written);
        }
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
      bytes_written += xsm_headers.serializeMapHeader(dest, 2, bytes_written); // map of 2 elements
      {
        string str = "name";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        bytes_written += xde_string.serialize(dest, p_name, bytes_written);
      }
      {
        string str = "use_gravity";
        bytes_written += xde_string.serialize(dest, str, bytes_written);
        bytes_written += xde_bool.serialize(dest, p_use_gravity, bytes_written);
      }
      return (bytes_written - offset);
    }
    /// <summary>
    /// Reads strictly by position: key strings go into scratch variables and are dropped, and map
    /// lengths are read but not checked, so the input must follow the exact order serialize writes.
    /// Returns the number of bytes consumed.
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
        // Only the id is stored; root_body keeps its old object until setup_references runs.
        bytes_read += xde_ref.deserialize(src, ref m_root_body_id, bytes_read);
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        int deserialized_array_length = -1;
        bytes_read += xsm_headers.deserializeArrayHeader(src, bytes_read, ref deserialized_array_length);
        long m_body_id = -1;
        // Grows capacity once when the incoming array is larger, then clears, so a repeated
        // deserialize replaces the ids instead of appending; a length of 0 leaves the list empty.
        if(m_rigid_bodies_id.Capacity < deserialized_array_length) m_rigid_bodies_id.Capacity = deserialized_array_length;
        m_rigid_bodies_id.Clear();
        for(int i_ = 0; i_ < deserialized_array_length; ++i_) {
          bytes_read += xde_ref.deserialize(src, ref m_body_id, bytes_read);
          m_rigid_bodies_id.Add(m_body_id);
        }
      }
      // Key for the sub_components map, whose header follows and carries no entries.
      bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {bytes_read += xde_string.deserialize(src, ref deserialized_string, bytes_read);}
      bytes_read += xsm_headers.deserializeMapHeader(src, bytes_read, ref fixed_map_length);
      {
        string deserialized_member_or_reference_name = "";
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        // Decodes straight into the public parameter fields, overwriting p_name and then
        // p_use_gravity.
        bytes_read += xde_string.deserialize(src, ref p_name, bytes_read);
        bytes_read += xde_string.deserialize(src, ref deserialized_member_or_reference_name, bytes_read);
        bytes_read += xde_bool.deserialize(src, ref p_use_gravity, bytes_read);
      }
      return (bytes_read - offset);
    }

    /// <summary>
    /// Must run after every referenced component is registered with the client. rigid_bodies is
    /// cleared and refilled, so a second call does not duplicate its entries. The cast throws if
    /// an id resolves to a non-RigidBody.
    /// </summary>
    public virtual void setup_references() {
      // Whatever getComponent returns for the id, including for -1, becomes root_body.
      root_body = (RigidBody)m_client.getComponent(m_root_body_id);
      rigid_bodies.Clear();
      for(int i = 0; i < m_rigid_bodies_id.Count; ++i) {
        rigid_bodies.Add((RigidBody)m_client.getComponent(m_rigid_bodies_id[i]));
      }
    }
    /// <summary>
    /// Model publishes no state, so nothing is read and 0 bytes are reported as consumed.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset) {
      return 0;
    }

    private bool new_published;
    /// <summary>
    /// This class only stores the flag; no member shown here reads or sets it.
    /// </summary>
    public bool Published { get { return new_published; } set { new_published = value; } }



    /// <summary>
    /// Reports the start, awaits the remote call addressed by the per-instance key, then reports
    /// the end; if the await throws, the exception reaches the caller before onOperationEnded runs.
    /// </summary>
    public async Task<pair_int_int> call_getTauIndicesAsync(string arg_1/* ref operation value*/) {
      m_client.onOperationStarted("getTauIndices");
      pair_int_int op_ret = await m_client.XsmClient.call_operation<pair_int_int, string>(op_key_getTauIndices, /*send values*/arg_1);
      m_client.onOperationEnded("getTauIndices");
      return (op_ret/*return values*/);
    }
    
    /// Will update Configuration found in Kinematics
  
    public async Task<int> call_updateConfigurationAsync(bool arg_1/* ref operation value*/) {
      // Same start, await, end sequence as call_getTauIndicesAsync, sending the bool and returning
      // the int the remote side answers.
      m_client.onOperationStarted("updateConfiguration");
      int op_ret = await m_client.XsmClient.call_operation<int, bool>(op_key_updateConfiguration, /*send values*/arg_1);
      m_client.onOperationEnded("updateConfiguration");
      return (op_ret/*return values*/);
    }
  }
}
