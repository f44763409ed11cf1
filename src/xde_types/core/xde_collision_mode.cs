/*
 * Encodes collision_mode as its underlying Int32. Byte sizing, buffer writing and buffer reading
 * are all delegated to xde_int, and stream I/O goes through Registry's enum routines. It also
 * supplies NONE as the default value and CONTACT as the test value.
 */
using System;
using System.IO;
using almedor.serialization;
using almedor.serialization.msgpack;
using uint64_t = System.UInt64;
using byte_t = System.Byte;
using String = System.String;
using verb_t = System.Byte;

namespace xde_types.core
{
    public class xde_collision_mode : ISerializer<collision_mode>
    {
        public static
        Int32 size(ref collision_mode value)
        {
            Int32 size = 0;

            // size, serialize and deserialize all apply the same Int32 cast. The reported length
            // is therefore whatever xde_int gives for that number.
            Int32 _value = (Int32)value;
            size += xde_int.size(ref _value);
            return size;
        }

        public static Boolean fixedSize
        {
            get
            {
                return xde_int.fixedSize;
            }
        }

        public static
        Int32 serialize(byte[] dest, collision_mode value, Int32 offset)
        {
            Int32 size = 0;
            size += xde_int.serialize(dest, (Int32)value, offset + size);
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref collision_mode value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _value = default (Int32);
            size += xde_int.deserialize(src, ref _value, offset + size);
            // The Int32 read is cast straight to collision_mode with no range check, so a number
            // matching no named member still becomes a value.
            value = (collision_mode)_value;
            return size;
        }

        public void Write(Stream dest, collision_mode value)
        {
            Registry.WriteEnum(dest, value);
        }

        public void Read(Stream src, ref collision_mode value)
        {
            Registry.ReadEnum(src, ref value);
        }

        public collision_mode DefaultValue()
        {
            return default_value();
        }

        public static collision_mode default_value()
        {
            return collision_mode.NONE;
        }

        public static collision_mode random_value()
        {
            // Returns the same member on every call, so values built from it are repeatable.
            return collision_mode.CONTACT;
        }
    }
}
