/*
 * Client-side proxy for a remote swept-volume component, laid out like SkeletonTracker: two
 * parameters, one reference to a RigidBody, a map-structured byte layout shared by size, serialize
 * and deserialize, and six async remote operations. Deserializing records only the rigid-body id,
 * and setup_references resolves it afterwards through the client. Each operation raises the
 * client's started and ended callbacks around an awaited XsmClient call, on a key built in the
 * constructor. This component publishes no subscription streams.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde_types;
using xde.unity.math;
using almedor;
using almedor.serialization.msgpack;
namespace xde.client.core {
	public class SweptVolume : IClientComponent
	{
		/// <summary>
		/// Filled by setup_references from m_rb_leaf_id. size and serialize write its id under
		/// references, or -1 while it is null.
		/// </summary>
		public RigidBody rb_leaf;

		protected Int64 m_id;

		protected XdeClient m_client;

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
		/// Built once from the id. For example, id 3 gives
		/// xsm.core.SweptVolume.3.operation.compute.
		/// </summary>
		private string op_key_getSweptVolumeMesh;
		private string op_key_compute;
		private string op_key_computeFromTrajectory;
		private string op_key_set_target;
		private string op_key_stop_recording;
		private string op_key_start_recording;


		public static string Type
		{
			get
			{
				return "core/SweptVolume";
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

		/// <summary>
		/// These two fields are the entries of the parameters map, in the order the size and
		/// serializer methods use.
		/// </summary>
		public double p_voxel_res = xde_double.default_value();
		public bool p_only_consider_target = xde_bool.default_value();

		/// <summary>
		/// Holds the raw id read by deserialize, or -1 before any read. It becomes rb_leaf only
		/// through setup_references.
		/// </summary>
		public Int64 m_rb_leaf_id = -1;

		protected component_data m_xsm_component_data = xde_component_data.default_value();

		public SweptVolume(XdeClient client, Int64 id)
		{
			m_client = client;
			m_id = id;

			rb_leaf = null;

			op_key_getSweptVolumeMesh = "xsm." + "core" + "." + "SweptVolume" + "." + getId().ToString() + ".operation" + "." + "getSweptVolumeMesh";
			op_key_compute = "xsm." + "core" + "." + "SweptVolume" + "." + getId().ToString() + ".operation" + "." + "compute";
			op_key_computeFromTrajectory = "xsm." + "core" + "." + "SweptVolume" + "." + getId().ToString() + ".operation" + "." + "computeFromTrajectory";
			op_key_set_target = "xsm." + "core" + "." + "SweptVolume" + "." + getId().ToString() + ".operation" + "." + "set_target";
			op_key_stop_recording = "xsm." + "core" + "." + "SweptVolume" + "." + getId().ToString() + ".operation" + "." + "stop_recording";
			op_key_start_recording = "xsm." + "core" + "." + "SweptVolume" + "." + getId().ToString() + ".operation" + "." + "start_recording";
		}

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
		/// The total must match serialize byte for byte. The layout has five top entries, one
		/// reference and a two-entry parameters map.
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
			size += xsm_headers.headerSize3(1);
			{
				string name ="rb_leaf";
				size += xde_string.size(ref name);
			}
			// Takes the id from the resolved object, matching serialize, so an unresolved
			// reference counts as -1.
			Int64 rb_leaf_id = rb_leaf != null ? rb_leaf.getId() : -1;
			size += xde_ref.size(ref rb_leaf_id);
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
			size += xsm_headers.headerSize3(2);
			{
				string name ="voxel_res";
				size += xde_string.size(ref name);
			}
			size += xde_double.size(ref p_voxel_res);
			{
				string name ="only_consider_target";
				size += xde_string.size(ref name);
			}
			size += xde_bool.size(ref p_only_consider_target);
			return size;
		}
		/// <summary>
		/// Returns the bytes written from offset, not the end position.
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
			written += xde_string.serialize(dest,"rb_leaf", written);
			Int64 rb_leaf_id = rb_leaf != null ? rb_leaf.getId() : -1;
			written += xde_ref.serialize(dest, rb_leaf_id, written);
			written += xde_string.serialize(dest,"sub_components", written);
			written += xsm_headers.serializeMapHeader(dest, 0, written); 
			written += xde_string.serialize(dest,"parameters", written);
			written += xsm_headers.serializeMapHeader(dest, 2, written); 
			written += xde_string.serialize(dest,"voxel_res", written);
			written += xde_double.serialize(dest, p_voxel_res, written);
			written += xde_string.serialize(dest,"only_consider_target", written);
			written += xde_bool.serialize(dest, p_only_consider_target, written);
			return written - offset;
		}
		/// <summary>
		/// Reads by position: header counts and key names are discarded, so fields must arrive in
		/// serialize's order.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int read = offset;
			int size = 0;
			string name = "";
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			read += xde_string.deserialize(src, ref name, read);
			read += xde_component_data.deserialize(src, ref m_xsm_component_data, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			name = "";
			read += xde_string.deserialize(src, ref name, read);
			// Only the id is kept; rb_leaf is untouched until setup_references.
			read += xde_ref.deserialize(src, ref m_rb_leaf_id, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			read += xde_string.deserialize(src, ref name, read);
			read += xsm_headers.deserializeMapHeader(src, read, ref size); 
			name = "";
			read += xde_string.deserialize(src, ref name, read);
			read += xde_double.deserialize(src, ref p_voxel_res, read);
			read += xde_string.deserialize(src, ref name, read);
			read += xde_bool.deserialize(src, ref p_only_consider_target, read);
			return read - offset;
		}

		/// <summary>
		/// The cast throws InvalidCastException if the id names a non-RigidBody component. A null
		/// lookup result leaves rb_leaf null.
		/// </summary>
		public virtual void setup_references()
		{
			rb_leaf = (RigidBody) m_client.getComponent(m_rb_leaf_id);
		}

		/// <summary>
		/// Reads nothing and reports zero bytes consumed.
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
		/// Every operation below follows the same pattern: the started callback, the awaited call,
		/// then the ended callback. If the call throws, the ended callback is skipped. This one
		/// passes one int and returns the mesh_batch as received.
		/// </summary>
		public async Task<mesh_batch> call_getSweptVolumeMeshAsync(int arg_1)
		{
			m_client.onOperationStarted.Invoke("getSweptVolumeMesh");
			mesh_batch r = await m_client.XsmClient.call_operation<mesh_batch,int>(op_key_getSweptVolumeMesh, arg_1);
			m_client.onOperationEnded.Invoke("getSweptVolumeMesh");
			return r;
		}

		/// <summary>
		/// compute and computeFromTrajectory share the (float, bool) signature but go to separate
		/// keys.
		/// </summary>
		public async Task<bool> call_computeAsync(float arg_1, bool arg_2)
		{
			m_client.onOperationStarted.Invoke("compute");
			bool r = await m_client.XsmClient.call_operation<bool,float,bool>(op_key_compute, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("compute");
			return r;
		}

		public async Task<bool> call_computeFromTrajectoryAsync(float arg_1, bool arg_2)
		{
			m_client.onOperationStarted.Invoke("computeFromTrajectory");
			bool r = await m_client.XsmClient.call_operation<bool,float,bool>(op_key_computeFromTrajectory, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("computeFromTrajectory");
			return r;
		}

		/// <summary>
		/// Sends a raw Int64 id; rb_leaf and m_rb_leaf_id are not changed by this call.
		/// </summary>
		public async Task<bool> call_set_targetAsync(Int64 arg_1)
		{
			m_client.onOperationStarted.Invoke("set_target");
			bool r = await m_client.XsmClient.call_operation<bool,Int64>(op_key_set_target, arg_1);
			m_client.onOperationEnded.Invoke("set_target");
			return r;
		}

		/// <summary>
		/// Takes no arguments and returns the remote bool result.
		/// </summary>
		public async Task<bool> call_stop_recordingAsync()
		{
			m_client.onOperationStarted.Invoke("stop_recording");
			bool r = await m_client.XsmClient.call_operation<bool>(op_key_stop_recording);
			m_client.onOperationEnded.Invoke("stop_recording");
			return r;
		}

		/// <summary>
		/// The single bool is forwarded unchanged as the operation's argument.
		/// </summary>
		public async Task<bool> call_start_recordingAsync(bool arg_1)
		{
			m_client.onOperationStarted.Invoke("start_recording");
			bool r = await m_client.XsmClient.call_operation<bool,bool>(op_key_start_recording, arg_1);
			m_client.onOperationEnded.Invoke("start_recording");
			return r;
		}

	}

}
