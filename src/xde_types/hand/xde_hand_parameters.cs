/*
 * Converts hand_parameters to and from a MessagePack-style layout: a four-element array holding
 * the palm root displacement, palm radius, palm mass and a nested array of finger entries. The
 * size method predicts the byte count, so a buffer can be allocated before serialize writes into
 * it at an offset. Both serialize and deserialize return the bytes they handled, and callers add
 * that to their running offset. The Write and Read pair does the same for streams, writing and
 * reading the four fields through the registry.
 */
using System;
using System.IO;
using xd = xde_types.xde_displacementd;
using almedor;
using almedor.serialization.msgpack;
namespace xde_types.hand
{
	    public class xde_hand_parameters : almedor.serialization.msgpack.ISerializer<hand_parameters>

    {
		/// <summary>
		/// Adds up the header and field sizes in the same order that serialize writes them; a null
		/// finger list adds nothing, not even its array header.
		/// </summary>
		public static int size(ref hand_parameters _value) 
		{
			int size = 0;
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(4); //list of 4 parameters
			size += xde_displacementd.size(ref _value.H_palm_root);
            size += xde_double.size(ref _value.palm_radius);
            size += xde_double.size(ref _value.palm_mass);
            if (_value.fingers != null)
            {
			    size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.fingers.Count);
    			if (_value.fingers.Count>0) 
                {
    				// When finger entries report a fixed size, only the first one is measured and
    				// that size is multiplied by the count, so 3 fingers of 40 bytes each give
    				// 120.
    				if (xde_finger_parameters.fixedSize) 
                    {
    					var __v = _value.fingers[0];
    					size += _value.fingers.Count * xde_finger_parameters.size(ref __v);
    				} else 
                    {
    					for (int __e=0;__e<_value.fingers.Count;__e++) 
                        {
    						var __v = _value.fingers[__e];
    						size += xde_finger_parameters.size(ref __v);
    					}
    				}
    			}
            }
			return size;
		}
		/// <summary>
		/// Writes starting at offset and returns the number of bytes written; dest needs at least
		/// size(value) free bytes past offset.
		/// </summary>
		public static int serialize(byte[] dest, hand_parameters value, int offset) 
		{
			int size = 0;
			size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,4,offset+size); //list of 4 parameters
			size += xde_displacementd.serialize(dest,value.H_palm_root,offset+size);
            size += xde_double.serialize(dest, value.palm_radius, offset + size);
            size += xde_double.serialize(dest, value.palm_mass, offset + size);
			size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,value.fingers.Count,offset+size);
			for (int __e=0;__e<value.fingers.Count;__e++) {
				size += xde_finger_parameters.serialize(dest,value.fingers[__e],offset+size);
			}
			return size;
		}
		/// <summary>
		/// Reads the fields into _value in the order they were written, reusing its finger storage
		/// where it can, and returns the number of bytes read.
		/// </summary>
		public static int deserialize(byte[] src, ref hand_parameters _value, int offset) 
		{
			int size = 0;
			int hs=0;
			size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+size, ref hs); //list of 4 parameters
			size += xde_displacementd.deserialize(src, ref _value.H_palm_root,offset+size);
            size += xde_double.deserialize(src, ref _value.palm_radius, offset + size);
            size += xde_double.deserialize(src, ref _value.palm_mass, offset + size);
			int count=0; size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+size, ref count);
			if (_value.fingers==null) 
            {
				_value.fingers = new XSMList<finger_parameters>(count);
				for (int e=0;e<count;e++) 
					_value.fingers[e] = xde_finger_parameters.default_value();
			} else if (_value.fingers.Capacity<count) {
				int esize = _value.fingers.Capacity;
				_value.fingers.Capacity = count;
				for (int e=esize;e<count;e++) 
					_value.fingers[e] = xde_finger_parameters.default_value();
			}
			// Count is set before the loop so that each entry is decoded in place through Data by
			// reference.
			_value.fingers.Count = count;
			for (int __e=0;__e<count;__e++) 
				size += xde_finger_parameters.deserialize(src, ref _value.fingers.Data[__e],offset+size);
			return size;
		}
		/// <summary>
		/// The encoded length depends on how many fingers there are, so it is not fixed.
		/// </summary>
		public static bool fixedSize { get { return false; } }
		public static hand_parameters default_value() {
			var v = new hand_parameters();
			v.H_palm_root = xde_displacementd.default_value();
            v.palm_radius = xde_double.default_value();
            v.palm_mass = xde_double.default_value();
			// The default has an empty finger list rather than null, so serialize can read its
			// Count.
			v.fingers = new XSMList<finger_parameters>();
			return v;
		}
		public static hand_parameters random_value() {
			var v = new hand_parameters();
			v.H_palm_root = xde_displacementd.random_value();
            v.palm_radius = xde_double.random_value();
            v.palm_mass = xde_double.random_value();
			// Random values always have exactly three fingers.
			int fingers_size=3; 
			v.fingers = new XSMList<finger_parameters>( fingers_size );
			for (int _l=0;_l<fingers_size;_l++) { 
				v.fingers.Add(xde_finger_parameters.random_value() );
			}
			return v;
		}
		/// <summary>
		/// Stream version of serialize, with the same four-element header and field order; the
		/// registry picks the writer for each field.
		/// </summary>
		public void Write(System.IO.Stream dest, hand_parameters value) 
        {
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(4,dest);
			almedor.serialization.msgpack.Registry.Write(dest,value.H_palm_root);
            almedor.serialization.msgpack.Registry.Write(dest, value.palm_radius);
            almedor.serialization.msgpack.Registry.Write(dest, value.palm_mass);
			almedor.serialization.msgpack.Registry.Write(dest,value.fingers);
		}
		public void Read(System.IO.Stream src, ref hand_parameters value) 
        {
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			almedor.serialization.msgpack.Registry.Read(src,ref value.H_palm_root);
            almedor.serialization.msgpack.Registry.Read(src, ref value.palm_radius);
            almedor.serialization.msgpack.Registry.Read(src, ref value.palm_mass);
			almedor.serialization.msgpack.Registry.Read(src,ref value.fingers);
		}

		/// <summary>
		/// Instance wrapper that makes the static default reachable through the interface.
		/// </summary>
		public hand_parameters DefaultValue() { return default_value(); }
	}
}
