/*
 * Describes a force sensor built from six UnitJointController references, Hx, Hy, Hz, Px, Py and
 * Pz, plus a name and maxF/maxT vectors, and converts it to and from the shared five-key map
 * layout. size sums exactly the bytes serialize writes. deserialize reads them back in the same
 * positional order, storing the six controllers only as ids. setup_references must follow
 * deserialize to look those ids up through the client and cast them. update_state consumes no
 * state.
 */
using System.Collections.Generic;
using xde.unity.math;

using almedor;
using almedor.serialization.msgpack;

namespace xde.client.core
{
  public class SerialForceSensor : IClientComponent
  {
    /// <summary>
    /// Null after construction and filled by setup_references or direct assignment; while a field
    /// is null, size and serialize write -1 for it.
    /// </summary>
    public UnitJointController Hx;
    public UnitJointController Hy;
    public UnitJointController Hz;
    public UnitJointController Px;
    public UnitJointController Py;
    public UnitJointController Pz;

    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }
    public static string Type { get { return "core/SerialForceSensor"; } }
    public virtual string getType() { return Type; }

    /// <summary>
    /// Replaces the component_data block, the first value written after the top-level header.
    /// </summary>
    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
    public string p_name = xde_types.xde_string.default_value();
    public Vector3d p_maxF = xde_types.xde_vector3d.default_value();
    public Vector3d p_maxT = xde_types.xde_vector3d.default_value();
    /// <summary>
    /// Controller ids from deserialize, starting at -1; setup_references looks these up.
    /// </summary>
    public long m_Hx_id = -1;
    public long m_Hy_id = -1;
    public long m_Hz_id = -1;
    public long m_Px_id = -1;
    public long m_Py_id = -1;
    public long m_Pz_id = -1;
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

    /// <summary>
    /// Backing field for Published; only the property touches it.
    /// </summary>
    bool new_published = false;

    public SerialForceSensor(XdeClient client, long id)
    {
      m_client = client;
      m_id = id;
      Hx = null; Hy = null; Hz = null; Px = null; Py = null; Pz = null;
    }

    /// <summary>
    /// Each call returns a new empty list.
    /// </summary>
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

      // Top-level keys: component_data, parent, references, sub_components, parameters.
      bytesize += xsm_headers.headerSize3(5); // map header, 5 elements

      string key = "component_data";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_component_data.size(ref m_xsm_component_data);

      key = "parent";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      key = "references";

      bytesize += xde_types.xde_string.size(ref key);
      // Six reference entries, one per controller in the order Hx, Hy, Hz, Px, Py, Pz; serialize
      // writes the same count and order.
      bytesize += xsm_headers.headerSize3(6);

      key = "Hx";

      bytesize += xde_types.xde_string.size(ref key);
      // The id comes from the live controller, so ids stored by deserialize do not affect the size
      // until setup_references has assigned Hx.
      long Hx_id = (Hx != null) ? Hx.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref Hx_id);

      key = "Hy";

      bytesize += xde_types.xde_string.size(ref key);
      long Hy_id = (Hy != null) ? Hy.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref Hy_id);

      key = "Hz";

      bytesize += xde_types.xde_string.size(ref key);
      long Hz_id = (Hz != null) ? Hz.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref Hz_id);

      key = "Px";

      bytesize += xde_types.xde_string.size(ref key);
      long Px_id = (Px != null) ? Px.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref Px_id);

      key = "Py";

      bytesize += xde_types.xde_string.size(ref key);
      long Py_id = (Py != null) ? Py.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref Py_id);

      key = "Pz";

      bytesize += xde_types.xde_string.size(ref key);
      long Pz_id = (Pz != null) ? Pz.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref Pz_id);

      // Size of the sub_components field

      key = "sub_components";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      // Size of the parameters field

      key = "parameters";
      bytesize += xde_types.xde_string.size(ref key);
      // Three parameter entries: name, maxF and maxT.
      bytesize += xsm_headers.headerSize3(3);

      key = "name";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_string.size(ref p_name);

      key = "maxF";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_vector3d.size(ref p_maxF);

      key = "maxT";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_vector3d.size(ref p_maxT);


      return bytesize;
    }

    /// <summary>
    /// Returns the bytes written since offset. Because bytecount begins at offset, for offset 0 the
    /// return equals the final cursor, and for offset 16 it is 16 less than the cursor. dest must
    /// have room for size() bytes past offset.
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
      // The count 6 must equal the pairs written below; deserialize does not check it but reads
      // exactly six key/id pairs.
      bytecount += xsm_headers.serializeMapHeader(dest, 6, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "Hx", bytecount);
      // A controller that has not been resolved yet is written as -1, even when m_Hx_id already
      // holds an id from deserialize.
      long Hx_id = (Hx != null) ? Hx.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, Hx_id, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "Hy", bytecount);
      long Hy_id = (Hy != null) ? Hy.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, Hy_id, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "Hz", bytecount);
      long Hz_id = (Hz != null) ? Hz.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, Hz_id, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "Px", bytecount);
      long Px_id = (Px != null) ? Px.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, Px_id, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "Py", bytecount);
      long Py_id = (Py != null) ? Py.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, Py_id, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "Pz", bytecount);
      long Pz_id = (Pz != null) ? Pz.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, Pz_id, bytecount);

      // Serialize the sub_components field

      bytecount += xde_types.xde_string.serialize(dest, "sub_components", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      // Serialize the parameters field

      bytecount += xde_types.xde_string.serialize(dest, "parameters", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 3, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "name", bytecount);

      bytecount += xde_types.xde_string.serialize(dest, p_name, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "maxF", bytecount);

      bytecount += xde_types.xde_vector3d.serialize(dest, p_maxF, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "maxT", bytecount);

      bytecount += xde_types.xde_vector3d.serialize(dest, p_maxT, bytecount);


      return (bytecount - offset);
    }

    /// <summary>
    /// Strictly positional: each key is read into a scratch string and discarded, and map counts go
    /// into n_elements without affecting the reads, so the field order must match serialize.
    /// Returns the bytes consumed from offset.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset)
    {
      int bytecount = offset;

      int n_elements = 0;
      string key = "";

      // Top-level header; its count does not guide parsing.
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      bytecount += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      // References map: six key/id pairs follow, read in the fixed order Hx, Hy, Hz, Px, Py, Pz
      // whatever key names the data carries.
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      string key2 = "";

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      // Only the id field is set; Hx itself keeps its current value until setup_references.
      bytecount += xde_types.xde_ref.deserialize(src, ref m_Hx_id, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_Hy_id, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_Hz_id, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_Px_id, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_Py_id, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_Pz_id, bytecount);

      // Deserialize the sub_components field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Deserialize the parameters field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Parameter values are assigned by position: name, then maxF, then maxT.
      string params_key = "";

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref p_name, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_vector3d.deserialize(src, ref p_maxF, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref params_key, bytecount);

      bytecount += xde_types.xde_vector3d.deserialize(src, ref p_maxT, bytecount);


          return (bytecount - offset);
    }

    /// <summary>
    /// Call after deserialize. Each cast throws InvalidCastException if getComponent returns an
    /// object that is not a UnitJointController; the controllers assigned before that point keep
    /// their new values and the rest stay unchanged. A null return gives a null controller.
    /// </summary>
    public virtual void setup_references() 
    {
      Hx = (UnitJointController)m_client.getComponent(m_Hx_id);
      Hy = (UnitJointController)m_client.getComponent(m_Hy_id);
      Hz = (UnitJointController)m_client.getComponent(m_Hz_id);
      Px = (UnitJointController)m_client.getComponent(m_Px_id);
      Py = (UnitJointController)m_client.getComponent(m_Py_id);
      Pz = (UnitJointController)m_client.getComponent(m_Pz_id);
    }

    /// <summary>
    /// No streamed state: returns zero so the caller's cursor stays at offset.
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
