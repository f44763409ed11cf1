/*
 * Holds an integer variable component and the factory that builds the core variable types from
 * their type strings. The component serializes itself as a five-entry map that nests its Variable
 * parent, and it adds two int parameters. It takes its input value from update_state, which
 * decodes an array header and then one int, and hands that value out through read_input_value. It
 * pushes its output through the client's subscription channel, but only once components are
 * registered and only when the value changes or a send is forced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using almedor;
using almedor.serialization.msgpack;

namespace xde.client.core
{
    /// <summary>
    /// Integer variable whose serialized map nests the base Variable map under the parent key and
    /// adds scale and offset parameters.
    /// </summary>
    public class VariableUInt32 : Variable
    {
      public static string Type { get { return "core/VariableUInt32"; } }
      public override string getType() { return Type; }
      public void FillComponentData(xde_types.component_data data)
      {
        m_xsm_component_data = data;
      }

      /// <summary>
      /// Written and read as the scale then offset parameters, in that order.
      /// </summary>
      public int p_scale= xde_types.xde_int.default_value();
      public int p_offset= xde_types.xde_int.default_value();

      /// <summary>
      /// Channel name for outgoing output values. It is built from the component id in the
      /// constructor, so it changes only if a new instance is created.
      /// </summary>
      private string subscription_key_output_value= "";

      /// <summary>
      /// Last input value decoded by update_state; read_input_value returns it.
      /// </summary>
      private int m_published_input_value= xde_types.xde_int.default_value();
      private bool new_published = false;

      /// <summary>
      /// For example, id 42 gives the key "xsm.core.VariableUInt32.42.subscribe.output_value".
      /// </summary>
      public VariableUInt32(XdeClient client, long id) :base(client, id)
        {
            subscription_key_output_value= "xsm.core.VariableUInt32." + m_id + ".subscribe.output_value";
        }

        public override List<IClientComponent> getSubComponents() {return new List<IClientComponent>();}
        public override List<string> getSubComponentsEntities() {return new List<string>();}

        /// <summary>
        /// The parent entry is costed by Variable's own size(), and the parameters map holds two
        /// int pairs.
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
                // This must stay in step with the base.serialize call in serialize.
                s+= base.size();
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
                // Two parameter pairs follow, scale then offset, which must match the header count
                // written by serialize.
                s+= xsm_headers.headerSize3  (2);
                {
                    string key2= "scale";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_int.size (ref p_scale);
                }
                {
                    string key2= "offset";
                    s+= xde_types.xde_string.size (ref key2);
                    s+= xde_types.xde_int.size (ref p_offset);
                }
            }
            return s;
        }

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
                s+= base.serialize (dest, s);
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
                s+= xsm_headers.serializeMapHeader (dest, 2, s);
                {
                    string key2= "scale";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_int.serialize (dest, p_scale, s);
                }
                {
                    string key2= "offset";
                    s+= xde_types.xde_string.serialize (dest, key2, s);
                    s+= xde_types.xde_int.serialize (dest, p_offset, s);
                }
            }
            return s-offset;
        }

        /// <summary>
        /// Reads by position, as in the other components: keys are discarded, the parent map is
        /// read by Variable, and the two ints fill p_scale then p_offset.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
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
                s+= base.deserialize (src,s);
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
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_int.deserialize (src, ref p_scale, s);
                }
                {
                    string key2= "";
                    s+= xde_types.xde_string.deserialize (src, ref key2, s);
                    s+= xde_types.xde_int.deserialize (src, ref p_offset, s);
                }
            }
            return s-offset;
        }

      /// <summary>
      /// Resolves only what Variable itself references; this class adds no references.
      /// </summary>
      public override void setup_references()
      {
        base.setup_references();
      }

      /// <summary>
      /// Unlike the components that return 0, this consumes an array header followed by one int,
      /// starting at buffer[offset], and returns the number of bytes read so the caller can move
      /// past them.
      /// </summary>
      public override int update_state(byte[] buffer, int offset)
      {
        int s= 0;
        int asize= 0;
        // The array length is read to move past the header but is not checked.
        s+= xsm_headers.deserializeArrayHeader (buffer, offset+s, ref asize);
        // Storing the value here is what makes it visible to read_input_value.
        s+= xde_types.xde_int.deserialize (buffer, ref m_published_input_value, offset+s);
        return s;
      }
      public bool Published
      {
          get { return new_published; }
          set { new_published= value; }
      }

      /// <summary>
      /// Returns the most recent value delivered by update_state, or the int default if none has
      /// arrived yet.
      /// </summary>
      public void read_input_value( ref int value)
      {
        value= m_published_input_value;
      }

      /// <summary>
      /// State used to suppress repeated sends: the first call always sends, and later calls send
      /// only when the value changes or force is set.
      /// </summary>
      private bool output_value_first_write= true;
      private int previous_value_output_value= xde_types.xde_int.default_value();
      /// <summary>
      /// Scratch buffer for copying the value; it is enlarged only when one encoded int would not
      /// fit.
      /// </summary>
      private byte[] clone_output_value= new byte[255];
      /// <summary>
      /// For example, writing 7, then 7, then 8 sends twice: the repeated 7 is skipped unless force
      /// is true.
      /// </summary>
      public void write_output_value(  int value,   bool force= false)
      {
        // Values written before the client has registered its components are dropped, and they do
        // not count as the first write.
        if (!m_client.ComponentsRegistered) {
          return;
        }
        // Checked on every call; once any value has been sent, the first-write flag stays false.
        if (force || value != previous_value_output_value || output_value_first_write) {
          output_value_first_write= false;

          // The value is encoded into the scratch buffer and then decoded into
          // previous_value_output_value, so the stored comparison value is whatever survives that
          // round trip.
          int clone_output_value_len= xde_types.xde_int.size(ref value);
          if (clone_output_value.Length < clone_output_value_len) {
            clone_output_value= new byte[clone_output_value_len];
          }
          xde_types.xde_int.serialize(clone_output_value, value, 0);
          xde_types.xde_int.deserialize(clone_output_value, ref previous_value_output_value, 0);
          // Only values that pass the checks above reach the subscription key.
          m_client.XsmClient.send_subscribe<int>(subscription_key_output_value, value);
        }
      }
    }

  /// <summary>
  /// Maps core variable type strings to new component instances.
  /// </summary>
  public class variablesModuleFactory : IModuleFactory
  {
      /// <summary>
      /// Runs once, before the class is first used, and registers the variable_type serializer with
      /// Registry.
      /// </summary>
      static variablesModuleFactory()
      {
        Registry.Register<xde_types.core.variable_type>(new xde_types.core.xde_variable_type());
      }

      public variablesModuleFactory()
      {
      }

      /// <summary>
      /// Each call creates a new instance, using exact, case-sensitive string comparison against
      /// the twelve type names below.
      /// </summary>
      public IClientComponent createComponent(string type, XdeClient client, long id)
      {
      
        if (type == "core/Variable")
        {
          return new Variable(client, id);
        }
        else if (type == "core/VariableBool")
        {
          return new VariableBool(client, id);
        }
        else if (type == "core/VariableFloat")
        {
          return new VariableFloat(client, id);
        }
        else if (type == "core/VariableDouble")
        {
          return new VariableDouble(client, id);
        }
        else if (type == "core/VariableString")
        {
          return new VariableString(client, id);
        }
        else if (type == "core/VariableInt8")
        {
          return new VariableInt8(client, id);
        }
        else if (type == "core/VariableUInt8")
        {
          return new VariableUInt8(client, id);
        }
        else if (type == "core/VariableInt16")
        {
          return new VariableInt16(client, id);
        }
        else if (type == "core/VariableUInt16")
        {
          return new VariableUInt16(client, id);
        }
        else if (type == "core/VariableDoubleUInt16")
        {
          return new VariableDoubleUInt16(client, id);
        }
        else if (type == "core/VariableInt32")
        {
          return new VariableInt32(client, id);
        }
        else if (type == "core/VariableUInt32")
        {
          return new VariableUInt32(client, id);
        }
        else
        {
          // An unrecognised type string produces null rather than an exception, so callers must
          // check the result.
          return null;
        }
      }
    }
}
