/*
 * Encodes a bool as one MessagePack true or false marker byte, into a byte array at an offset or
 * onto a stream, and decodes it back.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_bool : ISerializer<bool>
    {
        public static bool fixedSize { get { return true; } }

        public static int size(ref bool value) { return 1; }

        public static int serialize(byte[] dest, bool value, int offset)
        {
	        dest[offset] = (byte)(value ? xmp.@true : xmp.@false);
            return 1;
        }

        public void Write(Stream dest, bool value)
        {
            dest.WriteByte((byte)(value ? xmp.@true : xmp.@false)); 
        }

        public static int deserialize(byte[] src, ref bool value, int offset)
        {
            // Any byte other than the true marker decodes as false; the byte is not otherwise
            // checked.
            value = src[offset] == (byte)xmp.@true;
            return 1;
        }

        public void Read(Stream src, ref bool value)
        {
            int c = src.ReadByte();
            // ReadByte gives -1 at end of stream, which also compares unequal and yields false.
            value = c == (byte)xmp.@true;
        }

        public bool DefaultValue() { return true; }
    }
}
}
}
