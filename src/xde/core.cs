/*
 * Defines client-side components of a skeleton model. Each component writes itself as a map with
 * five string keys: component_data, parent, references, sub_components and parameters. A derived
 * class writes its base class's complete map as the value of parent, so the class chain becomes
 * nested maps. For the device classes that chain ends in SkeletonDevice, whose parent is an empty
 * map. For each class, size counts exactly what serialize writes, and deserialize reads the same
 * sequence by position. After deserialize, setup_references turns stored ids into component
 * objects, while the async methods and write_positions send remote operations and subscription
 * values through the client under per-instance string keys.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor;
using almedor.serialization.msgpack;
using xde_types;
using xde.unity.math;
using UnityEngine;
using xde.client;
using xde.client.core;

namespace xde
{
namespace client
{
namespace core
{



	/// <summary>
	/// Adds one parameter, startInNPose, and two remote operations without arguments to Skeleton;
	/// all other data it writes is Skeleton's own map, nested under parent.
	/// </summary>
	public class Humanoid : Skeleton
	{
		/// <summary>
		/// Built once in the constructor from the component id and reused on every call, so the key
		/// follows the id given at construction.
		/// </summary>
		private string op_key_gotoNeutralPose;

		private string op_key_gotoTPose;

		/// <summary>
		/// Backing flag for this class's own Published property, separate from any flag a base
		/// class keeps.
		/// </summary>
		private bool new_published ;

		/// <summary>
		/// Hides the base Type; getType is virtual, so it reports "core/Humanoid" even through a
		/// base-class reference, while reading Type through the base class gives the base string.
		/// </summary>
		public static new string Type { get { return "core/Humanoid"; } }

		public override string getType() { return Type; }


		

		/// <summary>
		/// Replaces the value that size and serialize write first, under component_data; it takes
		/// effect on the next call to either.
		/// </summary>
		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}
		/// <summary>
		/// The only entry of the one-entry parameters map, written under the key startInNPose.
		/// </summary>
		public bool  p_startInNPose = xde_types.xde_bool.default_value()  ;


		public Humanoid(XdeClient client, long id) : base(client, id)
		{
			// For id 42 this gives "xsm.core.Humanoid.42.operation.gotoNeutralPose"; the TPose key
			// differs only in its last segment.
			op_key_gotoNeutralPose =  "xsm.core.Humanoid." + this.getId().ToString() + ".operation.gotoNeutralPose";

			op_key_gotoTPose =  "xsm.core.Humanoid." + this.getId().ToString() + ".operation.gotoTPose";

			
		}

	

		/// <summary>
		/// Returns a new empty list on each call, which matches the empty sub_components map
		/// written by serialize.
		/// </summary>
		public override List < IClientComponent > getSubComponents()
		{
			List < IClientComponent > all = new List < IClientComponent >();

			return all;
		}

		public override List < string > getSubComponentsEntities()
		{
			List < string > all = new List < string >();

			

			return all;
		}

		/// <summary>
		/// Adds up the same items serialize writes, in the same order: each header, key string and
		/// value. Any entry added to serialize must be added here too, or a buffer sized from this
		/// result will be too small.
		/// </summary>
		public override int size()
		{
			int result = 0;

			// Header for the five top-level keys; it matches serializeMapHeader(dest, 5, ...) in
			// serialize.
			result += xsm_headers.headerSize3(5);
			

			{
				string xde_var_1 = "component_data";

				result += xde_string.size(ref xde_var_1);
			}
			result += xde_component_data.size(ref m_xsm_component_data);
			
			{
				string xde_var_2 = "parent";

				result += xde_string.size(ref xde_var_2);
			}
			// The parent value is the base class's whole serialized map, so its size is whatever
			// the base size reports.
			result += base.size();
			
			{
				string xde_var_3 = "references";

				result += xde_string.size(ref xde_var_3);
			}
			result += xsm_headers.headerSize3(0);
			
			{
				string xde_var_4 = "sub_components";

				result += xde_string.size(ref xde_var_4);
			}
			result += xsm_headers.headerSize3(0);
			
			{
				string xde_var_5 = "parameters";

				result += xde_string.size(ref xde_var_5);
			}
			// The parameters map holds one entry, startInNPose.
			result += xsm_headers.headerSize3(1);
			
			{
				string xde_var_6 = "startInNPose";

				result += xde_string.size(ref xde_var_6);
			}
			result += xde_bool.size(ref p_startInNPose);
			

			return result;
		}

		/// <summary>
		/// Writes at offset and returns the number of bytes written. size() reports that count, so
		/// dest needs that much room past offset.
		/// </summary>
		public override int serialize(byte[] dest, int offset)
		{
			// total_size works as an absolute cursor into dest; subtracting offset at the end
			// gives the length. For example, offset 10 with 40 bytes written ends at 50 and
			// returns 40.
			int total_size = offset;

			total_size += xsm_headers.serializeMapHeader(dest, 5, total_size);
			total_size += xde_string.serialize(dest, "component_data", total_size);
			total_size += xde_component_data.serialize(dest, m_xsm_component_data, total_size);
			total_size += xde_string.serialize(dest, "parent", total_size);
			// The base class writes its own five-key map here as the value of parent.
			total_size += base.serialize(dest, total_size);
			total_size += xde_string.serialize(dest, "references", total_size);
			total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
			total_size += xde_string.serialize(dest, "sub_components", total_size);
			total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
			total_size += xde_string.serialize(dest, "parameters", total_size);
			total_size += xsm_headers.serializeMapHeader(dest, 1, total_size);
			total_size += xde_string.serialize(dest, "startInNPose", total_size);
			total_size += xde_bool.serialize(dest, p_startInNPose, total_size);
			

			return (total_size - offset);
		}

		/// <summary>
		/// Reads strictly by position: key strings go into locals that are then dropped, and map
		/// counts land in xde_ret_map, which is overwritten on each read. The input must therefore
		/// have exactly the order serialize produces.
		/// </summary>
		public override int deserialize(byte[] src, int offset)
		{
			int total_size = offset;

			var xde_ret_map = 0;

	
			string xde_tmp_key = "";

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


			
			{
				string xde_var_7 = "";

				total_size += xde_types.xde_string.deserialize(src, ref xde_var_7, total_size);
			}
			total_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, total_size);
			
			{
				string xde_var_8 = "";

				total_size += xde_types.xde_string.deserialize(src, ref xde_var_8, total_size);
			}
			// The base class consumes its own nested map, and its byte count moves the cursor past
			// the parent value.
			int res_size_9 = base.deserialize(src, total_size);
			total_size += res_size_9;
			
			{
				string xde_var_10 = "";

				total_size += xde_types.xde_string.deserialize(src, ref xde_var_10, total_size);
			}
			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


			// Reads the sub_components key; the empty map header after it completes that entry.
			total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


			total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


			
			{
				string xde_var_11 = "";

				total_size += xde_types.xde_string.deserialize(src, ref xde_var_11, total_size);
			}
			// The last value in the layout; the returned length covers everything from offset up
			// to here.
			total_size += xde_types.xde_bool.deserialize(src, ref p_startInNPose, total_size);
			

			return (total_size - offset);
		}

		/// <summary>
		/// Holds no references of its own, so it only defers to the base class.
		/// </summary>
		public override void setup_references()
		{
			base.setup_references();

			
		}

		public override int update_state(byte[] buffer, int offset)
		{
			return 0;
		}
		/// <summary>
		/// Declared without override, so this hides the base Published; code holding a base-class
		/// reference reads and writes the base flag, not new_published.
		/// </summary>
		public bool Published { get { return new_published; } set { new_published = value; } }



		


		

		/// <summary>
		/// Raises onOperationStarted, awaits the remote call, then raises onOperationEnded and
		/// returns the remote int result. If the awaited call throws, the exception propagates and
		/// onOperationEnded is not raised.
		/// </summary>
		public async Task <int> call_gotoNeutralPoseAsync()
		{
			m_client.onOperationStarted.Invoke("gotoNeutralPose");
			var res = await m_client.XsmClient.call_operation<int>( op_key_gotoNeutralPose );
			m_client.onOperationEnded.Invoke("gotoNeutralPose");
			return res;
		}

		/// <summary>
		/// Same pattern as call_gotoNeutralPoseAsync, using the gotoTPose key and the "gotoTPose"
		/// name in both events.
		/// </summary>
		public async Task <int> call_gotoTPoseAsync()
		{
			m_client.onOperationStarted.Invoke("gotoTPose");
			var res = await m_client.XsmClient.call_operation<int>( op_key_gotoTPose );
			m_client.onOperationEnded.Invoke("gotoTPose");
			return res;
		}

		

		

	}

}
}
}

namespace xde.client
{
	namespace core
	{

		/// <summary>
		/// Root of the device chain: it writes an empty parent map and empty references,
		/// sub_components and parameters maps. Subclasses override the virtual members and call
		/// into them for their parent entry.
		/// </summary>
		public class SkeletonDevice : IClientComponent
		{
			protected long m_id;

			protected  XdeClient m_client ;

			/// <summary>
			/// Stays 0 from construction until setClientId stores a value; it is kept separately
			/// from m_id.
			/// </summary>
			protected  int m_client_id;

    		public long getId() {
        		return m_id;
    		}

		    public int getClientId() {
		        return m_client_id;
    		}

		    public void setClientId(int id)
		    {
        		m_client_id = id;
    		}

			
			public static string Type { get { return "core/SkeletonDevice"; } }


			public virtual string getType() { return Type; }

			private bool new_published ;

			

			/// <summary>
			/// Shared with subclasses, which write it under their own component_data key as well as
			/// in the nested base map.
			/// </summary>
			protected  xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value() ;

			public void FillComponentData(xde_types.component_data data)
			{
			    this.m_xsm_component_data = data;
			}


		  

     		/// <summary>
     		/// Stores the client and id only; subclasses build their string keys from the id in
     		/// their own constructors.
     		/// </summary>
     		public SkeletonDevice(XdeClient client, long id) { m_client = client;  m_id = id; }

		  

    		public virtual List < IClientComponent > getSubComponents()
    		{
    		    List < IClientComponent > all = new List < IClientComponent >();

    		    return all;
    		}

    		public virtual List < string > getSubComponentsEntities()
    		{
    		    List < string > all = new List < string >();

    		    return all;
    		}

    		/// <summary>
    		/// Matches serialize: five key strings, the component data and four header sizes for
    		/// empty maps.
    		/// </summary>
    		public virtual int size()
    		{
    		    int result = 0;

    		    result += xsm_headers.headerSize3(5);
    		    
        		string xde_var_1 = "component_data";

		        result += xde_string.size(ref xde_var_1);

       			result += xde_component_data.size(ref m_xsm_component_data);

        		string xde_var_2 = "parent";

		        result += xde_string.size(ref xde_var_2);

       			// Empty parent map: this is where the nesting of base-class maps ends.
       			result += xsm_headers.headerSize3(0);

        		string xde_var_3 = "references";

		        result += xde_string.size(ref xde_var_3);

       			result += xsm_headers.headerSize3(0);

        		string xde_var_4 = "sub_components";

		        result += xde_string.size(ref xde_var_4);

       			result += xsm_headers.headerSize3(0);

        		string xde_var_5 = "parameters";

		        result += xde_string.size(ref xde_var_5);

       			result += xsm_headers.headerSize3(0);

    		    return result;
    		}

    		/// <summary>
    		/// Same layout as the subclasses, but with no nested base call, so every map after
    		/// component_data is empty.
    		/// </summary>
    		public virtual int serialize(byte[] dest, int offset)
    		{
    		    int total_size = offset;

    		    total_size += xsm_headers.serializeMapHeader(dest, 5, total_size);
    		    total_size += xde_string.serialize(dest, "component_data", total_size);
    		    total_size += xde_component_data.serialize(dest, m_xsm_component_data, total_size);
    		    total_size += xde_string.serialize(dest, "parent", total_size);
    		    total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
    		    total_size += xde_string.serialize(dest, "references", total_size);
    		    total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
    		    total_size += xde_string.serialize(dest, "sub_components", total_size);
    		    total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
    		    total_size += xde_string.serialize(dest, "parameters", total_size);
    		    total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);

    		    return (total_size - offset);
    		}

    		/// <summary>
    		/// Reads keys positionally, as in serialize's order, and moves past the four empty map
    		/// headers. It restores only m_xsm_component_data.
    		/// </summary>
    		public virtual int deserialize(byte[] src, int offset)
    		{
    		    int total_size = offset;

    		    var xde_ret_map = 0;

    		    string xde_tmp_key = "";

    		    total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);

        		string xde_var_1 = "";

		        total_size += xde_types.xde_string.deserialize(src, ref xde_var_1, total_size);

			total_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, total_size);

        		string xde_var_2 = "";

		        total_size += xde_types.xde_string.deserialize(src, ref xde_var_2, total_size);

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);

        		string xde_var_4 = "";

		        total_size += xde_types.xde_string.deserialize(src, ref xde_var_4, total_size);

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


			total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);

        		string xde_var_5 = "";

		        total_size += xde_types.xde_string.deserialize(src, ref xde_var_5, total_size);

			total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


    		    return (total_size - offset);
    		}

    		/// <summary>
    		/// Nothing to resolve here; subclasses call this first and then look up their own
    		/// references.
    		/// </summary>
    		public virtual void setup_references() {}

    		public virtual int update_state(byte[] buffer, int offset)
    		{
    		    return 0;
    		}


		    public bool Published { get { return new_published; } set { new_published = value; }}

			

		    

		    
		}
	}
}

namespace xde.client
{
	namespace core
	{

		/// <summary>
		/// Adds a positions stream to SkeletonDevice; it has no parameters or references of its own
		/// and writes the base map under parent.
		/// </summary>
		public class TransformSkeletonDevice : SkeletonDevice
		{
			private string subscription_key_positions;

			private bool new_published ;

			public static new string Type { get { return "core/TransformSkeletonDevice"; } }

			public override string getType() { return Type; }

			
			
			

			public void FillComponentData(xde_types.component_data data)
			{
				this.m_xsm_component_data = data;
			}
			

			public TransformSkeletonDevice(XdeClient client, long id) : base(client, id)
			{
				// For id 7 this gives "xsm.core.TransformSkeletonDevice.7.subscribe.positions",
				// the key under which write_positions sends values.
				subscription_key_positions =  "xsm.core.TransformSkeletonDevice." + this.m_id.ToString() + ".subscribe.positions";
			}

			

			public override List < IClientComponent > getSubComponents()
			{
				List < IClientComponent > all = new List < IClientComponent >();

				return all;
			}

			public override List < string > getSubComponentsEntities()
			{
				List < string > all = new List < string >();

				

				return all;
			}

			public override int size()
			{
				int result = 0;

				result += xsm_headers.headerSize3(5);

				
				{
					string xde_var_1 = "component_data";

					result += xde_string.size(ref xde_var_1);
				}
				result += xde_component_data.size(ref m_xsm_component_data);
				
				{
					string xde_var_2 = "parent";

					result += xde_string.size(ref xde_var_2);
				}
				result += base.size();
				
				{
					string xde_var_3 = "references";

					result += xde_string.size(ref xde_var_3);
				}
				result += xsm_headers.headerSize3(0);
				
				{
					string xde_var_4 = "sub_components";

					result += xde_string.size(ref xde_var_4);
				}
				result += xsm_headers.headerSize3(0);
				
				{
					string xde_var_5 = "parameters";

					result += xde_string.size(ref xde_var_5);
				}
				result += xsm_headers.headerSize3(0);
				

				return result;
			}

			public override int serialize(byte[] dest, int offset)
			{
				int total_size = offset;

				total_size += xsm_headers.serializeMapHeader(dest, 5, total_size);
				total_size += xde_string.serialize(dest, "component_data", total_size);
				total_size += xde_component_data.serialize(dest, m_xsm_component_data, total_size);
				total_size += xde_string.serialize(dest, "parent", total_size);
				total_size += base.serialize(dest, total_size);
				total_size += xde_string.serialize(dest, "references", total_size);
				total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
				total_size += xde_string.serialize(dest, "sub_components", total_size);
				total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
				total_size += xde_string.serialize(dest, "parameters", total_size);
				total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
				

				return (total_size - offset);
			}

			public override int deserialize(byte[] src, int offset)
			{
				int total_size = offset;

				var xde_ret_map = 0;

		
				string xde_tmp_key = "";

				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				
				{
					string xde_var_6 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_6, total_size);
				}
				total_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, total_size);
				
				{
					string xde_var_7 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_7, total_size);
				}
				// Consumes the base SkeletonDevice map nested under parent.
				int res_size_8 = base.deserialize(src, total_size);
				total_size += res_size_8;
				
				{
					string xde_var_9 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_9, total_size);
				}
				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);

				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);

				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				return (total_size - offset);
			}

			public override void setup_references()
			{
				base.setup_references();

				
			}

			public override int update_state(byte[] buffer, int offset)
			{
				return 0;
			}


			public bool Published { get { return new_published; } set { new_published = value; }}

			

			/// <summary>
			/// True until one send gets through; it forces the first registered call to send even
			/// when nothing has changed.
			/// </summary>
			private  bool positions_first_write = true; 
    		private vector_displacementf previous_value_positions = xde_vector_displacementf.default_value();
       		/// <summary>
       		/// Scratch buffer used to snapshot the last value sent; it starts at 255 bytes and only
       		/// grows.
       		/// </summary>
       		private byte[] clone_positions = new byte[255];
		    /// <summary>
		    /// Sends value on the positions subscription if it differs from the last sent value, if
		    /// force is set, or if nothing has been sent yet.
		    /// </summary>
		    public void write_positions(vector_displacementf value, bool force = false)
		    {
		        // Returns before touching any state, so calls made before the client registers its
		        // components are dropped and positions_first_write stays true.
		        if (!this.m_client.ComponentsRegistered)
		        {
		            return;
		        }

      		    // With a non-null value, force or a change under vector_displacementf's !=
      		    // operator triggers a send. positions_first_write triggers the first send
      		    // regardless of value or force.
      		    if ((value != null && (force || value != previous_value_positions)) || positions_first_write)
        		{ 
           		    positions_first_write = false;

        			var res_size_2 = xde_vector_displacementf.size(ref value);
        			// Grows the scratch buffer to the exact size when it is too small. For
        			// example, a 300-byte value reallocates it to 300, and a later 200-byte value
        			// reuses it.
        			if (clone_positions.Length < res_size_2)
        			{
        			    clone_positions = new byte[res_size_2];
        			}

        			xde_vector_displacementf.serialize(clone_positions, value, 0);
         			// previous_value_positions is rebuilt from the serialized bytes rather than
         			// assigned from value, so later comparisons use this decoded snapshot.
         			xde_vector_displacementf.deserialize(clone_positions, ref previous_value_positions, 0);

					m_client.XsmClient.send_subscribe<vector_displacementf>(subscription_key_positions, value);
		        }
		    }


		}
	}
}

namespace xde.client
{
	namespace core
	{

		/// <summary>
		/// Holds two references, global_device and local_device, and two parameters, local_main_id
		/// and local_offset, and exposes two operations that take Displacement arguments.
		/// </summary>
		public class FusionSkeletonDevice : SkeletonDevice
		{
			private string op_key_setLocalOffset;

			private string op_key_setLocalOffsetInCalibBaseFrame;

			private bool new_published ;

			public static new string Type { get { return "core/FusionSkeletonDevice"; } }

			public override string getType() { return Type; }

			
			
			

			public void FillComponentData(xde_types.component_data data)
			{
				this.m_xsm_component_data = data;
			}
			/// <summary>
			/// Parameter written under local_main_id in the two-entry parameters map.
			/// </summary>
			public int  p_local_main_id = xde_types.xde_int.default_value()  ;
			public xde.unity.math.Displacement  p_local_offset = xde_types.xde_displacementf.default_value()  ;
			

			/// <summary>
			/// Set only by setup_references; until then these stay null and size and serialize
			/// write -1 for them.
			/// </summary>
			public PositionProvider global_device;
			public SkeletonDevice local_device;
			/// <summary>
			/// Ids read by deserialize and held until setup_references resolves them; -1 until a
			/// deserialize fills them.
			/// </summary>
			public long m_global_device_id = -1;
			public long m_local_device_id = -1;
			public FusionSkeletonDevice(XdeClient client, long id) : base(client, id)
			{
				global_device = null;
			
				local_device = null;
			
				op_key_setLocalOffset =  "xsm.core.FusionSkeletonDevice." + this.getId().ToString() + ".operation.setLocalOffset";

				op_key_setLocalOffsetInCalibBaseFrame =  "xsm.core.FusionSkeletonDevice." + this.getId().ToString() + ".operation.setLocalOffsetInCalibBaseFrame";

				
			}

			

			public override List < IClientComponent > getSubComponents()
			{
				List < IClientComponent > all = new List < IClientComponent >();

				return all;
			}

			public override List < string > getSubComponentsEntities()
			{
				List < string > all = new List < string >();

				

				return all;
			}

			public override int size()
			{
				int result = 0;

				result += xsm_headers.headerSize3(5);

				
				{
					string xde_var_1 = "component_data";

					result += xde_string.size(ref xde_var_1);
				}
				result += xde_component_data.size(ref m_xsm_component_data);
				
				{
					string xde_var_2 = "parent";

					result += xde_string.size(ref xde_var_2);
				}
				result += base.size();
				
				{
					string xde_var_3 = "references";

					result += xde_string.size(ref xde_var_3);
				}
				// The references map has two entries, global_device and local_device, each holding
				// an id.
				result += xsm_headers.headerSize3(2);
				{
					string xde_var_4 = "global_device";

					result += xde_string.size(ref xde_var_4);
				}
				// Writes the referenced object's id, or -1 when the reference is null; serialize
				// uses the same rule, so the sizes agree.
				long xde_var_5 = (global_device != null ? global_device.getId() : -1);

				result += xde_ref.size(ref xde_var_5);
				{
					string xde_var_6 = "local_device";

					result += xde_string.size(ref xde_var_6);
				}
				long xde_var_7 = (local_device != null ? local_device.getId() : -1);

				result += xde_ref.size(ref xde_var_7);
				{
					string xde_var_8 = "sub_components";

					result += xde_string.size(ref xde_var_8);
				}
				result += xsm_headers.headerSize3(0);
				
				{
					string xde_var_9 = "parameters";

					result += xde_string.size(ref xde_var_9);
				}
				// The parameters map has two entries, local_main_id and local_offset.
				result += xsm_headers.headerSize3(2);
				{
					string xde_var_10 = "local_main_id";

					result += xde_string.size(ref xde_var_10);
				}
				result += xde_int.size(ref p_local_main_id);
				{
					string xde_var_11 = "local_offset";

					result += xde_string.size(ref xde_var_11);
				}
				result += xde_displacementf.size(ref p_local_offset);
				

				return result;
			}

			public override int serialize(byte[] dest, int offset)
			{
				int total_size = offset;

				total_size += xsm_headers.serializeMapHeader(dest, 5, total_size);
				total_size += xde_string.serialize(dest, "component_data", total_size);
				total_size += xde_component_data.serialize(dest, m_xsm_component_data, total_size);
				total_size += xde_string.serialize(dest, "parent", total_size);
				total_size += base.serialize(dest, total_size);
				total_size += xde_string.serialize(dest, "references", total_size);
				total_size += xsm_headers.serializeMapHeader(dest, 2, total_size);
				total_size += xde_string.serialize(dest, "global_device", total_size);
				long xde_var_12 = (global_device != null ? global_device.getId() : -1);

				total_size += xde_ref.serialize(dest, xde_var_12, total_size);
				total_size += xde_string.serialize(dest, "local_device", total_size);
				long xde_var_13 = (local_device != null ? local_device.getId() : -1);

				total_size += xde_ref.serialize(dest, xde_var_13, total_size);
				total_size += xde_string.serialize(dest, "sub_components", total_size);
				total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
				total_size += xde_string.serialize(dest, "parameters", total_size);
				total_size += xsm_headers.serializeMapHeader(dest, 2, total_size);
				total_size += xde_string.serialize(dest, "local_main_id", total_size);
				total_size += xde_int.serialize(dest, p_local_main_id, total_size);
				total_size += xde_string.serialize(dest, "local_offset", total_size);
				total_size += xde_displacementf.serialize(dest, p_local_offset, total_size);
				

				return (total_size - offset);
			}

			public override int deserialize(byte[] src, int offset)
			{
				int total_size = offset;

				var xde_ret_map = 0;

		
				string xde_tmp_key = "";

				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				
				{
					string xde_var_14 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_14, total_size);
				}
				total_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, total_size);
				
				{
					string xde_var_15 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_15, total_size);
				}
				int res_size_16 = base.deserialize(src, total_size);
				total_size += res_size_16;
				
				{
					string xde_var_17 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_17, total_size);
				}
				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);
				// Read ids go into m_global_device_id and m_local_device_id, not into the object
				// fields; those keep their old values until setup_references runs.
				total_size += xde_ref.deserialize(src, ref m_global_device_id, total_size);
				total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);
				total_size += xde_ref.deserialize(src, ref m_local_device_id, total_size);
				
				{
					string xde_var_20 = "";

					// Reads the sub_components key; the map header after it has no entries to
					// follow.
					total_size += xde_types.xde_string.deserialize(src, ref xde_var_20, total_size);
				}
				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				// Reads the parameters key; the header after it opens the two-entry parameters
				// map.
				total_size += xde_string.deserialize(src, ref xde_tmp_key, total_size);

				total_size += xsm_headers.deserializeMapHeader(src, total_size, ref xde_ret_map);


				
				{
					string xde_var_21 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_21, total_size);
				}
				total_size += xde_types.xde_int.deserialize(src, ref p_local_main_id, total_size);
				
				{
					string xde_var_22 = "";

					total_size += xde_types.xde_string.deserialize(src, ref xde_var_22, total_size);
				}
				total_size += xde_types.xde_displacementf.deserialize(src, ref p_local_offset, total_size);
				

				return (total_size - offset);
			}

			/// <summary>
			/// Must run after deserialize, because it uses the ids deserialize stored. The direct
			/// casts throw InvalidCastException if the client returns a component of another type.
			/// </summary>
			public override void setup_references()
			{
				base.setup_references();

				global_device = (PositionProvider)m_client.getComponent(m_global_device_id);
			
				local_device = (SkeletonDevice)m_client.getComponent(m_local_device_id);
			
				
			}

			public override int update_state(byte[] buffer, int offset)
			{
				return 0;
			}


			public bool Published { get { return new_published; } set { new_published = value; }}



			


			

			/// <summary>
			/// Raises onOperationStarted, sends the offset as the one argument, then raises
			/// onOperationEnded and returns the remote int. If the call throws, the exception
			/// propagates without the end event.
			/// </summary>
			public async Task <int> call_setLocalOffsetAsync(xde.unity.math.Displacement arg_1)
			{
				m_client.onOperationStarted.Invoke("setLocalOffset");
				var res = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacement>( op_key_setLocalOffset, arg_1 );
				m_client.onOperationEnded.Invoke("setLocalOffset");
				return res;
			}

			/// <summary>
			/// Same pattern with two Displacement arguments, passed in order under the
			/// setLocalOffsetInCalibBaseFrame key.
			/// </summary>
			public async Task <int> call_setLocalOffsetInCalibBaseFrameAsync(xde.unity.math.Displacement arg_1, xde.unity.math.Displacement arg_2)
			{
				m_client.onOperationStarted.Invoke("setLocalOffsetInCalibBaseFrame");
				var res = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacement, xde.unity.math.Displacement>( op_key_setLocalOffsetInCalibBaseFrame, arg_1, arg_2 );
				m_client.onOperationEnded.Invoke("setLocalOffsetInCalibBaseFrame");
				return res;
			}

			

			
		}
}
}
