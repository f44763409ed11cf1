/*
 * Converts leap_bone_data to and from a six-entry array holding hand, finger and bone ids, the
 * next-joint position, width and length, in that fixed order. size predicts what serialize writes
 * at an offset, deserialize reads the same sequence back into an existing record, and Write and
 * Read do the same over streams through the Registry. The fixedSize answer decides whether
 * xde_leap_finger_data sizes a bone list with one multiplication or with a loop.
 */
using xde.unity.math;
using System.IO;

using System;
namespace xde_types
{
public class xde_leap_bone_data : almedor.serialization.msgpack.ISerializer<leap_bone_data>
{

        public static int size(ref leap_bone_data _value)
        {
            // Six-entry header plus each field's size; since a bone has no lists, its size depends
            // only on how each field serializer encodes its value.
            int size = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(6) + xde_int.size(ref _value.hand_id) + xde_int.size(ref _value.finger_id) + xde_int.size(ref _value.bone_id) + xde_displacementf.size(ref _value.next_joint) + xde_float.size(ref _value.width) + xde_float.size(ref _value.length);
            return size;
        }

        /// <summary>
        /// Writes from offset onward and returns the bytes used; dest needs room for size(value)
        /// bytes from offset.
        /// </summary>
        public static int serialize(byte[] dest, leap_bone_data value, int offset)
        {
            int size = 0;

            // The header's 6 must match the six fields written below, as readers take six fields
            // in this order.
            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6, offset + size);
            size += xde_int.serialize(dest, value.hand_id, offset + size);
            size += xde_int.serialize(dest, value.finger_id, offset + size);
            size += xde_int.serialize(dest, value.bone_id, offset + size);
            size += xde_displacementf.serialize(dest, value.next_joint, offset + size);
            size += xde_float.serialize(dest, value.width, offset + size);
            size += xde_float.serialize(dest, value.length, offset + size);
            return size;
        }

        public static int deserialize(byte[] src, ref leap_bone_data _value, int offset)
        {
            int size = 0;
            int count_ser_leap_bone_data_serialize41 = 0;
            // The header is consumed to advance past it; the fields follow in serialize order and
            // overwrite _value in place.
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_leap_bone_data_serialize41);
            
            size += xde_int.deserialize(src, ref _value.hand_id, offset + size);
            size += xde_int.deserialize(src, ref _value.finger_id, offset + size);
            size += xde_int.deserialize(src, ref _value.bone_id, offset + size);
            // The next-joint position decodes through its own serializer, consuming however many
            // bytes it takes.
            size += xde_displacementf.deserialize(src, ref _value.next_joint, offset + size);
            size += xde_float.deserialize(src, ref _value.width, offset + size);
            size += xde_float.deserialize(src, ref _value.length, offset + size);
            return size;
        }

        public void Write(Stream dest, leap_bone_data value)
        {
            // Stream header for the same six entries; each field goes through the Registry
            // serializer for its type.
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(6, dest);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.hand_id);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.finger_id);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.bone_id);
            almedor.serialization.msgpack.Registry.Write<xde.unity.math.Displacement>(dest, value.next_joint);
            almedor.serialization.msgpack.Registry.Write<System.Single>(dest, value.width);
            almedor.serialization.msgpack.Registry.Write<System.Single>(dest, value.length);
        }

        public void Read(Stream src, ref leap_bone_data value)
        {
            // Reads the six fields back in the order Write emitted them, filling value's fields by
            // ref.
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.hand_id);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.finger_id);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.bone_id);
            almedor.serialization.msgpack.Registry.Read<xde.unity.math.Displacement>(src, ref value.next_joint);
            almedor.serialization.msgpack.Registry.Read<System.Single>(src, ref value.width);
            almedor.serialization.msgpack.Registry.Read<System.Single>(src, ref value.length);
        }

        public static bool fixedSize
        {
            get
            {
                // True only when all six field serializers report fixed lengths; the int check
                // repeats once per int field, mirroring the field list.
                if (!xde_int.fixedSize) return false;
                if (!xde_int.fixedSize) return false;
                if (!xde_int.fixedSize) return false;
                if (!xde_displacementf.fixedSize) return false;
                if (!xde_float.fixedSize) return false;
                if (!xde_float.fixedSize) return false;
                return true;
            }
        }


        public leap_bone_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Record built from each field serializer's default; list deserializers place these in new
        /// slots before decoding into them.
        /// </summary>
        public static leap_bone_data default_value()
        {
            return new leap_bone_data
            {
                hand_id = xde_int.default_value(),
                finger_id = xde_int.default_value(),
                bone_id = xde_int.default_value(),
                next_joint = xde_displacementf.default_value(),
                width = xde_float.default_value(),
                length = xde_float.default_value()
            };
        }

        /// <summary>
        /// Fills all six fields with independent random values.
        /// </summary>
        public static leap_bone_data random_value()
        {
            return new leap_bone_data
            {
                hand_id = xde_int.random_value(),
                finger_id = xde_int.random_value(),
                bone_id = xde_int.random_value(),
                next_joint = xde_displacementf.random_value(),
                width = xde_float.random_value(),
                length = xde_float.random_value()
            };
        }
}
}
