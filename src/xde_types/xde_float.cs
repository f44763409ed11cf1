/*
 * Adapts float to ISerializer by forwarding: fixedSize, size, serialize and deserialize go to
 * xmp_float, and the stream Write and Read go to Registry.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_float :   ISerializer<System.Single>
    {
        public static bool fixedSize { get { return xmp_float.fixedSize; } }
        public static int size(ref float value) { return xmp_float.size(ref value); }
        public static int serialize(byte[] dest, float value, int offset) { return xmp_float.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref float value, int offset) { return xmp_float.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, float value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref float value) { Registry.Read(src, ref value); }
        /// <summary>
        /// Instance entry point for the default, which returns default_value, i.e. 0.
        /// </summary>
        public float DefaultValue() { return default_value(); }
        public static float default_value() { return 0; }
        /// <summary>
        /// Fixed nonzero sample that differs from the default.
        /// </summary>
        public static float random_value() { return 3.14f; }
    }
}
