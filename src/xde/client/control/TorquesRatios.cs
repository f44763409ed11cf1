/*
 * Mirrors one remote control/TorquesRatios component, which refers to a Model and a
 * TorquesEstimator and carries five torque-limit parameters. Its description is a five-entry map
 * whose references map holds two entries and whose parameters map holds five. serialize writes
 * that map, size measures it and deserialize reads it back by position. deserialize stores the two
 * reference ids and setup_references turns them into objects. update_state decodes published
 * ratios that read_ratios returns, and call_setMaxTorquesAsync forwards three arguments to the
 * remote setMaxTorques operation.
 */
using System;
using System.Collections.Generic;
using xde.client;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.control
{
	//
	// component type: control/TorquesRatios
	//
	public class TorquesRatios : IClientComponent
	{
		//
		// Public data and references.
		//

		public string p_name = xde_string.default_value();
		public bool p_use_predefined_max_torques = xde_bool.default_value();
		public string p_skeleton_name = xde_string.default_value();
		public double p_default_max_torque = xde_double.default_value();
		/// <summary>
		/// Last parameter in the map, written and read after default_max_torque.
		/// </summary>
		public vector_pair_ref_double p_custom_max_torques = xde_vector_pair_ref_double.default_value();

		public long m_model_id = -1;
		public Model model;
		/// <summary>
		/// Estimator id filled by deserialize; it stays -1 until then, and setup_references casts
		/// the component found under it to TorquesEstimator.
		/// </summary>
		public long m_jtestimator_id = -1;
		public TorquesEstimator jtestimator;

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
				return "control/TorquesRatios";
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


		public TorquesRatios(XdeClient client, long id)
		{
			m_client = client;
			m_id = id;
			model = null;
			jtestimator = null;

			// Fixed from the id at construction; for id 12 the key is
			// xsm.control.TorquesRatios.12.operation.setMaxTorques.
			op_key_setMaxTorques = "xsm.control.TorquesRatios." + getId().ToString() + ".operation.setMaxTorques";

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
		/// Measures exactly what serialize writes, including two reference entries and five
		/// parameter entries, in the same order.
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

			// Two reference entries, model then jtestimator, each made of a key string and a
			// reference value.
			size += xsm_headers.headerSize3(2); // size of element 'references'
			string key_model = "model";
			size += xde_string.size(ref key_model);
			long ref_model = model != null ? model.getId() : -1;
			size += xde_ref.size(ref ref_model);
			string key_jtestimator = "jtestimator";
			size += xde_string.size(ref key_jtestimator);
			// Same null rule as serialize: a missing estimator is measured as id -1.
			long ref_jtestimator = jtestimator != null ? jtestimator.getId() : -1;
			size += xde_ref.size(ref ref_jtestimator);
			// size of element 'sub_components'
			field_name = "sub_components";
			size += xde_string.size(ref field_name);

			size += xsm_headers.headerSize3(0); // size of element 'sub_components'
			// size of element 'parameters'
			field_name = "parameters";
			size += xde_string.size(ref field_name);

			// Five parameter entries; the key strings here must be the same as the ones serialize
			// writes so their encoded sizes agree.
			size += xsm_headers.headerSize3(5); // size of element 'parameters'
			string key_name = "name";
			size += xde_string.size(ref key_name);
			size += xde_string.size(ref p_name);
			string key_use_predefined_max_torques = "use_predefined_max_torques";
			size += xde_string.size(ref key_use_predefined_max_torques);
			size += xde_bool.size(ref p_use_predefined_max_torques);
			string key_skeleton_name = "skeleton_name";
			size += xde_string.size(ref key_skeleton_name);
			size += xde_string.size(ref p_skeleton_name);
			string key_default_max_torque = "default_max_torque";
			size += xde_string.size(ref key_default_max_torque);
			size += xde_double.size(ref p_default_max_torque);
			string key_custom_max_torques = "custom_max_torques";
			size += xde_string.size(ref key_custom_max_torques);
			size += xde_vector_pair_ref_double.size(ref p_custom_max_torques);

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

				// This count must equal the key/value pairs written below, two; adding a reference
				// means changing it here, in size and in deserialize.
				cursor += xsm_headers.serializeMapHeader(dest, 2, cursor);

				cursor += xde_string.serialize(dest, "model", cursor);

				long ref_model = model != null ? model.getId() : -1;
				cursor += xde_ref.serialize(dest, ref_model, cursor);

				cursor += xde_string.serialize(dest, "jtestimator", cursor);

				long ref_jtestimator = jtestimator != null ? jtestimator.getId() : -1;
				cursor += xde_ref.serialize(dest, ref_jtestimator, cursor);

			}

			cursor += xde_string.serialize(dest, "sub_components", cursor);
			{

				cursor += xsm_headers.serializeMapHeader(dest, 0, cursor);

			}

			cursor += xde_string.serialize(dest, "parameters", cursor);
			{

				// Parameter order is name, use_predefined_max_torques, skeleton_name,
				// default_max_torque, custom_max_torques, and deserialize relies on that same
				// order.
				cursor += xsm_headers.serializeMapHeader(dest, 5, cursor);

				cursor += xde_string.serialize(dest, "name", cursor);
				cursor += xde_string.serialize(dest, p_name, cursor);

				cursor += xde_string.serialize(dest, "use_predefined_max_torques", cursor);
				cursor += xde_bool.serialize(dest, p_use_predefined_max_torques, cursor);

				cursor += xde_string.serialize(dest, "skeleton_name", cursor);
				cursor += xde_string.serialize(dest, p_skeleton_name, cursor);

				cursor += xde_string.serialize(dest, "default_max_torque", cursor);
				cursor += xde_double.serialize(dest, p_default_max_torque, cursor);

				cursor += xde_string.serialize(dest, "custom_max_torques", cursor);
				cursor += xde_vector_pair_ref_double.serialize(dest, p_custom_max_torques, cursor);

			}

			return cursor - offset;
		}

		/// <summary>
		/// Reads by position without comparing keys, so the layout must match serialize exactly.
		/// Returns the bytes consumed from offset.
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
			// Reference ids are stored in the same order serialize writes them, model first, then
			// jtestimator.
			cursor += xde_ref.deserialize(src, ref m_model_id, cursor);

			string key_jtestimator = "";
			cursor += xde_string.deserialize(src, ref key_jtestimator, cursor);
			cursor += xde_ref.deserialize(src, ref m_jtestimator_id, cursor);



			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			cursor += xde_string.deserialize(src, ref key_tmp, cursor);

			// Parameters map header; the five values that follow are taken in serialize's order,
			// and each key only moves the cursor.
			cursor += xsm_headers.deserializeMapHeader(src, cursor, ref curly_size);

			string key_name = "";

			cursor += xde_string.deserialize(src, ref key_name, cursor);
			cursor += xde_string.deserialize(src, ref p_name, cursor);

			string key_use_predefined_max_torques = "";

			cursor += xde_string.deserialize(src, ref key_use_predefined_max_torques, cursor);
			cursor += xde_bool.deserialize(src, ref p_use_predefined_max_torques, cursor);

			string key_skeleton_name = "";

			cursor += xde_string.deserialize(src, ref key_skeleton_name, cursor);
			cursor += xde_string.deserialize(src, ref p_skeleton_name, cursor);

			string key_default_max_torque = "";

			cursor += xde_string.deserialize(src, ref key_default_max_torque, cursor);
			cursor += xde_double.deserialize(src, ref p_default_max_torque, cursor);

			string key_custom_max_torques = "";

			cursor += xde_string.deserialize(src, ref key_custom_max_torques, cursor);
			cursor += xde_vector_pair_ref_double.deserialize(src, ref p_custom_max_torques, cursor);


			return cursor - offset;
		}

		public virtual void setup_references()
		{

			model = (Model)m_client.getComponent(m_model_id);
			// Both lookups happen here, model first; if either id maps to a component of another
			// type, the cast throws InvalidCastException.
			jtestimator = (TorquesEstimator)m_client.getComponent(m_jtestimator_id);
		}

		/// <summary>
		/// cursor counts from 0 and is added to offset at each read, so the return value is the
		/// bytes consumed. An array header precedes the ratios vector that is decoded into
		/// m_published_ratios.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int cursor = 0;

			int array_dim = 0;
			cursor += xsm_headers.deserializeArrayHeader(buffer, offset + cursor, ref array_dim);
			cursor += xde_vector_pair_string_double.deserialize(buffer, ref m_published_ratios, offset + cursor);

			return cursor;
		}

		/// <summary>
		/// Last ratios decoded by update_state; it keeps the type's default value until the first
		/// update.
		/// </summary>
		vector_pair_string_double m_published_ratios = xde_vector_pair_string_double.default_value();



		string op_key_setMaxTorques;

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
		/// Assigns the last decoded ratios to value without decoding anything.
		/// </summary>
		public void read_ratios(ref vector_pair_string_double value)
		{
			value = m_published_ratios;
		}

		/// <summary>
		/// Sends bool, double and vector_pair_ref_double in that order. Nothing here updates the p_
		/// fields from these arguments, and the int result comes from the remote operation.
		/// </summary>
		public async System.Threading.Tasks.Task<int> call_setMaxTorquesAsync(bool arg_1, double arg_2, vector_pair_ref_double arg_3)
		{


			m_client.onOperationStarted.Invoke("setMaxTorques");
			int _result = await m_client.XsmClient.call_operation<int, bool, double, vector_pair_ref_double>(op_key_setMaxTorques, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("setMaxTorques");


			return _result;
		}

	}

}
