/*
 * Mirrors a server skeleton described by a name, a weight flag, a position displacement and a
 * material, plus a reference to a parent rigid body. deserialize reads the fixed layout and stores
 * only the parent's id. setup_references turns that id into a RigidBody through the client, and
 * size and serialize write the object's id back out, or -1 when there is none. No runtime state is
 * published, so update_state consumes nothing. Six async methods run server operations that unlink
 * or relink the root, reset the pose and set positions, each under a key built from the component
 * id and bracketed by the client's started and ended callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor.serialization.msgpack;
using UnityEngine;
using xde_types;
using xde.unity.math;

namespace xde.client.core
{
	/// <summary>
	/// Client mirror of a skeleton whose root can be linked to a rigid body and repositioned
	/// through server operations.
	/// </summary>
	public class Skeleton : IClientComponent
	{
		/// <summary>
		/// Id fixed at construction and built into all six operation keys.
		/// </summary>
		protected long m_id;
		/// <summary>
		/// Owning client: it supplies the component lookup for the parent, the XsmClient for
		/// operations, and the operation callbacks.
		/// </summary>
		protected XdeClient m_client;
		/// <summary>
		/// Client-side number set through setClientId; it is never serialized.
		/// </summary>
		protected int m_client_id;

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
			this.m_client_id = id;
		}

		/// <summary>
		/// Resolved from m_skeleton_parent_id by setup_references; stays null until then.
		/// </summary>
		public RigidBody skeleton_parent;

		/// <summary>
		/// Each parameter starts at its xde default_value and is overwritten only by deserialize or
		/// by direct assignment. size and serialize write them in the order declared here.
		/// </summary>
		public string p_name = xde_string.default_value();
		public bool p_weightEnabled = xde_bool.default_value();
		/// <summary>
		/// Written and read through xde_displacementd, so its byte size comes from that serializer
		/// and not from the field's declared type.
		/// </summary>
		public Displacementd p_skeleton_position = xde_displacementd.default_value();
		public string p_skeleton_material = xde_string.default_value();

		/// <summary>
		/// Static, so the type string can be read without an instance; getType returns the same
		/// value and may be overridden.
		/// </summary>
		public static string Type
		{
			get
			{
				return "core/Skeleton";
			}
		}

		public virtual string getType()
		{
			return Skeleton.Type;
		}

		/// <summary>
		/// Replaces the component_data block emitted first by size and serialize.
		/// </summary>
		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}

		/// <summary>
		/// The deserialized parent id, with -1 meaning no parent.
		/// </summary>
		public long m_skeleton_parent_id = (long)-1;

		/// <summary>
		/// Holds the default until deserialize or FillComponentData sets it.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();

		/// <summary>
		/// One key per server operation, each fixed in the constructor; they hold this component's
		/// id as it was at construction.
		/// </summary>
		private string op_key_unlinkRoot;
		private string op_key_resetPose;
		private string op_key_setResetPosition;
		private string op_key_relinkRootAtCurrentPosition;
		private string op_key_setSkeletonPosition;
		private string op_key_relinkRoot;

		/// <summary>
		/// skeleton_parent starts null, so state serialized before setup_references records the
		/// parent as -1.
		/// </summary>
		public Skeleton(XdeClient client, long id)
		{
			this.m_client = client;
			this.m_id = id;
			skeleton_parent = null;

			// Every key has the form xsm.core.Skeleton, then the id, then operation, then the
			// operation name. For id 7 the first key would be
			// xsm.core.Skeleton.7.operation.unlinkRoot.
			op_key_unlinkRoot = "xsm.core.Skeleton." + this.getId().ToString() + ".operation.unlinkRoot";
			op_key_resetPose = "xsm.core.Skeleton." + this.getId().ToString() + ".operation.resetPose";
			op_key_setResetPosition = "xsm.core.Skeleton." + this.getId().ToString() + ".operation.setResetPosition";
			op_key_relinkRootAtCurrentPosition = "xsm.core.Skeleton." + this.getId().ToString() + ".operation.relinkRootAtCurrentPosition";
			op_key_setSkeletonPosition = "xsm.core.Skeleton." + this.getId().ToString() + ".operation.setSkeletonPosition";
			op_key_relinkRoot = "xsm.core.Skeleton." + this.getId().ToString() + ".operation.relinkRoot";
		}

		/// <summary>
		/// Always a new empty list; the skeleton declares no sub-components.
		/// </summary>
		public virtual List<IClientComponent> getSubComponents()
		{
			List<IClientComponent> list = new List<IClientComponent>();
			return list;
		}

		public virtual List<string> getSubComponentsEntities()
		{
			List<string> list = new List<string>();
			return list;
		}

		/// <summary>
		/// Mirrors serialize field for field: one reference, skeleton_parent, and four parameters
		/// in the order name, weightEnabled, skeleton_position, skeleton_material.
		/// </summary>
		public virtual int size()
		{
			// The total depends on the current string lengths and the parent's id, so compute it
			// right before serialize with no changes in between.
			int size = 0;
			string key = "component_data";
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
			size += xde_string.size(ref key);
			size += xde_component_data.size(ref m_xsm_component_data);
			key = "parent";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "references";
			size += xde_string.size(ref key);
			// The references map has a single entry, skeleton_parent, so its header count is 1
			// here and in serialize.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
			key = "skeleton_parent";
			size += xde_string.size(ref key);
			// The live parent object is read here rather than m_skeleton_parent_id, the same
			// choice serialize makes, so both agree on the id encoded.
			long skeleton_parent_id = (skeleton_parent != null) ? skeleton_parent.getId() : -1;
			size += xde_ref.size(ref skeleton_parent_id);
			key = "sub_components";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_string.size(ref key);
			// The parameters header count 4 must equal the four key and value pairs that follow,
			// both here and in serialize.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
			key = "name";
			size += xde_string.size(ref key);
			size += xde_string.size(ref p_name);
			key = "weightEnabled";
			size += xde_string.size(ref key);
			size += xde_bool.size(ref p_weightEnabled);
			key = "skeleton_position";
			size += xde_string.size(ref key);
			size += xde_displacementd.size(ref p_skeleton_position);
			key = "skeleton_material";
			size += xde_string.size(ref key);
			size += xde_string.size(ref p_skeleton_material);
			return size;
		}

		/// <summary>
		/// Writes from offset and returns the bytes written; dest must have at least size() bytes
		/// free after offset, as no bounds check is made here.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int index_buffer = offset;
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, index_buffer);
			index_buffer += xde_string.serialize(dest, "component_data", index_buffer);
			index_buffer += xde_component_data.serialize(dest, m_xsm_component_data, index_buffer);
			index_buffer += xde_string.serialize(dest, "parent", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "references", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, index_buffer);
			index_buffer += xde_string.serialize(dest, "skeleton_parent", index_buffer);
			// A null parent is written as -1, the same marker deserialize reads back for no
			// parent.
			long skeleton_parent_id = (skeleton_parent != null) ? skeleton_parent.getId() : -1;
			index_buffer += xde_ref.serialize(dest, skeleton_parent_id, index_buffer);
			index_buffer += xde_string.serialize(dest, "sub_components", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "parameters", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 4, index_buffer);
			index_buffer += xde_string.serialize(dest, "name", index_buffer);
			index_buffer += xde_string.serialize(dest, p_name, index_buffer);
			index_buffer += xde_string.serialize(dest, "weightEnabled", index_buffer);
			index_buffer += xde_bool.serialize(dest, p_weightEnabled, index_buffer);
			index_buffer += xde_string.serialize(dest, "skeleton_position", index_buffer);
			index_buffer += xde_displacementd.serialize(dest, p_skeleton_position, index_buffer);
			index_buffer += xde_string.serialize(dest, "skeleton_material", index_buffer);
			index_buffer += xde_string.serialize(dest, p_skeleton_material, index_buffer);
			return index_buffer - offset;
		}

		/// <summary>
		/// Positional reader; changing the parameter order in serialize without changing it here
		/// would put bytes into the wrong fields.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			// The starting offset is kept so the return value is the number of bytes consumed and
			// not an absolute position.
			int index_buffer = offset;
			int map_header_size = 0;
			string map_header_string = "";
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += xde_component_data.deserialize(src, ref m_xsm_component_data, index_buffer);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			// The reference key is read into its own string and discarded; only its position
			// matters.
			string map_header_string_references_skeleton_parent = "";
			index_buffer += xde_string.deserialize(src, ref map_header_string_references_skeleton_parent, index_buffer);
			// Only the id is stored; skeleton_parent keeps its previous object until
			// setup_references runs again.
			index_buffer += xde_ref.deserialize(src, ref m_skeleton_parent_id, index_buffer);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			// Receives each parameter key in turn and is never compared, so the values land in
			// p_name, p_weightEnabled, p_skeleton_position and p_skeleton_material purely by
			// position.
			string parameter_name = "";
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_string.deserialize(src, ref p_name, index_buffer);
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_bool.deserialize(src, ref p_weightEnabled, index_buffer);
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_displacementd.deserialize(src, ref p_skeleton_position, index_buffer);
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_string.deserialize(src, ref p_skeleton_material, index_buffer);
			return index_buffer - offset;
		}

		public virtual void setup_references()
		{
			// The cast throws InvalidCastException if the id names a component that is not a
			// RigidBody; an as-cast would yield null instead.
			skeleton_parent = (RigidBody)m_client.getComponent(m_skeleton_parent_id);
		}

		/// <summary>
		/// Returns zero without reading the buffer, so a caller moving through the buffer by return
		/// values skips nothing for this component.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			int index_buffer = 0;
			return index_buffer;
		}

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
		/// Each operation raises onOperationStarted and onOperationEnded around the awaited call,
		/// with the operation name as the argument.
		/// </summary>
		public async Task<bool> call_unlinkRootAsync()
		{
			// No arguments are sent; the bool from the server is returned as received.
			m_client.onOperationStarted.Invoke("unlinkRoot");
			bool result = await m_client.XsmClient.call_operation<bool>(this.op_key_unlinkRoot);
			m_client.onOperationEnded.Invoke("unlinkRoot");
			return result;
		}
		/// <summary>
		/// Unlike unlinkRoot, this operation returns an int, which is passed back unchanged.
		/// </summary>
		public async Task<int> call_resetPoseAsync()
		{
			m_client.onOperationStarted.Invoke("resetPose");
			int result = await m_client.XsmClient.call_operation<int>(this.op_key_resetPose);
			m_client.onOperationEnded.Invoke("resetPose");
			return result;
		}
		/// <summary>
		/// Sends one Displacementd and returns the server's int. The local p_skeleton_position is
		/// not touched.
		/// </summary>
		public async Task<int> call_setResetPositionAsync(Displacementd arg_1)
		{
			m_client.onOperationStarted.Invoke("setResetPosition");
			int result = await m_client.XsmClient.call_operation<int, Displacementd>(this.op_key_setResetPosition, arg_1);
			m_client.onOperationEnded.Invoke("setResetPosition");
			return result;
		}
		/// <summary>
		/// The long argument is passed to the server operation unchanged.
		/// </summary>
		public async Task<bool> call_relinkRootAtCurrentPositionAsync(long arg_1)
		{
			m_client.onOperationStarted.Invoke("relinkRootAtCurrentPosition");
			bool result = await m_client.XsmClient.call_operation<bool, long>(this.op_key_relinkRootAtCurrentPosition, arg_1);
			m_client.onOperationEnded.Invoke("relinkRootAtCurrentPosition");
			return result;
		}
		/// <summary>
		/// Sends the Displacementd to the server only; p_skeleton_position is not changed here and
		/// stays as it is until the next deserialize or direct assignment.
		/// </summary>
		public async Task<int> call_setSkeletonPositionAsync(Displacementd arg_1)
		{
			m_client.onOperationStarted.Invoke("setSkeletonPosition");
			int result = await m_client.XsmClient.call_operation<int, Displacementd>(this.op_key_setSkeletonPosition, arg_1);
			m_client.onOperationEnded.Invoke("setSkeletonPosition");
			return result;
		}
		/// <summary>
		/// Arguments are passed in the order given, a long and then the Displacementd.
		/// </summary>
		public async Task<bool> call_relinkRootAsync(long arg_1, Displacementd arg_2)
		{
			m_client.onOperationStarted.Invoke("relinkRoot");
			bool result = await m_client.XsmClient.call_operation<bool, long, Displacementd>(this.op_key_relinkRoot, arg_1, arg_2);
			m_client.onOperationEnded.Invoke("relinkRoot");
			return result;
		}
	}
}
