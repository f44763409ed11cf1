/*
 * Client-side proxy for a remote skeleton-tracker component. It holds the tracker's fourteen
 * parameters and one reference to a skeleton device, converts them to and from a map-structured
 * byte layout, and forwards data and calls to the remote side through the client's XsmClient.
 * Deserializing records only the device id, so setup_references must run afterwards to turn that
 * id into a SkeletonDevice object. Sensor data and the base frame are pushed on subscription keys
 * and skipped when unchanged. Each of the eleven remote operations is an async call bracketed by
 * the client's operation-started and operation-ended callbacks, on a key built once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde_types;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core {
	public class SkeletonTracker : IClientComponent
	{
		/// <summary>
		/// Set by setup_references from m_skeleton_device_id. size and serialize take the id they
		/// write under references from this object, and write -1 while it is null.
		/// </summary>
		public SkeletonDevice skeleton_device;

		protected Int64 m_id;

		protected XdeClient m_client;

		/// <summary>
		/// Set only through setClientId and kept apart from m_id, which is the id used in every key
		/// string and returned by getId.
		/// </summary>
		protected int m_client_id;

		public Int64 getId()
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



		/// <summary>
		/// Stream keys are fixed at construction. For example, id 7 gives
		/// xsm.core.SkeletonTracker.7.subscribe.sensors_data.
		/// </summary>
		private string subscription_key_sensors_data;

		private string subscription_key_base_frame;

		/// <summary>
		/// One operation key per call_*Async method, built the same way with .operation in place of
		/// .subscribe. For example, id 7 gives xsm.core.SkeletonTracker.7.operation.detach.
		/// </summary>
		private string op_key_detach;
		private string op_key_setSaturation;
		private string op_key_setColocation;
		private string op_key_calibrateRotationOffsets;
		private string op_key_attach;
		private string op_key_setTaus;
		private string op_key_isAttached;
		private string op_key_setDevice;
		private string op_key_clearRotationOffsets;
		private string op_key_setUntrackedBoneGains;
		private string op_key_setBoneMapping;


		/// <summary>
		/// This is the same string skeletonModuleFactory compares against before constructing a
		/// SkeletonTracker.
		/// </summary>
		public static string Type
		{
			get
			{
				return "core/SkeletonTracker";
			}
		}
		public virtual string getType()
		{
			return Type;
		}
		/// <summary>
		/// Replaces the record that size and serialize emit first. A later deserialize overwrites
		/// it again.
		/// </summary>
		public void FillComponentData(component_data data)
		{
			m_xsm_component_data = data;
		}

		/// <summary>
		/// The p_ fields are the fourteen entries of the parameters map, declared in the order
		/// size, serialize and deserialize handle them. Each starts at its type's default_value.
		/// </summary>
		public vector_pair_int_string p_bone_mapping = xde_vector_pair_int_string.default_value();
		public bool p_use_colocation = xde_bool.default_value();
		public Displacementd p_default_target_offset = xde_displacementd.default_value();
		public vector_pair_int_Displacementd p_custom_target_offsets = xde_vector_pair_int_Displacementd.default_value();
		public bool p_use_taus = xde_bool.default_value();
		public double p_trans_tau = xde_double.default_value();
		public double p_rot_tau = xde_double.default_value();
		public bool p_use_saturation = xde_bool.default_value();
		public double p_trans_saturation = xde_double.default_value();
		public double p_rot_saturation = xde_double.default_value();
		public bool p_use_predefined_untracked_bone_gains = xde_bool.default_value();
		public double p_default_untracked_bone_gain = xde_double.default_value();
		public vector_pair_string_double p_custom_untracked_bone_gains = xde_vector_pair_string_double.default_value();
		public bool p_reset_on_detach = xde_bool.default_value();

		/// <summary>
		/// Holds the raw device id read by deserialize, or -1 before any read. It only becomes a
		/// skeleton_device object when setup_references runs.
		/// </summary>
		public Int64 m_skeleton_device_id = -1;

		protected component_data m_xsm_component_data = xde_component_data.default_value();

		/// <summary>
		/// Every key string is built here from the id passed in, so the keys stay as they were even
		/// if m_id is later changed.
		/// </summary>
		public SkeletonTracker(XdeClient client, Int64 id)
		{
			m_client = client;
			m_id = id;

			skeleton_device = null;

			subscription_key_sensors_data = "xsm." + "core" + "." + "SkeletonTracker" + "." + m_id.ToString() + ".subscribe" + "." + "sensors_data";
			subscription_key_base_frame = "xsm." + "core" + "." + "SkeletonTracker" + "." + m_id.ToString() + ".subscribe" + "." + "base_frame";
			op_key_detach = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "detach";
			op_key_setSaturation = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "setSaturation";
			op_key_setColocation = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "setColocation";
			op_key_calibrateRotationOffsets = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "calibrateRotationOffsets";
			op_key_attach = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "attach";
			op_key_setTaus = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "setTaus";
			op_key_isAttached = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "isAttached";
			op_key_setDevice = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "setDevice";
			op_key_clearRotationOffsets = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "clearRotationOffsets";
			op_key_setUntrackedBoneGains = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "setUntrackedBoneGains";
			op_key_setBoneMapping = "xsm." + "core" + "." + "SkeletonTracker" + "." + getId().ToString() + ".operation" + "." + "setBoneMapping";
		}

		/// <summary>
		/// This tracker has no sub-components; each call returns a new empty list, as does
		/// getSubComponentsEntities.
		/// </summary>
		public virtual List<IClientComponent> getSubComponents()
		{
			List<IClientComponent> components = new List<IClientComponent>();
			return components;
		}
		public virtual List<string> getSubComponentsEntities()
		{
			List<string> components_entities = new List<string>();
			return components_entities;
		}

		/// <summary>
		/// The total must equal the bytes serialize writes: a five-entry top map whose keys and
		/// values come in the same order. Adding or reordering a field means changing size,
		/// serialize and deserialize together. Each braced block adds one key string's length, and
		/// the line after it adds the value's length.
		/// </summary>
		public virtual int size()
		{
			int size = 0;
			size += xsm_headers.headerSize3(5);
			{
				string name ="component_data";
				size += xde_string.size(ref name);
			}
			size += xde_component_data.size(ref m_xsm_component_data);
			{
				string name ="parent";
				size += xde_string.size(ref name);
			}
			// serialize flat map as empty
			size += xsm_headers.headerSize3(0);
			{
				string name ="references";
				size += xde_string.size(ref name);
			}
			// The references map has exactly one entry, skeleton_device.
			size += xsm_headers.headerSize3(1);
			{
				string name ="skeleton_device";
				size += xde_string.size(ref name);
			}
			// Uses the resolved object's id rather than m_skeleton_device_id, the same choice
			// serialize makes, so both agree on the value written.
			Int64 skeleton_device_id = skeleton_device != null ? skeleton_device.getId() : -1;
			size += xde_ref.size(ref skeleton_device_id);
			{
				string name ="sub_components";
				size += xde_string.size(ref name);
			}
			// serialize flat map as empty
			size += xsm_headers.headerSize3(0);
			{
				string name ="parameters";
				size += xde_string.size(ref name);
			}
			// The header count of 14 must equal the number of key/value pairs that follow.
			size += xsm_headers.headerSize3(14);
			{
				string name ="bone_mapping";
				size += xde_string.size(ref name);
			}
			size += xde_vector_pair_int_string.size(ref p_bone_mapping);
			{
				string name ="use_colocation";
				size += xde_string.size(ref name);
			}
			size += xde_bool.size(ref p_use_colocation);
			{
				string name ="default_target_offset";
				size += xde_string.size(ref name);
			}
			size += xde_displacementd.size(ref p_default_target_offset);
			{
				string name ="custom_target_offsets";
				size += xde_string.size(ref name);
			}
			size += xde_vector_pair_int_Displacementd.size(ref p_custom_target_offsets);
			{
				string name ="use_taus";
				size += xde_string.size(ref name);
			}
			size += xde_bool.size(ref p_use_taus);
			{
				string name ="trans_tau";
				size += xde_string.size(ref name);
			}
			size += xde_double.size(ref p_trans_tau);
			{
				string name ="rot_tau";
				size += xde_string.size(ref name);
			}
			size += xde_double.size(ref p_rot_tau);
			{
				string name ="use_saturation";
				size += xde_string.size(ref name);
			}
			size += xde_bool.size(ref p_use_saturation);
			{
				string name ="trans_saturation";
				size += xde_string.size(ref name);
			}
			size += xde_double.size(ref p_trans_saturation);
			{
				string name ="rot_saturation";
				size += xde_string.size(ref name);
			}
			size += xde_double.size(ref p_rot_saturation);
			{
				string name ="use_predefined_untracked_bone_gains";
				size += xde_string.size(ref name);
			}
			size += xde_bool.size(ref p_use_predefined_untracked_bone_gains);
			{
				string name ="default_untracked_bone_gain";
				size += xde_string.size(ref name);
			}
			size += xde_double.size(ref p_default_untracked_bone_gain);
			{
				string name ="custom_untracked_bone_gains";
				size += xde_string.size(ref name);
			}
			size += xde_vector_pair_string_double.size(ref p_custom_untracked_bone_gains);
			{
				string name ="reset_on_detach";
				size += xde_string.size(ref name);
			}
			size += xde_bool.size(ref p_reset_on_detach);
			return size;
		}
		/// <summary>
		/// Writes from offset onward and returns the bytes written, not the end position. For
		/// example, offset 10 with a 200-byte layout returns 200, so dest needs size() bytes free
		/// after offset.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int written = offset;
			written += xsm_headers.serializeMapHeader(dest, 5, written); 
			written += xde_string.serialize(dest,"component_data", written);
			written += xde_component_data.serialize(dest, m_xsm_component_data, written);
			written += xde_string.serialize(dest,"parent", written);
			written += xsm_headers.serializeMapHeader(dest, 0, written); 
			written += xde_string.serialize(dest,"references", written);
			written += xsm_headers.serializeMapHeader(dest, 1, written); 
			written += xde_string.serialize(dest,"skeleton_device", written);
			// A null skeleton_device is written as -1. Until setup_references or a direct
			// assignment sets the field, that holds even after deserialize has read a real id.
			Int64 skeleton_device_id = skeleton_device != null ? skeleton_device.getId() : -1;
			written += xde_ref.serialize(dest, skeleton_device_id, written);
			written += xde_string.serialize(dest,"sub_components", written);
			written += xsm_headers.serializeMapHeader(dest, 0, written); 
			written += xde_string.serialize(dest,"parameters", written);
			written += xsm_headers.serializeMapHeader(dest, 14, written); 
			written += xde_string.serialize(dest,"bone_mapping", written);
			written += xde_vector_pair_int_string.serialize(dest, p_bone_mapping, written);
			written += xde_string.serialize(dest,"use_colocation", written);
			written += xde_bool.serialize(dest, p_use_colocation, written);
			written += xde_string.serialize(dest,"default_target_offset", written);
			written += xde_displacementd.serialize(dest, p_default_target_offset, written);
			written += xde_string.serialize(dest,"custom_target_offsets", written);
			written += xde_vector_pair_int_Displacementd.serialize(dest, p_custom_target_offsets, written);
			written += xde_string.serialize(dest,"use_taus", written);
			written += xde_bool.serialize(dest, p_use_taus, written);
			written += xde_string.serialize(dest,"trans_tau", written);
			written += xde_double.serialize(dest, p_trans_tau, written);
			written += xde_string.serialize(dest,"rot_tau", written);
			written += xde_double.serialize(dest, p_rot_tau, written);
			written += xde_string.serialize(dest,"use_saturation", written);
			written += xde_bool.serialize(dest, p_use_saturation, written);
			written += xde_string.serialize(dest,"trans_saturation", written);
			written += xde_double.serialize(dest, p_trans_saturation, written);
			written += xde_string.serialize(dest,"rot_saturation", written);
			written += xde_double.serialize(dest, p_rot_saturation, written);
			written += xde_string.serialize(dest,"use_predefined_untracked_bone_gains", written);
			written += xde_bool.serialize(dest, p_use_predefined_untracked_bone_gains, written);
			written += xde_string.serialize(dest,"default_untracked_bone_gain", written);
			written += xde_double.serialize(dest, p_default_untracked_bone_gain, written);
			written += xde_string.serialize(dest,"custom_untracked_bone_gains", written);
			written += xde_vector_pair_string_double.serialize(dest, p_custom_untracked_bone_gains, written);
			written += xde_string.serialize(dest,"reset_on_detach", written);
			written += xde_bool.serialize(dest, p_reset_on_detach, written);
			return written - offset;
		}
		/// <summary>
		/// Reads the layout by position. Map headers and key strings are consumed only to advance
		/// read; their counts and names are discarded, so the input must carry the fields in
		/// exactly the order serialize writes them. Returns the number of bytes consumed.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int read = offset;
			int size = 0;
			string name = "";
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			// Key names land in name only so they can be skipped. The value is never compared.
			read += xde_string.deserialize(src, ref name, read);
			read += xde_component_data.deserialize(src, ref m_xsm_component_data, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			name = "";
			read += xde_string.deserialize(src, ref name, read);
			// Only the id is stored here; skeleton_device keeps its old value until
			// setup_references.
			read += xde_ref.deserialize(src, ref m_skeleton_device_id, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			name = "";
			read += xde_string.deserialize(src, ref name, read);
			read += xde_vector_pair_int_string.deserialize(src, ref p_bone_mapping, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_bool.deserialize(src, ref p_use_colocation, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_displacementd.deserialize(src, ref p_default_target_offset, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_vector_pair_int_Displacementd.deserialize(src, ref p_custom_target_offsets, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_bool.deserialize(src, ref p_use_taus, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_double.deserialize(src, ref p_trans_tau, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_double.deserialize(src, ref p_rot_tau, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_bool.deserialize(src, ref p_use_saturation, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_double.deserialize(src, ref p_trans_saturation, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_double.deserialize(src, ref p_rot_saturation, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_bool.deserialize(src, ref p_use_predefined_untracked_bone_gains, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_double.deserialize(src, ref p_default_untracked_bone_gain, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_vector_pair_string_double.deserialize(src, ref p_custom_untracked_bone_gains, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_bool.deserialize(src, ref p_reset_on_detach, read);
			return read - offset;
		}

		/// <summary>
		/// Looks up the stored id through the client. A null result leaves skeleton_device null,
		/// while a component of another type makes the cast throw InvalidCastException. The
		/// component with that id must already be reachable through m_client.getComponent when this
		/// runs.
		/// </summary>
		public virtual void setup_references()
		{
			skeleton_device = (SkeletonDevice) m_client.getComponent(m_skeleton_device_id);
		}

		/// <summary>
		/// Consumes no state bytes: it returns 0 without reading buffer.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			return 0;
		}

		bool new_published = false;

		public bool Published // Published the first time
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
		/// Change tracking for the sensors stream. The first write always sends, and later writes
		/// send only on a change or when forced. clone_sensors_data is a scratch buffer that starts
		/// at 255 bytes and only ever grows.
		/// </summary>
		bool sensors_data_first_write = true;
		vector_position_sensor_data previous_value_sensors_data = xde_vector_position_sensor_data.default_value();
		byte[] clone_sensors_data = new byte[255]; 

		/// <summary>
		/// Returns early until the client reports ComponentsRegistered. A value skipped that way is
		/// not remembered, so the next call compares against the last value actually sent.
		/// </summary>
		public void write_sensors_data(vector_position_sensor_data value, bool force = false)
		{
			if(!m_client.ComponentsRegistered)
			{
				return;
			}
			// A null value passes this test only while sensors_data_first_write is still true.
			if( (value != null && (force || value != previous_value_sensors_data)) || sensors_data_first_write)
			{
				sensors_data_first_write = false;

				// The buffer is reallocated only when it is too small. For example, a 300-byte
				// value replaces the 255-byte buffer with a 300-byte one, which later smaller
				// values reuse.
				int size = xde_vector_position_sensor_data.size(ref value);
				if(clone_sensors_data.Length < size)
				{
					clone_sensors_data = new byte[size];
				}

				// A round trip through the scratch buffer. previous_value_sensors_data is rebuilt
				// from the serialized bytes instead of being assigned value directly, so later
				// comparisons see the state captured at send time.
				xde_vector_position_sensor_data.serialize(clone_sensors_data, value, 0);
				xde_vector_position_sensor_data.deserialize(clone_sensors_data, ref previous_value_sensors_data, 0);

				// What is sent is value itself, not the scratch copy.
				m_client.XsmClient.send_subscribe(subscription_key_sensors_data, value);
			}
		}

		bool base_frame_first_write = true;
		Displacementd previous_value_base_frame = xde_displacementd.default_value();
		byte[] clone_base_frame = new byte[255]; 

		/// <summary>
		/// Uses the same scheme as write_sensors_data but without a null test. A forced call, a
		/// value unequal to the last frame sent, or the first write triggers a send.
		/// </summary>
		public void write_base_frame(Displacementd value, bool force = false)
		{
			if(!m_client.ComponentsRegistered)
			{
				return;
			}
			if( force || value != previous_value_base_frame || base_frame_first_write)
			{
				base_frame_first_write = false;

				int size = xde_displacementd.size(ref value);
				if(clone_base_frame.Length < size)
				{
					clone_base_frame = new byte[size];
				}

				xde_displacementd.serialize(clone_base_frame, value, 0);
				xde_displacementd.deserialize(clone_base_frame, ref previous_value_base_frame, 0);

				m_client.XsmClient.send_subscribe(subscription_key_base_frame, value);
			}
		}







		/// <summary>
		/// Every call_*Async method follows this pattern: raise onOperationStarted with the
		/// operation name, await the remote call on its key, raise onOperationEnded, then return
		/// the result. If the awaited call throws, the exception propagates and onOperationEnded is
		/// not raised for that call.
		/// </summary>
		public async Task<bool> call_detachAsync()
		{
			m_client.onOperationStarted.Invoke("detach");
			bool r = await m_client.XsmClient.call_operation<bool>(op_key_detach);
			m_client.onOperationEnded.Invoke("detach");
			return r;
		}

		/// <summary>
		/// The three values are sent in order as the operation's arguments. call_setTausAsync sends
		/// the same bool-and-two-doubles shape on its own key.
		/// </summary>
		public async Task<int> call_setSaturationAsync(bool arg_1, double arg_2, double arg_3)
		{
			m_client.onOperationStarted.Invoke("setSaturation");
			int r = await m_client.XsmClient.call_operation<int,bool,double,double>(op_key_setSaturation, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("setSaturation");
			return r;
		}

		/// <summary>
		/// Takes the same kinds of values as p_use_colocation, p_default_target_offset and
		/// p_custom_target_offsets, but only sends them; those fields are left unchanged.
		/// </summary>
		public async Task<int> call_setColocationAsync(bool arg_1, Displacementd arg_2, vector_pair_int_Displacementd arg_3)
		{
			m_client.onOperationStarted.Invoke("setColocation");
			int r = await m_client.XsmClient.call_operation<int,bool,Displacementd,vector_pair_int_Displacementd>(op_key_setColocation, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("setColocation");
			return r;
		}

		public async Task<int> call_calibrateRotationOffsetsAsync(Displacementd arg_1)
		{
			m_client.onOperationStarted.Invoke("calibrateRotationOffsets");
			int r = await m_client.XsmClient.call_operation<int,Displacementd>(op_key_calibrateRotationOffsets, arg_1);
			m_client.onOperationEnded.Invoke("calibrateRotationOffsets");
			return r;
		}

		/// <summary>
		/// Sends a raw Int64 id. Neither this call nor call_setDeviceAsync updates skeleton_device
		/// or m_skeleton_device_id locally.
		/// </summary>
		public async Task<bool> call_attachAsync(Int64 arg_1)
		{
			m_client.onOperationStarted.Invoke("attach");
			bool r = await m_client.XsmClient.call_operation<bool,Int64>(op_key_attach, arg_1);
			m_client.onOperationEnded.Invoke("attach");
			return r;
		}

		public async Task<int> call_setTausAsync(bool arg_1, double arg_2, double arg_3)
		{
			m_client.onOperationStarted.Invoke("setTaus");
			int r = await m_client.XsmClient.call_operation<int,bool,double,double>(op_key_setTaus, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("setTaus");
			return r;
		}

		/// <summary>
		/// Takes no arguments; the answer comes entirely from the remote side.
		/// </summary>
		public async Task<bool> call_isAttachedAsync()
		{
			m_client.onOperationStarted.Invoke("isAttached");
			bool r = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
			m_client.onOperationEnded.Invoke("isAttached");
			return r;
		}

		public async Task<bool> call_setDeviceAsync(Int64 arg_1)
		{
			m_client.onOperationStarted.Invoke("setDevice");
			bool r = await m_client.XsmClient.call_operation<bool,Int64>(op_key_setDevice, arg_1);
			m_client.onOperationEnded.Invoke("setDevice");
			return r;
		}

		/// <summary>
		/// Sends no arguments and returns the int result as received.
		/// </summary>
		public async Task<int> call_clearRotationOffsetsAsync()
		{
			m_client.onOperationStarted.Invoke("clearRotationOffsets");
			int r = await m_client.XsmClient.call_operation<int>(op_key_clearRotationOffsets);
			m_client.onOperationEnded.Invoke("clearRotationOffsets");
			return r;
		}

		/// <summary>
		/// Sends its values without touching p_use_predefined_untracked_bone_gains or the related
		/// p_ fields.
		/// </summary>
		public async Task<int> call_setUntrackedBoneGainsAsync(bool arg_1, double arg_2, vector_pair_string_double arg_3)
		{
			m_client.onOperationStarted.Invoke("setUntrackedBoneGains");
			int r = await m_client.XsmClient.call_operation<int,bool,double,vector_pair_string_double>(op_key_setUntrackedBoneGains, arg_1, arg_2, arg_3);
			m_client.onOperationEnded.Invoke("setUntrackedBoneGains");
			return r;
		}

		/// <summary>
		/// The mapping is sent as given; p_bone_mapping is not updated here.
		/// </summary>
		public async Task<int> call_setBoneMappingAsync(vector_pair_int_string arg_1)
		{
			m_client.onOperationStarted.Invoke("setBoneMapping");
			int r = await m_client.XsmClient.call_operation<int,vector_pair_int_string>(op_key_setBoneMapping, arg_1);
			m_client.onOperationEnded.Invoke("setBoneMapping");
			return r;
		}

	}

}
