/*
 * Acts as the client-side proxy for an effort input on one joint. size, serialize and deserialize
 * all handle the same fixed five-entry map: component_data, an empty parent, one target_joint
 * reference, empty sub_components and empty parameters. deserialize only records the reference id,
 * so setup_references must run afterwards to turn that id into the UnitJoint object through the
 * client. write_effort sends effort values under a key built from the component id, and it skips
 * repeats.
 */
using System;
using System.Collections.Generic;
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core
{
	/// <summary>
	/// Client-side proxy for an effort input on a single joint. It has no parameters and only
	/// publishes effort values.
	/// </summary>
	public class UnitJointEffort : IClientComponent
	{
		public long getId(){ return m_id; }
		public int getClientId(){ return m_client_id; }
		public void setClientId(int id){ m_client_id=id; }
		public static string Type {  get { return "core/UnitJointEffort"; } }
		 
		public virtual string getType() { return Type; }
		/// <summary>
		/// The stored component_data replaces the default one and is what size and serialize
		/// encode.
		/// </summary>
		public void FillComponentData(xde_types.component_data data) { m_xsm_component_data=data; }
		 
		public UnitJoint target_joint;
		   
		protected long m_id;
		protected XdeClient m_client;
		/// <summary>
		/// -1 means no joint. serialize and size write -1 whenever target_joint is null, so an
		/// unresolved proxy round-trips to the same value.
		/// </summary>
		public long m_target_joint_id=-1;
		protected component_data m_xsm_component_data=xde_component_data.default_value();
		protected int m_client_id;
	    private string subscription_key_effort;
	    private bool effort_first_write=true;
		private double previous_value_effort=xde_double.default_value();
		/// <summary>
		/// Scratch buffer used only to round-trip effort values in write_effort. It starts at 255
		/// bytes and is only ever replaced with a larger one.
		/// </summary>
		private byte[] clone_effort = new byte[255];
		/// <summary>
		/// Nothing in this class reads or sets this flag except the Published property.
		/// </summary>
		private bool new_published;
		 



		 
		public UnitJointEffort(XdeClient client, long id) { 
			m_client=client;  
			m_id=id;  
			target_joint = null;
			// The key is fixed at construction, so it reflects whatever m_id was passed to the
			// constructor.
			subscription_key_effort = "xsm.core.UnitJointEffort."+m_id.ToString()+".subscribe.effort";
		}
  
  

		 
		/// <summary>
		/// Each call returns a new empty list; this component has no children.
		/// </summary>
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() { return new System.Collections.Generic.List<IClientComponent>() ; }
		public virtual System.Collections.Generic.List<string> getSubComponentsEntities() { return new System.Collections.Generic.List<string>() ; }
		/// <summary>
		/// Must equal the byte count serialize writes, since callers can use it to size the
		/// destination buffer.
		/// </summary>
		public virtual int size()
		{
			int size = 0;
			size += xsm_headers.headerSize3(5);
			string key = "component_data";
			size += xde_string.size(ref key);
			size += xde_component_data.size(ref m_xsm_component_data);
			key = "parent";
			size += xde_string.size(ref key);
			size += xsm_headers.headerSize3(0);
			key = "references";
			size += xde_string.size(ref key);
			size += xsm_headers.headerSize3(1);
			key = "target_joint";
			size += xde_string.size(ref key);
			// Uses the same -1 fallback as serialize so the two byte counts stay identical.
			long target_joint_val=target_joint!=null?target_joint.getId():-1;
			size += xde_ref.size(ref target_joint_val);
			key = "sub_components";
			size += xde_string.size(ref key);
			size += xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_string.size(ref key);
			// The parameters map is empty but its header is still written, so deserialize can read
			// the same fixed five-entry layout.
			size += xsm_headers.headerSize3(0);		
			return size;
		}
  
		/// <summary>
		/// Returns the number of bytes written starting at offset. The entry order here fixes the
		/// order deserialize reads in.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset) {
			int _offset = offset;
			_offset += xsm_headers.serializeMapHeader(dest,5, _offset);
			_offset += xde_string.serialize(dest, "component_data", _offset);
			_offset += xde_component_data.serialize(dest, m_xsm_component_data, _offset);
			_offset += xde_string.serialize(dest, "parent", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,0, _offset);
			_offset += xde_string.serialize(dest, "references", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,1, _offset);
			_offset += xde_string.serialize(dest, "target_joint", _offset);
			long target_joint_val=target_joint!=null?target_joint.getId():-1;
			_offset += xde_ref.serialize(dest, target_joint_val, _offset);
			_offset += xde_string.serialize(dest, "sub_components", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,0, _offset);
			_offset += xde_string.serialize(dest, "parameters", _offset);
			_offset += xsm_headers.serializeMapHeader(dest,0, _offset);		
			return _offset-offset;
		}
  
		/// <summary>
		/// Reads strictly by position and discards decoded keys and map lengths, so input must
		/// follow serialize's exact layout.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset) {
			int _offset = offset;
			int len=0; string key="";
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, _offset);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			var key_l0_0="";
			_offset += xde_string.deserialize(src, ref key_l0_0, _offset);
			// Only the joint id is kept here; setup_references resolves it later, and it casts to
			// UnitJoint.
			_offset += xde_ref.deserialize(src, ref m_target_joint_id, _offset);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);
			_offset += xde_string.deserialize(src, ref key, _offset);
			_offset += xsm_headers.deserializeMapHeader(src, _offset,ref len);		

			return _offset-offset;
		}
 
		/// <summary>
		/// The cast throws if the component stored under m_target_joint_id is not a UnitJoint.
		/// </summary>
		public virtual void setup_references() {
			 target_joint = (UnitJoint)m_client.getComponent(m_target_joint_id);
		}
		 
		/// <summary>
		/// Consumes no bytes from the buffer and changes no state.
		/// </summary>
		public virtual int update_state(byte [] buffer, int offset) { return 0; }
		public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }
		public void write_effort(double value, bool force = false) {
			// Effort written before registration is dropped and does not consume the first-write
			// flag.
			if (!m_client.ComponentsRegistered) return;
			// A repeated value is suppressed unless force is set. Comparison is exact double
			// equality, so NaN never equals the previous value and is always resent.
			if( force || value!=previous_value_effort || effort_first_write)
			{
				effort_first_write=false;
				int size = xde_double.size(ref value);
		        // For example, if a double encodes to 9 bytes, the 255-byte buffer is reused as
		        // is.
		        if (clone_effort.Length < size) { clone_effort = new byte[size]; }
		        xde_double.serialize(clone_effort, value, 0);
		        // Keeping previous_value_effort as the round-tripped value means the change test
		        // compares against what was actually encoded.
		        xde_double.deserialize(clone_effort, ref previous_value_effort, 0);
				// The caller's own value is sent. The round-tripped copy is used only for the next
				// comparison.
				m_client.XsmClient.send_subscribe(subscription_key_effort, (double) value);
			}
		}
		



		 
	}
}
