/*
 * Adapts long to ISerializer through xmp_long_integer, the same encoder as xde_ref, but without
 * xde_ref's by-value size overload. The stream Write and Read go to Registry, and DefaultValue
 * returns default_value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_tick : ISerializer<System.Int64>
    {
        public static bool fixedSize { get { return xmp_long_integer.fixedSize; } }
        public static int size(ref long value) { return xmp_long_integer.size(ref value); }
        public static int serialize(byte[] dest, long value, int offset) { return xmp_long_integer.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref long value, int offset) { return xmp_long_integer.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, long value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref long value) { Registry.Read(src, ref value); }
        public System.Int64 DefaultValue() { return default_value(); }
        public static long default_value() { return 0; }
        /// <summary>
        /// Fixed sample, 654, distinct from the default 0.
        /// </summary>
        public static long random_value() { return 654; }
    }
}
