/*
 * Adapts Quaterniond to ISerializer. fixedSize and the static size, serialize and deserialize
 * calls forward to xmp_quaterniond, the stream Write and Read go to Registry, and DefaultValue
 * returns default_value.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

using xde.unity.math;

namespace xde_types
{
    public class xde_quaterniond : ISerializer<Quaterniond>
    {
        public static bool fixedSize { get { return xmp_quaterniond.fixedSize; } }
        public static int size(ref Quaterniond value) { return xmp_quaterniond.size(ref value); }
        public static int serialize(byte[] dest, Quaterniond value, int offset) { return xmp_quaterniond.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref Quaterniond value, int offset) { return xmp_quaterniond.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, Quaterniond value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref Quaterniond value) { Registry.Read(src, ref value); }

        public Quaterniond DefaultValue() { return default_value(); }
        /// <summary>
        /// The default is the identity rotation rather than an all-zero quaternion.
        /// </summary>
        public static Quaterniond default_value() { return Quaterniond.identity; }
        /// <summary>
        /// The sample has four distinct components, and the quaternion is not of unit length.
        /// </summary>
        public static Quaterniond random_value() { return new Quaterniond(1.1, 2.1, 3.1, 4.1); }
    }
}
