/*
 * Defines client-side components TorquesExporter and UrdfExporter, plus factories that build
 * components from exact type strings. Each component builds its subscription and operation keys
 * from its id once, in the constructor, and uses them to send values and call remote operations
 * through the client's XsmClient. size, serialize and deserialize walk the same five-key msgpack
 * map (component_data, parent, references, sub_components, parameters) in the same order, and size
 * returns the byte count that serialize writes for the same state. deserialize stores only the
 * torques reference id; setup_references then resolves that id through the client, so it has to
 * follow deserialize.
 */
using UnityEngine;
using xde.client;
using System.Threading.Tasks;

namespace xde.client.control
{
	/// <summary>
	/// Holds one reference (torques), two string parameters, one published time_stamp value and
	/// three remote operations.
	/// </summary>
	public class TorquesExporter : IClientComponent
	{
		public string p_name = xde_types.xde_string.default_value();
		public TorquesEstimator torques;
		public string p_export_file = xde_types.xde_string.default_value();
		/// <summary>
		/// Reference id filled by deserialize; it stays -1 until then and becomes an object in
		/// torques only through setup_references.
		/// </summary>
		public long m_torques_id = -1;

		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
		public long getId() { return m_id; }
		public int getClientId() { return m_client_id; }
		public void setClientId(int id) { m_client_id = id; }
		public static string Type { get { return "control/TorquesExporter"; } }
		public virtual string getType() { return Type; }
		/// <summary>
		/// Written first in the serialized map; FillComponentData or deserialize replace it as a
		/// whole.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

		public void FillComponentData(xde_types.component_data data) {
			m_xsm_component_data = data; 
		}
		private string subscription_key_time_stamp;

		private string op_key_endExport;
		private string op_key_beginExport;
		private string op_key_setExportFile;
		/// <summary>
		/// The keys include the id, so id 7 gives
		/// "xsm.control.TorquesExporter.7.operation.endExport"; they are computed only here, so a
		/// later change to m_id does not change them.
		/// </summary>
		public TorquesExporter(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;

			// Stays null until setup_references runs; while it is null, size and serialize use -1
			// as the reference id.
			torques = null;
			subscription_key_time_stamp = "xsm.control.TorquesExporter."+m_id+".subscribe.time_stamp";
			op_key_endExport = "xsm.control.TorquesExporter."+getId()+".operation.endExport";
			op_key_beginExport = "xsm.control.TorquesExporter."+getId()+".operation.beginExport";
			op_key_setExportFile = "xsm.control.TorquesExporter."+getId()+".operation.setExportFile";
		}
		/// <summary>
		/// Returns a new empty list on each call, matching the empty sub_components map that
		/// serialize writes.
		/// </summary>
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() { return new System.Collections.Generic.List<IClientComponent>(); }
		public virtual System.Collections.Generic.List<string> getSubComponentsEntities() { return new System.Collections.Generic.List<string>(); }

		/// <summary>
		/// Mirrors serialize step for step, so a key or field added to one must be added to the
		/// other at the same position, or the two byte counts disagree.
		/// </summary>
		public virtual int size() {
			int size = 0;
			// map with 5 keys
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
			string key = "component_data";
			size += xde_types.xde_string.size(ref key);
			size += xde_types.xde_component_data.size(ref m_xsm_component_data); 
			key = "parent";
			size += xde_types.xde_string.size(ref key);
			// parent is always written as an empty map.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			// map with 1 keys
			key = "references";
			size += xde_types.xde_string.size(ref key);
			// The references map has exactly one entry, torques.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
			string key2 = "torques";
			size += xde_types.xde_string.size(ref key2);
			// Sizes a null torques as reference -1, the same value that serialize writes.
			long ref_id_1 = torques != null ? torques.getId() : -1;
			size += xde_types.xde_ref.size(ref ref_id_1); 
			key = "sub_components";
			size += xde_types.xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_types.xde_string.size(ref key);
			// The parameters map holds two entries: name and export_file.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
			// size of p_name
			key2 = "name";
			size += xde_types.xde_string.size(ref key2);
			size += xde_types.xde_string.size(ref p_name); 
			// size of p_export_file
			key2 = "export_file";
			size += xde_types.xde_string.size(ref key2);
			size += xde_types.xde_string.size(ref p_export_file); 
			return size;
		}

		/// <summary>
		/// Writes the map starting at offset and returns the number of bytes written, not the end
		/// position; a write starting at 10 and ending at 90 returns 80. dest needs at least size()
		/// bytes free from offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset) {
			int cur_index = offset;
			// map with 5 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, "component_data", cur_index);
			cur_index += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cur_index); 
			cur_index += xde_types.xde_string.serialize(dest, "parent", cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cur_index);
			// map with 1 keys
			cur_index += xde_types.xde_string.serialize(dest, "references", cur_index);
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, cur_index);
			// serialize key
			string key = "torques";
			cur_index += xde_types.xde_string.serialize(dest, key, cur_index);
			// Writes the id of the resolved torques object, not m_torques_id, so an id read by
			// deserialize but not yet resolved is written as -1.
			long ref_id_1 = torques != null ? torques.getId() : -1;
			cur_index += xde_types.xde_ref.serialize(dest, ref_id_1, cur_index); 
			cur_index += xde_types.xde_string.serialize(dest, "sub_components", cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, "parameters", cur_index);
			// map with 2 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, cur_index);
			// serialize key
			key = "name";
			cur_index += xde_types.xde_string.serialize(dest, key, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, p_name, cur_index); 
			// serialize key
			key = "export_file";
			cur_index += xde_types.xde_string.serialize(dest, key, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, p_export_file, cur_index); 
			return cur_index - offset;
		}

		/// <summary>
		/// Reads fields by position: keys and map sizes go into scratch variables and are not
		/// compared, so the input must follow exactly the order and counts that serialize produces.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset) {
			int cur_index = offset;
			int map_size = 0;
			// desrialize key
			string key = "";
			// map with 5 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			cur_index += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cur_index); 
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			// map with 1 keys
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			// desrialize key
			string key2 = "";
			cur_index += xde_types.xde_string.deserialize(src, ref key2, cur_index);
			// Stores only the raw id; torques is left as it was until setup_references runs.
			cur_index += xde_types.xde_ref.deserialize(src, ref m_torques_id, cur_index); 
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			// map with 2 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			// desrialize key
			string key3 = "";
			cur_index += xde_types.xde_string.deserialize(src, ref key3, cur_index);
			cur_index += xde_types.xde_string.deserialize(src, ref p_name, cur_index); 
			// desrialize key
			key3 = "";
			cur_index += xde_types.xde_string.deserialize(src, ref key3, cur_index);
			cur_index += xde_types.xde_string.deserialize(src, ref p_export_file, cur_index); 
			return cur_index - offset;
		}
		/// <summary>
		/// Casts whatever getComponent returns for m_torques_id; a null result leaves torques null,
		/// and a component of another type makes the cast throw.
		/// </summary>
		public virtual void setup_references() { 
			torques = (TorquesEstimator)m_client.getComponent(m_torques_id); 
		}

		/// <summary>
		/// Reads nothing and returns 0, because this component has no state fields.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset){
			int cur_index = offset;
			return cur_index - offset;
		}
		bool new_published = false;
		public bool Published 
		{
			get { return new_published; }
			set { new_published = value; }
		}
		/// <summary>
		/// Lets the first write through even when the value equals the default stored in
		/// previous_value_time_stamp.
		/// </summary>
		bool time_stamp_first_write = true;
		double previous_value_time_stamp = xde_types.xde_double.default_value();
		/// <summary>
		/// Scratch buffer for the round trip below; it starts at 255 bytes and only grows.
		/// </summary>
		byte[] clone_time_stamp = new byte[255];
		/// <summary>
		/// Sends only after components are registered, and only when the value differs from the
		/// last round-tripped value, force is set, or it is the first send; writing 1.5 twice in a
		/// row sends it once.
		/// </summary>
		public void write_time_stamp(double value, bool force=false){
			// The value is dropped without updating previous_value_time_stamp or the first-write
			// flag, so the first call after registration still sends.
			if (!m_client.ComponentsRegistered)
				return;

			if (force || value != previous_value_time_stamp || time_stamp_first_write) {
				time_stamp_first_write = false;
				int capacity = xde_types.xde_double.size(ref value);
				if (clone_time_stamp.Length < capacity)
					clone_time_stamp = new byte[capacity];
				xde_types.xde_double.serialize(clone_time_stamp, value, 0);
				//deserialize back to have same unserialized results on server and client side
				xde_types.xde_double.deserialize(clone_time_stamp, ref previous_value_time_stamp, 0);
				// Sends the value as passed in, while the next comparison uses the round-tripped
				// copy.
				m_client.XsmClient.send_subscribe<double>(subscription_key_time_stamp, value);
			}
		}

		/// <summary>
		/// Raises onOperationStarted, awaits the remote call, then raises onOperationEnded; an
		/// exception from call_operation propagates before onOperationEnded is raised.
		/// </summary>
		public async Task<int> call_endExportAsync() { 
			m_client.onOperationStarted.Invoke("endExport");
			int result = await m_client.XsmClient.call_operation<int>(op_key_endExport);
			m_client.onOperationEnded.Invoke("endExport");
			return result; 
		}
		public async Task<bool> call_beginExportAsync() { 
			m_client.onOperationStarted.Invoke("beginExport");
			bool result = await m_client.XsmClient.call_operation<bool>(op_key_beginExport);
			m_client.onOperationEnded.Invoke("beginExport");
			return result; 
		}
		public async Task<int> call_setExportFileAsync(string arg_1) { 
			m_client.onOperationStarted.Invoke("setExportFile");
			// Sends the file name as the only argument; p_export_file is not changed here.
			int result = await m_client.XsmClient.call_operation<int, string>(op_key_setExportFile, arg_1);
			m_client.onOperationEnded.Invoke("setExportFile");
			return result; 
		}
	}
	/// <summary>
	/// Compares type strings exactly, case included, and returns null for any type it does not
	/// know.
	/// </summary>
	public class torquesestimatorModuleFactory : IModuleFactory {
		public IClientComponent createComponent(string type, XdeClient client, long id){
			if      (type == "control/TorquesEstimator") { return new TorquesEstimator(client, id); }
			else if (type == "control/TorquesRatios") { return new TorquesRatios(client, id); }
			else if (type == "control/TorquesExporter") { return new TorquesExporter(client, id); }

			else return null;
		}        
	}

	/// <summary>
	/// Uses the same map layout as TorquesExporter, but its references and parameters maps are
	/// empty and it has a single operation and no subscriptions.
	/// </summary>
	public class UrdfExporter : IClientComponent
	{

		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
		public long getId() { return m_id; }
		public int getClientId() { return m_client_id; }
		public void setClientId(int id) { m_client_id = id; }
		public static string Type { get { return "control/UrdfExporter"; } }
		public virtual string getType() { return Type; }
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

		public void FillComponentData(xde_types.component_data data) {
			m_xsm_component_data = data; 
		}

		private string op_key_exportModel;
		public UrdfExporter(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;

			op_key_exportModel = "xsm.control.UrdfExporter."+getId()+".operation.exportModel";
		}
		public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() { return new System.Collections.Generic.List<IClientComponent>(); }
		public virtual System.Collections.Generic.List<string> getSubComponentsEntities() { return new System.Collections.Generic.List<string>(); }

		/// <summary>
		/// Counts five keys; every value after component_data is an empty map.
		/// </summary>
		public virtual int size() {
			int size = 0;
			// map with 5 keys
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
			string key = "component_data";
			size += xde_types.xde_string.size(ref key);
			size += xde_types.xde_component_data.size(ref m_xsm_component_data); 
			key = "parent";
			size += xde_types.xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			// map with 0 keys
			key = "references";
			size += xde_types.xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "sub_components";
			size += xde_types.xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_types.xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			return size;
		}

		public virtual int serialize(byte[] dest, int offset) {
			int cur_index = offset;
			// map with 5 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, "component_data", cur_index);
			cur_index += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cur_index); 
			cur_index += xde_types.xde_string.serialize(dest, "parent", cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cur_index);
			// map with 0 keys
			cur_index += xde_types.xde_string.serialize(dest, "references", cur_index);
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, "sub_components", cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cur_index);
			cur_index += xde_types.xde_string.serialize(dest, "parameters", cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cur_index);
			return cur_index - offset;
		}

		/// <summary>
		/// Reads and discards the four later keys and their map headers, so only
		/// m_xsm_component_data is updated.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset) {
			int cur_index = offset;
			int map_size = 0;
			// desrialize key
			string key = "";
			// map with 5 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			cur_index += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cur_index); 
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			// map with 0 keys
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			cur_index += xde_types.xde_string.deserialize(src, ref key, cur_index);
			// map with 0 keys
			cur_index += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cur_index, ref map_size);
			return cur_index - offset;
		}
		/// <summary>
		/// There are no references to resolve.
		/// </summary>
		public virtual void setup_references() { }

		public virtual int update_state(byte[] buffer, int offset){
			int cur_index = offset;
			return cur_index - offset;
		}
		bool new_published = false;
		public bool Published 
		{
			get { return new_published; }
			set { new_published = value; }
		}

		/// <summary>
		/// Sends the three arguments in order as one remote call, with the same start and end
		/// notifications as the TorquesExporter operations.
		/// </summary>
		public async Task<bool> call_exportModelAsync(long arg_1,string arg_2,string arg_3) { 
			m_client.onOperationStarted.Invoke("exportModel");
			bool result = await m_client.XsmClient.call_operation<bool, long, string, string>(op_key_exportModel, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("exportModel");
			return result; 
		}
	}
	/// <summary>
	/// Builds only UrdfExporter and returns null for every other type.
	/// </summary>
	public class urdfexporterModuleFactory : IModuleFactory {
		public IClientComponent createComponent(string type, XdeClient client, long id){
			if (type == "control/UrdfExporter") { return new UrdfExporter(client, id); }

			else return null;
		}        
	}
}
