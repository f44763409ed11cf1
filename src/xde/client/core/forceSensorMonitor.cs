/*
 * Client-side monitor tied to one ForceSensor. It serializes its description as the same five-key
 * map, with a single force_sensor reference and no parameters, and keeps the latest wrench
 * streamed to it. deserialize stores only the sensor id, and setup_references resolves that id to
 * the ForceSensor object. update_state parses an array header and a wrench from a state buffer,
 * and read_wrench hands back the most recent value.
 */
using System.Collections.Generic;
using xde.unity.math;

using almedor;
using almedor.serialization.msgpack;

namespace xde.client.core
{
  public class ForceSensorMonitor : IClientComponent
  {
    /// <summary>
    /// Null until setup_references runs or it is assigned directly; size and serialize write its
    /// id, or -1 when null.
    /// </summary>
    public ForceSensor force_sensor;

    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }
    public static string Type { get { return "core/ForceSensorMonitor"; } }
    public virtual string getType() { return Type; }

    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
    public long m_force_sensor_id = -1;
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

    bool new_published = false;

    /// <summary>
    /// Last wrench read by update_state; it starts at the default wrench value and is replaced on
    /// each update.
    /// </summary>
    private Wrench m_published_wrench = xde_types.xde_wrenchd.default_value();

    public ForceSensorMonitor(XdeClient client, long id)
    {
      m_client = client;
      m_id = id;
      force_sensor = null;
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

      bytesize += xsm_headers.headerSize3(5); // map header, 5 elements

      string key = "component_data";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_component_data.size(ref m_xsm_component_data);

      key = "parent";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      key = "references";

      bytesize += xde_types.xde_string.size(ref key);
      // One reference entry, the force_sensor pair below; size and serialize must agree on this
      // count.
      bytesize += xsm_headers.headerSize3(1);

      key = "force_sensor";

      bytesize += xde_types.xde_string.size(ref key);
      long force_sensor_id = (force_sensor != null) ? force_sensor.getId() : -1;
      bytesize += xde_types.xde_ref.size(ref force_sensor_id);

      // Size of the sub_components field

      key = "sub_components";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      // Size of the parameters field

      key = "parameters";
      bytesize += xde_types.xde_string.size(ref key);
      // Empty parameters map: only its key and header contribute bytes.
      bytesize += xsm_headers.headerSize3(0);


      return bytesize;
    }

    public virtual int serialize(byte[] dest, int offset)
    {
      int bytecount = offset;

      // Key order here must match deserialize, which reads purely by position.
      bytecount += xsm_headers.serializeMapHeader(dest, 5, bytecount); // map header, 5 elements

      bytecount += xde_types.xde_string.serialize(dest, "component_data", bytecount);
      bytecount += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "parent", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "references", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 1, bytecount);

      bytecount += xde_types.xde_string.serialize(dest, "force_sensor", bytecount);
      long force_sensor_id = (force_sensor != null) ? force_sensor.getId() : -1;
      bytecount += xde_types.xde_ref.serialize(dest, force_sensor_id, bytecount);

      // Serialize the sub_components field

      bytecount += xde_types.xde_string.serialize(dest, "sub_components", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      // Serialize the parameters field

      bytecount += xde_types.xde_string.serialize(dest, "parameters", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);


      return (bytecount - offset);
    }

    public virtual int deserialize(byte[] src, int offset)
    {
      int bytecount = offset;

      int n_elements = 0;
      string key = "";

      // The top-level count is read but not used; parsing assumes component_data comes first.
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      bytecount += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, bytecount);

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      // References map header; the single force_sensor key is then read into key2 and skipped, and
      // its id is kept in m_force_sensor_id.
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      string key2 = "";

      bytecount += xde_types.xde_string.deserialize(src, ref key2, bytecount);

      bytecount += xde_types.xde_ref.deserialize(src, ref m_force_sensor_id, bytecount);

      // Deserialize the sub_components field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Deserialize the parameters field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);


      return (bytecount - offset);
    }

    public virtual void setup_references() 
    {
      // Throws InvalidCastException if the id resolves to a component that is not a ForceSensor; a
      // null lookup leaves force_sensor null.
      force_sensor = (ForceSensor)m_client.getComponent(m_force_sensor_id);
    }

    /// <summary>
    /// Unlike deserialize, bytecount starts at 0 and each read uses offset + bytecount, so the
    /// returned value is still the bytes consumed. The array length read into buffer_size does not
    /// change what is read: exactly one wrench follows the header.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
      int bytecount = 0;

      int buffer_size = 0; 

      bytecount += xsm_headers.deserializeArrayHeader(buffer, offset + bytecount, ref buffer_size); 
      bytecount += xde_types.xde_wrenchd.deserialize(buffer, ref m_published_wrench, offset + bytecount);

      return bytecount;
    }

    public bool Published
    {
      get { return new_published; }
      set { new_published = value; }
    }
    /// <summary>
    /// Returns the wrench stored by the latest update_state, or the default value if no update has
    /// arrived yet.
    /// </summary>
    public void read_wrench(ref Wrench value)
    {
      value = m_published_wrench;
    }
  }
}
