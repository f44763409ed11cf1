/*
 * Defines four client components that describe themselves to the client as a five-entry map of
 * component data, parent, references, sub-components and parameters. size() predicts the byte
 * count of that map, serialize() writes it into a buffer at an offset, and deserialize() reads it
 * back strictly by position in the same order. References to other components travel as numeric
 * ids: serialize writes the referenced object's id, or -1 when it is null, and deserialize only
 * stores the id in an m_..._id field. setup_references() later turns each stored id into an object
 * through XdeClient.getComponent, so it has to run after deserialize. WsToUnitJointPDCoupling
 * nests the whole map of its base WsComponent under its parent entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using almedor;
using almedor.serialization.msgpack;

namespace xde.client.core
{
    /// <summary>
    /// Component with no parent, references, sub-components or parameters; of its five map entries,
    /// only component_data carries a value. HttpGetter points to an instance of it through its
    /// singleton reference.
    /// </summary>
    public class CurlSingleton : IClientComponent
    {
      protected long m_id;
      protected XdeClient m_client;
      protected int m_client_id;
      public  long getId()                   { return m_id; }
      public  int getClientId()              { return m_client_id; }
      public  void setClientId(int id)       { m_client_id= id; }

      public static string Type { get { return "core/CurlSingleton"; } }
      public virtual string getType() { return Type; }
      public void FillComponentData(xde_types.component_data data)
      {
        m_xsm_component_data = data;
      }

      /// <summary>
      /// Opaque component description written first in every map; FillComponentData replaces it,
      /// and deserialize overwrites it.
      /// </summary>
      protected xde_types.component_data m_xsm_component_data= xde_types.xde_component_data.default_value();


      /// <summary>
      /// Backing flag for Published. Nothing in this class reads it; it is only stored and
      /// returned.
      /// </summary>
      private bool new_published = false;
      public CurlSingleton(XdeClient client, long id)
      {
        m_client= client;
        m_id= id;
        
      }

      /// <summary>
      /// A new empty list is returned on each call, so callers may modify it without affecting the
      /// component.
      /// </summary>
      public virtual List<IClientComponent> getSubComponents() {return new List<IClientComponent>();}
      public virtual List<string> getSubComponentsEntities() {return new List<string>();}

      /// <summary>
      /// Must add up exactly the pieces serialize writes, in the same order; if the two drift
      /// apart, a buffer sized from this value will be too small or will leave unused bytes.
      /// </summary>
      public virtual int size()
      {
          int s= 0;
          // Five is the number of key/value pairs that follow, and it has to match the header
          // serialize writes.
          s+= xsm_headers.headerSize3  (5);
          {
              string key= "component_data";
              s+= xde_types.xde_string.size (ref key);
              s+= xde_types.xde_component_data.size (ref m_xsm_component_data);
          }
          {
              string key= "parent";
              s+= xde_types.xde_string.size (ref key);
              // Parent, references, sub_components and parameters are each costed as an empty map
              // header.
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "references";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "sub_components";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "parameters";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          return s;
      }

      /// <summary>
      /// Writes at dest[offset] and returns the number of bytes written, not the end position. For
      /// example, with offset 10 and a 40-byte map, s ends at 50 and 40 is returned. dest must
      /// already hold at least size() bytes from offset onward.
      /// </summary>
      public virtual int serialize(byte[] dest, int offset)
      {
          int s= offset;
          // Each helper returns the count of bytes it wrote, and that count advances s to the
          // start of the next item.
          s+= xsm_headers.serializeMapHeader (dest, 5, s);
          {
              string key= "component_data";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xde_types.xde_component_data.serialize (dest, m_xsm_component_data, s);
          }
          {
              string key= "parent";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "references";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "sub_components";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "parameters";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          return s-offset;
      }

      /// <summary>
      /// Reads the layout serialize writes. Keys are read into a scratch variable and never
      /// compared, and mapSize is never checked, so the entries must arrive in exactly this order
      /// and count. It returns the number of bytes consumed.
      /// </summary>
      public virtual int deserialize(byte[] src, int offset)
      {
          int s= offset;
          int mapSize= 0;
          string key= "";
          // The header only moves the cursor forward; the five entries that follow are read
          // without checking the count it reports.
          s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          {
              // The key text is discarded; the value is assigned purely by its position in the
              // map.
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xde_types.xde_component_data.deserialize (src, ref m_xsm_component_data, s);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          return s-offset;
      }

      /// <summary>
      /// Nothing to resolve, because this component holds no references.
      /// </summary>
      public virtual void setup_references()
      {
      }

      /// <summary>
      /// Returning 0 tells the caller that no bytes of buffer were consumed, because this component
      /// has no published state.
      /// </summary>
      public virtual int update_state(byte[] buffer, int offset)
      {
        return 0;
      }
      public bool Published
      {
          get { return new_published; }
          set { new_published= value; }
      }
    }

  /// <summary>
  /// Component with one string parameter, url, and one reference, singleton, pointing to a
  /// CurlSingleton.
  /// </summary>
  public class HttpGetter : IClientComponent
  {
      /// <summary>
      /// Resolved object for the singleton reference. It stays null until setup_references runs and
      /// is written as id -1 while null.
      /// </summary>
      public CurlSingleton singleton = null;
      protected long m_id;
      protected XdeClient m_client;
      protected int m_client_id;
      public  long getId()                   { return m_id; }
      public  int getClientId()              { return m_client_id; }
      public  void setClientId(int id)       { m_client_id= id; }

      public static string Type { get { return "core/HttpGetter"; } }
      public virtual string getType() { return Type; }
      public void FillComponentData(xde_types.component_data data)
      {
        m_xsm_component_data = data;
      }

      /// <summary>
      /// Written and read under the parameters key url.
      /// </summary>
      public string p_url= xde_types.xde_string.default_value();
      protected xde_types.component_data m_xsm_component_data= xde_types.xde_component_data.default_value();

      /// <summary>
      /// Id read by deserialize and kept until setup_references looks it up; -1 until a map has
      /// been read.
      /// </summary>
      public long m_singleton_id = -1;

      private bool new_published = false;
      /// <summary>
      /// The singleton object is left unset here; it is only filled in by setup_references after
      /// deserialize.
      /// </summary>
      public HttpGetter(XdeClient client, long id)
      {
        m_client= client;
        m_id= id;
        singleton= null;
      }

      public virtual List<IClientComponent> getSubComponents() {return new List<IClientComponent>();}
      public virtual List<string> getSubComponentsEntities() {return new List<string>();}

      /// <summary>
      /// Same five entries as CurlSingleton, but references holds one pair (singleton) and
      /// parameters holds one pair (url), so both headers are costed for one entry.
      /// </summary>
      public virtual int size()
      {
          int s= 0;
          s+= xsm_headers.headerSize3  (5);
          {
              string key= "component_data";
              s+= xde_types.xde_string.size (ref key);
              s+= xde_types.xde_component_data.size (ref m_xsm_component_data);
          }
          {
              string key= "parent";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "references";
              s+= xde_types.xde_string.size (ref key);
              // The header count of 1 must equal the number of pairs that follow it, here just
              // singleton.
              s+= xsm_headers.headerSize3  (1);
              {
                  string key2= "singleton";
                  s+= xde_types.xde_string.size (ref key2);
                  // A null reference is costed as id -1, which is the same value serialize writes,
                  // so the two sizes agree.
                  long id= (singleton != null) ? (long) singleton.getId() : -1;
                  s+= xde_types.xde_ref.size (ref id);
              }
          }
          {
              string key= "sub_components";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "parameters";
              s+= xde_types.xde_string.size (ref key);
              // One parameter pair follows: the key url and the current p_url string.
              s+= xsm_headers.headerSize3  (1);
              {
                  string key2= "url";
                  s+= xde_types.xde_string.size (ref key2);
                  s+= xde_types.xde_string.size (ref p_url);
              }
          }
          return s;
      }

      /// <summary>
      /// Writes the singleton reference as its component id, not as a nested object, and url as the
      /// only parameter.
      /// </summary>
      public virtual int serialize(byte[] dest, int offset)
      {
          int s= offset;
          s+= xsm_headers.serializeMapHeader (dest, 5, s);
          {
              string key= "component_data";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xde_types.xde_component_data.serialize (dest, m_xsm_component_data, s);
          }
          {
              string key= "parent";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "references";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 1, s);
              {
                  string key2= "singleton";
                  s+= xde_types.xde_string.serialize (dest, key2, s);
                  // getId() is already a long, so the cast has no effect; -1 marks a missing
                  // singleton on the wire.
                  long l= (singleton != null) ? (long) singleton.getId() : -1;
                  s+= xde_types.xde_ref.serialize (dest, l, s);
              }
          }
          {
              string key= "sub_components";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "parameters";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 1, s);
              {
                  string key2= "url";
                  s+= xde_types.xde_string.serialize (dest, key2, s);
                  s+= xde_types.xde_string.serialize (dest, p_url, s);
              }
          }
          return s-offset;
      }

      /// <summary>
      /// The referenced id goes into m_singleton_id rather than into singleton; the object is only
      /// looked up later, in setup_references.
      /// </summary>
      public virtual int deserialize(byte[] src, int offset)
      {
          int s= offset;
          int mapSize= 0;
          string key= "";
          s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xde_types.xde_component_data.deserialize (src, ref m_xsm_component_data, s);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
              {
                  string key2= "";
                  s+= xde_types.xde_string.deserialize (src, ref key2, s);
                  // Only the id is stored here; the singleton field keeps its old value until
                  // setup_references runs.
                  s+= xde_types.xde_ref.deserialize (src, ref m_singleton_id, s);
              }
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
              {
                  string key2= "";
                  s+= xde_types.xde_string.deserialize (src, ref key2, s);
                  // The parameter value overwrites p_url whatever key text precedes it.
                  s+= xde_types.xde_string.deserialize (src, ref p_url, s);
              }
          }
          return s-offset;
      }

      /// <summary>
      /// Turns the id read by deserialize into an object through the client. The cast throws
      /// InvalidCastException if that id belongs to a component of another type, so this must run
      /// after deserialize and after the referenced component has been created.
      /// </summary>
      public virtual void setup_references()
      {
          singleton = (CurlSingleton) m_client.getComponent(m_singleton_id);
      }

      /// <summary>
      /// Returns 0, meaning no bytes of buffer are consumed.
      /// </summary>
      public virtual int update_state(byte[] buffer, int offset)
      {
        return 0;
      }
      public bool Published
      {
          get { return new_published; }
          set { new_published= value; }
      }
  }

    /// <summary>
    /// Component with the same empty five-entry layout as CurlSingleton. Its methods are virtual so
    /// that WsToUnitJointPDCoupling can nest this map inside its own.
    /// </summary>
    public class WsComponent : IClientComponent
    {
      protected long m_id;
      protected XdeClient m_client;
      protected int m_client_id;
      public  long getId()                   { return m_id; }
      public  int getClientId()              { return m_client_id; }
      public  void setClientId(int id)       { m_client_id= id; }

      public static string Type { get { return "core/WsComponent"; } }
      public virtual string getType() { return Type; }
      public void FillComponentData(xde_types.component_data data)
      {
        m_xsm_component_data = data;
      }

      protected xde_types.component_data m_xsm_component_data= xde_types.xde_component_data.default_value();


      private bool new_published = false;
      public WsComponent(XdeClient client, long id)
      {
        m_client= client;
        m_id= id;
        
      }

      public virtual List<IClientComponent> getSubComponents() {return new List<IClientComponent>();}
      public virtual List<string> getSubComponentsEntities() {return new List<string>();}

      /// <summary>
      /// Used by the derived class as the size of its parent entry, so any change here also changes
      /// the derived class's total.
      /// </summary>
      public virtual int size()
      {
          int s= 0;
          s+= xsm_headers.headerSize3  (5);
          {
              string key= "component_data";
              s+= xde_types.xde_string.size (ref key);
              s+= xde_types.xde_component_data.size (ref m_xsm_component_data);
          }
          {
              string key= "parent";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "references";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "sub_components";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          {
              string key= "parameters";
              s+= xde_types.xde_string.size (ref key);
              s+= xsm_headers.headerSize3  (0);
          }
          return s;
      }

      /// <summary>
      /// Called by the derived class's serialize to write the parent entry at the derived class's
      /// current cursor.
      /// </summary>
      public virtual int serialize(byte[] dest, int offset)
      {
          int s= offset;
          s+= xsm_headers.serializeMapHeader (dest, 5, s);
          {
              string key= "component_data";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xde_types.xde_component_data.serialize (dest, m_xsm_component_data, s);
          }
          {
              string key= "parent";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "references";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "sub_components";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          {
              string key= "parameters";
              s+= xde_types.xde_string.serialize (dest, key, s);
              s+= xsm_headers.serializeMapHeader (dest, 0, s);
          }
          return s-offset;
      }

      /// <summary>
      /// Called by the derived class's deserialize, which adds the count this returns to its own
      /// cursor.
      /// </summary>
      public virtual int deserialize(byte[] src, int offset)
      {
          int s= offset;
          int mapSize= 0;
          string key= "";
          s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xde_types.xde_component_data.deserialize (src, ref m_xsm_component_data, s);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          {
              s+= xde_types.xde_string.deserialize (src, ref key, s);
              s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
          }
          return s-offset;
      }

      public virtual void setup_references()
      {
      }

      /// <summary>
      /// Returns 0, meaning no bytes of buffer are consumed.
      /// </summary>
      public virtual int update_state(byte[] buffer, int offset)
      {
        return 0;
      }
      public bool Published
      {
          get { return new_published; }
          set { new_published= value; }
      }
    }

    /// <summary>
    /// Derived component with eight parameters and two references (an HttpGetter and a
    /// UnitJointController). Its map carries the full WsComponent map under the parent key.
    /// </summary>
    public class WsToUnitJointPDCoupling : WsComponent
    {
        public static string Type { get { return "core/WsToUnitJointPDCoupling"; } }
        public override string getType() { return Type; }
        /// <summary>
        /// Because this method is not virtual, the class's own version runs only when the caller
        /// holds a WsToUnitJointPDCoupling reference; both versions write the same inherited field.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The eight parameter values, written and read in the order they are declared here: two
        /// strings, four doubles, a bool and a double.
        /// </summary>
        public string p_desired_position_pointer= xde_types.xde_string.default_value();
        public string p_desired_velocity_pointer= xde_types.xde_string.default_value();
        public double p_desired_position_scale= xde_types.xde_double.default_value();
        public double p_desired_velocity_scale= xde_types.xde_double.default_value();
        public double p_desired_position_offset= xde_types.xde_double.default_value();
        public double p_desired_velocity_offset= xde_types.xde_double.default_value();
        public bool p_use_nearest_position= xde_types.xde_bool.default_value();
        public double p_position_amplitude= xde_types.xde_double.default_value();

        /// <summary>
        /// Resolved references; both stay null until setup_references runs and are written as id -1
        /// while null.
        /// </summary>
        public HttpGetter httpGetter = null;
        public UnitJointController controller = null;

        /// <summary>
        /// Ids filled in by deserialize and consumed by setup_references; both are -1 until a map
        /// has been read.
        /// </summary>
        public long m_httpGetter_id = -1;
        public long m_controller_id = -1;


        /// <summary>
        /// This flag and the Published property below are separate from the base class's; which one
        /// a caller reaches depends on the static type it uses.
        /// </summary>
        private bool new_published = false;
        public WsToUnitJointPDCoupling(XdeClient client, long id) : base(client, id)
        {
            httpGetter = null;
            controller = null;
            
        }

        /// <summary>
        /// Overrides the base lists with new empty lists, so this component reports no
        /// sub-components either.
        /// </summary>
        public override List<IClientComponent> getSubComponents() {return new List<IClientComponent>();}
        public override List<string> getSubComponentsEntities() {return new List<string>();}

        /// <summary>
        /// Adds up the same pieces serialize writes: the parent entry is costed by base.size(),
        /// references as two ids, and parameters as eight key/value pairs.
        /// </summary>
        public override int size()
        {
            int s= 0;
            s+= xsm_headers.headerSize3  (5);
            {
                string key= "component_data";
                s+= xde_types.xde_string.size (ref key);
                s+= xde_types.xde_component_data.size (ref m_xsm_component_data);
            }
            {
                string key= "parent";
                s+= xde_types.xde_string.size (ref key);
                // The parent entry is the base class's complete five-entry map, which includes a
                // second copy of component_data.
                s+= base.size();
            }
            {
                string key= "references";
                s+= xde_types.xde_string.size (ref key);
                // Two reference pairs follow, httpGetter then controller, and this count must
                // match the number of blocks below.
                s+= xsm_headers.headerSize3  (2);
                {
                    string key2= "httpGetter";
                    s+= xde_types.xde_string.size (ref key2);
                    long id= (httpGetter != null) ? (long) httpGetter.getId() : -1;
                    s+= xde_types.xde_ref.size (ref id);
                }
                {
                    string key2= "controller";
                    s+= xde_types.xde_string.size (ref key2);
                    long id= (controller != null) ? (long) controller.getId() : -1;
                    s+= xde_types.xde_ref.size (ref id);
                }
            }
            {
                string key= "sub_components";
                s+= xde_types.xde_string.size (ref key);
                s+= xsm_headers.headerSize3  (0);
            }
            {
                string key= "parameters";
                s+= xde_types.xde_string.size (ref key);
                // Eight parameter pairs follow; adding or removing a parameter means changing this
                // count here, in serialize, and in deserialize together.
                s+= xsm_headers.headerSize3  (8);
                {
                    string key2= "desired_position_pointer";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_string.size (ref p_desired_position_pointer);
                }
                {
                    string key2= "desired_velocity_pointer";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_string.size (ref p_desired_velocity_pointer);
                }
                {
                    string key2= "desired_position_scale";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_double.size (ref p_desired_position_scale);
                }
                {
                    string key2= "desired_velocity_scale";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_double.size (ref p_desired_velocity_scale);
                }
                {
                    string key2= "desired_position_offset";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_double.size (ref p_desired_position_offset);
                }
                {
                    string key2= "desired_velocity_offset";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_double.size (ref p_desired_velocity_offset);
                }
                {
                    string key2= "use_nearest_position";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_bool.size (ref p_use_nearest_position);
                }
                {
                    string key2= "position_amplitude";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_double.size (ref p_position_amplitude);
                }
            }
            return s;
        }

        /// <summary>
        /// Writes the class's own five entries, with the base map embedded as the parent value, and
        /// returns the bytes written from offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int s= offset;
            s+= xsm_headers.serializeMapHeader (dest, 5, s);
            {
                string key= "component_data";
                s+= xde_types.xde_string.serialize (dest, key, s);
                s+= xde_types.xde_component_data.serialize (dest, m_xsm_component_data, s);
            }
            {
                string key= "parent";
                s+= xde_types.xde_string.serialize (dest, key, s);
                // base.serialize writes at the current cursor and returns its own byte count,
                // which moves s past the nested map.
                s+= base.serialize (dest, s);
            }
            {
                string key= "references";
                s+= xde_types.xde_string.serialize (dest, key, s);
                // References are written as ids, -1 for any one that is still null.
                s+= xsm_headers.serializeMapHeader (dest, 2, s);
                {
                    string key2= "httpGetter";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    long l= (httpGetter != null) ? (long) httpGetter.getId() : -1;
                    s+= xde_types.xde_ref.serialize (dest, l, s);
                }
                {
                    string key2= "controller";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    long l= (controller != null) ? (long) controller.getId() : -1;
                    s+= xde_types.xde_ref.serialize (dest, l, s);
                }
            }
            {
                string key= "sub_components";
                s+= xde_types.xde_string.serialize (dest, key, s);
                s+= xsm_headers.serializeMapHeader (dest, 0, s);
            }
            {
                string key= "parameters";
                s+= xde_types.xde_string.serialize (dest, key, s);
                // Parameter pairs are written in the same order that deserialize assigns them.
                s+= xsm_headers.serializeMapHeader (dest, 8, s);
                {
                    string key2= "desired_position_pointer";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_string.serialize (dest, p_desired_position_pointer, s);
                }
                {
                    string key2= "desired_velocity_pointer";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_string.serialize (dest, p_desired_velocity_pointer, s);
                }
                {
                    string key2= "desired_position_scale";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_double.serialize (dest, p_desired_position_scale, s);
                }
                {
                    string key2= "desired_velocity_scale";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_double.serialize (dest, p_desired_velocity_scale, s);
                }
                {
                    string key2= "desired_position_offset";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_double.serialize (dest, p_desired_position_offset, s);
                }
                {
                    string key2= "desired_velocity_offset";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_double.serialize (dest, p_desired_velocity_offset, s);
                }
                {
                    string key2= "use_nearest_position";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_bool.serialize (dest, p_use_nearest_position, s);
                }
                {
                    string key2= "position_amplitude";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_double.serialize (dest, p_position_amplitude, s);
                }
            }
            return s-offset;
        }

        /// <summary>
        /// Reads positionally, in the same way as the base class. Keys are discarded and counts are
        /// not checked, so the byte layout must come from this class's serialize.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int s= offset;
            int mapSize= 0;
            string key= "";
            s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
            {
                s+= xde_types.xde_string.deserialize (src, ref key, s);
                // This value is overwritten a few lines later, when base.deserialize reads the
                // parent's component_data into the same field, so the parent's copy is the one
                // that is kept.
                s+= xde_types.xde_component_data.deserialize (src, ref m_xsm_component_data, s);
            }
            {
                s+= xde_types.xde_string.deserialize (src, ref key, s);
                // The nested base map is read in place, and its byte count moves the cursor past
                // it.
                s+= base.deserialize (src,s);
            }
            {
                s+= xde_types.xde_string.deserialize (src, ref key, s);
                s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    // Like controller below, only the id is stored; the objects are looked up
                    // later in setup_references.
                    s+= xde_types.xde_ref.deserialize (src, ref m_httpGetter_id, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_ref.deserialize (src, ref m_controller_id, s);
                }
            }
            {
                s+= xde_types.xde_string.deserialize (src, ref key, s);
                s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
            }
            {
                s+= xde_types.xde_string.deserialize (src, ref key, s);
                // Values are assigned to the eight fields by position; a stream with its pairs in
                // a different order would fill the wrong fields.
                s+= xsm_headers.deserializeMapHeader (src, s, ref mapSize);
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_string.deserialize (src, ref p_desired_position_pointer, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_string.deserialize (src, ref p_desired_velocity_pointer, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_double.deserialize (src, ref p_desired_position_scale, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_double.deserialize (src, ref p_desired_velocity_scale, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_double.deserialize (src, ref p_desired_position_offset, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_double.deserialize (src, ref p_desired_velocity_offset, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_bool.deserialize (src, ref p_use_nearest_position, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_double.deserialize (src, ref p_position_amplitude, s);
                }
            }
            return s-offset;
        }

        /// <summary>
        /// The base call resolves nothing for WsComponent. Either cast throws if its id belongs to
        /// a component of another type, so this runs after deserialize and after both targets
        /// exist.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            httpGetter = (HttpGetter) m_client.getComponent(m_httpGetter_id);
            controller = (UnitJointController) m_client.getComponent(m_controller_id);
        }

        /// <summary>
        /// Returns 0, meaning no bytes of buffer are consumed.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }
        public bool Published
        {
            get { return new_published; }
            set { new_published= value; }
        }
    }
}
