/*
 * Writes the MessagePack nil marker as one byte; deserialize and Read consume one byte without
 * checking it, which steps over a nil slot.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_nil
    {
        public static bool fixedSize { get { return true; } }

        public static int size() { return 1; }

        public static int serialize(byte[] dest, int offset)
        {
            dest[offset] = (byte)xmp.nil;
            return 1;
        }

        public static void Write(Stream s) { s.WriteByte((byte)xmp.nil); }

        public static int deserialize(byte[] src, int offset) { return 1; }

        public static void Read(Stream s) { s.ReadByte(); }
    }
}
}
}
