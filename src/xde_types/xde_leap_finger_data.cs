/*
 * Converts leap_finger_data to and from a three-entry array of hand id, finger id and bone list,
 * handing each bone to xde_leap_bone_data. size totals the bytes serialize will write, so a buffer
 * sized with it fits. deserialize reads the same layout into an existing finger and reuses its
 * bone list and bone objects. Write and Read do the same over streams via the Registry, and
 * default_value and random_value build empty and sample fingers.
 */
using System.IO;

using System;
namespace xde_types
{
public class xde_leap_finger_data : almedor.serialization.msgpack.ISerializer<leap_finger_data>
{

        public static int size(ref leap_finger_data _value)
        {
            // Starts with the three-entry header and both ids; the bone list's header and bones
            // are added below when the list exists.
            int size = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(3) + xde_int.size(ref _value.hand_id) + xde_int.size(ref _value.finger_id);
            if (_value.bones != null)
            {
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.bones.Count);
                if (_value.bones.Count > 0)
                {
                    // If bones encode to a constant length, the first bone's size times the count
                    // stands in for the loop: 4 bones of 30 bytes add 120.
                    if (xde_leap_bone_data.fixedSize)
                    {
                    	leap_bone_data temp_expression_53 = _value.bones[0];
                        size += _value.bones.Count * xde_leap_bone_data.size(ref temp_expression_53);
                    }
                    else
                    {
                        for (int i = 0; i < _value.bones.Count; i++)
                        {
                        	leap_bone_data temp_expression_54 = _value.bones[i];
                            size += xde_leap_bone_data.size(ref temp_expression_54);
                        }
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Writes the header, both ids, the bone count and each bone from offset on, returning the
        /// total; dest must have that much room.
        /// </summary>
        public static int serialize(byte[] dest, leap_finger_data value, int offset)
        {
            int size = 0;

            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset + size);
            size += xde_int.serialize(dest, value.hand_id, offset + size);
            size += xde_int.serialize(dest, value.finger_id, offset + size);
            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.bones.Count, offset + size);
            for (int i = 0; i < value.bones.Count; i++)
            {
                size += xde_leap_bone_data.serialize(dest, value.bones[i], offset + size);
            }
            return size;
        }

        public static int deserialize(byte[] src, ref leap_finger_data _value, int offset)
        {
            int size = 0;
            int count_ser_xde_leap_finger_data_t5999 = 0;
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_xde_leap_finger_data_t5999);
            
            size += xde_int.deserialize(src, ref _value.hand_id, offset + size);
            size += xde_int.deserialize(src, ref _value.finger_id, offset + size);
            int count_ser_bones_serialize60 = 0;
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_bones_serialize60);
            // Rejects a negative count, or one larger than the bytes remaining, before any list
            // grows; e.g. with 8 bytes left a count of 9 throws.
            if (count_ser_bones_serialize60 < 0 || count_ser_bones_serialize60 > src.Length - (offset + size))
                throw new InvalidDataException("Array length exceeds remaining buffer.");
            // A new list gets one default bone per slot because bone deserialization writes into
            // the fields of existing objects.
            if (_value.bones == null)
            {
                _value.bones = new XSMList<leap_bone_data>(count_ser_bones_serialize60);
                for (int i = 0; i < count_ser_bones_serialize60; i++)
                {
                    _value.bones[i] = xde_leap_bone_data.default_value();
                }
            }
            else if (_value.bones.Capacity < count_ser_bones_serialize60)
            {
                // Grows capacity and gives defaults only to slots beyond the old capacity, so
                // existing bones stay and are overwritten.
                int lastCapacity = _value.bones.Capacity;
                _value.bones.Capacity = count_ser_bones_serialize60;
                for (int i = lastCapacity; i < count_ser_bones_serialize60; i++)
                {
                    _value.bones[i] = xde_leap_bone_data.default_value();
                }
            }
            // Count takes the decoded length before the bones are read into slots 0 to count - 1.
            _value.bones.Count = count_ser_bones_serialize60;
            for (int i = 0; i < count_ser_bones_serialize60; i++)
            {
                // Decodes through the backing-array slot by ref, so each bone is filled in place.
                size += xde_leap_bone_data.deserialize(src, ref _value.bones.Data[i], offset + size);
            }
            return size;
        }

        public void Write(Stream dest, leap_finger_data value)
        {
            // The stream form: three-entry header, the two ids, then the bone list through the
            // Registry entry for XSMList<leap_bone_data>.
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3, dest);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.hand_id);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.finger_id);
            almedor.serialization.msgpack.Registry.Write<XSMList<leap_bone_data>>(dest, value.bones);
        }

        public void Read(Stream src, ref leap_finger_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.hand_id);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.finger_id);
            almedor.serialization.msgpack.Registry.Read<XSMList<leap_bone_data>>(src, ref value.bones);
        }

        /// <summary>
        /// False since the bone count differs between fingers.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }


        public leap_finger_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Bones start as an empty list, not null, so a default finger can be serialized directly.
        /// </summary>
        public static leap_finger_data default_value()
        {
            return new leap_finger_data
            {
                hand_id = xde_int.default_value(),
                finger_id = xde_int.default_value(),
                bones = new XSMList<leap_bone_data>()
            };
        }

        public static leap_finger_data random_value()
        {
            leap_finger_data value = new leap_finger_data();
            value.hand_id = xde_int.random_value();
            value.finger_id = xde_int.random_value();
            int len61 = 3;
            value.bones = new XSMList<leap_bone_data>(len61);
            for (int i = 0; i < len61; i++)
            {
                value.bones.Add(xde_leap_bone_data.random_value());
            }
            return value;
        }
}
}
