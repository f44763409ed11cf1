/*
 * Adapts UnityEngine.Vector3 to ISerializer. fixedSize and the static size, serialize and
 * deserialize calls forward to xmp_vector3f, the stream Write and Read go to Registry, and
 * DefaultValue returns default_value. Unlike xde_vector3d there is no by-value size overload.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types
{

  public class xde_vector3f :   ISerializer<UnityEngine.Vector3>
    {
        public static bool fixedSize { get { return xmp_vector3f.fixedSize; } }
        public static int size(ref UnityEngine.Vector3 value) { return xmp_vector3f.size(ref value); }
        public static int serialize(byte[] dest, UnityEngine.Vector3 value, int offset) { return xmp_vector3f.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref UnityEngine.Vector3 value, int offset) { return xmp_vector3f.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, UnityEngine.Vector3 value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref UnityEngine.Vector3 value) { Registry.Read(src, ref value); }

        public UnityEngine.Vector3 DefaultValue() { return default_value(); }
        public static UnityEngine.Vector3 default_value() { return new UnityEngine.Vector3(0, 0, 0); }
        /// <summary>
        /// Three distinct nonzero components, 1, 2 and 3, so each axis differs from the others and
        /// from the zero default.
        /// </summary>
        public static UnityEngine.Vector3 random_value() { return new UnityEngine.Vector3(1, 2, 3); }

    }
}
