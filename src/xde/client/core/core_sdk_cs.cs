/*
 * Defines client-side variable components that each carry one typed value (bool, float, double,
 * string or int) in and out through an owning XdeClient. Each class writes its configuration as a
 * map through size, serialize and deserialize, and those three methods must list the same keys in
 * the same order. Every subclass nests the base class's full map under its "parent" key. At run
 * time update_state decodes an incoming value into a cached field that read_input_value hands out.
 * write_output_value sends outgoing values through the client's XsmClient under a per-instance
 * subscription key and skips a value equal to the last one sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using xcom = xde_types;
using xtyp = xde_types;

namespace xde.client.core
{
	/// <summary>
	/// Root of the variable hierarchy. It holds the identity and component data and serializes a
	/// five-key map whose last four values are empty maps; subclasses embed this map as their
	/// "parent" value and override the virtual members.
	/// </summary>
	public class Variable : IClientComponent
    {
	    /// <summary>
	    /// Identifier passed to the constructor. Each subclass builds its subscription key from it
	    /// once in its constructor, so a later change to this field would not reach that key.
	    /// </summary>
	    protected Int64 m_id;
		/// <summary>
		/// Owning client; subclasses read its ComponentsRegistered flag and use its XsmClient when
		/// sending output values.
		/// </summary>
		protected XdeClient m_client;

		/// <summary>
		/// A separate integer id that only setClientId changes; it is independent of m_id and
		/// starts at 0.
		/// </summary>
		protected int m_client_id;

		public Int64 getId(){
			return m_id;
		}
		public int getClientId(){
			return m_client_id;
		}
		public void setClientId(int id){
			m_client_id=id;
		}
		/// <summary>
		/// Static type tag. Each subclass hides it with its own new static Type, so code holding a
		/// Variable reference must call the virtual getType to get the tag of the runtime class.
		/// </summary>
		public static string Type{
			get{
				return "core/Variable";
			}
		}

		/// <summary>
		/// Overridden in every subclass to return that subclass's own tag, such as
		/// "core/VariableFloat".
		/// </summary>
		public virtual string getType(){
			return Type;
		}

	    /// <summary>
	    /// Replaces the component data wholesale, and the next size or serialize call writes the
	    /// new data. Each subclass declares a non-virtual copy that assigns this same protected
	    /// field, so the result is the same whichever version the static type selects.
	    /// </summary>
	    public void FillComponentData(xcom.component_data data)
	    {
		    this.m_xsm_component_data = data;
	    }

	    /// <summary>
	    /// Starts at the library default, so size and serialize work before FillComponentData or
	    /// deserialize has run.
	    /// </summary>
	    protected xcom.component_data m_xsm_component_data = xcom.xde_component_data.default_value();

        /// <summary>
        /// Stores only the client and id; the component data keeps its default until it is filled
        /// or deserialized.
        /// </summary>
        public Variable(XdeClient client, Int64 id){
	        m_client = client;
	        m_id=id;
        }
        /// <summary>
        /// Returns a new empty list on each call, so a caller may add to the result without
        /// changing the component.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents(){
	        var subComps = new List<IClientComponent> {

	        };
	        return subComps;
        }
        /// <summary>
        /// Also returns a fresh empty list each time; no entity names are reported.
        /// </summary>
        public virtual List<string> getSubComponentsEntities(){
	        var subCompsEntities = new List<string> {

	        };
	        return subCompsEntities;
        }
	    /// <summary>
	    /// Predicts the exact byte count that serialize writes: one map header for 5 entries, then
	    /// each key's encoded string size plus its value's size, with the last four values counted
	    /// as empty maps through headerSize3(0). This sum must stay in step with serialize, because
	    /// a key added to one method and not the other makes callers size their buffer wrongly.
	    /// </summary>
	    public virtual int size(){
		    int dSz = 0 ;
		    dSz+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string key;
		    key = "component_data";
			dSz+=xtyp.xde_string.size(ref key)+xcom.xde_component_data.size(ref m_xsm_component_data);
		    key = "parent";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "references";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "sub_components";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "parameters";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    return dSz;
	    }
	    // 1.serialise
	    public virtual int serialize(byte[] dest, int offset)
	    {
		    // Writes the map starting at offset and returns the number of bytes written, not the
		    // end position; for offset 10 and a 40-byte map, dPos ends at 50 and 40 is returned. A
		    // C# array cannot grow, so dest must already have room for size() bytes from offset.
		    int dPos = offset;
		    // The entry count 5 must equal the number of key/value pairs written below.
		    dPos += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,dPos);
            string key;
		    key = "component_data";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xcom.xde_component_data.serialize(dest,m_xsm_component_data, dPos);
		    key = "parent";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			// At this level, parent, references, sub_components and parameters are all written as
			// maps with zero entries.
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "references";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "sub_components";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "parameters";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    return dPos-offset;
		}
		// 3.deserialise
	    public virtual int deserialize(byte[] src, int offset)
	    {
		    // Reads fields strictly by position. Each key string goes into keyD and is then
		    // overwritten without being compared, and the entry count read into len is never
		    // checked, so the input must hold the five entries in exactly the order serialize
		    // writes them. Returns the bytes consumed from offset.
		    int dPos = offset;
		    int len=0;
		    string keyD="";
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// Overwrites the component data with the decoded value.
			dPos+=xcom.xde_component_data.deserialize(src,ref m_xsm_component_data, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// For each of the four remaining values only the map header is consumed, and no
			// entries are read after it; serialize always writes zero entries there.
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
		    return dPos-offset;
		}
		// 4.setup_references
		public virtual void setup_references()
		{
		    
		}
		// 5.update_state
	    public virtual int update_state(byte[] buffer, int offset)
	    {
		    // The base carries no value, so it consumes nothing and reports 0 bytes.
		    return 0;
	    }
	    /// <summary>
	    /// Backing field for Published. Each subclass declares its own field and property with
	    /// these same names, which hide these members rather than override them.
	    /// </summary>
	    private bool new_published;

	    /// <summary>
	    /// This property is not virtual. A reference typed as Variable reaches this flag even when
	    /// the object is a subclass, while a subclass-typed reference reaches the subclass's
	    /// separate flag, so the two flags can differ for one object.
	    /// </summary>
	    public bool Published
	    {
		    get { return new_published; }
		    set { new_published = value; }
	    }
    }
    /// <summary>
    /// Variable carrying a bool, with a single configuration parameter, negate.
    /// </summary>
    public class VariableBool : Variable
    {
        /// <summary>
        /// Name of the channel for outgoing values; it is fixed at construction.
        /// </summary>
        string subscription_key_output_value;
          
        /// <summary>
        /// Configuration parameter that deserialize fills and serialize writes under the "negate"
        /// key. It is public, so it can also be set directly before serializing.
        /// </summary>
        public bool p_negate=xtyp.xde_bool.default_value();
        /// <summary>
        /// Latest value decoded by update_state; read_input_value copies it out.
        /// </summary>
        bool m_published_input_value = xtyp.xde_bool.default_value();
        /// <summary>
        /// Makes the first sent call go out even when the value equals the default held in
        /// previous_value_output_value.
        /// </summary>
        bool output_value_first_write = true;
        /// <summary>
        /// Last value sent, stored in the form it takes after a serialize/deserialize round trip;
        /// later calls compare against this form.
        /// </summary>
        bool previous_value_output_value = xtyp.xde_bool.default_value();
        /// <summary>
        /// Scratch buffer for that round trip. It starts at 255 bytes, is replaced by a larger
        /// array when a value's encoded size exceeds its length, and is never shrunk.
        /// </summary>
        byte[] clone_output_value = new byte[255];
        public VariableBool(XdeClient client, Int64 id)
            : base(client, id)
        {
	        // For id 42 the key reads "xsm.core.VariableBool.42.subscribe.output_value".
	        subscription_key_output_value = "xsm.core.VariableBool." + m_id + ".subscribe.output_value";
        }
        /// <summary>
        /// Hides Variable.Type and is reached only through the class name or through getType.
        /// </summary>
        public new static string Type
        {
            get
            {
                return "core/VariableBool";
            }
        }
        public override string getType()
        {
            return Type;
        }

	    public void FillComponentData(xcom.component_data data)
	    {
		    this.m_xsm_component_data = data;
	    }
        
        public override List<IClientComponent> getSubComponents()
        {
	        var subComps = new List<IClientComponent> {
	        };
	        return subComps;
        }
        public override List<string> getSubComponentsEntities()
        {
	        var subCompsEntities = new List<string> {

	        };
	        return subCompsEntities;
        }
	    /// <summary>
	    /// Uses the base layout, except that "parent" holds the whole base map (base.size()) and
	    /// "parameters" is a one-entry map holding negate. The resulting shape is {component_data,
	    /// parent: {component_data, parent: {}, references: {}, sub_components: {}, parameters:
	    /// {}}, references: {}, sub_components: {}, parameters: {negate}}.
	    /// </summary>
	    public override int size(){
		    int dSz = 0 ;
		    dSz+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string key;
		    key = "component_data";
			dSz+=xtyp.xde_string.size(ref key)+xcom.xde_component_data.size(ref m_xsm_component_data);
		    key = "parent";
			// base.size() counts a second copy of m_xsm_component_data, because the base map
			// serializes the same field again.
			dSz+=xtyp.xde_string.size(ref key)+base.size();
		    key = "references";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "sub_components";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "parameters";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(1);
		    key = "negate";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_bool.size(ref p_negate);
		    return dSz;
	    }
	    // 1.serialise
	    public override int serialize(byte[] dest, int offset)
	    {
		    // Writes in the same order that size() counts. The byte count returned for the nested
		    // base map advances dPos, so the remaining keys land directly after it.
		    int dPos = offset;
		    dPos += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,dPos);
            string key;
		    key = "component_data";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xcom.xde_component_data.serialize(dest,m_xsm_component_data, dPos);
		    key = "parent";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			// base.serialize receives the current dPos as its offset and returns only its own
			// length, which keeps the running position correct.
			dPos+=base.serialize(dest,dPos);
		    key = "references";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "sub_components";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "parameters";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			// The entry count 1 must match the single negate pair that follows.
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,1,dPos);
		    key = "negate";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_bool.serialize(dest,p_negate, dPos);
		    return dPos-offset;
		}
		// 3.deserialise
	    public override int deserialize(byte[] src, int offset)
	    {
		    // Positional reader that mirrors serialize. Keys are skipped without being compared,
		    // and base.deserialize decodes the inner base map.
		    int dPos = offset;
		    int len=0;
		    string keyD="";
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xcom.xde_component_data.deserialize(src,ref m_xsm_component_data, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// The nested map also holds component_data, so this call overwrites the value decoded
			// two reads earlier; for input written by serialize, both copies are equal.
			dPos+=base.deserialize(src,dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// Reads the one-entry parameters header; the key and the bool after it are then taken
			// by position.
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xtyp.xde_bool.deserialize(src,ref p_negate, dPos);
		    return dPos-offset;
		}
		// 4.setup_references
		public override void setup_references()
		{
		    // Adds nothing of its own; the base version has an empty body.
		    base.setup_references();
		}
		// 5.update_state
	    public override int update_state(byte[] buffer, int offset)
	    {
		    // Unlike serialize, dPos starts at 0 and offset is added at each read, so the return
		    // value is directly the bytes consumed. An array header of h bytes followed by a bool
		    // of b bytes gives h + b. The array length read into len is ignored, and only the
		    // first element is decoded.
		    int dPos = 0;
		    int len = 0;
		    dPos += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + dPos, ref len);
		    dPos += xtyp.xde_bool.deserialize(buffer, ref m_published_input_value, offset + dPos);
		    return dPos;
	    }

	    /// <summary>
	    /// A separate flag from Variable's field of the same name.
	    /// </summary>
	    private bool new_published;

	    public bool Published
	    {
		    get { return new_published; }
		    set { new_published = value; }
	    }
          
        /// <summary>
        /// Copies out the last value stored by update_state, or the bool default if no value has
        /// arrived yet.
        /// </summary>
        public void read_input_value(ref bool value)
        {
	        value = m_published_input_value;
        }

        /// <summary>
        /// Does nothing until the client reports its components as registered; calls made before
        /// then are dropped and do not count as the first write. After registration, a value is
        /// sent when force is set, when it differs from the last value sent, or on the first call.
        /// For example, writing true, true, false sends twice, because the second true is skipped
        /// unless force is passed.
        /// </summary>
        public void write_output_value(bool value, bool force = false)
        {
	        if (!m_client.ComponentsRegistered){
		        return;
	        }
	        if (force || value!=previous_value_output_value || output_value_first_write){
		        // Cleared before sending, so from now on only force and the comparison decide.
		        output_value_first_write = false;
		        int size = xtyp.xde_bool.size(ref value);
		        if (clone_output_value.Length < size)
		        {
			        clone_output_value = new byte[size];
		        }
		        // Round-trips the value through the scratch buffer, so previous_value_output_value
		        // holds the decoded form that later calls compare against.
		        xtyp.xde_bool.serialize(clone_output_value, value, 0);
		        xtyp.xde_bool.deserialize(clone_output_value, ref previous_value_output_value, 0);
		        
		        // send_subscribe receives the raw value, not the buffer bytes.
		        m_client.XsmClient.send_subscribe(subscription_key_output_value, value);
	        }
        }
    }
    /// <summary>
    /// Variable carrying a float, with scale and offset parameters in its configuration map.
    /// </summary>
    public class VariableFloat : Variable
    {
        string subscription_key_output_value;
          
        /// <summary>
        /// Together with p_offset, written and read under the keys "scale" and "offset", in that
        /// order.
        /// </summary>
        public float p_scale=xtyp.xde_float.default_value();
        public float p_offset=xtyp.xde_float.default_value();
        /// <summary>
        /// Latest float decoded by update_state; read_input_value hands it out.
        /// </summary>
        float m_published_input_value = xtyp.xde_float.default_value();
        bool output_value_first_write = true;
        float previous_value_output_value = xtyp.xde_float.default_value();
        byte[] clone_output_value = new byte[255];
        public VariableFloat(XdeClient client, Int64 id)
            : base(client, id)
        {
	        // For id 7 the key is "xsm.core.VariableFloat.7.subscribe.output_value".
	        subscription_key_output_value = "xsm.core.VariableFloat." + m_id + ".subscribe.output_value";
        }
        public new static string Type
        {
            get
            {
                return "core/VariableFloat";
            }
        }
        public override string getType()
        {
            return Type;
        }

	    public void FillComponentData(xcom.component_data data)
	    {
		    this.m_xsm_component_data = data;
	    }
        
        public override List<IClientComponent> getSubComponents()
        {
	        var subComps = new List<IClientComponent> {
	        };
	        return subComps;
        }
        public override List<string> getSubComponentsEntities()
        {
	        var subCompsEntities = new List<string> {

	        };
	        return subCompsEntities;
        }
	    /// <summary>
	    /// The parameters value is a two-entry map, scale then offset, and each float's size comes
	    /// from xde_float.size.
	    /// </summary>
	    public override int size(){
		    int dSz = 0 ;
		    dSz+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string key;
		    key = "component_data";
			dSz+=xtyp.xde_string.size(ref key)+xcom.xde_component_data.size(ref m_xsm_component_data);
		    key = "parent";
			dSz+=xtyp.xde_string.size(ref key)+base.size();
		    key = "references";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "sub_components";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "parameters";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(2);
		    key = "scale";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_float.size(ref p_scale);
		    key = "offset";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_float.size(ref p_offset);
		    return dSz;
	    }
	    // 1.serialise
	    public override int serialize(byte[] dest, int offset)
	    {
		    int dPos = offset;
		    dPos += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,dPos);
            string key;
		    key = "component_data";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xcom.xde_component_data.serialize(dest,m_xsm_component_data, dPos);
		    key = "parent";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=base.serialize(dest,dPos);
		    key = "references";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "sub_components";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "parameters";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			// Adding a parameter means changing this count, the headerSize3 count in size(), and
			// the read order in deserialize together.
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,2,dPos);
		    key = "scale";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_float.serialize(dest,p_scale, dPos);
		    key = "offset";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_float.serialize(dest,p_offset, dPos);
		    return dPos-offset;
		}
		// 3.deserialise
	    public override int deserialize(byte[] src, int offset)
	    {
		    int dPos = offset;
		    int len=0;
		    string keyD="";
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xcom.xde_component_data.deserialize(src,ref m_xsm_component_data, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=base.deserialize(src,dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// Parameter values are taken by position, scale first and then offset, whatever the
			// key strings say.
			dPos+=xtyp.xde_float.deserialize(src,ref p_scale, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xtyp.xde_float.deserialize(src,ref p_offset, dPos);
		    return dPos-offset;
		}
		// 4.setup_references
		public override void setup_references()
		{
		    base.setup_references();
		}
		// 5.update_state
	    public override int update_state(byte[] buffer, int offset)
	    {
		    // Reads the array header and one float, and returns the bytes consumed from offset.
		    int dPos = 0;
		    int len = 0;
		    dPos += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + dPos, ref len);
		    dPos += xtyp.xde_float.deserialize(buffer, ref m_published_input_value, offset + dPos);
		    return dPos;
	    }

	    private bool new_published;

	    public bool Published
	    {
		    get { return new_published; }
		    set { new_published = value; }
	    }
          
        public void read_input_value(ref float value)
        {
	        value = m_published_input_value;
        }

        /// <summary>
        /// The != comparison on floats follows IEEE rules. A NaN never equals itself, so once NaN
        /// is the last value sent, every further NaN write is sent again. 0.0 and -0.0 compare
        /// equal, so a switch between them is not sent unless force is passed.
        /// </summary>
        public void write_output_value(float value, bool force = false)
        {
	        if (!m_client.ComponentsRegistered){
		        return;
	        }
	        if (force || value!=previous_value_output_value || output_value_first_write){
		        output_value_first_write = false;
		        int size = xtyp.xde_float.size(ref value);
		        if (clone_output_value.Length < size)
		        {
			        clone_output_value = new byte[size];
		        }
		        xtyp.xde_float.serialize(clone_output_value, value, 0);
		        // The decoded copy becomes the comparison base for the next call.
		        xtyp.xde_float.deserialize(clone_output_value, ref previous_value_output_value, 0);
		        
		        m_client.XsmClient.send_subscribe(subscription_key_output_value, value);
	        }
        }
    }
    /// <summary>
    /// Same design as VariableFloat, with double values encoded through xde_double.
    /// </summary>
    public class VariableDouble : Variable
    {
        string subscription_key_output_value;
          
        public double p_scale=xtyp.xde_double.default_value();
        public double p_offset=xtyp.xde_double.default_value();
        double m_published_input_value = xtyp.xde_double.default_value();
        bool output_value_first_write = true;
        double previous_value_output_value = xtyp.xde_double.default_value();
        byte[] clone_output_value = new byte[255];
        public VariableDouble(XdeClient client, Int64 id)
            : base(client, id)
        {
	        // The key embeds "VariableDouble" and m_id, so it is distinct from the float and bool
	        // keys for the same id.
	        subscription_key_output_value = "xsm.core.VariableDouble." + m_id + ".subscribe.output_value";
        }
        public new static string Type
        {
            get
            {
                return "core/VariableDouble";
            }
        }
        public override string getType()
        {
            return Type;
        }

	    public void FillComponentData(xcom.component_data data)
	    {
		    this.m_xsm_component_data = data;
	    }
        
        public override List<IClientComponent> getSubComponents()
        {
	        var subComps = new List<IClientComponent> {
	        };
	        return subComps;
        }
        public override List<string> getSubComponentsEntities()
        {
	        var subCompsEntities = new List<string> {

	        };
	        return subCompsEntities;
        }
	    public override int size(){
		    int dSz = 0 ;
		    dSz+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string key;
		    key = "component_data";
			dSz+=xtyp.xde_string.size(ref key)+xcom.xde_component_data.size(ref m_xsm_component_data);
		    key = "parent";
			dSz+=xtyp.xde_string.size(ref key)+base.size();
		    key = "references";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "sub_components";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "parameters";
			// Two parameter entries, scale and offset, each sized by xde_double.size.
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(2);
		    key = "scale";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_double.size(ref p_scale);
		    key = "offset";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_double.size(ref p_offset);
		    return dSz;
	    }
	    // 1.serialise
	    public override int serialize(byte[] dest, int offset)
	    {
		    int dPos = offset;
		    dPos += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,dPos);
            string key;
		    key = "component_data";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xcom.xde_component_data.serialize(dest,m_xsm_component_data, dPos);
		    key = "parent";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=base.serialize(dest,dPos);
		    key = "references";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "sub_components";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "parameters";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			// Must match the two pairs written after it and the count used in size().
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,2,dPos);
		    key = "scale";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_double.serialize(dest,p_scale, dPos);
		    key = "offset";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_double.serialize(dest,p_offset, dPos);
		    return dPos-offset;
		}
		// 3.deserialise
	    public override int deserialize(byte[] src, int offset)
	    {
		    int dPos = offset;
		    int len=0;
		    string keyD="";
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xcom.xde_component_data.deserialize(src,ref m_xsm_component_data, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=base.deserialize(src,dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// scale is read before offset, by position only.
			dPos+=xtyp.xde_double.deserialize(src,ref p_scale, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xtyp.xde_double.deserialize(src,ref p_offset, dPos);
		    return dPos-offset;
		}
		// 4.setup_references
		public override void setup_references()
		{
		    base.setup_references();
		}
		// 5.update_state
	    public override int update_state(byte[] buffer, int offset)
	    {
		    int dPos = 0;
		    int len = 0;
		    // The return value is the header plus one double, counted from offset.
		    dPos += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + dPos, ref len);
		    dPos += xtyp.xde_double.deserialize(buffer, ref m_published_input_value, offset + dPos);
		    return dPos;
	    }

	    private bool new_published;

	    public bool Published
	    {
		    get { return new_published; }
		    set { new_published = value; }
	    }
          
        public void read_input_value(ref double value)
        {
	        value = m_published_input_value;
        }

        /// <summary>
        /// Uses the same send rule as the float version, including the NaN and signed-zero
        /// comparison behavior.
        /// </summary>
        public void write_output_value(double value, bool force = false)
        {
	        if (!m_client.ComponentsRegistered){
		        return;
	        }
	        if (force || value!=previous_value_output_value || output_value_first_write){
		        output_value_first_write = false;
		        int size = xtyp.xde_double.size(ref value);
		        if (clone_output_value.Length < size)
		        {
			        clone_output_value = new byte[size];
		        }
		        xtyp.xde_double.serialize(clone_output_value, value, 0);
		        // Stores the round-tripped double as the comparison base.
		        xtyp.xde_double.deserialize(clone_output_value, ref previous_value_output_value, 0);
		        
		        m_client.XsmClient.send_subscribe(subscription_key_output_value, value);
	        }
        }
    }
    /// <summary>
    /// Variable carrying a string. Like the base, its configuration map has an empty parameters
    /// map.
    /// </summary>
    public class VariableString : Variable
    {
        string subscription_key_output_value;
          
        /// <summary>
        /// Holds the xde_string default until update_state decodes a string; read_input_value
        /// returns that default until then.
        /// </summary>
        string m_published_input_value = xtyp.xde_string.default_value();
        bool output_value_first_write = true;
        string previous_value_output_value = xtyp.xde_string.default_value();
        /// <summary>
        /// Scratch buffer; a string whose encoded size exceeds its length causes a larger array to
        /// be allocated in its place.
        /// </summary>
        byte[] clone_output_value = new byte[255];
        public VariableString(XdeClient client, Int64 id)
            : base(client, id)
        {
	        subscription_key_output_value = "xsm.core.VariableString." + m_id + ".subscribe.output_value";
        }
        public new static string Type
        {
            get
            {
                return "core/VariableString";
            }
        }
        public override string getType()
        {
            return Type;
        }

	    public void FillComponentData(xcom.component_data data)
	    {
		    this.m_xsm_component_data = data;
	    }
        
        public override List<IClientComponent> getSubComponents()
        {
	        var subComps = new List<IClientComponent> {
	        };
	        return subComps;
        }
        public override List<string> getSubComponentsEntities()
        {
	        var subCompsEntities = new List<string> {

	        };
	        return subCompsEntities;
        }
	    /// <summary>
	    /// With no parameters, the parameters value is counted as an empty map, exactly as in the
	    /// base.
	    /// </summary>
	    public override int size(){
		    int dSz = 0 ;
		    dSz+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string key;
		    key = "component_data";
			dSz+=xtyp.xde_string.size(ref key)+xcom.xde_component_data.size(ref m_xsm_component_data);
		    key = "parent";
			dSz+=xtyp.xde_string.size(ref key)+base.size();
		    key = "references";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "sub_components";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "parameters";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    return dSz;
	    }
	    // 1.serialise
	    public override int serialize(byte[] dest, int offset)
	    {
		    int dPos = offset;
		    dPos += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,dPos);
            string key;
		    key = "component_data";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xcom.xde_component_data.serialize(dest,m_xsm_component_data, dPos);
		    key = "parent";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=base.serialize(dest,dPos);
		    key = "references";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "sub_components";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "parameters";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			// Writes a zero-entry parameters map, and deserialize likewise reads only its header.
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    return dPos-offset;
		}
		// 3.deserialise
	    public override int deserialize(byte[] src, int offset)
	    {
		    int dPos = offset;
		    int len=0;
		    string keyD="";
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xcom.xde_component_data.deserialize(src,ref m_xsm_component_data, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=base.deserialize(src,dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
		    return dPos-offset;
		}
		// 4.setup_references
		public override void setup_references()
		{
		    base.setup_references();
		}
		// 5.update_state
	    public override int update_state(byte[] buffer, int offset)
	    {
		    int dPos = 0;
		    int len = 0;
		    dPos += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + dPos, ref len);
		    // Replaces the cached string with the decoded one.
		    dPos += xtyp.xde_string.deserialize(buffer, ref m_published_input_value, offset + dPos);
		    return dPos;
	    }

	    private bool new_published;

	    public bool Published
	    {
		    get { return new_published; }
		    set { new_published = value; }
	    }
          
        public void read_input_value(ref string value)
        {
	        value = m_published_input_value;
        }

        /// <summary>
        /// Uses the same registration gate as the numeric variants, but the send condition groups
        /// differently for strings.
        /// </summary>
        public void write_output_value(string value, bool force = false)
        {
	        if (!m_client.ComponentsRegistered){
		        return;
	        }
	        // && binds tighter than ||, so this test reads as (value not null and (force or
	        // changed)) or first write. The first call therefore sends even a null value, but
	        // after that a null value is never sent, even with force. String != compares contents,
	        // not references.
	        if (value != null && (force || value!=previous_value_output_value) || output_value_first_write){
		        output_value_first_write = false;
		        int size = xtyp.xde_string.size(ref value);
		        if (clone_output_value.Length < size)
		        {
			        clone_output_value = new byte[size];
		        }
		        xtyp.xde_string.serialize(clone_output_value, value, 0);
		        // The decoded copy, not the caller's reference, becomes the comparison base.
		        xtyp.xde_string.deserialize(clone_output_value, ref previous_value_output_value, 0);
		        
		        m_client.XsmClient.send_subscribe(subscription_key_output_value, value);
	        }
        }
    }
    /// <summary>
    /// Variable carrying an int, with scale and offset parameters, encoded through xde_int.
    /// </summary>
    public class VariableInt8 : Variable
    {
        string subscription_key_output_value;
          
        public int p_scale=xtyp.xde_int.default_value();
        public int p_offset=xtyp.xde_int.default_value();
        int m_published_input_value = xtyp.xde_int.default_value();
        bool output_value_first_write = true;
        int previous_value_output_value = xtyp.xde_int.default_value();
        byte[] clone_output_value = new byte[255];
        public VariableInt8(XdeClient client, Int64 id)
            : base(client, id)
        {
	        // Built the same way as the other keys, with "VariableInt8" and m_id.
	        subscription_key_output_value = "xsm.core.VariableInt8." + m_id + ".subscribe.output_value";
        }
        public new static string Type
        {
            get
            {
                return "core/VariableInt8";
            }
        }
        public override string getType()
        {
            return Type;
        }

	    public void FillComponentData(xcom.component_data data)
	    {
		    this.m_xsm_component_data = data;
	    }
        
        public override List<IClientComponent> getSubComponents()
        {
	        var subComps = new List<IClientComponent> {
	        };
	        return subComps;
        }
        public override List<string> getSubComponentsEntities()
        {
	        var subCompsEntities = new List<string> {

	        };
	        return subCompsEntities;
        }
	    public override int size(){
		    int dSz = 0 ;
		    dSz+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string key;
		    key = "component_data";
			dSz+=xtyp.xde_string.size(ref key)+xcom.xde_component_data.size(ref m_xsm_component_data);
		    key = "parent";
			dSz+=xtyp.xde_string.size(ref key)+base.size();
		    key = "references";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "sub_components";
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(0);
		    key = "parameters";
			// Two parameter entries, scale and offset, each sized by xde_int.size.
			dSz+=xtyp.xde_string.size(ref key)+almedor.serialization.msgpack.xsm_headers.headerSize3(2);
		    key = "scale";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_int.size(ref p_scale);
		    key = "offset";
			dSz+=xtyp.xde_string.size(ref key)+xtyp.xde_int.size(ref p_offset);
		    return dSz;
	    }
	    // 1.serialise
	    public override int serialize(byte[] dest, int offset)
	    {
		    int dPos = offset;
		    dPos += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,dPos);
            string key;
		    key = "component_data";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xcom.xde_component_data.serialize(dest,m_xsm_component_data, dPos);
		    key = "parent";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=base.serialize(dest,dPos);
		    key = "references";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "sub_components";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,dPos);
		    key = "parameters";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,2,dPos);
		    key = "scale";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_int.serialize(dest,p_scale, dPos);
		    key = "offset";
			dPos+=xtyp.xde_string.serialize(dest, key, dPos);
			dPos+=xtyp.xde_int.serialize(dest,p_offset, dPos);
		    return dPos-offset;
		}
		// 3.deserialise
	    public override int deserialize(byte[] src, int offset)
	    {
		    int dPos = offset;
		    int len=0;
		    string keyD="";
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xcom.xde_component_data.deserialize(src,ref m_xsm_component_data, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=base.deserialize(src,dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,dPos,ref len);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			// scale and then offset are read by position, matching the write order in serialize.
			dPos+=xtyp.xde_int.deserialize(src,ref p_scale, dPos);
			dPos+=xtyp.xde_string.deserialize(src, ref keyD, dPos); 
			dPos+=xtyp.xde_int.deserialize(src,ref p_offset, dPos);
		    return dPos-offset;
		}
		// 4.setup_references
		public override void setup_references()
		{
		    base.setup_references();
		}
		// 5.update_state
	    public override int update_state(byte[] buffer, int offset)
	    {
		    int dPos = 0;
		    int len = 0;
		    // Reads the array header and one int, then returns the bytes consumed.
		    dPos += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + dPos, ref len);
		    dPos += xtyp.xde_int.deserialize(buffer, ref m_published_input_value, offset + dPos);
		    return dPos;
	    }

	    private bool new_published;

	    public bool Published
	    {
		    get { return new_published; }
		    set { new_published = value; }
	    }
          
        public void read_input_value(ref int value)
        {
	        value = m_published_input_value;
        }

        /// <summary>
        /// Uses the same send rule as the other numeric variables; int comparison is exact, so any
        /// change triggers a send.
        /// </summary>
        public void write_output_value(int value, bool force = false)
        {
	        if (!m_client.ComponentsRegistered){
		        return;
	        }
	        if (force || value!=previous_value_output_value || output_value_first_write){
		        output_value_first_write = false;
		        int size = xtyp.xde_int.size(ref value);
		        if (clone_output_value.Length < size)
		        {
			        clone_output_value = new byte[size];
		        }
		        xtyp.xde_int.serialize(clone_output_value, value, 0);
		        // Stores the round-tripped int that the next call compares against.
		        xtyp.xde_int.deserialize(clone_output_value, ref previous_value_output_value, 0);
		        
		        m_client.XsmClient.send_subscribe(subscription_key_output_value, value);
	        }
        }
    }
}
