/*
 * Client-side handle for a remote input recorder built on InputRecorder, with the same map layout
 * and state handling as the local variant. Its operations carry recorded data as byte arrays
 * rather than strings, and replay and replayPosition also take an int. The serialized map nests
 * the base class's form under parent, and record_at_startup is its only parameter. Every operation
 * key is built once in the constructor. Every call is bracketed by the client's onOperationStarted
 * and onOperationEnded callbacks, which receive the operation's name.
 */
using System;
using System.Collections.Generic; 
using System.Threading.Tasks;
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core
{
public class RemoteInputRecorder: InputRecorder
{
	/// <summary>
	/// Keys take the form xsm.core.RemoteInputRecorder.&lt;id&gt;.operation.&lt;name&gt;. For id 3
	/// and clearReplayData, this gives xsm.core.RemoteInputRecorder.3.operation.clearReplayData.
	/// </summary>
	private string op_key_clearReplayData;
	private string op_key_replayPosition;
	private string op_key_getRecordedData;
	private string op_key_stopRecording;
	private string op_key_addReplayData;
	private string op_key_replay;
	private string op_key_startRecording;
	private string op_key_stopReplay;
	private bool new_published = false;
	
	
public static new string Type
{
	get { return "core/RemoteInputRecorder"; }
}


public override string getType()
{
	return RemoteInputRecorder.Type;
}


public void FillComponentData(xde_types.component_data data)
{
m_xsm_component_data = data;
}


public bool p_record_at_startup = xde_bool.default_value();

/// <summary>
/// Filled only by update_state and read only through read_replay_completion.
/// </summary>
private float m_published_replay_completion = xde_float.default_value();

public RemoteInputRecorder(XdeClient client, Int64 id): base(client, id)
{

op_key_clearReplayData = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.clearReplayData"; 


op_key_replayPosition = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.replayPosition"; 


op_key_getRecordedData = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.getRecordedData"; 


op_key_stopRecording = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.stopRecording"; 


op_key_addReplayData = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.addReplayData"; 


op_key_replay = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.replay"; 


op_key_startRecording = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.startRecording"; 


op_key_stopReplay = "xsm.core.RemoteInputRecorder." + getId().ToString() + ".operation.stopReplay"; 

}


public override List<IClientComponent> getSubComponents()
{
	List<IClientComponent> components = new List<IClientComponent>();
	return components; 
}


public override List<string> getSubComponentsEntities()
{
	List<string> components = new List<string>();
	return components; 
}


public override int size()
{
	
	int s = 0;
	s += xsm_headers.headerSize3(5);

	string key = "component_data";
	s += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
	key = "parent";
	// The parent entry counts the whole serialized base map, matching the base.serialize call in
	// serialize.
	s += xde_string.size(ref key) + base.size();
	key = "references";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "sub_components";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(0);
	key = "parameters";
	s += xde_string.size(ref key) + xsm_headers.headerSize3(1);
	key = "record_at_startup";
	s += xde_string.size(ref key) + xde_bool.size(ref p_record_at_startup);
	return s; 
}


public override int serialize(byte[] dest, int offset)
{
	int curr_offset = offset;
	curr_offset += xsm_headers.serializeMapHeader(dest, 5, curr_offset);


	curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
	curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
	curr_offset += xde_string.serialize(dest, "parent", curr_offset);
	// Embeds the base class's serialized map as the value of the parent key.
	curr_offset += base.serialize(dest, curr_offset);
	curr_offset += xde_string.serialize(dest, "references", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "sub_components", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 0, curr_offset);
	curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
	curr_offset += xsm_headers.serializeMapHeader(dest, 1, curr_offset);
	curr_offset += xde_string.serialize(dest, "record_at_startup", curr_offset);
	curr_offset += xde_bool.serialize(dest, p_record_at_startup, curr_offset);
	return curr_offset - offset; 
}


/// <summary>
/// Reads in serialize's order without checking keys or map sizes. The nested parent map is consumed
/// by base.deserialize, and its returned length moves the offset past it.
/// </summary>
public override int deserialize(byte[] src, int offset)
{
	int curr_offset = offset;
	int map_size = 0;
	string map_key = "";

	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, curr_offset);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += base.deserialize(src, curr_offset);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	curr_offset += xde_string.deserialize(src, ref map_key, curr_offset);
	curr_offset += xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
	// Receives the record_at_startup key so that the next read lands on the boolean.
	string tmp_string = "";
	curr_offset += xde_string.deserialize(src, ref tmp_string, curr_offset);
	curr_offset += xde_bool.deserialize(src, ref p_record_at_startup, curr_offset);
	return curr_offset - offset; 
}


public override void setup_references()
{
base.setup_references();
}


/// <summary>
/// Reads an array header and then one float into m_published_replay_completion. The array length is
/// ignored. The returned count covers both reads.
/// </summary>
public override int update_state(byte[] buffer, int offset)
{
	int bytes_read = 0;
	int array_size = 0;
	bytes_read += xsm_headers.deserializeArrayHeader(buffer, offset + bytes_read, ref array_size);
	bytes_read += xde_float.deserialize(buffer, ref m_published_replay_completion, offset + bytes_read);

return bytes_read; 
}
	#region Properties

		public bool Published
		{
			get { return new_published; }
			set { new_published = value;  }
		}

	#endregion
	#region Getters

		/// <summary>
		/// Returns the stored completion through the ref argument without any remote call.
		/// </summary>
		public void read_replay_completion(ref float value)
		{
			value = m_published_replay_completion;
		}
	#endregion
	#region Operations
		/// <summary>
		/// If call_operation throws, onOperationEnded is never invoked for this name, because there
		/// is no try or finally around the await.
		/// </summary>
		public async Task<int> call_clearReplayDataAsync()
		{
			m_client.onOperationStarted.Invoke("clearReplayData");
			int result = await m_client.XsmClient.call_operation<int>(op_key_clearReplayData );
			m_client.onOperationEnded.Invoke("clearReplayData");
			return result;
		}

		/// <summary>
		/// Sends one int argument with the key, whereas the local recorder's replayPosition sends
		/// none.
		/// </summary>
		public async Task<int> call_replayPositionAsync(int arg_1 )
		{
			m_client.onOperationStarted.Invoke("replayPosition");
			int result = await m_client.XsmClient.call_operation<int, int>(op_key_replayPosition, arg_1 );
			m_client.onOperationEnded.Invoke("replayPosition");
			return result;
		}

		/// <summary>
		/// Returns the byte array from the call as is; this is the only operation in this class
		/// whose result is not an int.
		/// </summary>
		public async Task<byte[]> call_getRecordedDataAsync()
		{
			m_client.onOperationStarted.Invoke("getRecordedData");
			byte[] result = await m_client.XsmClient.call_operation<byte[]>(op_key_getRecordedData );
			m_client.onOperationEnded.Invoke("getRecordedData");
			return result;
		}

		public async Task<int> call_stopRecordingAsync()
		{
			m_client.onOperationStarted.Invoke("stopRecording");
			int result = await m_client.XsmClient.call_operation<int>(op_key_stopRecording );
			m_client.onOperationEnded.Invoke("stopRecording");
			return result;
		}

		/// <summary>
		/// Sends the given byte array as the only argument and returns the remote int result.
		/// </summary>
		public async Task<int> call_addReplayDataAsync(byte[] arg_1 )
		{
			m_client.onOperationStarted.Invoke("addReplayData");
			int result = await m_client.XsmClient.call_operation<int, byte[]>(op_key_addReplayData, arg_1 );
			m_client.onOperationEnded.Invoke("addReplayData");
			return result;
		}

		/// <summary>
		/// Sends two arguments, the bool first and then the int, in that order.
		/// </summary>
		public async Task<int> call_replayAsync(bool arg_1, int arg_2 )
		{
			m_client.onOperationStarted.Invoke("replay");
			int result = await m_client.XsmClient.call_operation<int, bool, int>(op_key_replay, arg_1, arg_2 );
			m_client.onOperationEnded.Invoke("replay");
			return result;
		}

		public async Task<int> call_startRecordingAsync()
		{
			m_client.onOperationStarted.Invoke("startRecording");
			int result = await m_client.XsmClient.call_operation<int>(op_key_startRecording );
			m_client.onOperationEnded.Invoke("startRecording");
			return result;
		}

		public async Task<int> call_stopReplayAsync()
		{
			m_client.onOperationStarted.Invoke("stopReplay");
			int result = await m_client.XsmClient.call_operation<int>(op_key_stopReplay );
			m_client.onOperationEnded.Invoke("stopReplay");
			return result;
		}

	#endregion
}

}
