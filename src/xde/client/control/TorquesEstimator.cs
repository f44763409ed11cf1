/*
 * Mirrors one remote control/TorquesEstimator component. It shares the five-entry description map,
 * here with one model reference and two parameters, and it also exchanges live data. update_state
 * decodes incoming torques into m_published_tau, which read_tau hands out. write_extWrench sends
 * an extWrench subscription value on the first call, when forced, or when the value differs from
 * the last one sent. setup_references must follow deserialize to turn m_model_id into the model
 * field.
 */
using System;
using System.Collections.Generic;
using xde.client;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.control
{
	//
	// component type: control/TorquesEstimator
	//
	public class TorquesEstimator : IClientComponent
	{
		//
		// Public data and references.
		//

		public string p_name = xde_string.default_value();
		/// <summary>
		/// Written last in the parameters map, after name, and read back in that same position.
		/// </summary>
		public vector_ref p_extWrenchBodies = xde_vector_ref.default_value();

		/// <summary>
		/// Model id filled by deserialize; it stays -1 until then and becomes the model field
		/// through setup_references.
		/// </summary>
		public long m_model_id = -1;
		public Model model;

		//
		// Implementation.
		//

		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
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
				return "control/TorquesEstimator";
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


		public TorquesEstimator(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			model = null;

			// Both keys are fixed from the id at construction; for id 3 the subscription key is
			// xsm.control.TorquesEstimator.3.subscribe.extWrench.
			subscription_key_extWrench = "xsm.control.TorquesEstimator." + m_id.ToString() + ".subscribe.extWrench";
			op_key_setExtWrenchBodies = "xsm.control.TorquesEstimator." + getId().ToString() + ".operation.setExtWrenchBodies";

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
		/// Follows serialize entry by entry: the references map holds one entry, model, and the
		/// parameters map holds two, name and extWrenchBodies.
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
			string key_model = "model";
			size += xde_string.size(ref key_model);
			// A null model counts as reference -1 here and in serialize, so the measured size and
			// the written bytes agree.
			long ref_model = model != null ? model.getId() : -1;
			size += xde_ref.size(ref ref_model);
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
			string key_extWrenchBodies = "extWrenchBodies";
			size += xde_string.size(ref key_extWrenchBodies);
			size += xde_vector_ref.size(ref p_extWrenchBodies);

			return size;
		}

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

				cursor += xde_string.serialize(dest, "model", cursor);

				long ref_model = model != null ? model.getId() : -1;
				cursor += xde_ref.serialize(dest, ref_model, cursor);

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

				cursor += xde_string.serialize(dest, "extWrenchBodies", cursor);
				cursor += xde_vector_ref.serialize(dest, p_extWrenchBodies, cursor);

			}

			return cursor - offset;
		}

		/// <summary>
		/// Reads by position, as serialize writes: keys are read but not compared, so the fields
		/// must arrive in the written order. Returns the bytes consumed from offset.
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

			string key_model = "";
			cursor += xde_string.deserialize(src, ref key_model, cursor);
			// Only the id is kept; model stays as it was until setup_references.
			cursor += xde_ref.deserialize(src, ref m_model_id, cursor);



			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			string key_name = "";

			cursor += xde_string.deserialize(src, ref key_name, cursor);
			cursor += xde_string.deserialize(src, ref p_name, cursor);

			string key_extWrenchBodies = "";

			cursor += xde_string.deserialize(src, ref key_extWrenchBodies, cursor);
			cursor += xde_vector_ref.deserialize(src, ref p_extWrenchBodies, cursor);


			return cursor - offset;
		}

		public virtual void setup_references()
		{

			// Call after deserialize; a component under m_model_id that is not a Model makes the
			// cast throw InvalidCastException.
			model = (Model)m_client.getComponent(m_model_id);
		}

		/// <summary>
		/// Unlike deserialize, cursor starts at 0 and is added to offset at each read, so the
		/// returned value is directly the count of bytes consumed. An array header comes first,
		/// with its length going to array_dim, and then the torque vector is decoded into
		/// m_published_tau.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int cursor = 0;

			int array_dim = 0;
			cursor += xsm_headers.deserializeArrayHeader(buffer, offset + cursor, ref array_dim);
			cursor += xde_vector_pair_string_vector_double.deserialize(buffer, ref m_published_tau, offset + cursor);

			return cursor;
		}

		/// <summary>
		/// Last torques decoded by update_state; it holds the type's default value until the first
		/// update arrives.
		/// </summary>
		vector_pair_string_vector_double m_published_tau = xde_vector_pair_string_vector_double.default_value();

		string subscription_key_extWrench;

		string op_key_setExtWrenchBodies;

		bool new_published = false;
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
		/// Assigns the last decoded torques to value; nothing is decoded or requested here.
		/// </summary>
		public void read_tau(ref vector_pair_string_vector_double value)
		{
			value = m_published_tau;
		}

		/// <summary>
		/// True until the first send, so the first call passes the send test even when value equals
		/// the default previous value.
		/// </summary>
		bool extWrench_first_write = true;
		vector_pair_Wrenchd_Displacementd previous_value_extWrench = xde_vector_pair_Wrenchd_Displacementd.default_value();
		/// <summary>
		/// Scratch buffer that starts at 255 bytes, grows to the encoded size when too small and
		/// never shrinks. For example, a 300-byte value reallocates it to 300, and a later 200-byte
		/// value reuses that buffer.
		/// </summary>
		byte[] clone_extWrench = new byte[255];
		public void write_extWrench(vector_pair_Wrenchd_Displacementd value, bool force = false)
		{
			// Until the client reports its components as registered, nothing is sent and neither
			// the previous value nor the first-write flag changes.
			if (!m_client.ComponentsRegistered)
				return;

			// Sends when value is non-null and either force is set or the type's != operator finds
			// it different from the previous value; the first-write flag bypasses both checks.
			if ((value != null && (force || value != previous_value_extWrench))
				|| extWrench_first_write)
			{
				extWrench_first_write = false;

				int size = xde_vector_pair_Wrenchd_Displacementd.size(ref value);
				if (clone_extWrench.Length < size)
				{
					clone_extWrench = new byte[size];
				}

				// The previous value is refreshed by encoding value into the scratch buffer and
				// decoding it into previous_value_extWrench, so the next comparison runs against
				// what is being sent now.
				xde_vector_pair_Wrenchd_Displacementd.serialize(clone_extWrench, value, 0);
				xde_vector_pair_Wrenchd_Displacementd.deserialize(clone_extWrench, ref previous_value_extWrench, 0);

				// Sent only after the previous value is refreshed, keyed by the subscription
				// string built in the constructor.
				m_client.XsmClient.send_subscribe<vector_pair_Wrenchd_Displacementd>(subscription_key_extWrench, value);
			}
		}

		/// <summary>
		/// Follows the same started, await, ended pattern with one vector_ref argument, and returns
		/// the remote operation's int result.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_setExtWrenchBodiesAsync(vector_ref arg_1)
		{


			m_client.onOperationStarted.Invoke("setExtWrenchBodies");
			int _result = await m_client.XsmClient.call_operation<int, vector_ref>(op_key_setExtWrenchBodies, arg_1);
			m_client.onOperationEnded.Invoke("setExtWrenchBodies");


			return _result;
		}

	}

}
