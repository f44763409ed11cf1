/*
 * Adapts double to ISerializer. fixedSize and the static size, serialize and deserialize calls
 * forward to xmp_double, Write and Read go to Registry, and DefaultValue returns default_value's
 * 0.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_double : ISerializer<System.Double>
    {
        public static bool fixedSize { get { return xmp_double.fixedSize; } }
        public static int size(ref double v) { return xmp_double.size(ref v); }
        /// <summary>
        /// Takes the value by copy and hands that copy by ref to xmp_double.size, so a literal or
        /// an expression can be measured.
        /// </summary>
        public static int size(double v) { return xmp_double.size(ref v); }
        public static int serialize(byte[] dest, double value, int offset) { return xmp_double.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref double value, int offset) { return xmp_double.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, double value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref double value) { Registry.Read(src, ref value); }
        public double DefaultValue() { return default_value(); }
        public static double default_value() { return 0; }
        public static double random_value() { return 2.718; }
    }
}
