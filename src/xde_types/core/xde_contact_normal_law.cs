/*
 * Converts contact_normal_law to and from its underlying Int32 through xde_int for sizing and
 * buffer encoding. Stream reads and writes go through Registry's enum routines. NSignorini is the
 * default value and NCompliant the test value used by composite random_value builders.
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
    public class xde_contact_normal_law : ISerializer<contact_normal_law>
    {
        public static
        Int32 size(ref contact_normal_law value)
        {
            Int32 size = 0;

            // The same Int32 cast feeds size and serialize, so both agree on how many bytes the
            // value takes.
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
        Int32 serialize(byte[] dest, contact_normal_law value, Int32 offset)
        {
            Int32 size = 0;
            size += xde_int.serialize(dest, (Int32)value, offset + size);
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref contact_normal_law value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _value = default (Int32);
            size += xde_int.deserialize(src, ref _value, offset + size);
            // Whatever integer xde_int decodes is cast unchecked, so values outside the named
            // members pass through as they are.
            value = (contact_normal_law)_value;
            return size;
        }

        public void Write(Stream dest, contact_normal_law value)
        {
            Registry.WriteEnum(dest, value);
        }

        public void Read(Stream src, ref contact_normal_law value)
        {
            Registry.ReadEnum(src, ref value);
        }

        public contact_normal_law DefaultValue()
        {
            return default_value();
        }

        public static contact_normal_law default_value()
        {
            return contact_normal_law.NSignorini;
        }

        public static contact_normal_law random_value()
        {
            // Always yields NCompliant, so output built from it is deterministic.
            return contact_normal_law.NCompliant;
        }
    }
}
