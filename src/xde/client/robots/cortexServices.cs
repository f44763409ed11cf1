/*
 * Client-side counterpart of a CortexBridge component, plus a factory that creates it from its
 * type string. The bridge writes and reads the same five-key map layout as the other components,
 * with empty parent, references and sub_components maps and a single int parameter, timeout_ms. It
 * has no references to resolve, no published state and no operations.
 */
using System;
using System.Collections.Generic;

using almedor.serialization.msgpack;

using xde.client;
using xde_types;

namespace xde.client.robots
{
	public class CortexBridge : IClientComponent
	{
		
		// ---------------- Base component ---------------
		protected long m_id;
        public long getId(){return m_id;}
        
        protected XdeClient m_client;
		
	    protected int m_client_id;
	    public int getClientId() {
            return m_client_id;
	    }
	    public void setClientId(int id) {
	        m_client_id = id;
	    }

        public static string Type{get{ return "robots/CortexBridge";} }
		public virtual string getType() { return Type; }

		public void FillComponentData(component_data data)
		{
		    m_xsm_component_data = data;
		}

		// ------------- Generated attributes ---------------
		public int p_timeout_ms = xde_int.default_value();
		// --------------------------------------------------------

	    protected component_data m_xsm_component_data = xde_component_data.default_value();
        /// <summary>
        /// Backs Published; nothing else in this class reads it.
        /// </summary>
        bool new_published = false;

		public CortexBridge(XdeClient client, long id)
		{
		    m_client = client;
            m_id = id;
		}

	    public virtual List<IClientComponent> getSubComponents()
        {
            var subs = new List<IClientComponent>();
            
            
            return subs;
        }

	    public virtual List<string> getSubComponentsEntities()
        {
            var subs = new List<string>();
            
            
            return subs;
        }

		/// <summary>
		/// Mirrors serialize: the only parts whose size varies are component_data and the timeout
		/// value. The three empty maps each add just a zero-count header.
		/// </summary>
		public virtual int size()
		{
		    int result = 0;
	        // size map header
	        result += xsm_headers.headerSize3(5);
	        // data
		    string key = "component_data"; // key
	        result += xde_string.size(ref key);
	        result += xde_component_data.size(ref m_xsm_component_data);
		    key = "parent"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(0);
		    key = "references"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(0);
		    key = "sub_components"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(0);
		    key = "parameters"; // key
	        result += xde_string.size(ref key);
	        result += xsm_headers.headerSize3(1);
	            // --------- sizing parameters
		        key = "timeout_ms"; // key
	            result += xde_string.size(ref key);
			    result += xde_int.size(ref p_timeout_ms);
		 		
		    return result;
		}

		/// <summary>
		/// Writes at offset and returns the bytes written. The five map header counts (5, 0, 0, 0,
		/// 1) must match the pairs that follow each one.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
		    var d = offset;
		    d += xsm_headers.serializeMapHeader(dest, 5, d);
		    // --------- serializing data
		    d += xde_string.serialize(dest, "component_data", d);
	        d += xde_component_data.serialize(dest, m_xsm_component_data, d);
		    d += xde_string.serialize(dest, "parent", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "references", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "sub_components", d);
	        d += xsm_headers.serializeMapHeader(dest, 0, d);
		    d += xde_string.serialize(dest, "parameters", d);
	        d += xsm_headers.serializeMapHeader(dest, 1, d);
	            // --------- serializing parameters
		        d += xde_string.serialize(dest, "timeout_ms", d);
			    d += xde_int.serialize(dest, p_timeout_ms, d);
		 		
			return d - offset;
		}

		/// <summary>
		/// Consumes the parent, references and sub_components maps without checking their counts,
		/// then reads timeout_ms as the single parameter. The buffer must follow serialize's order
		/// exactly, because the keys are read but never compared.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
		    var d = offset;

		    int nitems = 0;
			var key = "";
		    // deserialize map header
		    d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
		    
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
	        d += xde_component_data.deserialize(src, ref m_xsm_component_data, d);
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
	            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
	            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
	            
		    // header of data
		    d += xde_string.deserialize(src, ref key, d);
		    // data
	        d += xsm_headers.deserializeMapHeader(src, d, ref nitems);
	            // --------- deserializing parameters
			    var key_temp = "";
		        // header of key
			    d += xde_string.deserialize(src, ref key_temp, d);
				// value of key
			    d += xde_int.deserialize(src, ref p_timeout_ms, d);
		 		
			return d - offset;		
		}

		/// <summary>
		/// Left empty because CortexBridge holds no references.
		/// </summary>
		public virtual void setup_references()
		{
			
		}

		/// <summary>
		/// Consumes no bytes and returns 0, since this component has no published state.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
	        var size = 0;

			return size;
		}
		
	    public bool Published
	    {
	        get
	        {
	            return new_published;
	        }
	        set
	        {
	           new_published = value;
	        }
	    }

        

	}

	// Factory -----------------------------------------
	public class cortexModuleFactory : IModuleFactory
	{

        static cortexModuleFactory()
        {
		}

		/// <summary>
		/// Only the exact string "robots/CortexBridge" produces a component; any other type, such
		/// as "robots/Robot", gives null.
		/// </summary>
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			
		    if(type == "robots/CortexBridge")
		        return new CortexBridge(client, id);
		    return null;
		}
	}
}
