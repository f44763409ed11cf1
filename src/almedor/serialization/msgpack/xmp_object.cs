/*
 * Copies exactly one complete MessagePack object from a stream into a MemoryStream, byte for byte,
 * without decoding its value. The lead byte determines how many bytes follow or how many nested
 * objects to copy. Arrays and maps recurse through Read, so recursion depth follows nesting depth.
 * The heterogeneous containers use this to hold each element as raw encoded bytes, and any
 * premature end of input throws EndOfStreamException.
 */
using System.IO;

namespace almedor.serialization.msgpack
{
    public class xmp_object
    {
        // Helper functions
        static int readByte(Stream s)
        {
            // Stream.ReadByte returns -1 at the end of the stream; turning that into an exception
            // keeps truncated input from being copied as a 255 byte.
            int b = s.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        static void addBytes(MemoryStream result, Stream s, int count)
        {
            for (int i = 0; i < count; ++i)
                result.WriteByte((byte)readByte(s));
        }

        static void addSubObjects(MemoryStream result, Stream s, int size)
        {
            for (int i = 0; i < size; ++i)
                Read(result, s);
        }

        /// <summary>
        /// Sizes are big-endian, and their bytes are copied to the output as well; for example,
        /// 0x01 0x02 gives 258.
        /// </summary>
        static int parseShortSize(MemoryStream result, Stream src)
        {
            int size1 = readByte(src);
            int size2 = readByte(src);
            result.WriteByte((byte)size1);
            result.WriteByte((byte)size2);
            return (size1 << 8) + size2;
        }

        static int parseIntSize(MemoryStream result, Stream src)
        {
            int size1 = readByte(src);
            int size2 = readByte(src);
            int size3 = readByte(src);
            int size4 = readByte(src);
            result.WriteByte((byte)size1);
            result.WriteByte((byte)size2);
            result.WriteByte((byte)size3);
            result.WriteByte((byte)size4);
            // A first byte of 0x80 or more overflows into a negative int, which is rejected here.
            int size = (size1 << 24) + (size2 << 16) + (size3 << 8) + size4;
            if (size < 0)
                throw new InvalidDataException("XMP : invalid size");
            return size;
        }

        // End of helpers
        public static MemoryStream Read(Stream src)
        {
            return Read(new MemoryStream(), src);
        }
        /// <summary>
        /// Appends to result, which may already hold bytes, and returns that same stream; callers
        /// passing a pooled stream need it to be empty first.
        /// </summary>
        public static MemoryStream Read(MemoryStream result, Stream src)
        {
            byte b = (byte)readByte(src);
            result.WriteByte(b);

            // Lead bytes below 128 (positive fixint) and from 224 up (negative fixint) carry their
            // value in the lead byte and take no branch. A byte in this outer range that matches
            // no inner branch, such as 193, is likewise copied alone.
            if (b == 192 || b == 194 || b == 195) { // Terminal case : nil, false, true
            }
            else if (b == 202 || b == 203) { // float32, float64
                int bytes = (b == 202) ? 4 : 8;
                addBytes(result, src, bytes);
            }
            else if (b > 127 && b < 224)
            {
                if (b == 208 || b == 204) // int8, uint8
                    addBytes(result, src, 1);
                else if (b == 209 || b == 205) // int16, uint16
                    addBytes(result, src, 2);
                else if (b == 210 || b == 206) // int32, uint32
                    addBytes(result, src, 4);
                else if (b == 211 || b == 207) // int64, uint64
                    addBytes(result, src, 8);
                else if (b >= 160 && b <= 191) // Terminal case
                {
                    // fixstr: the low five bits give the byte length; for example, 0xA5 is
                    // followed by 5 bytes.
                    int N = b - 160;
                    addBytes(result, src, N);
                }
                else if (b == 217 || b == 196) // Terminal cases : str8, bin8
                {
                    int bytes = readByte(src);
                    result.WriteByte((byte)bytes);
                    addBytes(result, src, bytes);
                }
                else if (b == 218 || b == 197) // Terminal cases : str16, bin16
                {
                    int bytes = parseShortSize(result, src);
                    addBytes(result, src, bytes);
                }
                else if (b == 219 || b == 198) // Terminal cases : str32, bin32
                {
                    int bytes = parseIntSize(result, src);
                    addBytes(result, src, bytes);
                }
                else if (b >= 144 && b <= 159)
                {
                    // fixarray: 0x90 + N is followed by N nested objects.
                    int N = b - 144;
                    addSubObjects(result, src, N);
                }
                else if (b == 220) // array16
                {
                    int N = parseShortSize(result, src);
                    addSubObjects(result, src, N);
                }
                else if (b == 221) // array32
                {
                    int N = parseIntSize(result, src);
                    addSubObjects(result, src, N);
                }
                else if (b >= 128 && b <= 143)
                {
                    // fixmap: a header of 0x80 + N means N pairs, so 2 * N nested objects are
                    // copied, each pair being a key then its value.
                    int N = b - 128;
                    addSubObjects(result, src, 2 * N);
                }
                else if (b == 222) // map16
                {
                    int N = parseShortSize(result, src);
                    addSubObjects(result, src, 2 * N);
                }
                else if (b == 223) // map32
                {
                    int N = parseIntSize(result, src);
                    addSubObjects(result, src, 2 * N);
                }
                else if (b >= 212 && b <= 216) // Terminal cases : fixext1..fixext16
                {
                    // One type byte is followed by 1 << (b - 212) data bytes, so 212 gives 1 and
                    // 216 gives 16.
                    addBytes(result, src, 1);
                    addBytes(result, src, 1 << (b - 212));
                }
                else if (b == 199) // Terminal case : ext8
                {
                    // The ext8 layout is a length byte, a type byte, then that many data bytes;
                    // ext16 and ext32 differ only in the width of the length.
                    int bytes = readByte(src);
                    result.WriteByte((byte)bytes);
                    addBytes(result, src, 1);
                    addBytes(result, src, bytes);
                }
                else if (b == 200) // Terminal case : ext16
                {
                    int bytes = parseShortSize(result, src);
                    addBytes(result, src, 1);
                    addBytes(result, src, bytes);
                }
                else if (b == 201) // Terminal case : ext32
                {
                    int bytes = parseIntSize(result, src);
                    addBytes(result, src, 1);
                    addBytes(result, src, bytes);
                }
            }
            return result;
        }
        public static string getHexaString(byte[] data)
        {
            return System.BitConverter.ToString(data).Replace("-", " ");
        }
        public static string getHexaString(MemoryStream data)
        {
            // GetBuffer can be longer than the written data, so only Length bytes are formatted,
            // producing output such as "0A FF 12".
            return System.BitConverter.ToString(data.GetBuffer(), 0, (int)data.Length).Replace("-", " ");
        }
    }
}
