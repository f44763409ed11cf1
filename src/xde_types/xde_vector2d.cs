/*
 * Adapts Vector2d to ISerializer. fixedSize and the static size, serialize and deserialize calls
 * forward to xmp_vector2d, and the stream Write and Read go to Registry.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

using xde.unity.math;

namespace xde_types
{
    public class xde_vector2d : ISerializer<Vector2d>  
    {
        public static bool fixedSize { get { return xmp_vector2d.fixedSize; } }
        public static int size(ref Vector2d value) { return xmp_vector2d.size(ref value); }
        /// <summary>
        /// Value overload that measures a copy through the by-ref form.
        /// </summary>
        public static int size(Vector2d value) { return xmp_vector2d.size(ref value); }
        public static int serialize(byte[] dest, Vector2d value, int offset) { return xmp_vector2d.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref Vector2d value, int offset) { return xmp_vector2d.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, Vector2d value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref Vector2d value) { Registry.Read(src, ref value); }
        public Vector2d DefaultValue() { return default_value(); }
        /// <summary>
        /// Built from a UnityEngine.Vector2, so the return relies on a conversion from Vector2 to
        /// Vector2d; random_value below does the same.
        /// </summary>
        public static Vector2d default_value() { return Vector2.zero; }
        public static Vector2d random_value() { return new Vector2(6, 7); }
    }
}
