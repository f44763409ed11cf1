/*
 * Client-side copies of four component classes, plus a factory that builds them from type strings.
 * Each component writes itself as a five-entry map in a fixed order: component_data, parent,
 * references, sub_components, parameters. size() adds up exactly the bytes serialize() will write,
 * so a caller can size a buffer first. deserialize() reads the same layout back but keeps
 * references only as ids, so setup_references() has to run afterwards, once the client can look
 * those ids up, to turn them into component objects. Only the monitor reads streamed state in
 * update_state(); the other classes consume nothing there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client.core;

namespace xde.client.human
{
	#region Client Component
	/// <summary>
	/// Client copy of a SkeletonDevice that groups several KinectSkeletonDevice components and can
	/// run the setKinectRefs operation through the client. It keeps the device ids and the resolved
	/// device objects in separate lists, and its "parent" entry carries the serialized
	/// SkeletonDevice base state.
	/// </summary>
	public class MultiKinectSkeletonDevice : SkeletonDevice
	{
		#region SubComponents
		/// <summary>
		/// Resolved device objects, rebuilt from m_kinect_devices_id by setup_references. size and
		/// serialize write ids taken from this list, not from the id list, so a null slot goes out
		/// as id -1.
		/// </summary>
		public List<KinectSkeletonDevice> kinect_devices;
		/// <summary>
		/// Ids filled by deserialize. They are kept apart from kinect_devices so that turning them
		/// into objects can wait until setup_references runs.
		/// </summary>
		public List<long> m_kinect_devices_id;
		#endregion SubComponents

		/// <summary>
		/// skeletondevicesModuleFactory.createComponent checks for this exact string. Changing it
		/// here without changing that check stops the factory from building this class.
		/// </summary>
		public static string Type { get { return "human/MultiKinectSkeletonDevice"; } }
		
		public override string getType()		
		{
			return Type;
		}

		/// <summary>
		/// Replaces the component_data value that serialize writes, and size counts, as the first
		/// map entry.
		/// </summary>
		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}

		#region Properties
		/// <summary>
		/// Written under the "parameters" key, in this order. deserialize overwrites both fields by
		/// position, and call_setKinectRefsAsync sends a new kinect_refs value without changing
		/// this field.
		/// </summary>
		public xde_types.vector_displacementf p_kinect_refs = xde_types.xde_vector_displacementf.default_value();
		public float p_max_fusion_distance = xde_types.xde_float.default_value();
		#endregion Properties

		#region Monitors
		/// <summary>
		/// Operation key built once in the constructor from the component id and passed by
		/// call_setKinectRefsAsync to the XSM client.
		/// </summary>
		private string op_key_setKinectRefs;
		#endregion Monitors

		public MultiKinectSkeletonDevice(XdeClient client, long id)
			: base(client, id)
		{
			kinect_devices = new List<KinectSkeletonDevice>();
			m_kinect_devices_id = new List<long>();
			// For id 42 the key becomes
			// "xsm.human.MultiKinectSkeletonDevice.42.operation.setKinectRefs". It is fixed at
			// construction from getId().
			op_key_setKinectRefs = "xsm.human.MultiKinectSkeletonDevice." + base.getId().ToString() + ".operation.setKinectRefs";
		}

		/// <summary>
		/// Returns a new empty list on each call, which matches the empty sub_components map that
		/// serialize writes.
		/// </summary>
		public override List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>();
		}

		public override List<string> getSubComponentsEntities()
		{
			return new List<string>();
		}

		#region Serialization code
		/// <summary>
		/// Computes the exact byte count serialize will write, step for step and in the same order.
		/// Any entry added to serialize must be added here too, or a buffer sized from this value
		/// will be the wrong length. Each key string goes through a local variable because
		/// xde_string.size takes it by ref.
		/// </summary>
		public override int size()
		{
			int total_size = 0;
			// Header for the five top-level entries: component_data, parent, references,
			// sub_components, parameters.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 );
			string map_key_for_component_data = "component_data";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += xde_types.xde_component_data.size( ref m_xsm_component_data );
			map_key_for_component_data = "parent";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			// The "parent" value is the whole SkeletonDevice base state, so its size comes from
			// base.size().
			total_size += base.size();
			map_key_for_component_data = "references";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			// The references map holds one entry, the kinect_devices id array.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 1 );
			string map_key_for_kinect_devices = "kinect_devices";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			// Array header for the device list, followed by one ref per entry, with a null slot
			// counted as id -1. A list of 3 devices therefore adds one header plus three ref
			// sizes.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( kinect_devices.Count );
			for( int kinect_devices_id_index = 0; kinect_devices_id_index < kinect_devices.Count; kinect_devices_id_index++ ) 
			{
				long component_id = kinect_devices[kinect_devices_id_index] != null ? kinect_devices[kinect_devices_id_index].getId() : -1;
				total_size += xde_types.xde_ref.size( ref component_id );
			}
			map_key_for_component_data = "sub_components";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			// sub_components is an empty map here.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 0 );
			map_key_for_component_data = "parameters";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			// Two parameters follow: kinect_refs, then max_fusion_distance.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 2 );
			map_key_for_kinect_devices = "kinect_refs";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += xde_types.xde_vector_displacementf.size( ref p_kinect_refs );
			map_key_for_kinect_devices = "max_fusion_distance";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += xde_types.xde_float.size( ref p_max_fusion_distance );
			return total_size;
		}

		/// <summary>
		/// Writes the component into dest starting at offset and returns the number of bytes
		/// written, which equals size(). dest must hold at least that many bytes from offset. Each
		/// helper returns the bytes it wrote, and that value advances local_offset.
		/// </summary>
		public override int serialize( byte [] dest, int offset )
		{
			int local_offset = offset;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 5, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "component_data", local_offset );
			local_offset += xde_types.xde_component_data.serialize( dest, m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parent", local_offset );
			// SkeletonDevice writes its own state here as the "parent" value and reports its
			// length.
			local_offset += base.serialize( dest, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "references", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 1, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "kinect_devices", local_offset );
			// The count is read once so that the array header and the loop agree on how many ids
			// follow.
			int kinect_devices_Count = kinect_devices.Count;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( dest, kinect_devices_Count, local_offset );
			for( int kinect_devices_id_index = 0; kinect_devices_id_index < kinect_devices_Count; kinect_devices_id_index++ ) 
			{
				// A null device is written as -1, so the array keeps its length and each entry
				// keeps its position.
				long component_id = kinect_devices[kinect_devices_id_index] != null ? kinect_devices[kinect_devices_id_index].getId() : -1;
				local_offset += xde_types.xde_ref.serialize( dest, component_id, local_offset );
			}
			local_offset += xde_types.xde_string.serialize( dest, "sub_components", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 0, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parameters", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 2, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "kinect_refs", local_offset );
			local_offset += xde_types.xde_vector_displacementf.serialize( dest, p_kinect_refs, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "max_fusion_distance", local_offset );
			local_offset += xde_types.xde_float.serialize( dest, p_max_fusion_distance, local_offset );
			// Returns the bytes written, not the end position in dest.
			return local_offset - offset;
		}

		/// <summary>
		/// Reads the layout serialize writes, in the same fixed order. Each key string is read into
		/// map_field_key and then ignored, and each map size lands in firstMapSize without being
		/// checked, so the input must list every entry in exactly this order. Returns the bytes
		/// consumed from offset.
		/// </summary>
		public override int deserialize( byte [] src, int offset )
		{
			int local_offset = offset;
			int firstMapSize = 0;
			string map_field_key = "";
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			// Overwrites m_xsm_component_data, the same field that FillComponentData sets.
			local_offset += xde_types.xde_component_data.deserialize( src, ref m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			// The parent entry is handed to SkeletonDevice's own deserialize, which reports how
			// far it read.
			local_offset += base.deserialize( src, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			string map_key_for_kinect_devices = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			// Starts at -1, so if the header leaves it unchanged, the capacity check does nothing
			// and the loop below runs zero times.
			int kinect_devices_Count = -1;
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader( src, local_offset, ref kinect_devices_Count );
			long kinect_devices_value_id = -1;
			// Grows the id list once, before any Add. With a count of 4 and a capacity of 2, the
			// capacity becomes 4 before the first id is added.
			if( m_kinect_devices_id.Capacity < kinect_devices_Count )
			{
				m_kinect_devices_id.Capacity = kinect_devices_Count;
			}
			// Drops ids from an earlier deserialize so they do not stay behind.
			m_kinect_devices_id.Clear();
			for( int i = 0; i < kinect_devices_Count; i++ )
			{
				// Only ids are stored here; kinect_devices keeps its old objects until
				// setup_references runs.
				local_offset += xde_types.xde_ref.deserialize( src, ref kinect_devices_value_id, local_offset );
				m_kinect_devices_id.Add( kinect_devices_value_id );
			}
			// sub_components is read as a map header with no entries after it.
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			map_key_for_kinect_devices = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			// Parameters are assigned by position, not by key: the first value is taken as
			// kinect_refs and the second as max_fusion_distance.
			local_offset += xde_types.xde_vector_displacementf.deserialize( src, ref p_kinect_refs, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			local_offset += xde_types.xde_float.deserialize( src, ref p_max_fusion_distance, local_offset );
			return local_offset - offset;
		}
		#endregion Serialization code

		/// <summary>
		/// Turns the ids from deserialize into objects through m_client.getComponent. Call it after
		/// deserialize and after the referenced components exist on the client. A component of
		/// another type makes the cast throw InvalidCastException, while a null lookup becomes a
		/// null entry that serialize later writes as -1.
		/// </summary>
		public override void setup_references()
		{
			base.setup_references();
			// Clearing first keeps the list the same length as m_kinect_devices_id, so repeated
			// calls do not pile up entries.
			kinect_devices.Clear();
			for( int kinect_devices_id_index = 0; kinect_devices_id_index < m_kinect_devices_id.Count; kinect_devices_id_index++ )
			{
				kinect_devices.Add((KinectSkeletonDevice)(m_client.getComponent( m_kinect_devices_id[kinect_devices_id_index] )));
			}
		}

		/// <summary>
		/// Backing field for Published. Nothing in this class touches it except the property.
		/// </summary>
		bool new_published = false;
		/// <summary>
		/// Consumes no streamed state and reports 0 bytes read.
		/// </summary>
		public override int update_state( byte[] buffer, int offset )
		{
			return 0;
		}

		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}


		/// <summary>
		/// Runs the setKinectRefs operation through m_client.XsmClient with this component's
		/// operation key and returns its int result unchanged. The started and ended notifications
		/// wrap the awaited call, so onOperationEnded runs only after the result arrives.
		/// p_kinect_refs is not updated here.
		/// </summary>
		public async Task<int> call_setKinectRefsAsync(xde_types.vector_displacementf arg_1)
		{
			m_client.onOperationStarted("setKinectRefs");
			int return_value = await m_client.XsmClient.call_operation<int,xde_types.vector_displacementf>(op_key_setKinectRefs,arg_1);
			m_client.onOperationEnded("setKinectRefs");
			return return_value;
		}
	}
	#endregion Client Component

	#region Client Component
	/// <summary>
	/// Client view of a MultiKinectSkeletonDevice's streamed output. It holds a reference to that
	/// device, a body_id parameter, and the latest fused and unfused bodies read in update_state.
	/// It implements IClientComponent directly, so its parent entry is an empty map.
	/// </summary>
	public class MultiKinectSkeletonDeviceMonitor : IClientComponent
	{
		#region SubComponents
		#endregion SubComponents

		#region ParentComponent
		/// <summary>
		/// Resolved by setup_references from m_multi_kinect_id; it stays null until then.
		/// </summary>
		public MultiKinectSkeletonDevice multi_kinect;
		#endregion ParentComponent

		#region ClientComponent members
		public static string Type { get { return "human/MultiKinectSkeletonDeviceMonitor"; } }
		/// <summary>
		/// Component id given at construction and returned by getId.
		/// </summary>
		protected long m_id;
		protected XdeClient m_client;
		/// <summary>
		/// Client id set through setClientId. It is not part of what this class serializes.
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
		public void setClientId( int id ) 
		{
			m_client_id = id;
		}
		public virtual string getType() 
		{
			return Type;
		}
		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}
		#endregion ClientComponent members

		#region Properties
		/// <summary>
		/// Latest fused body from update_state, handed out by read_fused_body. It starts at the
		/// type's default value.
		/// </summary>
		private xde_types.vector_vector3f m_published_fused_body =xde_types.xde_vector_vector3f.default_value();
		public int p_body_id = xde_types.xde_int.default_value();
		/// <summary>
		/// Latest unfused bodies from update_state, stored as a vector of vectors and handed out by
		/// read_unfused_bodies.
		/// </summary>
		private xde_types.vector_vector_vector3f m_published_unfused_bodies = xde_types.xde_vector_vector_vector3f.default_value();
		/// <summary>
		/// Id read by deserialize and looked up by setup_references. It is -1 until deserialize
		/// runs.
		/// </summary>
		public long m_multi_kinect_id = -1;
		/// <summary>
		/// Written first by serialize; both FillComponentData and deserialize replace it.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		#endregion Properties

		#region Monitors
		#endregion Monitors

		/// <summary>
		/// Only stores the client and the id. The reference stays unresolved until deserialize and
		/// then setup_references run.
		/// </summary>
		public MultiKinectSkeletonDeviceMonitor(XdeClient client, long id) 
		{
			
			m_client = client;
			m_id = id;

			multi_kinect = null;
		}

		public virtual List<IClientComponent> getSubComponents()
		{
			List<IClientComponent> sub_comps = new List<IClientComponent>();
			return sub_comps;
		}

		public virtual List<string> getSubComponentsEntities()
		{
			List<string> sub_comps = new List<string>();
			return sub_comps;
		}

		#region Serialization code
		/// <summary>
		/// Byte count for serialize, in the same order. Unlike the SkeletonDevice subclasses,
		/// parent counts only an empty map header.
		/// </summary>
		public virtual int size()
		{
			int total_size = 0;
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 );
			string map_key_for_component_data = "component_data";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += xde_types.xde_component_data.size( ref m_xsm_component_data );
			map_key_for_component_data = "parent";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 0 );
			map_key_for_component_data = "references";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 1 );
			string map_key_for_multi_kinect = "multi_kinect";
			total_size += xde_types.xde_string.size( ref map_key_for_multi_kinect );
			// The reference is counted as the resolved device's id, or -1 when multi_kinect is
			// null, exactly as serialize writes it, whatever m_multi_kinect_id holds.
			long multi_kinect_id = multi_kinect != null ? multi_kinect.getId() : -1;
			total_size += xde_types.xde_ref.size( ref multi_kinect_id );
			map_key_for_component_data = "sub_components";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 0 );
			map_key_for_component_data = "parameters";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 1 );
			string map_key_for_p_body_id = "body_id";
			total_size += xde_types.xde_string.size( ref map_key_for_p_body_id );
			total_size += xde_types.xde_int.size( ref p_body_id );
			return total_size;
		}

		/// <summary>
		/// Writes to dest from offset and returns the bytes written, which matches size().
		/// </summary>
		public virtual int serialize( byte [] dest, int offset )
		{
			int local_offset = offset;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 5, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "component_data", local_offset );
			local_offset += xde_types.xde_component_data.serialize( dest, m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parent", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 0, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "references", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 1, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "multi_kinect", local_offset );
			// Written from the resolved object, not from m_multi_kinect_id, so before
			// setup_references this writes -1.
			long multi_kinect_id = multi_kinect != null ? multi_kinect.getId() : -1;
			local_offset += xde_types.xde_ref.serialize( dest, multi_kinect_id, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "sub_components", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 0, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parameters", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 1, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "body_id", local_offset );
			local_offset += xde_types.xde_int.serialize( dest, p_body_id, local_offset );
			return local_offset - offset;
		}

		/// <summary>
		/// Reads the fixed-order layout. Keys and map sizes are discarded, so entries must arrive
		/// in serialize's order. Returns the bytes consumed from offset.
		/// </summary>
		public virtual int deserialize( byte [] src, int offset )
		{
			int local_offset = offset;
			int firstMapSize = 0;
			string map_field_key = "";
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += xde_types.xde_component_data.deserialize( src, ref m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			string map_key_for_multi_kinect = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_multi_kinect, local_offset );
			// Stores only the id; multi_kinect stays as it is until setup_references runs.
			local_offset += xde_types.xde_ref.deserialize( src, ref m_multi_kinect_id, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			string map_key_for_p_body_id = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_p_body_id, local_offset );
			// Overwrites p_body_id with the value of the single parameters entry, whatever its
			// key.
			local_offset += xde_types.xde_int.deserialize( src, ref p_body_id, local_offset );
			return local_offset - offset;
		}
		#endregion Serialization code

		/// <summary>
		/// Looks up m_multi_kinect_id on the client and casts the result. A component of another
		/// type throws InvalidCastException, and a failed lookup that returns null leaves
		/// multi_kinect null.
		/// </summary>
		public virtual void setup_references()
		{
			multi_kinect = (MultiKinectSkeletonDevice)(m_client.getComponent( m_multi_kinect_id ));
		}

		bool new_published = false;
		/// <summary>
		/// Reads streamed state starting at offset and returns the bytes consumed, counted from
		/// offset, not an end position. The count from the leading array header is read but not
		/// checked; the fused body and then the unfused bodies must follow in that order.
		/// </summary>
		public virtual int update_state( byte[] buffer, int offset )
		{
			int local_offset = 0;
			int deserialized_size = 0;
			// Each read is given offset + local_offset because local_offset counts from zero here.
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader( buffer, offset + local_offset, ref deserialized_size );
			local_offset += xde_types.xde_vector_vector3f.deserialize( buffer, ref m_published_fused_body, offset + local_offset );
			local_offset += xde_types.xde_vector_vector_vector3f.deserialize( buffer, ref m_published_unfused_bodies, offset + local_offset );
			return local_offset;
		}

		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}

		/// <summary>
		/// Hands out the value last stored by update_state, or the default value if no state has
		/// been read yet.
		/// </summary>
		public void read_fused_body(ref xde_types.vector_vector3f value)
		{
			 value =  m_published_fused_body;
		}

		/// <summary>
		/// Works like read_fused_body, but for the unfused bodies.
		/// </summary>
		public void read_unfused_bodies(ref xde_types.vector_vector_vector3f value)
		{
			 value =  m_published_unfused_bodies;
		}
	}
	#endregion Client Component

	#region Client Component
	/// <summary>
	/// Client copy of a SkeletonDevice that refers to one MultiKinectSkeletonDevice and carries a
	/// body_id parameter. It consumes no streamed state.
	/// </summary>
	public class MultiKinectDeviceBody : SkeletonDevice
	{
		#region SubComponents
		#endregion SubComponents

		#region ParentComponent
		/// <summary>
		/// Resolved from m_multi_kinect_id by setup_references; null after construction.
		/// </summary>
		public MultiKinectSkeletonDevice multi_kinect;
		#endregion ParentComponent

		public static string Type { get { return "human/MultiKinectDeviceBody"; } }
		
		public override string getType()		
		{
			return Type;
		}

		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}

		#region Properties
		public int p_body_id = xde_types.xde_int.default_value();
		/// <summary>
		/// Id read by deserialize, -1 before that. setup_references looks it up.
		/// </summary>
		public long m_multi_kinect_id = -1;
		#endregion Properties

		#region Monitors
		#endregion Monitors

		public MultiKinectDeviceBody(XdeClient client, long id)
			: base(client, id)
		{
			multi_kinect = null;
		}

		public override List<IClientComponent> getSubComponents()
		{
			return new List<IClientComponent>();
		}

		public override List<string> getSubComponentsEntities()
		{
			return new List<string>();
		}

		#region Serialization code
		/// <summary>
		/// Same layout as the monitor's size, except that parent is the full SkeletonDevice state
		/// taken from base.size().
		/// </summary>
		public override int size()
		{
			int total_size = 0;
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 );
			string map_key_for_component_data = "component_data";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += xde_types.xde_component_data.size( ref m_xsm_component_data );
			map_key_for_component_data = "parent";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += base.size();
			map_key_for_component_data = "references";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 1 );
			string map_key_for_multi_kinect = "multi_kinect";
			total_size += xde_types.xde_string.size( ref map_key_for_multi_kinect );
			// Counted as -1 when multi_kinect is null, which matches serialize.
			long multi_kinect_id = multi_kinect != null ? multi_kinect.getId() : -1;
			total_size += xde_types.xde_ref.size( ref multi_kinect_id );
			map_key_for_component_data = "sub_components";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 0 );
			map_key_for_component_data = "parameters";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 1 );
			string map_key_for_p_body_id = "body_id";
			total_size += xde_types.xde_string.size( ref map_key_for_p_body_id );
			total_size += xde_types.xde_int.size( ref p_body_id );
			return total_size;
		}

		/// <summary>
		/// Returns the bytes written from offset. The parent entry is written by SkeletonDevice's
		/// serialize in the middle of the map.
		/// </summary>
		public override int serialize( byte [] dest, int offset )
		{
			int local_offset = offset;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 5, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "component_data", local_offset );
			local_offset += xde_types.xde_component_data.serialize( dest, m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parent", local_offset );
			local_offset += base.serialize( dest, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "references", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 1, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "multi_kinect", local_offset );
			long multi_kinect_id = multi_kinect != null ? multi_kinect.getId() : -1;
			local_offset += xde_types.xde_ref.serialize( dest, multi_kinect_id, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "sub_components", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 0, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parameters", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 1, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "body_id", local_offset );
			local_offset += xde_types.xde_int.serialize( dest, p_body_id, local_offset );
			return local_offset - offset;
		}

		/// <summary>
		/// Reads fields by position. base.deserialize must consume exactly the parent entry, or
		/// every later read starts at the wrong place.
		/// </summary>
		public override int deserialize( byte [] src, int offset )
		{
			int local_offset = offset;
			int firstMapSize = 0;
			string map_field_key = "";
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += xde_types.xde_component_data.deserialize( src, ref m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += base.deserialize( src, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			string map_key_for_multi_kinect = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_multi_kinect, local_offset );
			local_offset += xde_types.xde_ref.deserialize( src, ref m_multi_kinect_id, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			string map_key_for_p_body_id = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_p_body_id, local_offset );
			local_offset += xde_types.xde_int.deserialize( src, ref p_body_id, local_offset );
			return local_offset - offset;
		}

		/// <summary>
		/// Calls the base first so SkeletonDevice's own references are resolved too, then casts the
		/// looked-up component. A component of the wrong type throws InvalidCastException.
		/// </summary>
		public override void setup_references()
		{
			base.setup_references();
			multi_kinect = (MultiKinectSkeletonDevice)(m_client.getComponent( m_multi_kinect_id ));
		}
		#endregion Serialization code

		bool new_published = false;
		/// <summary>
		/// Returns 0 because no streamed bytes are read.
		/// </summary>
		public override int update_state( byte[] buffer, int offset )
		{
			return 0;
		}

		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
	}
	#endregion Client Component

	#region Client Component
	/// <summary>
	/// Client copy of a component that refers to lists of KinectSkeletonDevice and SkeletonTracker
	/// components and carries four parameters. As in MultiKinectSkeletonDevice, each list keeps ids
	/// and resolved objects separately. It has no base component, so its parent entry is an empty
	/// map.
	/// </summary>
	public class KinectSmartAttach : IClientComponent
	{
		#region SubComponents
		/// <summary>
		/// Resolved devices; size and serialize write their ids from this list.
		/// </summary>
		public List<KinectSkeletonDevice> kinect_devices;
		public List<long> m_kinect_devices_id;
		/// <summary>
		/// Resolved trackers, rebuilt by setup_references from m_skeleton_trackers_id.
		/// </summary>
		public List<xde.client.core.SkeletonTracker> skeleton_trackers;
		public List<long> m_skeleton_trackers_id;
		#endregion SubComponents

		#region ParentComponent
		#endregion ParentComponent

		#region ClientComponent members
		public static string Type { get { return "human/KinectSmartAttach"; } }
		protected long m_id;
		protected XdeClient m_client;
		protected int m_client_id;
		public long getId()
		{
			return m_id;
		}
		public int getClientId()
		{
			return m_client_id;
		}
		public void setClientId( int id ) 
		{
			m_client_id = id;
		}
		public virtual string getType() 
		{
			return Type;
		}
		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}
		#endregion ClientComponent members

		#region Properties
		/// <summary>
		/// Written under "parameters" in this order; deserialize assigns them by position.
		/// </summary>
		public xde_types.vector_ref p_skeleton_ids = xde_types.xde_vector_ref.default_value();
		public xde_types.vector_bool p_detach_when_not_visible = xde_types.xde_vector_bool.default_value();
		public double p_attach_timer = xde_types.xde_double.default_value();
		public double p_detach_timer = xde_types.xde_double.default_value();
		protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
		#endregion Properties

		#region Monitors
		#endregion Monitors

		/// <summary>
		/// Creates all four lists empty, so size and serialize work before any deserialize and
		/// write empty arrays.
		/// </summary>
		public KinectSmartAttach(XdeClient client, long id) 
		{
			
			m_client = client;
			m_id = id;
			kinect_devices = new List<KinectSkeletonDevice>();
			m_kinect_devices_id = new List<long>();
			skeleton_trackers = new List<xde.client.core.SkeletonTracker>();
			m_skeleton_trackers_id = new List<long>();
		}

		public virtual List<IClientComponent> getSubComponents()
		{
			List<IClientComponent> sub_comps = new List<IClientComponent>();
			return sub_comps;
		}

		public virtual List<string> getSubComponentsEntities()
		{
			List<string> sub_comps = new List<string>();
			return sub_comps;
		}

		#region Serialization code
		public virtual int size()
		{
			int total_size = 0;
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 );
			string map_key_for_component_data = "component_data";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += xde_types.xde_component_data.size( ref m_xsm_component_data );
			map_key_for_component_data = "parent";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 0 );
			map_key_for_component_data = "references";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			// Two reference arrays follow, kinect_devices then skeleton_trackers, and each null
			// entry counts as id -1.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 2 );
			string map_key_for_kinect_devices = "kinect_devices";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( kinect_devices.Count );
			for( int kinect_devices_id_index = 0; kinect_devices_id_index < kinect_devices.Count; kinect_devices_id_index++ ) 
			{
				long component_id = kinect_devices[kinect_devices_id_index] != null ? kinect_devices[kinect_devices_id_index].getId() : -1;
				total_size += xde_types.xde_ref.size( ref component_id );
			}
			// The variable named for kinect_devices is reused for every later key; only its text
			// affects the size.
			map_key_for_kinect_devices = "skeleton_trackers";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( skeleton_trackers.Count );
			for( int skeleton_trackers_id_index = 0; skeleton_trackers_id_index < skeleton_trackers.Count; skeleton_trackers_id_index++ ) 
			{
				long component_id = skeleton_trackers[skeleton_trackers_id_index] != null ? skeleton_trackers[skeleton_trackers_id_index].getId() : -1;
				total_size += xde_types.xde_ref.size( ref component_id );
			}
			map_key_for_component_data = "sub_components";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 0 );
			map_key_for_component_data = "parameters";
			total_size += xde_types.xde_string.size( ref map_key_for_component_data );
			// Four parameters follow: skeleton_ids, detach_when_not_visible, attach_timer,
			// detach_timer.
			total_size += almedor.serialization.msgpack.xsm_headers.headerSize3( 4 );
			map_key_for_kinect_devices = "skeleton_ids";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += xde_types.xde_vector_ref.size( ref p_skeleton_ids );
			map_key_for_kinect_devices = "detach_when_not_visible";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += xde_types.xde_vector_bool.size( ref p_detach_when_not_visible );
			map_key_for_kinect_devices = "attach_timer";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += xde_types.xde_double.size( ref p_attach_timer );
			map_key_for_kinect_devices = "detach_timer";
			total_size += xde_types.xde_string.size( ref map_key_for_kinect_devices );
			total_size += xde_types.xde_double.size( ref p_detach_timer );
			return total_size;
		}

		/// <summary>
		/// Writes from offset and returns the bytes written, which equals size(). A list that
		/// changes between the size and serialize calls makes the two disagree.
		/// </summary>
		public virtual int serialize( byte [] dest, int offset )
		{
			int local_offset = offset;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 5, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "component_data", local_offset );
			local_offset += xde_types.xde_component_data.serialize( dest, m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parent", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 0, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "references", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 2, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "kinect_devices", local_offset );
			int kinect_devices_Count = kinect_devices.Count;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( dest, kinect_devices_Count, local_offset );
			for( int kinect_devices_id_index = 0; kinect_devices_id_index < kinect_devices_Count; kinect_devices_id_index++ ) 
			{
				long component_id = kinect_devices[kinect_devices_id_index] != null ? kinect_devices[kinect_devices_id_index].getId() : -1;
				local_offset += xde_types.xde_ref.serialize( dest, component_id, local_offset );
			}
			local_offset += xde_types.xde_string.serialize( dest, "skeleton_trackers", local_offset );
			int skeleton_trackers_Count = skeleton_trackers.Count;
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( dest, skeleton_trackers_Count, local_offset );
			for( int skeleton_trackers_id_index = 0; skeleton_trackers_id_index < skeleton_trackers_Count; skeleton_trackers_id_index++ ) 
			{
				long component_id = skeleton_trackers[skeleton_trackers_id_index] != null ? skeleton_trackers[skeleton_trackers_id_index].getId() : -1;
				local_offset += xde_types.xde_ref.serialize( dest, component_id, local_offset );
			}
			local_offset += xde_types.xde_string.serialize( dest, "sub_components", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 0, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "parameters", local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader( dest, 4, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "skeleton_ids", local_offset );
			local_offset += xde_types.xde_vector_ref.serialize( dest, p_skeleton_ids, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "detach_when_not_visible", local_offset );
			local_offset += xde_types.xde_vector_bool.serialize( dest, p_detach_when_not_visible, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "attach_timer", local_offset );
			local_offset += xde_types.xde_double.serialize( dest, p_attach_timer, local_offset );
			local_offset += xde_types.xde_string.serialize( dest, "detach_timer", local_offset );
			local_offset += xde_types.xde_double.serialize( dest, p_detach_timer, local_offset );
			return local_offset - offset;
		}

		/// <summary>
		/// Reads by position. The second array's key goes into the same variable and is ignored, so
		/// the device ids must come before the tracker ids.
		/// </summary>
		public virtual int deserialize( byte [] src, int offset )
		{
			int local_offset = offset;
			int firstMapSize = 0;
			string map_field_key = "";
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += xde_types.xde_component_data.deserialize( src, ref m_xsm_component_data, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			string map_key_for_kinect_devices = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			int kinect_devices_Count = -1;
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader( src, local_offset, ref kinect_devices_Count );
			long kinect_devices_value_id = -1;
			// Grows capacity once, before any Add. A count of 3 with a capacity of 0 sets the
			// capacity to 3.
			if( m_kinect_devices_id.Capacity < kinect_devices_Count )
			{
				m_kinect_devices_id.Capacity = kinect_devices_Count;
			}
			m_kinect_devices_id.Clear();
			for( int i = 0; i < kinect_devices_Count; i++ )
			{
				local_offset += xde_types.xde_ref.deserialize( src, ref kinect_devices_value_id, local_offset );
				m_kinect_devices_id.Add( kinect_devices_value_id );
			}
			// Key of the second reference array, read and ignored.
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			int skeleton_trackers_Count = -1;
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader( src, local_offset, ref skeleton_trackers_Count );
			long skeleton_trackers_value_id = -1;
			if( m_skeleton_trackers_id.Capacity < skeleton_trackers_Count )
			{
				m_skeleton_trackers_id.Capacity = skeleton_trackers_Count;
			}
			// Drops the old tracker ids before the new ones are added.
			m_skeleton_trackers_id.Clear();
			for( int i = 0; i < skeleton_trackers_Count; i++ )
			{
				local_offset += xde_types.xde_ref.deserialize( src, ref skeleton_trackers_value_id, local_offset );
				m_skeleton_trackers_id.Add( skeleton_trackers_value_id );
			}
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			local_offset += xde_types.xde_string.deserialize( src, ref map_field_key, local_offset );
			local_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader( src, local_offset, ref firstMapSize );
			// Parameter values are assigned by position, so input in a different order would put
			// values in the wrong fields or misread them.
			map_key_for_kinect_devices = "";
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			local_offset += xde_types.xde_vector_ref.deserialize( src, ref p_skeleton_ids, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			local_offset += xde_types.xde_vector_bool.deserialize( src, ref p_detach_when_not_visible, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			local_offset += xde_types.xde_double.deserialize( src, ref p_attach_timer, local_offset );
			local_offset += xde_types.xde_string.deserialize( src, ref map_key_for_kinect_devices, local_offset );
			local_offset += xde_types.xde_double.deserialize( src, ref p_detach_timer, local_offset );
			return local_offset - offset;
		}
		#endregion Serialization code

		/// <summary>
		/// Rebuilds both object lists from the ids. Run it after deserialize and after the
		/// referenced components exist on the client. An entry of the wrong type throws
		/// InvalidCastException, and a null lookup gives a null entry that serialize writes as -1.
		/// </summary>
		public virtual void setup_references()
		{
			kinect_devices.Clear();
			for( int kinect_devices_id_index = 0; kinect_devices_id_index < m_kinect_devices_id.Count; kinect_devices_id_index++ )
			{
				kinect_devices.Add((KinectSkeletonDevice)(m_client.getComponent( m_kinect_devices_id[kinect_devices_id_index] )));
			}
			skeleton_trackers.Clear();
			for( int skeleton_trackers_id_index = 0; skeleton_trackers_id_index < m_skeleton_trackers_id.Count; skeleton_trackers_id_index++ )
			{
				skeleton_trackers.Add((xde.client.core.SkeletonTracker)(m_client.getComponent( m_skeleton_trackers_id[skeleton_trackers_id_index] )));
			}
		}

		bool new_published = false;
		/// <summary>
		/// Returns 0 because this component consumes no streamed bytes.
		/// </summary>
		public virtual int update_state( byte[] buffer, int offset )
		{
			return 0;
		}

		public bool Published
		{
			get { return new_published; }
			set { new_published = value; }
		}
	}
	#endregion Client Component

	#region not generated components
	#endregion not generated components

	#region ModuleFactory

	// start generated class code
	public class skeletondevicesModuleFactory : IModuleFactory
	{
	    static skeletondevicesModuleFactory()
	    {
	    }

		/// <summary>
		/// Builds a client component from its type string using an exact, case-sensitive match, and
		/// returns null for any string it does not recognise, so callers must handle null. The
		/// checks run in order and the first match wins.
		/// </summary>
		public IClientComponent createComponent( string type, XdeClient client, long id ) 
		{
			// start C# specific human switch generation

			if( type == "human/ARTSkeletonDevice" )
			{
				return new human.ARTSkeletonDevice(client, id);
			}
			if( type == "human/ARTSkeletonSmartAttach" )
			{
				return new human.ARTSkeletonSmartAttach(client, id);
			}
			if( type == "human/OptitrackSkeletonDevice" )
			{
				return new human.OptitrackSkeletonDevice(client, id);
			}
			if( type == "human/OpenVRSkeletonDevice" )
			{
				return new human.OpenVRSkeletonDevice(client, id);
			}
			if( type == "human/KinectSkeletonDevice" )
			{
				return new human.KinectSkeletonDevice(client, id);
			}
			// For the four classes in this file, these strings equal their static Type properties,
			// so getType() on a built component returns the string it was created from.
			if( type == "human/MultiKinectSkeletonDevice" )
			{
				return new human.MultiKinectSkeletonDevice(client, id);
			}
			if( type == "human/MultiKinectSkeletonDeviceMonitor" )
			{
				return new human.MultiKinectSkeletonDeviceMonitor(client, id);
			}
			if( type == "human/MultiKinectDeviceBody" )
			{
				return new human.MultiKinectDeviceBody(client, id);
			}
			if( type == "human/KinectSmartAttach" )
			{
				return new human.KinectSmartAttach(client, id);
			}
			// end C# specific human switch generation
			return null;
		}		
	}
	// end generated class code

	#endregion ModuleFactory
}
