/*
 * Writes a byte array as a MessagePack bin value: a marker byte chosen by length, a big-endian
 * length of 1, 2 or 4 bytes, then the raw bytes. serialize and deserialize work on a byte buffer
 * at an offset and return the bytes used, while Write and Read work on a stream. size predicts
 * serialize's output so a caller can allocate the buffer first. Both decoders check the header and
 * the declared length before copying.
 */
namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_bytearray : ISerializer<byte[]>
    {
        public static bool fixedSize { get { return false; } }

        /// <summary>
        /// Header plus payload; e.g. 300 bytes exceeds 0xff, so it takes the bin_16 form: 1 marker
        /// + 2 length bytes + 300 = 303.
        /// </summary>
        public static int size(ref byte[] data)
        {
            var len = data.Length;
            if(len <= 0xff)
                return 2 + len;
            else if(len <= 0xffff)
                return 3 + len;
            else
                return 5 + len;
        }

        /// <summary>
        /// dest must hold size(ref data) bytes from offset; o starts at 1 for the marker and grows
        /// by what the length writer returns, so the payload lands right after the header.
        /// </summary>
        public static int serialize(byte[] dest, byte[] data, int offset)
        {
            var len = data.Length;
            int o = 1;
            if(len <= 0xff)
            {
                dest[offset] = (byte)xmp.bin_8;
                o += xsm_headers.writeSize8(dest, len, offset + o );
            } else if(len <= 0xffff) {
                dest[offset] = (byte)xmp.bin_16;
                o += xsm_headers.writeSize16(dest, len, offset + o );
            } else {
                dest[offset] = (byte)xmp.bin_32;
                o += xsm_headers.writeSize32(dest, len, offset + o );
            }

            System.Array.Copy(data, 0, dest, offset + o, len);
            return o + len;
        }

        public void Write(System.IO.Stream dest, byte[] data)
        {
            int len = data.Length;
            if(len <= 0xff)
            {
                dest.WriteByte((byte)xmp.bin_8);
                xsm_headers.writeSize8(len, dest);
            } else if(len <= 0xffff) {
                dest.WriteByte((byte)xmp.bin_16);
                xsm_headers.writeSize16(len, dest);
            } else {
                dest.WriteByte((byte)xmp.bin_32);
                xsm_headers.writeSize32(len, dest);
            }
            dest.Write(data,0,len);
        }

        /// <summary>
        /// Unlike Read, a null dest is not replaced here, so the caller must supply an array; the
        /// result is header length plus payload length.
        /// </summary>
        public static int deserialize(byte[] src, ref byte[] dest, int offset)
        {
            byte h = src[offset];
            int ho = 1;
            int len = 0;
            if(h == (byte)xmp.bin_8)
            {
                len = src[offset + 1];
                ho = 2;
            } else if(h == (byte)xmp.bin_16) {
                len = (src[offset + 1] << 8) | (src[offset + 2]);
                ho = 3;
            } else if(h == (byte)xmp.bin_32) {
                // Lengths are assembled big-endian; a 4-byte length with its top bit set comes out
                // negative and is caught by the check below.
                len = (src[offset + 1] << 24) | (src[offset + 2] << 16) | (src[offset + 3] << 8) | (src[offset + 4]);
                ho = 5;
            } else {
                throw new System.Exception("xsm : expecting a bin header");
            }
            // Rejects a length that would run past the end of src, e.g. a declared 10 bytes with
            // only 6 left after the header.
            if(len < 0 || len > src.Length - offset - ho)
                throw new System.Exception("xsm : bin length exceeds buffer");
            // dest is grown but never shrunk, so after a shorter value its Length can exceed the
            // decoded length and its tail keeps the old bytes.
            if(dest.Length < len)
                System.Array.Resize(ref dest, len);
            System.Array.Copy(src, offset + ho, dest, 0, len);
            return ho + len;
        }

        public void Read(System.IO.Stream src, ref byte[] value)
        {
            byte h = (byte)src.ReadByte();
            int len = 0;
            if(h == (byte)xmp.bin_8)
            {
                len = src.ReadByte();
            } else if(h == (byte)xmp.bin_16) {
                len = (src.ReadByte() << 8) | (src.ReadByte());
            } else if(h == (byte)xmp.bin_32) {
                len = (src.ReadByte() << 24) | (src.ReadByte() << 16) | (src.ReadByte() << 8) | (src.ReadByte());
            } else {
                throw new System.Exception("xsm : expecting a bin header");
            }
            // len < 0 also catches a length byte read as -1 at end of stream; the remaining-length
            // test runs only on seekable streams, and on others the loop below catches a short
            // stream.
            if(len < 0 || (src.CanSeek && len > src.Length - src.Position))
                throw new System.Exception("xsm : bin length exceeds stream");
            if(value == null)
                value = new byte[len];
            if(value.Length < len)
                System.Array.Resize(ref value, len);
            int got = 0;
            // Stream.Read may return fewer bytes than asked, so this loops until len bytes have
            // arrived; a return of 0 means the stream ended early.
            while(got < len)
            {
                int n = src.Read(value, got, len - got);
                if(n <= 0)
                    throw new System.Exception("xsm : bin length exceeds stream");
                got += n;
            }
        }

        /// <summary>
        /// The default is an empty array, not null.
        /// </summary>
        public byte[] DefaultValue() { return new byte[0]; }
    }
}
}
}
