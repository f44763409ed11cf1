/*
 * Client-side view of a posture component that holds a name, a reference to a humanoid and the
 * latest posture parameter vector received through update_state. size, serialize and deserialize
 * share one five-entry map layout (component_data, parent, references, sub_components,
 * parameters), so the three must be kept in step. deserialize stores only the humanoid's id, and
 * setup_references must run afterwards to turn that id into an object through the client.
 * read_posture_parameters returns whatever update_state last stored.
 */
using System;
using System.Collections.Generic;
using xde.client;
using xde_types;
using xde_types.ergo;
using almedor;
using almedor.serialization.msgpack;
using xde.client.core;
using xde.client.core;
using xde.client.ergo;
namespace xde.client.ergo { 
	public class Posture : xde.client.IClientComponent
	{
		/// <summary>
		/// Resolved from m_humanoid_id by setup_references and null until then; while null it is
		/// written out as reference id -1.
		/// </summary>
		public xde.client.core.Humanoid humanoid;

		// id from srl
		protected System.Int64 m_id;
		public System.Int64 getId()
		{
			return m_id;
		}
		protected XdeClient m_client;
		//client id set when added into client
		protected int m_client_id;
		public int getClientId()
		{
			return m_client_id;
		}
		public void setClientId(int id)
		{
			m_client_id = id;
		}
		/// <summary>
		/// postureModuleFactory.createComponent compares incoming type strings against this value
		/// to decide when to build a Posture.
		/// </summary>
		public static string Type
		{
			get {return "ergo/Posture";}
		}
		public virtual string getType()
		{
			return Type;
		}
		public void FillComponentData(xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}

		//properties
		public string p_name = xde_types.xde_string.default_value();

		//references
		public long m_humanoid_id = -1;

		//fields
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		
		//published attributes
		private bool new_published;
		/// <summary>
		/// Replaced on every update_state call; read_posture_parameters hands out this value.
		/// </summary>
		private xde_types.vector_double m_published_posture_parameters = xde_types.xde_vector_double.default_value();
		
		//constructor
		public Posture(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			
			humanoid = null;
		
		}

		public virtual List<IClientComponent> getSubComponents()
		{
			return new System.Collections.Generic.List<IClientComponent>();
		}
		public virtual List<string> getSubComponentsEntities()
		{
			return new System.Collections.Generic.List<string>();
		}

		/// <summary>
		/// Must total exactly the bytes serialize writes, entry by entry, so a caller can size the
		/// buffer first; any change to one method needs the same change in the other.
		/// </summary>
		public virtual int size()
		{
			int ret_val = 0;
			
			//sizes of serialisation headers
			ret_val += xsm_headers.headerSize3(5);
			{
				string key = "component_data";
				ret_val += xde_types.xde_string.size(ref key) + xde_types.xde_component_data.size(ref m_xsm_component_data);
				key = "parent";
				ret_val += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
				key = "references";
				ret_val += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(1);
				{
					string refn = "humanoid";
					ret_val += xde_types.xde_string.size(ref refn);
					
					// Taken from the resolved object, not from m_humanoid_id, so a Posture that
					// was deserialized but not yet set up counts the id -1 here.
					long id = (humanoid != null) ? humanoid.getId() : -1;
					ret_val += xde_types.xde_ref.size(ref id);
				
				}
				key = "sub_components";
				ret_val += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
				key = "parameters";
				ret_val += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(1);
				{
					string name_key = "name";
					
					ret_val += xde_types.xde_string.size(ref name_key) 
					+ xde_types.xde_string.size(ref p_name);
				}
			}
		
			return ret_val;
		}

		/// <summary>
		/// Writes the map in fixed order: component_data, an empty parent map, a one-entry
		/// references map, an empty sub_components map and a one-entry parameters map; returns
		/// bytes written counted from offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int cur_offset = offset;
			cur_offset += xsm_headers.serializeMapHeader(dest, 5, cur_offset);
			{
				string key = "component_data";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cur_offset);
				
				key = "parent";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xsm_headers.serializeMapHeader(dest, 0, cur_offset);
				
				key = "references";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xsm_headers.serializeMapHeader(dest, 1, cur_offset);
				{
					string refn = "humanoid";
					cur_offset += xde_types.xde_string.serialize(dest, refn, cur_offset);
					
					long id = (humanoid != null) ? humanoid.getId() : -1;
					cur_offset += xde_types.xde_ref.serialize(dest, id, cur_offset);
				}
				key = "sub_components";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xsm_headers.serializeMapHeader(dest, 0, cur_offset);
				
				key = "parameters";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xsm_headers.serializeMapHeader(dest, 1, cur_offset);
				{
					string name_key = "name";
					
					cur_offset += xde_types.xde_string.serialize(dest, name_key, cur_offset);
					cur_offset += xde_types.xde_string.serialize(dest, p_name, cur_offset);
				}
			}
			return (cur_offset - offset);//written bytes
		}
		
		/// <summary>
		/// Reads by position in the order serialize writes, discarding key strings and entry
		/// counts, so the input must have exactly that layout; only component data, the humanoid id
		/// and p_name are kept.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int cur_offset = offset;
			
			
			//Actual deserialization
			int fieldsN = 0;
			string key = "";
			
			cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
			
			{
				cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
				cur_offset += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cur_offset);
				cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
				// The parent map is empty, so only its header is consumed before the references
				// key.
				cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
				
				{
					cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
					
					cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
					{
						string refn = "";
						cur_offset += xde_types.xde_string.deserialize(src, ref refn, cur_offset);
						
						// Stores only the id; the object is looked up later by setup_references.
						cur_offset += xde_types.xde_ref.deserialize(src , ref m_humanoid_id, cur_offset);
					
					}
				}
				
				cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
				// The sub_components header is consumed with no entries read after it.
				cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
								cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
				cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
				{
					string name = "";
					cur_offset += xde_types.xde_string.deserialize(src, ref name, cur_offset);
					cur_offset += xde_types.xde_string.deserialize(src, ref p_name, cur_offset);
				}
			}
			return (cur_offset - offset);//read bytes
		}
		
		/// <summary>
		/// Needs m_humanoid_id from deserialize and the target already known to the client; the
		/// cast throws if the found component is not a Humanoid, and a null lookup leaves humanoid
		/// null.
		/// </summary>
		public virtual void setup_references()
		{
			humanoid = (Humanoid)m_client.getComponent(m_humanoid_id);
		}
		
		/// <summary>
		/// Reads an array header whose length is not used, then the posture parameter vector;
		/// returns bytes consumed counted from offset, not an absolute position.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int cur_ind = 0;
			{
				int body_length = 0;
				cur_ind += xsm_headers.deserializeArrayHeader(buffer, offset + cur_ind, ref body_length);
				cur_ind += xde_types.xde_vector_double.deserialize(buffer, ref m_published_posture_parameters, offset + cur_ind);
			}

			return cur_ind;
		}
		

		
		public bool Published { 
			get {return new_published;} 
			set {new_published = value;}
		}
		
		/// <summary>
		/// Gives the vector stored by the most recent update_state, or the default vector if none
		/// has arrived yet.
		/// </summary>
		public void read_posture_parameters(ref xde_types.vector_double value)
		{
			value = m_published_posture_parameters;
		}

	}
}
