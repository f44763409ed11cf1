/*
 * Adapts UnityEngine.Quaternion to ISerializer by forwarding: fixedSize, size, serialize and
 * deserialize go to xmp_quaternionf, the stream Write and Read go to Registry, and DefaultValue
 * goes to default_value.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types
{
    public class xde_quaternionf : ISerializer<UnityEngine.Quaternion>
    {
        public static bool fixedSize { get { return xmp_quaternionf.fixedSize; } }
        public static int size(ref UnityEngine.Quaternion value) { return xmp_quaternionf.size(ref value); }
        public static int serialize(byte[] dest, UnityEngine.Quaternion value, int offset) { return xmp_quaternionf.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref UnityEngine.Quaternion value, int offset) { return xmp_quaternionf.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, UnityEngine.Quaternion value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref UnityEngine.Quaternion value) { Registry.Read(src, ref value); }

        public UnityEngine.Quaternion DefaultValue() { return default_value(); }
        /// <summary>
        /// Identity (x, y, z = 0, w = 1) rather than the all-zero default(Quaternion).
        /// </summary>
        public static UnityEngine.Quaternion default_value() { return UnityEngine.Quaternion.identity; }
        /// <summary>
        /// Unity's constructor order is x, y, z, w, so this sample has w = 4 and length √30 and is
        /// not a unit quaternion.
        /// </summary>
        public static UnityEngine.Quaternion random_value() { return new UnityEngine.Quaternion(1, 2, 3, 4); }
    }
}
