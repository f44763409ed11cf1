/*
 * Mirrors one remote component of type control/RobotMonitorExporter. It writes and reads its
 * description as a five-entry map: component_data, parent, references, sub_components and
 * parameters. The expected order is deserialize, which stores the monitor id, then
 * setup_references, which turns that id into a RobotMonitor object. size and serialize then write
 * that object's id back, or -1 when it is null. The three call_*Async methods share one pattern:
 * raise the client's started notification, await the named remote operation, raise the ended
 * notification and return its boolean result.
 */
using System;
using System.Collections.Generic;
using xde.client;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.control
{
	//
	// component type: control/RobotMonitorExporter
	//
	public class RobotMonitorExporter : IClientComponent
	{
		//
		// Public data and references.
		//

		public string p_name = xde_string.default_value();
		public double p_samplingPeriod = xde_double.default_value();

		/// <summary>
		/// Monitor id filled by deserialize; it stays -1 until then and becomes the monitor field
		/// only when setup_references runs.
		/// </summary>
		public long m_monitor_id = -1;
		/// <summary>
		/// Resolved monitor, null after construction; while it is null, size and serialize treat
		/// the reference as id -1.
		/// </summary>
		public RobotMonitor monitor;

		//
		// Implementation.
		//

		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
		/// <summary>
		/// Replaced as a whole by FillComponentData or deserialize, and written as the first map
		/// entry by serialize.
		/// </summary>
		protected component_data m_xsm_component_data = xde_component_data.default_value();

		public long getId()
		{
			return m_id;
		}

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
			get
			{
				return "control/RobotMonitorExporter";
			}
		}

		public virtual string getType()
		{
			return Type;
		}

		public void FillComponentData(component_data data)
		{
			m_xsm_component_data = data;
		}


		public RobotMonitorExporter(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			monitor = null;

			// The operation keys are fixed once from the id. For id 7 the writeLine key is
			// xsm.control.RobotMonitorExporter.7.operation.writeLine, and a later change to m_id
			// would not change them.
			op_key_endExport = "xsm.control.RobotMonitorExporter." + getId().ToString() + ".operation.endExport";
			op_key_beginExport = "xsm.control.RobotMonitorExporter." + getId().ToString() + ".operation.beginExport";
			op_key_writeLine = "xsm.control.RobotMonitorExporter." + getId().ToString() + ".operation.writeLine";

		}

		public virtual List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>();
		}

		public virtual List<string> getSubComponentsEntities()
		{
			return new List<string>();
		}

		/// <summary>
		/// Adds up the same headers, keys and values that serialize writes, in the same order, so a
		/// buffer sized from this result fits exactly; the two methods must be changed together.
		/// </summary>
		public virtual int size()
		{
			//
			// computing size of component data.
			//
			int size = 0;

			size += xsm_headers.headerSize3(5); // size of element 'component_data'

			string field_name = "component_data";
			size += xde_string.size(ref field_name);
			size += xde_component_data.size(ref m_xsm_component_data);

			// size of element 'parent'
			field_name = "parent";
			size += xde_string.size(ref field_name);

			size += xsm_headers.headerSize3(0); // size of element 'parent'
			// size of element 'references'
			field_name = "references";
			size += xde_string.size(ref field_name);

			size += xsm_headers.headerSize3(1); // size of element 'references'
			string key_monitor = "monitor";
			size += xde_string.size(ref key_monitor);
			// Uses the same null rule as serialize, so the reference measured here is the one
			// written there: a missing monitor counts as id -1.
			long ref_monitor = monitor != null ? monitor.getId() : -1;
			size += xde_ref.size(ref ref_monitor);
			// size of element 'sub_components'
			field_name = "sub_components";
			size += xde_string.size(ref field_name);

			size += xsm_headers.headerSize3(0); // size of element 'sub_components'
			// size of element 'parameters'
			field_name = "parameters";
			size += xde_string.size(ref field_name);

			size += xsm_headers.headerSize3(2); // size of element 'parameters'
			string key_name = "name";
			size += xde_string.size(ref key_name);
			size += xde_string.size(ref p_name);
			string key_samplingPeriod = "samplingPeriod";
			size += xde_string.size(ref key_samplingPeriod);
			size += xde_double.size(ref p_samplingPeriod);

			return size;
		}

		/// <summary>
		/// Writes at the advancing cursor starting from offset and returns cursor minus offset, the
		/// bytes written; dest needs at least size() bytes free from offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int cursor = offset;

			cursor += xsm_headers.serializeMapHeader(dest, 5, cursor);

			cursor += xde_string.serialize(dest, "component_data", cursor);
			cursor += xde_component_data.serialize(dest, m_xsm_component_data, cursor);

			cursor += xde_string.serialize(dest, "parent", cursor);
			{

				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);

			}

			cursor += xde_string.serialize(dest, "references", cursor);
			{

				cursor += xsm_headers.serializeMapHeader(dest, 1, cursor);

				cursor += xde_string.serialize(dest, "monitor", cursor);

				long ref_monitor = monitor != null ? monitor.getId() : -1;
				cursor += xde_ref.serialize(dest, ref_monitor, cursor);

			}

			cursor += xde_string.serialize(dest, "sub_components", cursor);
			{

				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);

			}

			cursor += xde_string.serialize(dest, "parameters", cursor);
			{

				cursor += xsm_headers.serializeMapHeader(dest, 2, cursor);

				cursor += xde_string.serialize(dest, "name", cursor);
				cursor += xde_string.serialize(dest, p_name, cursor);

				cursor += xde_string.serialize(dest, "samplingPeriod", cursor);
				cursor += xde_double.serialize(dest, p_samplingPeriod, cursor);

			}

			return cursor - offset;
		}

		/// <summary>
		/// Reads the layout back by position. Each key string goes into a scratch variable without
		/// being compared, and map header counts land in curly_size, so the input must list the
		/// fields in exactly the order serialize writes them. Returns the bytes consumed from
		/// offset.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int cursor = offset;

			int curly_size = 0;
			string key_tmp = "";

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			// deserializing component_data
			cursor += xde_string.deserialize(src, ref key_tmp, cursor);
			cursor += xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);


			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			string key_monitor = "";
			cursor += xde_string.deserialize(src, ref key_monitor, cursor);
			// Only the id is stored here; the monitor field keeps its old value until
			// setup_references runs.
			cursor += xde_ref.deserialize(src, ref m_monitor_id, cursor);



			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			string key_name = "";

			cursor += xde_string.deserialize(src, ref key_name, cursor);
			cursor += xde_string.deserialize(src, ref p_name, cursor);

			string key_samplingPeriod = "";

			cursor += xde_string.deserialize(src, ref key_samplingPeriod, cursor);
			cursor += xde_double.deserialize(src, ref p_samplingPeriod, cursor);


			return cursor - offset;
		}

		public virtual void setup_references()
		{

			// Call after deserialize. It looks up m_monitor_id in the client and casts the result,
			// so a component of another type raises InvalidCastException.
			monitor = (RobotMonitor)m_client.getComponent(m_monitor_id);
		}

		/// <summary>
		/// This component decodes no published state, so it consumes no bytes of the update buffer
		/// and returns 0.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{

			return 0;
		}

		string op_key_endExport;
		string op_key_beginExport;
		string op_key_writeLine;

		bool new_published = false;
		/// <summary>
		/// Plain flag backed by new_published; setting it has no other effect in this class.
		/// </summary>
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

		/// <summary>
		/// Takes no arguments. The ended notification is reached only when the awaited call
		/// completes without throwing.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> call_endExportAsync()
		{


			m_client.onOperationStarted.Invoke("endExport");
			bool _result = await m_client.XsmClient.call_operation<bool>(op_key_endExport);
			m_client.onOperationEnded.Invoke("endExport");


			return _result;
		}

		public async System.Threading.Tasks.Task<bool> call_beginExportAsync(string arg_1)
		{


			m_client.onOperationStarted.Invoke("beginExport");
			// Sends the single string argument under the key built in the constructor.
			bool _result = await m_client.XsmClient.call_operation<bool, string>(op_key_beginExport, arg_1);
			m_client.onOperationEnded.Invoke("beginExport");


			return _result;
		}

		public async System.Threading.Tasks.Task<bool> call_writeLineAsync(string arg_1, double arg_2)
		{


			m_client.onOperationStarted.Invoke("writeLine");
			// Arguments go in the order string, then double; the generic parameters must list the
			// bool result type first and then the argument types in that same order.
			bool _result = await m_client.XsmClient.call_operation<bool, string, double>(op_key_writeLine, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("writeLine");


			return _result;
		}

	}

}
