/*
 * Adapts UnityEngine.Vector2 to ISerializer. fixedSize and the static size, serialize and
 * deserialize calls forward to xmp_vector2f, the stream Write and Read go to Registry, and
 * DefaultValue returns default_value. Unlike xde_vector2d there is no by-value size overload.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types
{
    public class xde_vector2f  :  ISerializer<UnityEngine.Vector2>  
    {

        public static bool fixedSize { get { return xmp_vector2f.fixedSize; } }
        public static int size(ref UnityEngine.Vector2 value) { return xmp_vector2f.size(ref value); }
        public static int serialize(byte[] dest, UnityEngine.Vector2 value, int offset) { return xmp_vector2f.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref UnityEngine.Vector2 value, int offset) { return xmp_vector2f.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, UnityEngine.Vector2 value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref UnityEngine.Vector2 value) { Registry.Read(src, ref value); }

        public UnityEngine.Vector2 DefaultValue() { return default_value(); }
        public static UnityEngine.Vector2 default_value() { return new UnityEngine.Vector2(0, 0); }
        /// <summary>
        /// Two distinct nonzero components, so x and y differ from each other and from the default.
        /// </summary>
        public static UnityEngine.Vector2 random_value() { return new UnityEngine.Vector2(3.14f, 1.72f); }


    }
}
