/*
 * Client-side handle for a local input recorder built on InputRecorder. It serializes a five-entry
 * map that nests the base class's own serialized form under parent. It takes a replay completion
 * value from state updates and sends recorder operations through the client's XsmClient. Each
 * operation key is built once in the constructor from the component id. Every call is wrapped
 * between the client's onOperationStarted and onOperationEnded callbacks, with the operation name
 * passed to each. The only parameter is record_at_startup, and references and sub_components are
 * written as empty maps.
 */
using System;
using System.Collections.Generic; 
using System.Threading.Tasks;
using almedor;
using almedor.serialization.msgpack;
using xde_types;


namespace xde.client.core
{
public class LocalInputRecorder: InputRecorder
{
	/// <summary>
	/// Operation keys take the form xsm.core.LocalInputRecorder.&lt;id&gt;.operation.&lt;name&gt;.
	/// For id 7 and startRecording, this gives
	/// xsm.core.LocalInputRecorder.7.operation.startRecording.
	/// </summary>
	private string op_key_saveReplayData;
	private string op_key_startRecording;
	private string op_key_replay;
	private string op_key_stopReplay;
	private string op_key_replayPosition;
	private string op_key_stopRecording;
	private string op_key_loadReplayData;
	private bool new_published = false;
	
	
public static new string Type
{
	get { return "core/LocalInputRecorder"; }
}


public override string getType()
{
	return LocalInputRecorder.Type;
}


public void FillComponentData(xde_types.component_data data)
{
m_xsm_component_data = data;
}


public bool p_record_at_startup = xde_bool.default_value();

/// <summary>
/// Last value stored by update_state. It keeps its default until the first state update is read.
/// </summary>
private float m_published_replay_completion = xde_float.default_value();

public LocalInputRecorder(XdeClient client, Int64 id): base(client, id)
{

op_key_saveReplayData = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.saveReplayData"; 


op_key_startRecording = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.startRecording"; 


op_key_replay = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.replay"; 


op_key_stopReplay = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.stopReplay"; 


op_key_replayPosition = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.replayPosition"; 


op_key_stopRecording = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.stopRecording"; 


op_key_loadReplayData = "xsm.core.LocalInputRecorder." + getId().ToString() + ".operation.loadReplayData"; 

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


/// <summary>
/// Unlike Body, the size of the parent entry is base.size(), because serialize embeds the base
/// class's whole map there. Any change to the base layout changes this total as well.
/// </summary>
public override int size()
{
	
	int s = 0;
	s += xsm_headers.headerSize3(5);

	string key = "component_data";
	s += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
	key = "parent";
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
	// Writes the base class's serialized map as the value of parent, nesting one component map
	// inside another.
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
/// Reverses serialize by position. base.deserialize consumes the nested parent map and returns its
/// length, which moves curr_offset past it. Key strings and map sizes are read without being
/// checked against anything.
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
	// Receives the record_at_startup key so that the next read lands on the boolean value.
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
/// Expects an array header followed by exactly one float. The array length is read into array_size
/// but never compared. Returns the header bytes plus the float bytes, so the caller's reading
/// continues directly after them.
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
		/// Copies the last value stored by update_state into the caller's variable; it does not
		/// contact the client.
		/// </summary>
		public void read_replay_completion(ref float value)
		{
			value = m_published_replay_completion;
		}
	#endregion
	#region Operations
		/// <summary>
		/// Invokes onOperationStarted, awaits the remote call, then invokes onOperationEnded. If
		/// the awaited call throws, onOperationEnded is skipped and the exception reaches the
		/// caller. The remaining operations follow the same pattern.
		/// </summary>
		public async Task<int> call_saveReplayDataAsync(string arg_1 )
		{
			m_client.onOperationStarted.Invoke("saveReplayData");
			int result = await m_client.XsmClient.call_operation<int, string>(op_key_saveReplayData, arg_1 );
			m_client.onOperationEnded.Invoke("saveReplayData");
			return result;
		}

		public async Task<int> call_startRecordingAsync()
		{
			m_client.onOperationStarted.Invoke("startRecording");
			int result = await m_client.XsmClient.call_operation<int>(op_key_startRecording );
			m_client.onOperationEnded.Invoke("startRecording");
			return result;
		}

		/// <summary>
		/// Sends the single bool argument with the replay key and returns the int result unchanged.
		/// </summary>
		public async Task<int> call_replayAsync(bool arg_1 )
		{
			m_client.onOperationStarted.Invoke("replay");
			int result = await m_client.XsmClient.call_operation<int, bool>(op_key_replay, arg_1 );
			m_client.onOperationEnded.Invoke("replay");
			return result;
		}

		public async Task<int> call_stopReplayAsync()
		{
			m_client.onOperationStarted.Invoke("stopReplay");
			int result = await m_client.XsmClient.call_operation<int>(op_key_stopReplay );
			m_client.onOperationEnded.Invoke("stopReplay");
			return result;
		}

		public async Task<int> call_replayPositionAsync()
		{
			m_client.onOperationStarted.Invoke("replayPosition");
			int result = await m_client.XsmClient.call_operation<int>(op_key_replayPosition );
			m_client.onOperationEnded.Invoke("replayPosition");
			return result;
		}

		public async Task<int> call_stopRecordingAsync()
		{
			m_client.onOperationStarted.Invoke("stopRecording");
			int result = await m_client.XsmClient.call_operation<int>(op_key_stopRecording );
			m_client.onOperationEnded.Invoke("stopRecording");
			return result;
		}

		public async Task<int> call_loadReplayDataAsync(string arg_1 )
		{
			m_client.onOperationStarted.Invoke("loadReplayData");
			int result = await m_client.XsmClient.call_operation<int, string>(op_key_loadReplayData, arg_1 );
			m_client.onOperationEnded.Invoke("loadReplayData");
			return result;
		}

	#endregion
}

}
