/*
 * Holds a two-body force sensor's description on the client and converts it to and from a msgpack
 * map with the keys component_data, parent, references, sub_components and parameters, in that
 * order. size computes the exact byte count serialize will write, so a caller can allocate the
 * destination first; both must list the same items or the buffer will not fit. deserialize reads
 * the same layout back but stores the body references only as ids. setup_references must run
 * afterwards to turn those ids into RigidBody objects through the client. update_state reads
 * nothing and reports zero bytes consumed.
 */
using System.Collections.Generic;
using xde.unity.math;

using almedor;
using almedor.serialization.msgpack;

namespace xde.client.core
{
  public class ForceSensor : IClientComponent
  {
    /// <summary>
    /// Live body references, null until assigned directly or resolved by setup_references; size and
    /// serialize write their ids, or -1 when null.
    /// </summary>
    public RigidBody target_body1;
    public RigidBody target_body2;

    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }
    public static string Type { get { return "core/ForceSensor"; } }
    public virtual string getType() { return Type; }

    /// <summary>
    /// Replaces the component_data block that serialize writes first and size counts first.
    /// </summary>
    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
    public string p_name = xde_types.xde_string.default_value();
    public xde_types.matrix_double p_stiffnessMatrix = xde_types.xde_matrix_double.default_value();
    public Displacementd p_H_ic_i = xde_types.xde_displacementd.default_value();
    public Displacementd p_H_jc_j = xde_types.xde_displacementd.default_value();
    public Vector3d p_maxF = xde_types.xde_vector3d.default_value();
    public Vector3d p_maxT = xde_types.xde_vector3d.default_value();
    /// <summary>
    /// Ids read by deserialize and kept until setup_references resolves them; -1 is the initial
    /// value when nothing has been read.
    /// </summary>
    public long m_target_body1_id = -1;
    public long m_target_body2_id = -1;
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

    /// <summary>
    /// Backing store for Published; nothing in this class reads it besides the property.
    /// </summary>
    bool new_published = false;

    public ForceSensor(XdeClient client, long id)
    {
      m_client = client;
      m_id = id;
      target_body1 = null; target_body2 = null;
    }

    public virtual List<IClientComponent> getSubComponents()
    {
      return new List<IClientComponent>();
    }
    
    public virtual List<string> getSubComponentsEntities()
    {
      return new List<string>();
    }


    public virtual int size()
    {
      int bytesize = 0;

      // Five top-level keys follow: component_data, parent, references, sub_components,
      // parameters. Every addition here must be mirrored in serialize and deserialize.
      bytesize += xsm_headers.headerSize3(5); // map header, 5 elements

      string key = "component_data";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_component_data.size(ref m_xsm_component_data);

      key = "parent";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      key = "references";

      bytesize += xde_types.xde_string.size(ref key);
      // Two entries, one per target body; this count must stay equal to the number of key/ref
      // pairs that follow.
      bytesize += xsm_headers.headerSize3(2);

      key = "target_body1";

      bytesize += xde_types.xde_string.size(ref key);
      // Uses the live object's id, not m_target_body1_id, so before setup_references runs the size
      // is computed for -1.
      long target_body1_id = (target_body1 != null) ? target_body1.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref target_body1_id);

      key = "target_body2";

      bytesize += xde_types.xde_string.size(ref key);
      long target_body2_id = (target_body2 != null) ? target_body2.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref target_body2_id);

      // Size of the sub_components field

      key = "sub_components";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      // Size of the parameters field

      key = "parameters";
      bytesize += xde_types.xde_string.size(ref key);
      // Six parameter entries: name, stiffnessMatrix, H_ic_i, H_jc_j, maxF, maxT.
      bytesize += xsm_headers.headerSize3(6);

      key = "name";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_string.size(ref p_name);

      key = "stiffnessMatrix";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_matrix_double.size(ref p_stiffnessMatrix);

      key = "H_ic_i";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_displacementd.size(ref p_H_ic_i);

      key = "H_jc_j";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_displacementd.size(ref p_H_jc_j);

      key = "maxF";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_vector3d.size(ref p_maxF);

      key = "maxT";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_vector3d.size(ref p_maxT);


      return bytesize;
    }

    /// <summary>
    /// Writes from offset and returns the bytes written. bytecount starts at offset, so it doubles
    /// as the write cursor and the result is bytecount - offset: with offset 10 and 90 bytes
    /// written, bytecount ends at 100 and 90 is returned. dest needs at least size() bytes free
    /// past offset.
    /// </summary>
    public virtual int serialize(byte[] dest, int offset)
    {
      int bytecount = offset;

      bytecount += xsm_headers.serializeMapHeader(dest, 5, bytecount); // map header, 5 elements

      bytecount += xde_types.xde_string.serialize(dest, "component_data", bytecount);
      bytecount += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "parent", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "references", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 2, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "target_body1", bytecount);
      // As in size, a null body is written as -1, so an object deserialized but not yet passed
      // through setup_references serializes both targets as -1.
      long target_body1_id = (target_body1 != null) ? target_body1.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, target_body1_id, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "target_body2", bytecount);
      long target_body2_id = (target_body2 != null) ? target_body2.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, target_body2_id, bytecount);

      // Serialize the sub_components field

      bytecount += xde_types.xde_string.serialize(dest, "sub_components", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      // Serialize the parameters field

      bytecount += xde_types.xde_string.serialize(dest, "parameters", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 6, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "name", bytecount);

      bytecount += xde_types.xde_string.serialize(dest, p_name, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "stiffnessMatrix", bytecount);

      bytecount += xde_types.xde_matrix_double.serialize(dest, p_stiffnessMatrix, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "H_ic_i", bytecount);

      bytecount += xde_types.xde_displacementd.serialize(dest, p_H_ic_i, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "H_jc_j", bytecount);

      bytecount += xde_types.xde_displacementd.serialize(dest, p_H_jc_j, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "maxF", bytecount);

      bytecount += xde_types.xde_vector3d.serialize(dest, p_maxF, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "maxT", bytecount);

      bytecount += xde_types.xde_vector3d.serialize(dest, p_maxT, bytecount);


      return (bytecount - offset);
    }

    /// <summary>
    /// Reads the layout serialize writes, strictly by position. Each key string goes into a scratch
    /// variable without being compared, and map counts land in n_elements without steering the
    /// reads, so fields must arrive in exactly this order. Returns the bytes consumed from offset.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset)
    {
      int bytecount = offset;

      int n_elements = 0;
      string key = "";

      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      bytecount += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      // The parent map is read only for its header; serialize writes it with count 0, so no
      // entries are read after it.
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      string key2 = "";

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      // Only the id is stored; target_body1 itself is left unchanged until setup_references.
      bytecount += xde_types.xde_ref.deserialize(src, ref m_target_body1_id, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_target_body2_id, bytecount);

      // Deserialize the sub_components field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Deserialize the parameters field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Separate scratch key for the parameter names; the values are assigned in the fixed order
      // name, stiffnessMatrix, H_ic_i, H_jc_j, maxF, maxT.
      string params_key = "";

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref p_name, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_matrix_double.deserialize(src, ref p_stiffnessMatrix, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_displacementd.deserialize(src, ref p_H_ic_i, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_displacementd.deserialize(src, ref p_H_jc_j, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_vector3d.deserialize(src, ref p_maxF, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_vector3d.deserialize(src, ref p_maxT, bytecount);


      return (bytecount - offset);
    }

    /// <summary>
    /// Must run after deserialize, since it looks up the ids stored there. Each cast throws
    /// InvalidCastException if getComponent returns an object that is not a RigidBody; a null
    /// return gives a null body.
    /// </summary>
    public virtual void setup_references() 
    {
      target_body1 = (RigidBody)m_client.getComponent(m_target_body1_id);
      target_body2 = (RigidBody)m_client.getComponent(m_target_body2_id);
    }

    /// <summary>
    /// No streamed state: zero bytes are consumed, so a caller advancing by the return value stays
    /// at offset.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
      return 0;
    }

    public bool Published
    {
      get { return new_published; }
      set { new_published = value; }
    }
  }
}
