/*
 * Adapts Vector3d to ISerializer. fixedSize and the static size, serialize and deserialize calls
 * forward to xmp_vector3d, and the stream Write and Read go to Registry.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

using xde.unity.math;

namespace xde_types
{
    public class xde_vector3d : ISerializer<Vector3d>
    {
        public static bool fixedSize { get { return xmp_vector3d.fixedSize; } }
        public static int size(ref Vector3d value) { return xmp_vector3d.size(ref value); }
        /// <summary>
        /// Value overload that measures a copy through the by-ref form.
        /// </summary>
        public static int size(Vector3d value) { return xmp_vector3d.size(ref value); }
        public static int serialize(byte[] dest, Vector3d value, int offset) { return xmp_vector3d.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref Vector3d value, int offset) { return xmp_vector3d.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, Vector3d value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref Vector3d value) { Registry.Read(src, ref value); }
        public Vector3d DefaultValue() { return default_value(); }
        /// <summary>
        /// Built from a UnityEngine.Vector3, so the return relies on a conversion from Vector3 to
        /// Vector3d; random_value below does the same.
        /// </summary>
        public static Vector3d default_value() { return Vector3.zero; }
        public static Vector3d random_value() { return new Vector3(4, 6, 7); }

    }
}
