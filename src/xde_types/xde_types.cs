/*
 * Converts a set of enums and small record types to and from the binary form of the almedor
 * msgpack library. Each type has two paths: static size, serialize and deserialize work on a byte
 * array and offset, and instance Write and Read work on a Stream through the library's Registry.
 * Every enum serializer sends its value as an int through xde_int. The record serializers write an
 * array header whose count is the record's field count, then the fields in declaration order, and
 * the vector records nest a second header holding the element count. The static methods return the
 * bytes they touched, so callers chain them by adding each result to a running offset, and size
 * adds up the same pieces that serialize writes.
 */
using System;
using System.Linq;

namespace xde_types
{
	/// <summary>
	/// Sends kinect_joints as its underlying int. The other enum serializers below have the same
	/// shape and differ only in the enum and in the members that default_value and random_value
	/// return.
	/// </summary>
	public class xde_kinect_joints : almedor.serialization.msgpack.ISerializer<kinect_joints>
	{
		public static int size(ref kinect_joints value)
		{
			// The byte count is whatever xde_int reports for the member's numeric value, so it
			// follows xde_int's encoding exactly.
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		/// <summary>
		/// The enum has no encoding of its own, so it is fixed-size exactly when the int encoding
		/// is.
		/// </summary>
		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, kinect_joints value, int offset)
		{
			// d counts the bytes written from offset, and the return value tells the caller how
			// far to advance.
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref kinect_joints value, int offset)
		{
			int d = 0;
			
			// The value is read into a temporary int because a ref to the enum can't be passed
			// where a ref int is expected.
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			// The cast accepts any int, so a number with no named member still becomes a
			// kinect_joints value without any error.
			value = ( kinect_joints )_value;

			return d;

		}


		public static kinect_joints default_value()
		{
			return kinect_joints.kinect_spinebase;
		}
		
		/// <summary>
		/// This returns one fixed member, so repeated calls give equal values.
		/// </summary>
		public static kinect_joints random_value()
		{
			return kinect_joints.kinect_spinemid;
		}


		/// <summary>
		/// The stream path encodes through Registry.WriteEnum, not through xde_int, so it is a
		/// separate route from serialize.
		/// </summary>
		public void Write(System.IO.Stream dest, kinect_joints value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<kinect_joints>(dest, value);
		}

		public void Read(System.IO.Stream src, ref kinect_joints value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<kinect_joints>(src, ref value);
		}

		/// <summary>
		/// This is the instance form of default_value required by ISerializer, and both return
		/// kinect_spinebase.
		/// </summary>
		public kinect_joints DefaultValue()
		{
			return kinect_joints.kinect_spinebase;
		}

	}

	/// <summary>
	/// Sends record_mode as an int through xde_int, following the same pattern as
	/// xde_kinect_joints.
	/// </summary>
	public class xde_record_mode : almedor.serialization.msgpack.ISerializer<record_mode>
	{
		public static int size(ref record_mode value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, record_mode value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref record_mode value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			// The read goes through a temporary int and a cast, so out-of-range numbers are kept
			// rather than rejected.
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( record_mode )_value;

			return d;

		}


		public static record_mode default_value()
		{
			// default_value and DefaultValue both give no_input_recording, and they must stay in
			// step if one changes.
			return record_mode.no_input_recording;
		}
		
		public static record_mode random_value()
		{
			return record_mode.record_inputs;
		}


		public void Write(System.IO.Stream dest, record_mode value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<record_mode>(dest, value);
		}

		public void Read(System.IO.Stream src, ref record_mode value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<record_mode>(src, ref value);
		}

		public record_mode DefaultValue()
		{
			return record_mode.no_input_recording;
		}

	}

	/// <summary>
	/// Sends request_type as an int through xde_int.
	/// </summary>
	public class xde_request_type : almedor.serialization.msgpack.ISerializer<request_type>
	{
		public static int size(ref request_type value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, request_type value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref request_type value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			// The bytes consumed are whatever xde_int.deserialize reports, and the caller adds
			// that to its offset.
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( request_type )_value;

			return d;

		}


		public static request_type default_value()
		{
			// The default is command; random_value returns operation every time.
			return request_type.command;
		}
		
		public static request_type random_value()
		{
			return request_type.operation;
		}


		public void Write(System.IO.Stream dest, request_type value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<request_type>(dest, value);
		}

		public void Read(System.IO.Stream src, ref request_type value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<request_type>(src, ref value);
		}

		public request_type DefaultValue()
		{
			return request_type.command;
		}

	}

	/// <summary>
	/// Sends lvc_command as an int through xde_int.
	/// </summary>
	public class xde_lvc_command : almedor.serialization.msgpack.ISerializer<lvc_command>
	{
		public static int size(ref lvc_command value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, lvc_command value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref lvc_command value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			// The cast from int does not check that the number names an lvc_command member.
			value = ( lvc_command )_value;

			return d;

		}


		public static lvc_command default_value()
		{
			// The default is finish, and DefaultValue mirrors it.
			return lvc_command.finish;
		}
		
		public static lvc_command random_value()
		{
			return lvc_command.subscribe;
		}


		public void Write(System.IO.Stream dest, lvc_command value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<lvc_command>(dest, value);
		}

		public void Read(System.IO.Stream src, ref lvc_command value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<lvc_command>(src, ref value);
		}

		public lvc_command DefaultValue()
		{
			return lvc_command.finish;
		}

	}

	/// <summary>
	/// Sends request_status as an int through xde_int.
	/// </summary>
	public class xde_request_status : almedor.serialization.msgpack.ISerializer<request_status>
	{
		public static int size(ref request_status value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, request_status value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref request_status value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( request_status )_value;

			return d;

		}


		public static request_status default_value()
		{
			// The default is failure, so a freshly defaulted status never reads as success.
			return request_status.failure;
		}
		
		public static request_status random_value()
		{
			return request_status.success;
		}


		public void Write(System.IO.Stream dest, request_status value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<request_status>(dest, value);
		}

		public void Read(System.IO.Stream src, ref request_status value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<request_status>(src, ref value);
		}

		public request_status DefaultValue()
		{
			return request_status.failure;
		}

	}

	/// <summary>
	/// Sends response_type as an int through xde_int.
	/// </summary>
	public class xde_response_type : almedor.serialization.msgpack.ISerializer<response_type>
	{
		public static int size(ref response_type value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, response_type value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref response_type value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( response_type )_value;

			return d;

		}


		public static response_type default_value()
		{
			// The default is flux; random_value returns energy every time.
			return response_type.flux;
		}
		
		public static response_type random_value()
		{
			return response_type.energy;
		}


		public void Write(System.IO.Stream dest, response_type value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<response_type>(dest, value);
		}

		public void Read(System.IO.Stream src, ref response_type value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<response_type>(src, ref value);
		}

		public response_type DefaultValue()
		{
			return response_type.flux;
		}

	}

	/// <summary>
	/// Sends simulation_state as an int through xde_int.
	/// </summary>
	public class xde_simulation_state : almedor.serialization.msgpack.ISerializer<simulation_state>
	{
		public static int size(ref simulation_state value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, simulation_state value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref simulation_state value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( simulation_state )_value;

			return d;

		}


		public static simulation_state default_value()
		{
			// The default is stopped, and DefaultValue returns the same member.
			return simulation_state.stopped;
		}
		
		public static simulation_state random_value()
		{
			return simulation_state.running;
		}


		public void Write(System.IO.Stream dest, simulation_state value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<simulation_state>(dest, value);
		}

		public void Read(System.IO.Stream src, ref simulation_state value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<simulation_state>(src, ref value);
		}

		public simulation_state DefaultValue()
		{
			return simulation_state.stopped;
		}

	}

	/// <summary>
	/// Sends k4a_joints as an int through xde_int.
	/// </summary>
	public class xde_k4a_joints : almedor.serialization.msgpack.ISerializer<k4a_joints>
	{
		public static int size(ref k4a_joints value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, k4a_joints value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref k4a_joints value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( k4a_joints )_value;

			return d;

		}


		public static k4a_joints default_value()
		{
			// The default is k4a_pelvis; random_value returns k4a_spinenaval every time.
			return k4a_joints.k4a_pelvis;
		}
		
		public static k4a_joints random_value()
		{
			return k4a_joints.k4a_spinenaval;
		}


		public void Write(System.IO.Stream dest, k4a_joints value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<k4a_joints>(dest, value);
		}

		public void Read(System.IO.Stream src, ref k4a_joints value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<k4a_joints>(src, ref value);
		}

		public k4a_joints DefaultValue()
		{
			return k4a_joints.k4a_pelvis;
		}

	}

	/// <summary>
	/// Sends art_device as an int through xde_int.
	/// </summary>
	public class xde_art_device : almedor.serialization.msgpack.ISerializer<art_device>
	{
		public static int size(ref art_device value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, art_device value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref art_device value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( art_device )_value;

			return d;

		}


		public static art_device default_value()
		{
			// The default is art_body, and DefaultValue must match it.
			return art_device.art_body;
		}
		
		public static art_device random_value()
		{
			return art_device.art_model_body;
		}


		public void Write(System.IO.Stream dest, art_device value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<art_device>(dest, value);
		}

		public void Read(System.IO.Stream src, ref art_device value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<art_device>(src, ref value);
		}

		public art_device DefaultValue()
		{
			return art_device.art_body;
		}

	}

	/// <summary>
	/// Sends openvr_device as an int through xde_int.
	/// </summary>
	public class xde_openvr_device : almedor.serialization.msgpack.ISerializer<openvr_device>
	{
		public static int size(ref openvr_device value)
		{
			int d = ( int )value;
			return xde_int.size( ref d );
		}

		public static bool fixedSize { get { return xde_int.fixedSize; } }

		public static int serialize(byte[] dest, openvr_device value, int offset)
		{
			int d = 0;
			
			d += xde_int.serialize(dest, (int)value, offset+d);

			return d;

		}

		public static int deserialize(byte[] src, ref openvr_device value, int offset)
		{
			int d = 0;
			
			int _value = 0;
			d += xde_int.deserialize(src, ref _value, offset+d);
			value = ( openvr_device )_value;

			return d;

		}


		public static openvr_device default_value()
		{
			// The default is hmd; random_value returns right_controller every time.
			return openvr_device.hmd;
		}
		
		public static openvr_device random_value()
		{
			return openvr_device.right_controller;
		}


		public void Write(System.IO.Stream dest, openvr_device value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<openvr_device>(dest, value);
		}

		public void Read(System.IO.Stream src, ref openvr_device value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<openvr_device>(src, ref value);
		}

		public openvr_device DefaultValue()
		{
			return openvr_device.hmd;
		}

	}


    /// <summary>
    /// A record of two strings with value equality. On the wire it is a two-element array:
    /// fullname, then apiname.
    /// </summary>
    public class component_data
    {
        public string fullname;
        public string apiname;

        /// <summary>
        /// Equals calls Equals on this instance's fields, so both strings on this instance must be
        /// non-null. The other object's strings may be null, and a null one simply compares
        /// unequal.
        /// </summary>
        public override bool Equals(object d)
        {
            return (    d is component_data 
                    &&  fullname.Equals(((component_data)d).fullname)
                    &&  apiname.Equals(((component_data)d).apiname)
            );
        }

        /// <summary>
        /// XORs the two string hashes; the leading 0 leaves the result unchanged. Objects that are
        /// equal under Equals have equal strings and so get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return  0
                    ^ fullname.GetHashCode()
                    ^ apiname.GetHashCode()
            ;
        }

        /// <summary>
        /// Two null references are equal, and exactly one null is unequal. Otherwise the fields are
        /// compared with string ==, which also handles null fields without throwing.
        /// </summary>
        public static bool operator == (component_data l, component_data r)
        {
            if (l is null) { return r is null; }
            if (r is null) { return false;     }

            return (    true
                    &&  l.fullname  ==  r.fullname 
                    &&  l.apiname  ==  r.apiname 
            );
        }

        public static bool operator != (component_data l, component_data r)
        {
            return !(l == r);
        }

    }

	/// <summary>
	/// Converts component_data as a two-element array header followed by the two strings via
	/// xde_string.
	/// </summary>
	public class xde_component_data : almedor.serialization.msgpack.ISerializer<component_data>
	{
		/// <summary>
		/// Adds the header size for a two-element array to the encoded size of each string. The
		/// total matches the bytes that serialize writes.
		/// </summary>
		public static int size(ref component_data v)
		{
			int d = 0;

			d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
			d += xde_string.size(ref v.fullname);
			d += xde_string.size(ref v.apiname);

			return d;
		}
		/// <summary>
		/// This overload lets callers pass a value that is not a ref. It forwards the same object
		/// reference to the ref form.
		/// </summary>
		public static int size(component_data v) { return size(ref v); }

		public static int serialize(byte[] dest, component_data value, int offset) 
		{
			int d = 0;
			
			// The header count of 2 must match the number of fields written below, or a reader's
			// field count goes out of step.
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset+d);
			d += xde_string.serialize(dest, value.fullname, offset+d);
			d += xde_string.serialize(dest, value.apiname, offset+d);

			return d;

		}

		/// <summary>
		/// _value must already be an object, because its fields are filled in place rather than a
		/// new instance being created.
		/// </summary>
		public static int deserialize(byte[] src, ref component_data _value, int offset)
		{
			int d = 0;

			int len = 0;
			// The header count goes into len and is not compared with 2, so the fields are read in
			// the fixed order no matter what the header says.
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref len);
			d += xde_string.deserialize(src, ref _value.fullname, offset+d);
			d += xde_string.deserialize(src, ref _value.apiname, offset+d);

			return d;

		}

		/// <summary>
		/// The stream path writes the same layout, a two-element header and then each string
		/// through Registry.
		/// </summary>
		public void Write(System.IO.Stream dest, component_data value)
		{
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
			almedor.serialization.msgpack.Registry.Write<string>(dest, value.fullname);
			almedor.serialization.msgpack.Registry.Write<string>(dest, value.apiname);
		}

		/// <summary>
		/// Reads and discards the array header, then fills the existing object's fields in order,
		/// so value must not be null.
		/// </summary>
		public void Read(System.IO.Stream src, ref component_data value)
		{
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			almedor.serialization.msgpack.Registry.Read<string>(src, ref value.fullname);
			almedor.serialization.msgpack.Registry.Read<string>(src, ref value.apiname);
		}
		/// <summary>
		/// Each field is checked, so the record is fixed-size only when the string encoding is.
		/// </summary>
		public static bool fixedSize { get { return ( true
			&&  (xde_string.fixedSize)
			&&  (xde_string.fixedSize)
		); } }

		public component_data DefaultValue()
		{
			return default_value();
		}

		/// <summary>
		/// Each field starts from xde_string's own default, so a defaulted record is built from
		/// defaulted strings.
		/// </summary>
		public static component_data default_value()
		{
			return new component_data()
			{
				fullname    = xde_string.default_value(),    
				apiname    = xde_string.default_value(),    
			};
		}

		/// <summary>
		/// Each field takes xde_string.random_value(), so the result depends on what that method
		/// returns.
		/// </summary>
		public static component_data random_value()
		{
			return new component_data()
			{
				fullname    = xde_string.random_value(),    
				apiname    = xde_string.random_value(),    
			};
		}

    }

    /// <summary>
    /// A wrapper around an XSMList of bools, sent as a one-field record whose field is the list.
    /// </summary>
    public class vector_bool
    {
        /// <summary>
        /// This can be null. size tolerates a null list, while serialize and Equals read data.Count
        /// or call SequenceEqual on it.
        /// </summary>
        public XSMList<bool> data;

        /// <summary>
        /// Compares the two lists element by element, so two separate lists with the same contents
        /// are equal.
        /// </summary>
        public override bool Equals(object d)
        {
            return (    d is vector_bool 
                    &&  data.SequenceEqual(((vector_bool)d).data)
            );
        }

        /// <summary>
        /// Uses XSMList's own hash, which is not built from the elements here.
        /// </summary>
        public override int GetHashCode()
        {
            return  0
                    ^ data.GetHashCode()
            ;
        }

        /// <summary>
        /// Two null references are equal, and exactly one null is unequal.
        /// </summary>
        public static bool operator == (vector_bool l, vector_bool r)
        {
            if (l is null) { return r is null; }
            if (r is null) { return false;     }

            // Unlike Equals, this applies XSMList's == operator to the lists rather than comparing
            // elements with SequenceEqual.
            return (    true
                    &&  l.data  ==  r.data 
            );
        }

        public static bool operator != (vector_bool l, vector_bool r)
        {
            return !(l == r);
        }

    }

	/// <summary>
	/// Converts vector_bool as an outer one-element array header, then an inner array header
	/// holding the element count, then each bool via xde_bool.
	/// </summary>
	public class xde_vector_bool : almedor.serialization.msgpack.ISerializer<vector_bool>
	{
		/// <summary>
		/// Counts the outer header, plus the inner header and elements when the list exists. For a
		/// null list only the outer header is counted.
		/// </summary>
		public static int size(ref vector_bool _value)
		{
			int d = 0;

			d += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
			if (_value.data != null) 
			{
				d += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
				if (_value.data.Count > 0)
				{
				// When every bool encodes to the same width, one element's size times the count
				// gives the total without a loop. For example, 3 elements of width s give 3*s.
				if (xde_bool.fixedSize)
				{
					bool __value = _value.data[0];
					d += _value.data.Count * xde_bool.size(ref __value);
				}
				else
				{
					// Otherwise each element is sized on its own and the sizes are summed.
					for (int i = 0; i < _value.data.Count; i++)
					{
						bool __value = _value.data[i];
						d += xde_bool.size(ref __value);
					}
				}
				}
			}

			return d;
		}

		public static int serialize(byte[] dest, vector_bool value, int offset) 
		{
			int d = 0;
			
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset+d);
			// The inner header carries the element count that deserialize later reads back into
			// size.
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset+d);
			for (int i = 0; i < value.data.Count; i++)
			{
				// Each bool is written at the running offset, and its byte count is added to d so
				// the next one follows directly.
				d += xde_bool.serialize(dest, value.data[i], offset+d);
			}

			return d;

		}

		public static int deserialize(byte[] src, ref vector_bool _value, int offset)
		{
			int d = 0;

			int len = 0;
			// The outer header only frames the single field; its count lands in len and is not
			// checked.
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref len);
			int size = 0;
			// This header gives the number of list elements to read.
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref size);
			// A count above the bytes left after the headers is rejected before any allocation.
			// For example, with a 20-byte buffer, offset 4 and 2 header bytes read, 14 bytes
			// remain, so a count of 15 throws.
			if (size < 0 || size > src.Length - (offset + d))
			{
				throw new IndexOutOfRangeException();
			}
			// With no list yet, one is created with room for size elements, and every slot is set
			// to xde_bool's default.
			if (_value.data == null)
			{
				_value.data = new XSMList<bool>(size);
				for (int i = 0; i < size; i++)
				{
					_value.data[i] = xde_bool.default_value();
				}
			}
			else if (_value.data.Capacity < size)
			{
				// A list that is too small is grown to size, and only the new slots from the old
				// capacity up are set to defaults. A list with enough room is reused as it is.
				int oldsize = _value.data.Capacity;
				_value.data.Capacity = size;
				for (int i = oldsize; i < size; i++)
				{
					_value.data[i] = xde_bool.default_value();
				}
			}
			// Count is set directly to the decoded length, so an existing list that was longer is
			// cut to size and a shorter one is extended.
			_value.data.Count = size;
			for (int i = 0; i < size; i++)
			{
				// Each element is decoded straight into the list's backing array through a ref.
				// Any other holder of this same list object sees the new contents.
				d += xde_bool.deserialize(src, ref _value.data.Data[i], offset+d);
			}

			return d;

		}

		/// <summary>
		/// The stream path writes the same outer one-element header and leaves the list encoding to
		/// Registry.
		/// </summary>
		public void Write(System.IO.Stream dest, vector_bool value)
		{
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
			almedor.serialization.msgpack.Registry.Write<XSMList<bool>>(dest, value.data);
		}

		/// <summary>
		/// Discards the outer header and lets Registry read the list into value.data, so value
		/// itself must already exist.
		/// </summary>
		public void Read(System.IO.Stream src, ref vector_bool value)
		{
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			almedor.serialization.msgpack.Registry.Read<XSMList<bool>>(src, ref value.data);
		}
		/// <summary>
		/// This is always false, because the byte length grows with the element count.
		/// </summary>
		public static bool fixedSize { get { return false; } }

		public vector_bool DefaultValue()
		{
			return default_value();
		}

		/// <summary>
		/// The default holds an empty list, not null, so serialize can read its Count.
		/// </summary>
		public static vector_bool default_value()
		{
			return new vector_bool()
			{
				data = new XSMList<bool>() ,    
			};
		}

		/// <summary>
		/// Builds a list of exactly three elements, each from xde_bool.random_value().
		/// </summary>
		public static vector_bool random_value()
		{
			vector_bool result = new vector_bool();
			int count = 3;
			result.data = new XSMList<bool>(count);
			for (int i = 0; i < count; i++)
			{
				result.data.Add(xde_bool.random_value());
			}
			return result;
		}

    }

    /// <summary>
    /// The same wrapper shape as vector_bool, holding ints.
    /// </summary>
    public class vector_int
    {
        public XSMList<int> data;

        /// <summary>
        /// Element-by-element comparison, so equal contents in different lists are equal.
        /// </summary>
        public override bool Equals(object d)
        {
            return (    d is vector_int 
                    &&  data.SequenceEqual(((vector_int)d).data)
            );
        }

        public override int GetHashCode()
        {
            return  0
                    ^ data.GetHashCode()
            ;
        }

        /// <summary>
        /// This compares the lists with XSMList's ==, not element by element, so it can disagree
        /// with Equals.
        /// </summary>
        public static bool operator == (vector_int l, vector_int r)
        {
            if (l is null) { return r is null; }
            if (r is null) { return false;     }

            return (    true
                    &&  l.data  ==  r.data 
            );
        }

        public static bool operator != (vector_int l, vector_int r)
        {
            return !(l == r);
        }

    }

	/// <summary>
	/// Converts vector_int as an outer one-element header, an inner count header, then each int via
	/// xde_int.
	/// </summary>
	public class xde_vector_int : almedor.serialization.msgpack.ISerializer<vector_int>
	{
		public static int size(ref vector_int _value)
		{
			int d = 0;

			d += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
			if (_value.data != null) 
			{
				d += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
				if (_value.data.Count > 0)
				{
				// The multiply shortcut applies only when xde_int reports a fixed width. Otherwise
				// each int is sized from its own value.
				if (xde_int.fixedSize)
				{
					int __value = _value.data[0];
					d += _value.data.Count * xde_int.size(ref __value);
				}
				else
				{
					for (int i = 0; i < _value.data.Count; i++)
					{
						int __value = _value.data[i];
						d += xde_int.size(ref __value);
					}
				}
				}
			}

			return d;
		}

		public static int serialize(byte[] dest, vector_int value, int offset) 
		{
			int d = 0;
			
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset+d);
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset+d);
			for (int i = 0; i < value.data.Count; i++)
			{
				d += xde_int.serialize(dest, value.data[i], offset+d);
			}

			return d;

		}

		public static int deserialize(byte[] src, ref vector_int _value, int offset)
		{
			int d = 0;

			int len = 0;
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref len);
			int size = 0;
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref size);
			// A count larger than the bytes remaining after both headers throws before the list is
			// resized.
			if (size < 0 || size > src.Length - (offset + d))
			{
				throw new IndexOutOfRangeException();
			}
			if (_value.data == null)
			{
				_value.data = new XSMList<int>(size);
				for (int i = 0; i < size; i++)
				{
					_value.data[i] = xde_int.default_value();
				}
			}
			else if (_value.data.Capacity < size)
			{
				// Only the slots from the old capacity up to the new size get xde_int's default;
				// the existing ones are left as they are.
				int oldsize = _value.data.Capacity;
				_value.data.Capacity = size;
				for (int i = oldsize; i < size; i++)
				{
					_value.data[i] = xde_int.default_value();
				}
			}
			// Setting Count after sizing lets the loop below write every index from 0 to size-1.
			_value.data.Count = size;
			for (int i = 0; i < size; i++)
			{
				// Each int is decoded in place into the backing array, and d advances by the bytes
				// that xde_int consumed.
				d += xde_int.deserialize(src, ref _value.data.Data[i], offset+d);
			}

			return d;

		}

		public void Write(System.IO.Stream dest, vector_int value)
		{
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
			almedor.serialization.msgpack.Registry.Write<XSMList<int>>(dest, value.data);
		}

		public void Read(System.IO.Stream src, ref vector_int value)
		{
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			almedor.serialization.msgpack.Registry.Read<XSMList<int>>(src, ref value.data);
		}
		public static bool fixedSize { get { return false; } }

		public vector_int DefaultValue()
		{
			return default_value();
		}

		/// <summary>
		/// An empty, non-null list, so the serializer paths can read its Count.
		/// </summary>
		public static vector_int default_value()
		{
			return new vector_int()
			{
				data = new XSMList<int>() ,    
			};
		}

		/// <summary>
		/// The result always has three elements, each produced by xde_int.random_value().
		/// </summary>
		public static vector_int random_value()
		{
			vector_int result = new vector_int();
			int count = 3;
			result.data = new XSMList<int>(count);
			for (int i = 0; i < count; i++)
			{
				result.data.Add(xde_int.random_value());
			}
			return result;
		}

    }

    /// <summary>
    /// The same wrapper shape, holding doubles.
    /// </summary>
    public class vector_double
    {
        public XSMList<double> data;

        /// <summary>
        /// SequenceEqual compares doubles with their default equality, element by element.
        /// </summary>
        public override bool Equals(object d)
        {
            return (    d is vector_double 
                    &&  data.SequenceEqual(((vector_double)d).data)
            );
        }

        public override int GetHashCode()
        {
            return  0
                    ^ data.GetHashCode()
            ;
        }

        public static bool operator == (vector_double l, vector_double r)
        {
            if (l is null) { return r is null; }
            if (r is null) { return false;     }

            return (    true
                    &&  l.data  ==  r.data 
            );
        }

        public static bool operator != (vector_double l, vector_double r)
        {
            return !(l == r);
        }

    }

	/// <summary>
	/// Converts vector_double with the shared two-header layout and elements via xde_double.
	/// </summary>
	public class xde_vector_double : almedor.serialization.msgpack.ISerializer<vector_double>
	{
		public static int size(ref vector_double _value)
		{
			int d = 0;

			d += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
			if (_value.data != null) 
			{
				d += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
				if (_value.data.Count > 0)
				{
				// If xde_double is fixed-width, the size is the count times the first element's
				// size. A list of 3 elements with width w adds 3*w after the headers.
				if (xde_double.fixedSize)
				{
					double __value = _value.data[0];
					d += _value.data.Count * xde_double.size(ref __value);
				}
				else
				{
					for (int i = 0; i < _value.data.Count; i++)
					{
						double __value = _value.data[i];
						d += xde_double.size(ref __value);
					}
				}
				}
			}

			return d;
		}

		public static int serialize(byte[] dest, vector_double value, int offset) 
		{
			int d = 0;
			
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset+d);
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset+d);
			for (int i = 0; i < value.data.Count; i++)
			{
				d += xde_double.serialize(dest, value.data[i], offset+d);
			}

			return d;

		}

		public static int deserialize(byte[] src, ref vector_double _value, int offset)
		{
			int d = 0;

			int len = 0;
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref len);
			int size = 0;
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref size);
			// The bound check compares the count with the bytes left after the two headers and
			// throws IndexOutOfRangeException when it is exceeded.
			if (size < 0 || size > src.Length - (offset + d))
			{
				throw new IndexOutOfRangeException();
			}
			if (_value.data == null)
			{
				_value.data = new XSMList<double>(size);
				for (int i = 0; i < size; i++)
				{
					_value.data[i] = xde_double.default_value();
				}
			}
			else if (_value.data.Capacity < size)
			{
				int oldsize = _value.data.Capacity;
				_value.data.Capacity = size;
				for (int i = oldsize; i < size; i++)
				{
					_value.data[i] = xde_double.default_value();
				}
			}
			// Count follows the decoded length, so a reused list that had more elements ends up
			// with exactly size.
			_value.data.Count = size;
			for (int i = 0; i < size; i++)
			{
				// Each double is decoded into the backing array at the running offset.
				d += xde_double.deserialize(src, ref _value.data.Data[i], offset+d);
			}

			return d;

		}

		public void Write(System.IO.Stream dest, vector_double value)
		{
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
			almedor.serialization.msgpack.Registry.Write<XSMList<double>>(dest, value.data);
		}

		public void Read(System.IO.Stream src, ref vector_double value)
		{
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			almedor.serialization.msgpack.Registry.Read<XSMList<double>>(src, ref value.data);
		}
		public static bool fixedSize { get { return false; } }

		public vector_double DefaultValue()
		{
			return default_value();
		}

		public static vector_double default_value()
		{
			return new vector_double()
			{
				data = new XSMList<double>() ,    
			};
		}

		/// <summary>
		/// Always three elements, each from xde_double.random_value().
		/// </summary>
		public static vector_double random_value()
		{
			vector_double result = new vector_double();
			int count = 3;
			result.data = new XSMList<double>(count);
			for (int i = 0; i < count; i++)
			{
				result.data.Add(xde_double.random_value());
			}
			return result;
		}

    }

    /// <summary>
    /// The same wrapper shape, holding floats.
    /// </summary>
    public class vector_float
    {
        public XSMList<float> data;

        public override bool Equals(object d)
        {
            return (    d is vector_float 
                    &&  data.SequenceEqual(((vector_float)d).data)
            );
        }

        public override int GetHashCode()
        {
            return  0
                    ^ data.GetHashCode()
            ;
        }

        public static bool operator == (vector_float l, vector_float r)
        {
            if (l is null) { return r is null; }
            if (r is null) { return false;     }

            return (    true
                    &&  l.data  ==  r.data 
            );
        }

        public static bool operator != (vector_float l, vector_float r)
        {
            return !(l == r);
        }

    }

	/// <summary>
	/// Converts vector_float with the shared two-header layout and elements via xde_float.
	/// </summary>
	public class xde_vector_float : almedor.serialization.msgpack.ISerializer<vector_float>
	{
		public static int size(ref vector_float _value)
		{
			int d = 0;

			d += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
			if (_value.data != null) 
			{
				d += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
				if (_value.data.Count > 0)
				{
				// The size shortcut relies on xde_float.fixedSize; otherwise every element is
				// sized separately.
				if (xde_float.fixedSize)
				{
					float __value = _value.data[0];
					d += _value.data.Count * xde_float.size(ref __value);
				}
				else
				{
					for (int i = 0; i < _value.data.Count; i++)
					{
						float __value = _value.data[i];
						d += xde_float.size(ref __value);
					}
				}
				}
			}

			return d;
		}

		public static int serialize(byte[] dest, vector_float value, int offset) 
		{
			int d = 0;
			
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset+d);
			d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset+d);
			for (int i = 0; i < value.data.Count; i++)
			{
				d += xde_float.serialize(dest, value.data[i], offset+d);
			}

			return d;

		}

		public static int deserialize(byte[] src, ref vector_float _value, int offset)
		{
			int d = 0;

			int len = 0;
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref len);
			int size = 0;
			d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+d, ref size);
			// Rejects negative counts and counts larger than the remaining bytes before touching
			// the list.
			if (size < 0 || size > src.Length - (offset + d))
			{
				throw new IndexOutOfRangeException();
			}
			if (_value.data == null)
			{
				_value.data = new XSMList<float>(size);
				for (int i = 0; i < size; i++)
				{
					_value.data[i] = xde_float.default_value();
				}
			}
			else if (_value.data.Capacity < size)
			{
				// The list grows only when its capacity is short, and just the added slots start
				// as xde_float defaults.
				int oldsize = _value.data.Capacity;
				_value.data.Capacity = size;
				for (int i = oldsize; i < size; i++)
				{
					_value.data[i] = xde_float.default_value();
				}
			}
			_value.data.Count = size;
			for (int i = 0; i < size; i++)
			{
				// Each float is written into the backing array through a ref, overwriting what a
				// reused list held before.
				d += xde_float.deserialize(src, ref _value.data.Data[i], offset+d);
			}

			return d;

		}

		public void Write(System.IO.Stream dest, vector_float value)
		{
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
			almedor.serialization.msgpack.Registry.Write<XSMList<float>>(dest, value.data);
		}

		public void Read(System.IO.Stream src, ref vector_float value)
		{
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			almedor.serialization.msgpack.Registry.Read<XSMList<float>>(src, ref value.data);
		}
		public static bool fixedSize { get { return false; } }

		public vector_float DefaultValue()
		{
			return default_value();
		}

		public static vector_float default_value()
		{
			return new vector_float()
			{
				data = new XSMList<float>() ,    
			};
		}

		/// <summary>
		/// Always three elements, each from xde_float.random_value().
		/// </summary>
		public static vector_float random_value()
		{
			vector_float result = new vector_float();
			int count = 3;
			result.data = new XSMList<float>(count);
			for (int i = 0; i < count; i++)
			{
				result.data.Add(xde_float.random_value());
			}
			return result;
		}

    }

    /// <summary>
    /// A wrapper around an XSMList of longs, with the same equality members as the other vector
    /// records.
    /// </summary>
    public class vector_ref
    {
        /// <summary>
        /// The list can be null, and Equals and GetHashCode both dereference it.
        /// </summary>
        public XSMList<long> data;

        /// <summary>
        /// Lists with the same longs in the same order are equal, even when they are different list
        /// objects.
        /// </summary>
        public override bool Equals(object d)
        {
            return (    d is vector_ref 
                    &&  data.SequenceEqual(((vector_ref)d).data)
            );
        }

        public override int GetHashCode()
        {
            return  0
                    ^ data.GetHashCode()
            ;
        }

        /// <summary>
        /// Null handling matches the other records, and non-null values are compared with XSMList's
        /// == on the two lists.
        /// </summary>
        public static bool operator == (vector_ref l, vector_ref r)
        {
            if (l is null) { return r is null; }
            if (r is null) { return false;     }

            return (    true
                    &&  l.data  ==  r.data 
            );
        }

        public static bool operator != (vector_ref l, vector_ref r)
        {
            return !(l == r);
        }

    }
}
