/*
 * Adapts uint to ISerializer through xmp_fixed32_integer, unlike xde_int, which uses xmp_integer.
 * The stream Write and Read go to Registry, and DefaultValue returns default_value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_uint32 :   ISerializer<uint>
    {
        public static bool fixedSize { get { return xmp_fixed32_integer.fixedSize; } }
        public static int size(ref uint value) { return xmp_fixed32_integer.size(ref value); }
        public static int serialize(byte[] dest, uint value, int offset) { return xmp_fixed32_integer.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref uint value, int offset) { return xmp_fixed32_integer.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, uint value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref uint value) { Registry.Read(src, ref value); }
        public uint DefaultValue() { return default_value(); }
        public static uint default_value() { return 0; }
        /// <summary>
        /// Fixed sample, 1231, distinct from the default 0.
        /// </summary>
        public static uint random_value() { return 1231; }
    } // xde_uint32
}
