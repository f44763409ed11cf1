/*
 * Minimal client component that carries only its component_data. It serializes the common five-key
 * map with empty parent, references, sub_components and parameters maps. size, serialize and
 * deserialize walk that same fixed layout, and there are no references to resolve and no streamed
 * state to read.
 */
using System.Collections.Generic;
using xde.unity.math;

using almedor;
using almedor.serialization.msgpack;

namespace xde.client.core
{
  public class PositionProvider : IClientComponent
  { 

    protected long m_id;
    protected XdeClient m_client;
    protected int m_client_id;
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }
    public static string Type { get { return "core/PositionProvider"; } }
    public virtual string getType() { return Type; }

    /// <summary>
    /// Replaces the only non-empty value written by serialize, so the result of size changes with
    /// the data passed in.
    /// </summary>
    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

    /// <summary>
    /// Backing field for Published; no method here reads it.
    /// </summary>
    bool new_published = false;

    public PositionProvider(XdeClient client, long id)
    {
      m_client = client;
      m_id = id;
    }

    /// <summary>
    /// Returns a new empty list on each call, since there are no sub-components.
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

      // Apart from component_data, every value is an empty map, so each of the other four keys
      // adds only its string plus a header for count 0.
      bytesize += xsm_headers.headerSize3(5); // map header, 5 elements

      string key = "component_data";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xde_types.xde_component_data.size(ref m_xsm_component_data);

      key = "parent";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      key = "references";

      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      // Size of the sub_components field

      key = "sub_components";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);

      // Size of the parameters field

      key = "parameters";
      bytesize += xde_types.xde_string.size(ref key);
      bytesize += xsm_headers.headerSize3(0);


      return bytesize;
    }

    /// <summary>
    /// Returns the bytes written since offset; dest needs size() free bytes from offset on.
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
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      // Serialize the sub_components field

      bytecount += xde_types.xde_string.serialize(dest, "sub_components", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);

      // Serialize the parameters field

      bytecount += xde_types.xde_string.serialize(dest, "parameters", bytecount);
      bytecount += xsm_headers.serializeMapHeader(dest, 0, bytecount);


      return (bytecount - offset);
    }

    /// <summary>
    /// Keys and map counts are read but not checked, so the input must follow serialize's order
    /// exactly and carry the parent, references, sub_components and parameters maps empty. Any
    /// entries inside them would not be read, and every later read would be shifted.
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

      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);
      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);

      // References map header, read for position only.
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Deserialize the sub_components field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);

      // Deserialize the parameters field

      bytecount += xde_types.xde_string.deserialize(src, ref key, bytecount);
      bytecount += xsm_headers.deserializeMapHeader(src, bytecount, ref n_elements);


      return (bytecount - offset);
    }

    /// <summary>
    /// There are no references, so nothing needs resolving after deserialize.
    /// </summary>
    public virtual void setup_references() 
    {
    }

    /// <summary>
    /// No streamed state: reports zero bytes consumed.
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
