/*
 * Adapts long to ISerializer. The static calls forward to xmp_long_integer, the same encoder
 * xde_tick uses, and the stream Write and Read go to Registry.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_ref :  ISerializer<long>   
    {
        public static bool fixedSize { get { return xmp_long_integer.fixedSize; } }
        public static int size(ref long v) { return xmp_long_integer.size(ref v); }
        /// <summary>
        /// Value overload that passes its own copy by ref to xmp_long_integer.size.
        /// </summary>
        public static int size(long v) { return xmp_long_integer.size(ref v); }
        public static int serialize(byte[] dest, long value, int offset) { return xmp_long_integer.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref long value, int offset) { return xmp_long_integer.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, long value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref long value) { Registry.Read(src, ref value); }
        public long DefaultValue() { return (long)default_value(); }
        public static long default_value() { return 0;  }
        /// <summary>
        /// 4294967296, one past UInt32.MaxValue, so the sample needs more than 32 bits.
        /// </summary>
        public static long random_value() { return (long)System.UInt32.MaxValue+1; }
    }
}
