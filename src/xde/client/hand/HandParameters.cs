/*
 * Describes one hand-parameters component to the client side of a distributed scene model and
 * converts it to and from a byte layout. The layout is a five-entry map whose entries are the
 * stored component data, empty parent, references and sub-component maps, and a seven-entry
 * parameters map that holds the p_ fields. size, serialize and deserialize walk the same keys in
 * the same order, so a change to one must be mirrored in the other two. Remote parameter updates
 * go through the owning XdeClient, under an operation key built from the id at construction.
 */
using System.Collections.Generic;

using xde.client;
using xde_types;
using xde_types.hand;


using almedor.serialization.msgpack;

namespace xde.client.hand
{

	public class HandParameters: IClientComponent
	{
		/// <summary>
		/// Identifier fixed by the constructor; it is also embedded in the remote operation key, so
		/// both stay consistent only if it is not changed afterwards.
		/// </summary>
		protected long m_id;

		public long	getId(){ return m_id; }

		protected XdeClient m_client;
		/// <summary>
		/// Kept apart from m_id and only read or written through getClientId and setClientId; no
		/// serialization step includes it.
		/// </summary>
		protected int m_client_id; 

		public int	getClientId(){ return m_client_id; }

		public void	setClientId(int id){ m_client_id = id; }

		public static string Type {get { return "hand/HandParameters"; } }

		public virtual string getType()
		{
			return  HandParameters.Type; 
		}

		/// <summary>
		/// Stores the reference as given; it becomes the "component_data" entry that size,
		/// serialize and deserialize handle first.
		/// </summary>
		public void FillComponentData(xde_types.component_data data)
		{
			m_xsm_component_data = data;
		}

		/// <summary>
		/// Each parameter starts at its type's default value, so size and serialize have something
		/// to write before any deserialize or update.
		/// </summary>
		public string p_name = xde_types.xde_string.default_value();
		public bool p_is_left = xde_types.xde_bool.default_value();
		public hand_parameters_generator p_generator_mode  = xde_types.hand.xde_hand_parameters_generator.default_value();
		public string p_xml_file = xde_types.xde_string.default_value();
		public string p_drf_file = xde_types.xde_string.default_value();
		public int p_drf_handId = xde_types.xde_int.default_value();
		public hand_parameters p_internal_params  = xde_types.hand.xde_hand_parameters.default_value();


		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		public HandParameters(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			// Built once here, so the key always names this instance's id as it was at
			// construction.
			op_key_updateParams =  "xsm.hand.HandParameters." + getId().ToString() + ".operation.updateParams";
		}


		public virtual List<IClientComponent> getSubComponents()
		{
			// A fresh empty list on each call, matching the empty "sub_components" map that
			// serialize writes.
			return new List<IClientComponent>();
		}

		public virtual List<string> getSubComponentsEntities()
		{
			return new List<string>(); 
		}

		/// <summary>
		/// Sums, in the same order as serialize, the bytes for each header, key string and value,
		/// giving the buffer length serialize needs from its offset.
		/// </summary>
		public virtual int size()
		{
			int size = 0;
			size+=xsm_headers.headerSize3(5);
			string field_name = "component_data";  
			size+=xde_string.size(ref field_name);
			size+=xde_types.xde_component_data.size(ref m_xsm_component_data);
			field_name = "parent";  
			size+=xde_string.size(ref field_name);
			// Parent, references and sub-components are always written as zero-entry maps, so only
			// a header is counted for each.
			size+=xsm_headers.headerSize3(0);
			field_name = "references";  
			size+=xde_string.size(ref field_name);
			size+=xsm_headers.headerSize3(0);
			field_name = "sub_components";  
			size+=xde_string.size(ref field_name);
			size+=xsm_headers.headerSize3(0);
			field_name = "parameters";  
			size+=xde_string.size(ref field_name);
			// Seven matches the seven name/value pairs added below; changing the field list means
			// changing this count and the one in serialize.
			size+=xsm_headers.headerSize3(7);
			string local_name = "name";  
			size+=xde_string.size(ref local_name);
			size+=xde_string.size(ref this.p_name);
			local_name = "is_left";  
			size+=xde_string.size(ref local_name);
			size+=xde_bool.size(ref this.p_is_left);
			local_name = "generator_mode";  
			size+=xde_string.size(ref local_name);
			size+=xde_types.hand.xde_hand_parameters_generator.size(ref this.p_generator_mode);
			local_name = "xml_file";  
			size+=xde_string.size(ref local_name);
			size+=xde_string.size(ref this.p_xml_file);
			local_name = "drf_file";  
			size+=xde_string.size(ref local_name);
			size+=xde_string.size(ref this.p_drf_file);
			local_name = "drf_handId";  
			size+=xde_string.size(ref local_name);
			size+=xde_int.size(ref this.p_drf_handId);
			local_name = "internal_params";  
			size+=xde_string.size(ref local_name);
			size+=xde_types.hand.xde_hand_parameters.size(ref this.p_internal_params);

			return size; 
		}

		/// <summary>
		/// Writes the fields at offset and advances current_index by each writer's returned byte
		/// count, so every step lands right after the one before it.
		/// </summary>
		public virtual int serialize(byte [] dest, int offset)
		{
			int current_index = offset; 
			current_index += xsm_headers.serializeMapHeader(dest,5, current_index);
			current_index += xde_string.serialize(dest, "component_data", current_index);
			current_index += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, current_index);
			current_index += xde_string.serialize(dest, "parent", current_index);
			current_index += xsm_headers.serializeMapHeader(dest,0, current_index);
			current_index += xde_string.serialize(dest, "references", current_index);
			current_index += xsm_headers.serializeMapHeader(dest,0, current_index);
			current_index += xde_string.serialize(dest, "sub_components", current_index);
			current_index += xsm_headers.serializeMapHeader(dest,0, current_index);
			current_index += xde_string.serialize(dest, "parameters", current_index);
			current_index += xsm_headers.serializeMapHeader(dest,7, current_index);
			current_index += xde_string.serialize(dest, "name", current_index);
			current_index += xde_string.serialize(dest, this.p_name, current_index);
			current_index += xde_string.serialize(dest, "is_left", current_index);
			current_index += xde_bool.serialize(dest, this.p_is_left, current_index);
			current_index += xde_string.serialize(dest, "generator_mode", current_index);
			current_index += xde_types.hand.xde_hand_parameters_generator.serialize(dest, this.p_generator_mode, current_index);
			current_index += xde_string.serialize(dest, "xml_file", current_index);
			current_index += xde_string.serialize(dest, this.p_xml_file, current_index);
			current_index += xde_string.serialize(dest, "drf_file", current_index);
			current_index += xde_string.serialize(dest, this.p_drf_file, current_index);
			current_index += xde_string.serialize(dest, "drf_handId", current_index);
			current_index += xde_int.serialize(dest, this.p_drf_handId, current_index);
			current_index += xde_string.serialize(dest, "internal_params", current_index);
			current_index += xde_types.hand.xde_hand_parameters.serialize(dest, this.p_internal_params, current_index);

			// Returns bytes written, not the end position: with offset 10 and writing ending at
			// 250, it returns 240.
			return current_index-offset; 
		}

		/// <summary>
		/// Reads values purely by position; key strings are read into key or local_name and
		/// discarded, and the header counts go into headersize without steering the reads.
		/// </summary>
		public virtual int deserialize(byte [] src, int offset)
		{
			int current_index = offset;
			int headersize = 0;
			string key = "";
			// Because the reads follow the fixed layout, input with reordered, missing or extra
			// keys would put each later value at the wrong position.
			current_index += xsm_headers.deserializeMapHeader(src, current_index, ref headersize);
			current_index += xde_string.deserialize(src, ref key, current_index);
			current_index += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, current_index);
			current_index += xde_string.deserialize(src, ref key, current_index);
			// The three empty maps read here are skipped by their header only, so input that
			// carries entries in them would misalign everything after.
			current_index += xsm_headers.deserializeMapHeader(src, current_index, ref headersize);
			current_index += xde_string.deserialize(src, ref key, current_index);
			current_index += xsm_headers.deserializeMapHeader(src, current_index, ref headersize);
			current_index += xde_string.deserialize(src, ref key, current_index);
			current_index += xsm_headers.deserializeMapHeader(src, current_index, ref headersize);
			current_index += xde_string.deserialize(src, ref key, current_index);
			current_index += xsm_headers.deserializeMapHeader(src, current_index, ref headersize);
			string local_name ="";
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_string.deserialize(src, ref this.p_name, current_index);
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_bool.deserialize(src, ref this.p_is_left, current_index);
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_types.hand.xde_hand_parameters_generator.deserialize(src, ref this.p_generator_mode, current_index);
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_string.deserialize(src, ref this.p_xml_file, current_index);
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_string.deserialize(src, ref this.p_drf_file, current_index);
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_int.deserialize(src, ref this.p_drf_handId, current_index);
			current_index += xde_string.deserialize(src, ref local_name, current_index);
			current_index += xde_types.hand.xde_hand_parameters.deserialize(src, ref this.p_internal_params, current_index);

			// Like serialize, returns the number of bytes consumed from offset rather than the
			// final index.
			return current_index-offset;
		}

		public virtual void setup_references()
		{
		}

		public virtual int update_state(byte [] buffer, int offset)
		{
			// Reports zero bytes consumed, so a caller advancing through a buffer by this result
			// stays at the same offset.
			return 0;
		}

		private string op_key_updateParams;

		private bool new_published;

		public bool Published { get { return new_published; } set { new_published = value; } }

		/// <summary>
		/// The five arguments are passed positionally to call_operation with matching type
		/// parameters; their order here is the order the remote operation receives them.
		/// </summary>
		public async System.Threading.Tasks.Task<hand_parameters> call_updateParamsAsync(hand_parameters_generator arg_1, string arg_2, string arg_3, int arg_4, hand_parameters arg_5) 
		{
			// Started and ended events bracket the awaited call; if call_operation throws, the
			// ended event is not raised because no try/finally surrounds it.
			m_client.onOperationStarted.Invoke("updateParams");
			global::xde_types.hand.hand_parameters ret = await m_client.XsmClient.call_operation<hand_parameters, hand_parameters_generator, string, string, int, hand_parameters>(op_key_updateParams, arg_1, arg_2, arg_3, arg_4, arg_5);			
			m_client.onOperationEnded.Invoke("updateParams");			
			return ret;
		}


	}


}
