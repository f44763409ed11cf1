/*
 * Adapts int to ISerializer. The static members forward to xmp_integer, the stream Write and Read
 * forward to Registry, and DefaultValue returns default_value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_int : ISerializer<System.Int32>
    {
        /// <summary>
        /// Reports xmp_integer's fixedSize, so the answer depends on that encoder.
        /// </summary>
        public static bool fixedSize { get { return xmp_integer.fixedSize; } }
        public static int size(ref int value) { return xmp_integer.size(ref value); }
        public static int serialize(byte[] dest, int value, int offset) { return xmp_integer.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref int value, int offset) { return xmp_integer.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, int value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref int value) { Registry.Read(src, ref value); }
        public System.Int32 DefaultValue() { return default_value(); }
        public static int default_value() { return 0; }
        /// <summary>
        /// Fixed sample, 13, distinct from the default 0.
        /// </summary>
        public static int random_value() { return 13; }
    } // xde_int	
}
