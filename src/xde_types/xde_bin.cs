/*
 * Adapts byte arrays to ISerializer. fixedSize and the static size, serialize and deserialize
 * calls forward to xmp_bytearray and return whatever it returns, the stream Write and Read go
 * through Registry, and DefaultValue returns default_value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_bin: ISerializer<System.Byte[]>
    {
        public static bool fixedSize { get { return xmp_bytearray.fixedSize; } }
        public static int size(ref byte[] value) { return xmp_bytearray.size(ref value); }
        public static int serialize(byte[] dest, byte[] value, int offset) { return xmp_bytearray.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref byte[] value, int offset) { return xmp_bytearray.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, byte[] value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref byte[] value) { Registry.Read(src, ref value); }
        public System.Byte[] DefaultValue() { return default_value(); }
        public static byte[] default_value() { return new byte[] { }; }
        /// <summary>
        /// Unlike the empty default, the sample holds one zero byte.
        /// </summary>
        public static byte[] random_value() { return new byte[] { 0 }; }
    }
}
