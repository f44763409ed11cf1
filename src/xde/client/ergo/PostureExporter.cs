/*
 * Client-side exporter that references a Posture, carries a name and an export file path, writes a
 * time_stamp stream and calls three export operations through the client's XsmClient.
 * Serialization follows the same five-entry map layout as Posture but with a two-entry parameters
 * map, and setup_references resolves the posture id after deserialize. The constructor builds the
 * subscription and operation keys once from the component id, and the write and call methods reuse
 * them. write_time_stamp skips repeated values, while each call_*Async method reports start and
 * end to the client around one awaited call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde_types;
using xde_types.ergo;
using almedor;
using almedor.serialization.msgpack;
using xde.client.core;
using xde.client.ergo;
namespace xde.client.ergo { 
	public class PostureExporter : xde.client.IClientComponent
	{
		/// <summary>
		/// Resolved from m_posture_id by setup_references; while null the serialized reference id
		/// is -1.
		/// </summary>
		public Posture posture;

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
		public static string Type
		{
			get {return "ergo/PostureExporter";}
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
		/// <summary>
		/// This second parameter is the reason the parameters map here has two entries instead of
		/// one.
		/// </summary>
		public string p_export_file = xde_types.xde_string.default_value();

		//references
		public long m_posture_id = -1;

		//fields
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		
		
		//Subscription streams keys
		string subscription_key_time_stamp;
		
		//Ops keys
		string op_key_endExport;
		string op_key_beginExport;
		string op_key_setExportFile;

		//published attributes
		private bool new_published;
		
		//Writers' data

		//time_stamp writer's data
		private bool time_stamp_first_write = true;
		/// <summary>
		/// Each new time_stamp is compared against this value so unchanged writes can be skipped.
		/// </summary>
		private double previous_value_time_stamp = xde_types.xde_double.default_value();
		/// <summary>
		/// Scratch buffer for encoding a time_stamp; it starts at 255 bytes and is replaced with a
		/// larger one only if an encoded double needs more.
		/// </summary>
		private byte[] clone_time_stamp = new byte[255];

		//constructor
		public PostureExporter(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			
			posture = null;
		
            //Initialize Subscription streams' keys
            subscription_key_time_stamp = "xsm.ergo.PostureExporter." + m_id.ToString() + ".subscribe.time_stamp";
            
            //initialize Ops keys
			op_key_endExport = "xsm.ergo.PostureExporter."+getId().ToString()+".operation.endExport";
			// Keys are built once from the constructor's id; for example, id 7 gives
			// xsm.ergo.PostureExporter.7.operation.beginExport.
			op_key_beginExport = "xsm.ergo.PostureExporter."+getId().ToString()+".operation.beginExport";
			op_key_setExportFile = "xsm.ergo.PostureExporter."+getId().ToString()+".operation.setExportFile";
			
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
		/// Same layout as Posture.size except that the reference key is posture and the parameters
		/// map holds name and export_file; must match serialize byte for byte.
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
					string refn = "posture";
					ret_val += xde_types.xde_string.size(ref refn);
					
					long id = posture != null ? posture.getId() : -1;
					ret_val += xde_types.xde_ref.size(ref id);
				
				}
				key = "sub_components";
				ret_val += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(0);
				key = "parameters";
				// Two parameter entries, name and export_file, each counted as key plus value.
				ret_val += xde_types.xde_string.size(ref key) + xsm_headers.headerSize3(2);
				{
					string name_key = "name";
					
					ret_val += xde_types.xde_string.size(ref name_key) 
					+ xde_types.xde_string.size(ref p_name);
					name_key = "export_file";
					ret_val += xde_types.xde_string.size(ref name_key) 
					+ xde_types.xde_string.size(ref p_export_file);
				}
			}
		
			return ret_val;
		}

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
					string refn = "posture";
					cur_offset += xde_types.xde_string.serialize(dest, refn, cur_offset);
					
					// Taken from the resolved posture, not from m_posture_id, so set up references
					// before serializing a deserialized exporter.
					long id = posture != null ? posture.getId() : -1;
					cur_offset += xde_types.xde_ref.serialize(dest, id, cur_offset);
				}
				key = "sub_components";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xsm_headers.serializeMapHeader(dest, 0, cur_offset);
				
				key = "parameters";
				cur_offset += xde_types.xde_string.serialize(dest, key, cur_offset);
				cur_offset += xsm_headers.serializeMapHeader(dest, 2, cur_offset);
				{
					string name_key = "name";
					
					cur_offset += xde_types.xde_string.serialize(dest, name_key, cur_offset);
					cur_offset += xde_types.xde_string.serialize(dest, p_name, cur_offset);
					name_key = "export_file";
					cur_offset += xde_types.xde_string.serialize(dest, name_key, cur_offset);
					cur_offset += xde_types.xde_string.serialize(dest, p_export_file, cur_offset);
				}
			}
			return (cur_offset - offset);//written bytes
		}
		
		/// <summary>
		/// Reads positionally in serialize's order, dropping keys and counts; keeps component data,
		/// the posture id, p_name and p_export_file.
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
				cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
				
				{
					cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
					
					cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
					{
						string refn = "";
						cur_offset += xde_types.xde_string.deserialize(src, ref refn, cur_offset);
						
						cur_offset += xde_types.xde_ref.deserialize(src , ref m_posture_id, cur_offset);
					
					}
				}
				
				cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
				cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
								cur_offset += xde_types.xde_string.deserialize(src, ref key, cur_offset);
				cur_offset += xsm_headers.deserializeMapHeader(src, cur_offset, ref fieldsN);
				{
					string name = "";
					cur_offset += xde_types.xde_string.deserialize(src, ref name, cur_offset);
					cur_offset += xde_types.xde_string.deserialize(src, ref p_name, cur_offset);
					// The second parameter's key goes into the same throwaway variable; the order
					// name then export_file must match serialize.
					cur_offset += xde_types.xde_string.deserialize(src, ref name, cur_offset);
					cur_offset += xde_types.xde_string.deserialize(src, ref p_export_file, cur_offset);
				}
			}
			return (cur_offset - offset);//read bytes
		}
		
		/// <summary>
		/// Run after deserialize so that m_posture_id is set; the cast throws if the found
		/// component is not a Posture.
		/// </summary>
		public virtual void setup_references()
		{
			posture = (Posture)m_client.getComponent(m_posture_id);
		}
		
		/// <summary>
		/// Reads nothing from the buffer and reports zero bytes consumed.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int cur_ind = 0;

			return cur_ind;
		}
		

		
		public bool Published { 
			get {return new_published;} 
			set {new_published = value;}
		}
		
		/// <summary>
		/// This function writes @value to the PostureExporter's side time_stamp. When called for the first time
		/// it will send the message.
		/// </summary>
		public void write_time_stamp(double value, bool force = false) {
			// Before components are registered, the call returns without sending and without
			// clearing the first-write flag, so the first write after registration still goes out.
			if(!m_client.ComponentsRegistered)
				return;
			// Example: a first call with 1.5 sends; a second 1.5 is skipped; 2.0 sends; 2.0 again
			// with force true sends once more.
			if(force || value != previous_value_time_stamp || time_stamp_first_write)
			{
				time_stamp_first_write = false;
				int size = xde_double.size(ref value);
				if(clone_time_stamp.Length < size)
					clone_time_stamp = new byte[size];
				// Round-trips the value through its encoding so previous_value_time_stamp holds
				// the decoded value, which later calls compare against.
				xde_double.serialize(clone_time_stamp, value, 0);
				xde_double.deserialize(clone_time_stamp, ref previous_value_time_stamp, 0);
				// Sends the argument itself, not the decoded copy.
				m_client.XsmClient.send_subscribe(subscription_key_time_stamp, value);
			}
		}
		/// <summary>
		/// This function calls the endExport attached to the PostureExporter.This operation ends the writing of the file.
		/// </summary>
		public async Task<int> call_endExportAsync()
		{
			// Start and end are reported to the client under the operation's plain name around the
			// awaited call; the same pattern repeats in the other two operation methods.
			m_client.onOperationStarted("endExport");
			int ret = await m_client.XsmClient.call_operation<int>(op_key_endExport);
			m_client.onOperationEnded("endExport");
			return ret;
		}
		/// <summary>
		/// This function calls the beginExport attached to the PostureExporter.This operation initializes the writing of the file.
		/// </summary>
		public async Task<bool> call_beginExportAsync()
		{
			m_client.onOperationStarted("beginExport");
			bool ret = await m_client.XsmClient.call_operation<bool>(op_key_beginExport);
			m_client.onOperationEnded("beginExport");
			return ret;
		}
		/// <summary>
		/// This function calls the setExportFile attached to the PostureExporter.
		/// </summary>
		public async Task<int> call_setExportFileAsync(System.String arg_1)
		{
			m_client.onOperationStarted("setExportFile");
			// Passes arg_1 as the single argument and returns the int result of the call.
			int ret = await m_client.XsmClient.call_operation<int,System.String>(op_key_setExportFile, arg_1);
			m_client.onOperationEnded("setExportFile");
			return ret;
		}

	}
}
