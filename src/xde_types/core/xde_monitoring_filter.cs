/*
 * Converts monitoring_filter to and from its underlying Int32. xde_int supplies the byte length,
 * the fixed-size flag and buffer encoding; stream I/O goes through Registry's enum routines.
 * MONITORING_ALL is the default value and MONITORING_BODY the test value.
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
    public class xde_monitoring_filter : ISerializer<monitoring_filter>
    {
        public static
        Int32 size(ref monitoring_filter value)
        {
            Int32 size = 0;

            // Casting to Int32 here mirrors serialize, so the size matches the bytes serialize
            // will write for that number.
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
        Int32 serialize(byte[] dest, monitoring_filter value, Int32 offset)
        {
            Int32 size = 0;
            size += xde_int.serialize(dest, (Int32)value, offset + size);
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref monitoring_filter value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _value = default (Int32);
            size += xde_int.deserialize(src, ref _value, offset + size);
            // The decoded integer is cast unchecked, so a number outside the named members still
            // yields a monitoring_filter.
            value = (monitoring_filter)_value;
            return size;
        }

        public void Write(Stream dest, monitoring_filter value)
        {
            Registry.WriteEnum(dest, value);
        }

        public void Read(Stream src, ref monitoring_filter value)
        {
            Registry.ReadEnum(src, ref value);
        }

        public monitoring_filter DefaultValue()
        {
            return default_value();
        }

        public static monitoring_filter default_value()
        {
            return monitoring_filter.MONITORING_ALL;
        }

        public static monitoring_filter random_value()
        {
            // Constant on every call, so values built from it are repeatable.
            return monitoring_filter.MONITORING_BODY;
        }
    }
}
