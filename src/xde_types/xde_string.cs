/*
 * Adapts string to ISerializer. fixedSize and the static size, serialize and deserialize calls
 * forward to xmp_string, the stream Write and Read go to Registry, and DefaultValue returns
 * default_value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class xde_string :  ISerializer<System.String>  
    {
        public static bool fixedSize { get { return xmp_string.fixedSize; } }
        public static int size(ref string v) { return xmp_string.size(ref v); }
        /// <summary>
        /// Value overload that hands a local copy by ref, so xmp_string.size cannot replace the
        /// caller's reference.
        /// </summary>
        public static int size(string v) { return xmp_string.size(ref v); }
        public static int serialize(byte[] dest, string value, int offset) { return xmp_string.serialize(dest, value, offset); }
        public static int deserialize(byte[] src, ref string value, int offset) { return xmp_string.deserialize(src, ref value, offset); }
        public void Write(System.IO.Stream dest, string value) { Registry.Write(dest, value); }
        public void Read(System.IO.Stream src, ref string value) { Registry.Read(src, ref value); }
        public System.String DefaultValue() { return default_value(); }
        /// <summary>
        /// The default is the empty string rather than null.
        /// </summary>
        public static string default_value() { return ""; }
        public static string random_value() { return "toto"; }
    }
}
