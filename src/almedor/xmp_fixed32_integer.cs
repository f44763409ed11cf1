/*
 * Encodes a uint always in the 5-byte MessagePack uint32 form, a marker then four big-endian
 * bytes, so its size never depends on the value; e.g. 1 becomes the marker then 00 00 00 01.
 * Buffer decoding skips the marker unchecked, while stream decoding reads any integer encoding
 * through Registry as a long and narrows it to uint.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_fixed32_integer : ISerializer<uint>
    {
        public static bool fixedSize { get { return true; } }
        public static int size(ref uint value) { return 5; }

        public static int serialize(byte[] dest, uint value, int offset)
        {
            dest[offset    ] = (byte)xmp.uint32;
            dest[offset + 1] = (byte)(value >> 24);
            dest[offset + 2] = (byte)(value >> 16);
            dest[offset + 3] = (byte)(value >> 8);
            dest[offset + 4] = (byte)(value);
            return 5;
        }

        public void Write(Stream dest, uint value)
        {
            dest.WriteByte((byte)xmp.uint32);
            dest.WriteByte((byte)(value >> 24));
            dest.WriteByte((byte)(value >> 16));
            dest.WriteByte((byte)(value >> 8));
            dest.WriteByte((byte)value);
        }

        public static int deserialize(byte[] src, ref uint value, int offset)
        {
            // The marker at offset is not read; bytes offset+1 to offset+4 are combined high byte
            // first.
            value = ((uint)src[offset +1] << 24) | ((uint)src[offset + 2] << 16) | 
                    ((uint)src[offset + 3] <<  8) | src[offset + 4] ;
            return 5;
        }

        public void Read(Stream src, ref uint value)
        {
            long tmp = 0;
            Registry.Read(src, ref tmp);
            value = (uint)tmp;
        }

        public uint DefaultValue() { return 0u; }
    }
}
}
}
