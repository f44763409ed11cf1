/*
 * Encodes doubles as MessagePack float64, a header byte followed by eight big-endian bytes, either
 * into a byte array at an offset or onto a Stream. serialize and Write emit the same byte
 * sequence. deserialize and Read both branch on the header byte, take a float64 payload as is and
 * decode any other header as a float32 payload widened to double. The array methods return how
 * many bytes they used so callers can step their offset forward, while Read decodes from a
 * per-thread scratch buffer filled from the stream.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_double : ISerializer<double>
    {
        /// <summary>
        /// Returns true because serialize and Write emit nine bytes for every value, whatever it
        /// is.
        /// </summary>
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// Always 9 bytes: the float64 header plus 8 big-endian bytes.
        /// </summary>
        public static int size(ref double value) { return 9; }

        /// <summary>
        /// dest must have nine bytes free from offset. The return value is how far the caller moves
        /// on, so a value written at offset 10 leaves the next one starting at 19.
        /// </summary>
        public static int serialize(byte[] dest, double value, int offset)
        {
            dest[offset] = (byte)xmp.float64;
            var p = new Float64Bits(value);
            // MessagePack stores float64 big-endian, so little-endian hosts write Byte7 first.
            if(System.BitConverter.IsLittleEndian)
            {
                dest[offset + 1] = p.Byte7;
                dest[offset + 2] = p.Byte6;
                dest[offset + 3] = p.Byte5;
                dest[offset + 4] = p.Byte4;
                dest[offset + 5] = p.Byte3;
                dest[offset + 6] = p.Byte2;
                dest[offset + 7] = p.Byte1;
                dest[offset + 8] = p.Byte0;
            } else {
                dest[offset + 1] = p.Byte0;
                dest[offset + 2] = p.Byte1;
                dest[offset + 3] = p.Byte2;
                dest[offset + 4] = p.Byte3;
                dest[offset + 5] = p.Byte4;
                dest[offset + 6] = p.Byte5;
                dest[offset + 7] = p.Byte6;
                dest[offset + 8] = p.Byte7;
            }
            return 9;
        }

        /// <summary>
        /// Emits the same nine bytes as serialize, in the same order, but reports no count, since
        /// the stream position advances by itself.
        /// </summary>
        public void Write(Stream dest, double value)
        {
            dest.WriteByte((byte)xmp.float64);
            var p = new Float64Bits(value);
            if(System.BitConverter.IsLittleEndian)
            {
                dest.WriteByte(p.Byte7);
                dest.WriteByte(p.Byte6);
                dest.WriteByte(p.Byte5);
                dest.WriteByte(p.Byte4);
                dest.WriteByte(p.Byte3);
                dest.WriteByte(p.Byte2);
                dest.WriteByte(p.Byte1);
                dest.WriteByte(p.Byte0);
            } else {
                dest.WriteByte(p.Byte0);
                dest.WriteByte(p.Byte1);
                dest.WriteByte(p.Byte2);
                dest.WriteByte(p.Byte3);
                dest.WriteByte(p.Byte4);
                dest.WriteByte(p.Byte5);
                dest.WriteByte(p.Byte6);
                dest.WriteByte(p.Byte7);
            }
        }

        public static int deserialize(byte[] src, ref double value, int offset) 
        {
            // Any header other than float64 is taken as float32 and widened, consuming 5 bytes
            // instead of 9.
            if(src[offset] == (byte)xmp.float64)
            {
                var p = new Float64Bits(src, offset + 1);
                value = p.Value;
                return 9;
            } else {
                // For example, a float32 header at offset 10 decodes bytes 11 to 14 and returns 5,
                // so the next value starts at 15 rather than 19.
                var p = new Float32Bits(src, offset + 1);
                value = p.Value;
                return 5;
            }
        }

        /// <summary>
        /// Thread-static, so each thread has one buffer shared by its callers of Read on every instance.
        /// </summary>
        [System.ThreadStatic]
        private static byte[] read_buffer = new byte[9];

        public void Read(Stream src, ref double value)
        {
            // A ThreadStatic field initializer runs only on the thread that initializes the class,
            // so every other thread first sees null here and needs its buffer created on first
            // use.
            if(read_buffer == null) read_buffer = new byte[9];
            xmp h = (xmp)src.ReadByte();
            if(h == xmp.float64) // 64 bit double
            {
                xsm_headers.ReadFully(src, read_buffer, 8);
                var p = new Float64Bits(read_buffer, 0);
                value = p.Value;
            } else {
                xsm_headers.ReadFully(src, read_buffer, 4);
                var p = new Float32Bits(read_buffer, 0);
                value = p.Value;
            }
        }
        public double DefaultValue() { return 0.0; }
    }
}
}
}
