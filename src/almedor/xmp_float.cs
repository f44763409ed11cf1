/*
 * Encodes floats as MessagePack float32, a header byte followed by four big-endian bytes, either
 * into a byte array at an offset or onto a Stream, in the same way the double serializer handles
 * float64. Both decoders also accept a float64 payload and cast it down to float, so data written
 * by the double serializer can be read here.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_float : ISerializer<float>
    {
        public static bool fixedSize { get { return true; } }
        public static int size(ref float value) { return 5; }

        /// <summary>
        /// dest must have five bytes free from offset. A value written at offset 0 returns 5, so
        /// the next value starts at 5.
        /// </summary>
        public static int serialize(byte[] dest, float value, int offset)
        {
            dest[offset] = (byte)xmp.float32;
            var p = new Float32Bits(value);
            // MessagePack stores float32 big-endian, so little-endian hosts write the bytes in
            // reverse order, Byte3 first.
            if(System.BitConverter.IsLittleEndian)
            {
                dest[offset + 1] = p.Byte3;
                dest[offset + 2] = p.Byte2;
                dest[offset + 3] = p.Byte1;
                dest[offset + 4] = p.Byte0;
            } else {
                dest[offset + 1] = p.Byte0;
                dest[offset + 2] = p.Byte1;
                dest[offset + 3] = p.Byte2;
                dest[offset + 4] = p.Byte3;
            }
            return 5;
        }

        /// <summary>
        /// Emits the same five bytes as serialize, so either decoder reads the result back.
        /// </summary>
        public void Write(Stream dest, float value)
        {
            dest.WriteByte((byte)xmp.float32);
            var p = new Float32Bits(value);
            if(System.BitConverter.IsLittleEndian)
            {
                dest.WriteByte(p.Byte3);
                dest.WriteByte(p.Byte2);
                dest.WriteByte(p.Byte1);
                dest.WriteByte(p.Byte0);
            } else {
                dest.WriteByte(p.Byte0);
                dest.WriteByte(p.Byte1);
                dest.WriteByte(p.Byte2);
                dest.WriteByte(p.Byte3);
            }
        }

        public static int deserialize(byte[] src, ref float value, int offset) 
        {
            // Any header other than float32 is taken as float64 and narrowed, consuming 9 bytes
            // instead of 5. No other header is rejected.
            if(src[offset] == (byte)xmp.float32)
            {
                var p = new Float32Bits(src, offset + 1);
                value = p.Value;
                return 5;
            } else {
                var p = new Float64Bits(src, offset + 1);
                // The cast rounds to the nearest float, and a double outside float range becomes
                // infinity, so a float64 input may not come back exactly as it was.
                value = (float)p.Value;
                return 9;
            }
        }

        /// <summary>
        /// Thread-static, so each thread has its own buffer shared by every instance.
        /// </summary>
        [System.ThreadStatic]
        private static byte[] read_buffer;

        public void Read(Stream src, ref float value)
        {
            // There is no initializer, so each thread creates its buffer here on first use. Nine
            // bytes also leaves room for the eight-byte float64 payload read in the else branch.
            if(read_buffer == null) read_buffer = new byte[9];
            xmp h = (xmp)src.ReadByte();
            if(h == xmp.float32) // 32 bit float
            {
                xsm_headers.ReadFully(src, read_buffer, 4);
                var p = new Float32Bits(read_buffer, 0);
                value = p.Value;
            } else {
                xsm_headers.ReadFully(src, read_buffer, 8);
                var p = new Float64Bits(read_buffer, 0);
                value = (float)p.Value;
            }
        }
        public float DefaultValue() { return 0.0f; }
    }
}
}
}
