/*
 * Encodes and decodes strings as MessagePack str values, choosing the shortest header for the
 * UTF-8 byte length: a single byte below 32, otherwise a type code followed by 1, 2 or 4 length
 * bytes. The stream-based Write and Read reuse one static scratch buffer that grows to the largest
 * string seen. The byte-array serialize and deserialize work in place at an offset, and size
 * predicts how many bytes serialize will need.
 */
using System.Text;
using System.IO;
using System;

namespace almedor.serialization.msgpack
{
    public class xmp_string : ISerializer<string>
    {
        static public bool fixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// The header size follows the UTF-8 byte count, not the char count; for example, 40
        /// one-byte chars give 2 + 40 = 42, and 300 give 3 + 300 = 303.
        /// </summary>
        static public int size(ref string value)
        {
            int length = Encoding.UTF8.GetByteCount(value);
            if (length < 32)
                return 1 + length;
            if (length <= 255)
                return 2 + length;
            if (length <= 65535)
                return 3 + length;
            return 5 + length;
        }

        /// <summary>
        /// dest must have room for size(value) bytes from offset. Returns the bytes written, header
        /// included; for example, "hello" writes 165 and five bytes and returns 6.
        /// </summary>
        static public int serialize(byte[] dest, string value, int offset)
        {
            int length = Encoding.UTF8.GetByteCount(value); ;
            int size = 1;
            if (length < 32)
            {
                dest[offset] = (byte)((byte)length + 160);
                size = 1;
            }
            else if (length <= 255)
            {
                dest[offset] = 217;
                dest[offset + 1] = (byte)length;
                size = 2;
            }
            else if (length <= 65535)
            {
                dest[offset] = 218;
                // Lengths are big-endian, so 300 is written as 0x01 0x2C.
                dest[offset + 1] = (byte)(length >> 8);
                dest[offset + 2] = (byte)(length);
                size = 3;
            }
            else
            {
                dest[offset] = 219;
                dest[offset + 1] = (byte)(length >> 24);
                dest[offset + 2] = (byte)(length >> 16);
                dest[offset + 3] = (byte)(length >> 8);
                dest[offset + 4] = (byte)(length);
                size = 5;
            }
            Encoding.UTF8.GetBytes(value, 0, value.Length, dest, offset + size);
            return size + length;
        }

        static byte[] buffer = new byte[1024];
        public void Write(Stream dest, string value)
        {
            int length = Encoding.UTF8.GetByteCount(value);
            if (length < 32)
            {
                dest.WriteByte((byte)((byte)length + 160));
            }
            else if (length <= 255)
            {
                dest.WriteByte((byte)217);
                dest.WriteByte((byte)length);
            }
            else if (length <= 65535)
            {
                dest.WriteByte((byte)218);
                dest.WriteByte((byte)(length >> 8));
                dest.WriteByte((byte)(length));
            }
            else
            {
                dest.WriteByte((byte)219);
                dest.WriteByte((byte)(length >> 24));
                dest.WriteByte((byte)(length >> 16));
                dest.WriteByte((byte)(length >> 8));
                dest.WriteByte((byte)(length));
            }
            // The shared buffer only grows, so later calls reuse the largest allocation.
            if(length> buffer.Length)
                buffer = new byte[length];
            Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, 0);
            dest.Write(buffer, 0, length);
        }

        /// <summary>
        /// Returns the number of bytes consumed from offset, which the caller adds to reach the
        /// next value.
        /// </summary>
        static public int deserialize(byte[] src, ref string value, int offset)
        {
            byte header = src[offset];
            int size = 1;
            int N = 0;
            if (header >= 160 && header <= 191)
                N = header - 160;
            else if (header == 217)
            {
                N = src[offset + 1];
                size = 2;
            }
            else if (header == 218)
            {
                N = (ushort)((src[offset + 1] << 8) + src[offset + 2]);
                size = 3;
            }
            else if (header == 219)
            {
                N = (src[offset + 1] << 24) + (src[offset + 2] << 16) + (src[offset + 3] << 8) + src[offset + 4];
                size = 5;
            }
            else
                throw new Exception("XMP : expected string header");
            value = System.Text.Encoding.UTF8.GetString(src, offset + size, N);
            return size + N;
        }

        public void Read(Stream src, ref string value)
        {
            // At the end of the stream ReadByte gives -1, which the cast turns into 255; that
            // matches no header, so the method throws.
            byte header = (byte)src.ReadByte();
            int N = 0;
            if (header >= 160 && header <= 191)
                N = header - 160;
            else if (header == 217)
                N = src.ReadByte();
            else if (header == 218)
                N = (ushort)((src.ReadByte() << 8) + src.ReadByte());
            else if (header == 219)
                N = (src.ReadByte() << 24) + (src.ReadByte() << 16) + (src.ReadByte() << 8) + src.ReadByte();
            else
                throw new Exception("XMP : expected string header");

            // For str8, ReadByte's -1 makes N negative. A seekable stream also rejects a length
            // longer than the bytes that remain, before the buffer is grown.
            if (N < 0 || (src.CanSeek && N > src.Length - src.Position))
                throw new Exception("XMP : invalid string length");
            if(N > buffer.Length)
                buffer = new byte[N];
            int read = 0;
            // Stream.Read may return fewer bytes than requested, so reading loops until all N
            // bytes arrive.
            while (read < N)
            {
                int count = src.Read(buffer, read, N - read);
                if (count <= 0)
                    throw new EndOfStreamException();
                read += count;
            }
            value = Encoding.UTF8.GetString(buffer, 0, N);
        }

        /// <summary>
        /// The empty string is the starting value that callers pass by ref into Read.
        /// </summary>
        public string DefaultValue()
        {
            return string.Empty;
        }
    }
}
