/*
 * Writes and reads the headers of MessagePack arrays and maps in two forms: writing into a byte
 * array at an offset and returning the bytes used, or writing to and reading from a Stream. A
 * count below 16 fits in the type byte itself. Counts up to 65535 follow a type code with two
 * big-endian bytes, and larger counts use four. The stream readers return the element count and
 * leave the stream at the first element, which callers then decode one by one.
 */
using System.IO;
using System;

namespace almedor.serialization.msgpack
{
    public class xsm_headers
    {
        /// <summary>
        /// Turns the -1 end-of-stream result into an exception so a truncated size is never read as
        /// 255.
        /// </summary>
        static int readByte(Stream src)
        {
            int b = src.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        /// <summary>
        /// Reads count bytes into buf, looping over partial reads; throws at the end of the stream.
        /// </summary>
        static public void ReadFully(Stream src, byte[] buf, int count)
        {
            int read = 0;
            while(read < count)
            {
                int n = src.Read(buf, read, count - read);
                if(n <= 0) throw new EndOfStreamException();
                read += n;
            }
        }

        /// <summary>
        /// The bytes are combined big-endian; a first byte of 0x80 or more overflows to a negative
        /// int, which is rejected.
        /// </summary>
        static int readSize32(Stream src)
        {
            int N = (readByte(src) << 24) + (readByte(src) << 16) + (readByte(src) << 8) + readByte(src);
            if (N < 0)
                throw new Exception("xsm : invalid size");
            return N;
        }

        /// <summary>
        /// Each writeSize overload stores only the low bits of N, high byte first, and the
        /// byte-array versions return the count written; for example, writeSize16 with 300 gives
        /// 0x01 0x2C.
        /// </summary>
        static public int writeSize8(byte[] dest, int N, int offset)
        {
            dest[offset] = (byte)N;
            return 1;
        }

        static public void writeSize8(int N, Stream dest)
        {
            dest.WriteByte((byte)(N));
        }


        static public int writeSize16(byte[] dest, int N, int offset)
        {
            dest[offset] = (byte)(N >> 8);
            dest[offset + 1] = (byte)N;
            return 2;
        }

        static public void writeSize16(int N, Stream dest)
        {
            dest.WriteByte((byte)(N >> 8));
            dest.WriteByte((byte)(N));
        }


        static public int writeSize32(byte[] dest, int N, int offset)
        {
            dest[offset] = (byte)(N >> 24);
            dest[offset + 1] = (byte)(N >> 16);
            dest[offset + 2] = (byte)(N >> 8);
            dest[offset + 3] = (byte)N;
            return 4;
        }

        static public void writeSize32(int N, Stream dest)
        {
            dest.WriteByte((byte)(N >> 24));
            dest.WriteByte((byte)(N >> 16));
            dest.WriteByte((byte)(N >> 8));
            dest.WriteByte((byte)N);
        }

        // the size of the header depends on the number of elements
        static public int headerSize3(uint msg_size) { return headerSize3((int)msg_size); }
        /// <summary>
        /// Gives the header length for a count: 1 below 16, 3 up to 65535, and 5 above, so 20 gives
        /// 3. Map and array headers share these thresholds.
        /// </summary>
        static public int headerSize3(int N)
        {
            if (N < 16)
                return 1;
            else if (N <= 65535)
                return 3;
            return 5;
        }

        static public int serializeMapHeader(byte[] dest, uint msg_size, int offset) { return serializeMapHeader(dest, (int)msg_size, offset); }
        /// <summary>
        /// For example, N = 5 writes 0x85 and returns 1, while N = 1000 writes 222, 0x03, 0xE8 and
        /// returns 3.
        /// </summary>
        static public int serializeMapHeader(byte[] dest, int N, int offset)
        {
            int size = 1;
            if (N < 16)
            {
                dest[offset] = (byte)(128 + N);
            }
            else if (N <= 65535)
            {
                size = 3;
                dest[offset] = (byte)(222);
                writeSize16(dest, N, offset + 1);
            }
            else
            {
                size = 5;
                dest[offset] = (byte)(223);
                writeSize32(dest, N, offset + 1);
            }

            return size;
        }

        /// <summary>
        /// Uses the same thresholds as serializeMapHeader, written byte by byte to the stream.
        /// </summary>
        static public void WriteMapHeader(int N, Stream dest)
        {
            if (N < 16)
            {
                dest.WriteByte((byte)(128 + N));
            }
            else if (N <= 65535)
            {
                dest.WriteByte((byte)222);
                writeSize16(N, dest);
            }
            else
            {
                dest.WriteByte((byte)223);
                writeSize32(N, dest);
            }
        }


        /// <summary>
        /// Stores the element count in N and returns how many header bytes were consumed, so the
        /// caller knows where the first pair starts. The header bytes from offset must already be
        /// in src.
        /// </summary>
        static public int deserializeMapHeader(byte[] src, int offset, ref int N)
        {
            byte header = src[offset];
            int size = 1;
            if (header >= 128 && header <= 143)
            {
                // map with N elements
                N = header - 128;
                size = 1;
            }
            else if (header == 222)
            {
                N = (src[offset + 1] << 8) + src[offset + 2];
                size = 3;
            }
            else if (header == 223)
            {
                N = (src[offset + 1] << 24) + (src[offset + 2] << 16) + (src[offset + 3] << 8) + src[offset + 4];
                size = 5;
            }
            else
                throw new Exception("xsm : expecting a Map header");
            return size;
        }

        /// <summary>
        /// ReadByte's -1 becomes 255, which matches no map code, so an empty stream throws the
        /// header exception rather than EndOfStreamException.
        /// </summary>
        static public int ReadMapHeader(Stream src)
        {
            byte header = (byte)src.ReadByte();
            if (header >= 128 && header <= 143)
                return header - 128;
            else if (header == 222)
                return (readByte(src) << 8) + readByte(src);
            else if (header == 223)
                return readSize32(src);
            else
                throw new Exception("xsm : expecting a Map header");
        }


        /// <summary>
        /// Works like deserializeMapHeader but for arrays: fixarray codes 144 to 159, then 220 and
        /// 221.
        /// </summary>
        static public int deserializeArrayHeader(byte[] src, int offset, ref int N)
        {
            byte header = src[offset];
            int size = 1;
            if (header >= 144 && header <= 159)
            {
                // array with N elements
                N = header - 144;
                size = 1;
            }
            else if (header == 220)
            {
                N = (src[offset + 1] << 8) + src[offset + 2];
                size = 3;
            }
            else if (header == 221)
            {
                N = (src[offset + 1] << 24) + (src[offset + 2] << 16) + (src[offset + 3] << 8) + src[offset + 4];
                size = 5;
            }
            else
                throw new Exception("xsm : expecting a Array header");
            return size;
        }

        /// <summary>
        /// Uses the same dispatch as ReadMapHeader with the array codes. A 16-bit count cannot be
        /// negative, so only the 32-bit form needs the range check in readSize32.
        /// </summary>
        static public int ReadArrayHeader(Stream src)
        {
            byte header = (byte)src.ReadByte();
            if (header >= 144 && header <= 159)
                return header - 144;
            else if (header == 220)
                return (readByte(src) << 8) + readByte(src);
            else if (header == 221)
                return readSize32(src);
            else
                throw new Exception("xsm : expecting a Array header");
        }

        /// <summary>
        /// src is written to, not read. The header form comes from headerSize3, so the number of
        /// bytes written always equals the value returned.
        /// </summary>
        static public int serializeArrayHeader(byte[] src, int size, int offset)
        {
            int hsize = headerSize3(size);
            if (hsize == 1)
            {
                src[offset] = (byte)(144 + size);
            }
            else if (hsize == 3)
            {
                src[offset] = (byte)(220);
                writeSize16(src, size, offset + 1);
            }
            else
            {
                src[offset] = (byte)(221);
                writeSize32(src, size, offset + 1);
            }

            return hsize;
        }

        /// <summary>
        /// Stream counterpart of serializeArrayHeader; for example, N = 3 writes the single byte
        /// 0x93.
        /// </summary>
        static public void WriteArrayHeader(int N, Stream dest)
        {
            int size = headerSize3(N);
            if (size == 1)
            {
                dest.WriteByte((byte)(144 + N));
            }
            else if (size == 3)
            {
                dest.WriteByte((byte)(220));
                writeSize16(N, dest);
            }
            else
            {
                dest.WriteByte((byte)(221));
                writeSize32(N, dest);
            }
        }

    }
}
