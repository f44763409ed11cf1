/*
 * Encodes int and long values as MessagePack integers in the shortest form that fits: a
 * single-byte fixint for 0..127 or -32..-1, otherwise a marker byte followed by 1, 2, 4 or 8
 * big-endian bytes. Each class offers size, a buffer serialize/deserialize pair that returns the
 * bytes used, and a stream Write/Read pair, and size mirrors serialize's choice of branch.
 * Decoders accept every integer marker, not only the one the encoder would choose, so a small
 * value stored in a wider form still reads back. The long stream writer hands values in int range
 * to Registry, so its output lengths can differ from serialize.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_integer : ISerializer<int>
    {
        public static bool fixedSize { get { return false; } }
        /// <summary>
        /// Must pick the same branch as serialize: e.g. 200 → 2 (uint8), 70000 → 5 (uint32), -33 →
        /// 2 (int8), -40000 → 5 (int32).
        /// </summary>
        public static int size(ref int value)
        {
            if(value >= 0)
            {
                // Non-negative values never use the signed markers: 0..0x7f is a fixint and larger
                // values take uint8, uint16 or uint32.
                if(value <= 0x7f) return 1;
                if(value <= 0xff) return 2;
                if(value <= 0xffff) return 3;
                return 5;
            } else {
                // -32..-1 are negative fixints, where the byte 0xe0..0xff itself holds the value.
                if(value >= -32 ) return 1;
                if(value >= -128) return 2;
                if(value >= -32768) return 3;
                return 5;
            }
        }

        /// <summary>
        /// Writes the shortest form starting at offset and returns the count written; dest must
        /// have size(ref value) bytes free there.
        /// </summary>
        public static int serialize(byte[] dest, int value, int offset)
        {
            if(value >= 0)
            {
	            if(value <= 0x7f) {
	                // 0..0x7f are written as the value itself, with no marker.
	                dest[offset] = (byte)value;
	                return 1;
	            }
	            if(value <= 0xff) {
	                dest[offset    ] = (byte)xmp.uint8;
	                dest[offset + 1] = (byte)value;
	                return 2;
	            }
	            if(value <= 0xffff) {
	                dest[offset    ] = (byte)xmp.uint16;
	                // Multi-byte payloads are big-endian: 0x1234 becomes the marker, then 0x12,
	                // then 0x34.
	                dest[offset + 1] = (byte)(value >> 8);
	                dest[offset + 2] = (byte)(value);
	                return 3;
	            }
	            // Reached for 0x10000 and up; every non-negative int fits in uint32, so no 9-byte
	            // form is needed.
	            dest[offset    ] = (byte)xmp.uint32;
	            dest[offset + 1] = (byte)(value >> 24);
	            dest[offset + 2] = (byte)(value >> 16);
	            dest[offset + 3] = (byte)(value >> 8);
	            dest[offset + 4] = (byte)(value);
	            return 5;
            } else {
	            if (value >= -32) {
	                // Casting -5 to byte gives 0xfb, which lies in the negative fixint range that
	                // the decoders test with h >= 0xe0.
	                dest[offset] = (byte)value;
	                return 1;
	            }
	            if (value >= -128) {
	                dest[offset    ] = (byte)xmp.int8;
	                // The cast keeps the low 8 bits: -100 becomes 0x9c, which reads back as -100
	                // through sbyte.
	                dest[offset + 1] = (byte)(value);
	                return 2;
	            }
	            if (value >= -32768) {
	                dest[offset    ] = (byte)xmp.int16;
	                dest[offset + 1] = (byte)(value >> 8);
	                // -200 is written as 0xff 0x38, its two low bytes in two's complement.
	                dest[offset + 2] = (byte)(value);
	                return 3;
	            }
	            dest[offset    ] = (byte)xmp.int32;
	            dest[offset + 1] = (byte)(value >> 24);
	            dest[offset + 2] = (byte)(value >> 16);
	            dest[offset + 3] = (byte)(value >> 8);
	            dest[offset + 4] = (byte)(value);
	            return 5;
		    }
        }

        /// <summary>
        /// Reads the header at offset and returns how many bytes the value took, so callers advance
        /// their offset by the result.
        /// </summary>
        public static int deserialize(byte[] src, ref int value, int offset)
        {
            byte h = src[offset];
            if(h <= 0x7f)
            {
                value = h;
                return 1;
            } else if(h >= 0xe0) {
                // Casting through sbyte sign-extends: 0xfb becomes -5.
                value = (sbyte)h;
                return 1;
            }else{
                // Headers 0x80..0xdf are not fixints and must be one of the integer markers.
                switch((xmp)h)
                {
                    case xmp.uint8:
                        value = src[offset + 1];
                        return 2;
                    case xmp.uint16:
                        value = (src[offset + 1] << 8) | src[offset + 2];
                        return 3;
                    case xmp.uint32:
                        value = (src[offset +1] << 24) | (src[offset + 2] << 16) | 
                                (src[offset + 3] <<  8) | src[offset + 4];
                        return 5;
                    case xmp.int8:
                        value = (sbyte)src[offset + 1];
                        return 2;
                    case xmp.int16:
                        // Casting to short restores the sign: 0xff 0x38 gives -200.
                        value = (short)((src[offset + 1] << 8) | src[offset + 2]);
                        return 3;
                    case xmp.int32:
                        value = (src[offset +1] << 24) | (src[offset + 2] << 16) | 
                                (src[offset + 3] <<  8) | src[offset + 4];
                        return 5;
                    // An unknown header gives the value -1 and a length of 1 without an exception;
                    // Read throws in the same case.
                    default:
                        value = -1;
                        return 1;
                }
            }
        }

        /// <summary>
        /// Uses the same branch layout as serialize, so the bytes on the stream equal those
        /// serialize puts in a buffer, and size(ref value) gives their count.
        /// </summary>
        public void Write(Stream dest, int value)
        {
            if(value >= 0)
            {
	            if(value <= 0x7f) {
	                dest.WriteByte((byte)value);
	                return;
	            }
	            if(value <= 0xff) {
	                dest.WriteByte((byte)xmp.uint8);
	                dest.WriteByte((byte)value);
	                return;
	            }
	            if(value <= 0xffff) {
	                dest.WriteByte((byte)xmp.uint16);
	                dest.WriteByte((byte)(value >> 8));
	                dest.WriteByte((byte)value);
	                return;
	            }
	            dest.WriteByte((byte)xmp.uint32);
	            dest.WriteByte((byte)(value >> 24));
	            dest.WriteByte((byte)(value >> 16));
	            dest.WriteByte((byte)(value >> 8));
	            dest.WriteByte((byte)value);
            } else {
	            if (value >= -32) {
	                dest.WriteByte((byte)value);
	                return;
	            }
	            if (value >= -128) {
	                dest.WriteByte((byte)xmp.int8);
	                dest.WriteByte((byte)(value));
	                return;
	            }
	            if (value >= -32768) {
	                dest.WriteByte((byte)xmp.int16);
	                dest.WriteByte((byte)(value >> 8));
	                dest.WriteByte((byte)(value));
	                return;
	            }
	            dest.WriteByte((byte)xmp.int32);
	            dest.WriteByte((byte)(value >> 24));
	            dest.WriteByte((byte)(value >> 16));
	            dest.WriteByte((byte)(value >> 8));
	            dest.WriteByte((byte)(value));
            }
        }

        /// <summary>
        /// Applies the same decoding rules as deserialize, taking bytes from the stream one at a
        /// time.
        /// </summary>
        public void Read(Stream src, ref int value)
        {
            int v = src.ReadByte();
            xmp h = (xmp)v;
            // ReadByte returns -1 at end of stream, which passes this test, so an exhausted stream
            // yields -1 with no exception.
            if(v <= 0x7f)
            {
                value = v;
            } else if(v >= 0xe0) {
                value = (sbyte)v;
            }else{
                switch((xmp)h)
                {
                    case xmp.uint8:
                        value = src.ReadByte();
                        return;
                    case xmp.uint16:
                        value = (src.ReadByte() << 8) | src.ReadByte();
                        return;
                    case xmp.uint32:
                        value = (src.ReadByte() << 24) | (src.ReadByte() << 16) | 
                                (src.ReadByte() <<  8) | src.ReadByte();
                        return;
                    case xmp.int8:
                        value = (sbyte)src.ReadByte();
                        return;
                    case xmp.int16:
                        // unchecked keeps the narrowing cast from throwing when overflow checking
                        // is enabled; 0xff 0x38 still gives -200.
                        value = unchecked((short)((src.ReadByte() << 8) | src.ReadByte()));
                        return;
                    case xmp.int32:
                        value = (src.ReadByte() <<24) | (src.ReadByte() << 16) | 
                                (src.ReadByte() << 8) | src.ReadByte();
                        return;
                }
                // Reached only for a header byte in 0x80..0xdf that is not an integer marker.
                throw new System.Exception("expecting integer value");
            }
        }
        public int DefaultValue() { return 0; }
    }

    /// <summary>
    /// Uses the same scheme widened to 64 bits, adding the 9-byte uint64 and int64 forms.
    /// </summary>
    public class xmp_long_integer : ISerializer<long>
    {
        public static bool fixedSize { get { return false; } }
        /// <summary>
        /// Non-negative values up to 0xffffffff take at most 5 bytes, e.g. 3000000000 → 5 (uint32),
        /// and only larger ones take 9; negatives below int.MinValue take 9.
        /// </summary>
        public static int size(ref long value)
        {
            if(value >= 0)
            {
                if(value <= 0x7f) return 1;
                if(value <= 0xff) return 2;
                if(value <= 0xffff) return 3;
                if(value <= 0xffffffff) return 5;
                return 9;
            } else {
                if(value >= -32 ) return 1;
                if(value >= -128) return 2;
                if(value >= -32768) return 3;
                if(value >= -2147483648) return 5;
                return 9;
            }
        }

        /// <summary>
        /// For every value an int can hold, the bytes match xmp_integer.serialize; beyond that come
        /// the uint32 range up to 0xffffffff and the 9-byte forms.
        /// </summary>
        public static int serialize(byte[] dest, long value, int offset)
        {
            if(value >= 0)
            {
	            if(value <= 0x7f) {
	                dest[offset] = (byte)value;
	                return 1;
	            }
	            if(value <= 0xff) {
	                dest[offset    ] = (byte)xmp.uint8;
	                dest[offset + 1] = (byte)value;
	                return 2;
	            }
	            if(value <= 0xffff) {
	                dest[offset    ] = (byte)xmp.uint16;
	                dest[offset + 1] = (byte)(value >> 8);
	                dest[offset + 2] = (byte)(value);
	                return 3;
	            }
                if(value <= 0xffffffff) {
	                dest[offset    ] = (byte)xmp.uint32;
	                dest[offset + 1] = (byte)(value >> 24);
	                dest[offset + 2] = (byte)(value >> 16);
	                dest[offset + 3] = (byte)(value >> 8);
	                dest[offset + 4] = (byte)(value);
	                return 5;
	            }
	            // The eight bytes go out high byte first; e.g. 0x100000000 becomes the uint64
	            // marker, then 00 00 00 01 00 00 00 00.
	            dest[offset    ] = (byte)xmp.uint64;
	            dest[offset + 1] = (byte)(value >> 56);
	            dest[offset + 2] = (byte)(value >> 48);
	            dest[offset + 3] = (byte)(value >> 40);
	            dest[offset + 4] = (byte)(value >> 32);
	            dest[offset + 5] = (byte)(value >> 24);
	            dest[offset + 6] = (byte)(value >> 16);
	            dest[offset + 7] = (byte)(value >> 8);
	            dest[offset + 8] = (byte)(value);
	            return 9;
            } else {
	            if (value >= -32) {
	                dest[offset] = (byte)value;
	                return 1;
	            }
	            if (value >= -128) {
	                dest[offset    ] = (byte)xmp.int8;
	                dest[offset + 1] = (byte)value;
	                return 2;
	            }
	            if (value >= -32768) {
	                dest[offset    ] = (byte)xmp.int16;
	                dest[offset + 1] = (byte)(value >> 8);
	                dest[offset + 2] = (byte)(value);
	                return 3;
	            }
                // -2147483648 is int.MinValue, so this branch covers the rest of int's negative
                // range.
                if (value >= -2147483648) {
	                dest[offset    ] = (byte)xmp.int32;
	                dest[offset + 1] = (byte)(value >> 24);
	                dest[offset + 2] = (byte)(value >> 16);
	                dest[offset + 3] = (byte)(value >> 8);
	                dest[offset + 4] = (byte)(value);
	                return 5;
	            }
	            dest[offset    ] = (byte)xmp.int64;
	            dest[offset + 1] = (byte)(value >> 56);
	            dest[offset + 2] = (byte)(value >> 48);
	            dest[offset + 3] = (byte)(value >> 40);
	            dest[offset + 4] = (byte)(value >> 32);
	            dest[offset + 5] = (byte)(value >> 24);
	            dest[offset + 6] = (byte)(value >> 16);
	            dest[offset + 7] = (byte)(value >> 8);
	            dest[offset + 8] = (byte)(value);
	            return 9;
            }
        }

        /// <summary>
        /// Values in int range are passed on as int to Registry.Write, and anything outside it,
        /// including 0x80000000..0xffffffff, goes out as 9-byte uint64 or int64. So for 3000000000
        /// this writes 9 bytes where serialize writes 5, and size describes serialize, not this
        /// method.
        /// </summary>
        public void Write(Stream dest, long value)
        {
            if(value >= 0)
            {
                if(value <= 0x7fffffff)
                {
                    Registry.Write(dest, (int)value);
                    return;
                } 
	            dest.WriteByte((byte)xmp.uint64);
	            dest.WriteByte((byte)(value >> 56));
	            dest.WriteByte((byte)(value >> 48));
	            dest.WriteByte((byte)(value >> 40));
	            dest.WriteByte((byte)(value >> 32));
	            dest.WriteByte((byte)(value >> 24));
	            dest.WriteByte((byte)(value >> 16));
	            dest.WriteByte((byte)(value >> 8));
	            dest.WriteByte((byte)(value));
	            return;
            } else {
	            if (value >= -2147483648) {
                    Registry.Write(dest, (int)value);
                    return;
	            }
	            dest.WriteByte((byte)xmp.int64);
	            dest.WriteByte((byte)(value >> 56));
	            dest.WriteByte((byte)(value >> 48));
	            dest.WriteByte((byte)(value >> 40));
	            dest.WriteByte((byte)(value >> 32));
	            dest.WriteByte((byte)(value >> 24));
	            dest.WriteByte((byte)(value >> 16));
	            dest.WriteByte((byte)(value >> 8));
	            dest.WriteByte((byte)(value));
            }
        }

        /// <summary>
        /// Decodes every integer marker, so it also reads anything xmp_integer wrote, and returns
        /// the bytes consumed.
        /// </summary>
        public static int deserialize(byte[] src, ref long value, int offset)
        {
            byte h = src[offset];
            if(h <= 0x7f)
            {
                value = h;
                return 1;
            } else if(h >= 0xe0) {
                value = (sbyte)h;
                return 1;
            }else{
                switch((xmp)h)
                {
                    case xmp.uint8:
                        value = src[offset + 1];
                        return 2;
                    case xmp.uint16:
                        value = (src[offset + 1] << 8) | src[offset + 2];
                        return 3;
                    case xmp.uint32:
                        // Casting the first byte to long keeps the result positive: ff ff ff ff
                        // gives 4294967295 rather than -1.
                        value = ((long)src[offset +1] << 24) | (src[offset + 2] << 16) | 
                                (src[offset + 3] <<  8) | src[offset + 4];
                        return 5;
                    case xmp.uint64:
                        value = ((long)src[offset +1] << 56) | ((long)src[offset + 2] << 48) | 
                                ((long)src[offset + 3] << 40) | ((long)src[offset + 4] << 32) |
                                ((long)src[offset +5] << 24) | ((long)src[offset + 6] <<  16) | 
                                ((long)src[offset + 7] <<  8) |         src[offset + 8];
                        return 9;
                    case xmp.int8:
                        value = (sbyte)src[offset + 1];
                        return 2;
                    case xmp.int16:
                        value = (short)((src[offset + 1] << 8) | src[offset + 2]);
                        return 3;
                    case xmp.int32:
                        // The bytes are combined as an int and then widened, so the sign survives:
                        // ff ff ff 38 gives -200.
                        value = (src[offset +1] << 24) | (src[offset + 2] << 16) | 
                                (src[offset + 3] <<  8) | src[offset + 4];
                        return 5;
                    case xmp.int64:
                        value = ((long)src[offset +1] << 56) | ((long)src[offset + 2] << 48) | 
                                ((long)src[offset + 3] << 40) | ((long)src[offset + 4] << 32) |
                                ((long)src[offset +5] << 24) | ((long)src[offset + 6] <<  16) | 
                                ((long)src[offset + 7] <<  8) |         src[offset + 8];
                        return 9;
                    // Unlike xmp_integer.deserialize, an unknown header throws here.
                    default:
                        throw new System.Exception("XMP : expected integer header");
                }
            }
        }

        /// <summary>
        /// Stream form of deserialize; as in xmp_integer.Read, the -1 that ReadByte returns at end
        /// of stream passes the first test and yields -1.
        /// </summary>
        public void Read(Stream src, ref long value)
        {
            int v = src.ReadByte();
            xmp h = (xmp)v;
            if(v <= 0x7f)
            {
                value = v;
            } else if(v >= 0xe0) {
                value = (sbyte)v;
            }else{
                switch((xmp)h)
                {
                    case xmp.uint8:
                        value = (byte)src.ReadByte();
                        return;
                    case xmp.uint16:
                        value = (src.ReadByte() << 8) | src.ReadByte();
                        return;
                    case xmp.uint32:
                        // The same long cast on the first byte as in deserialize keeps uint32
                        // values non-negative.
                        value = ((long)src.ReadByte() <<24) | (src.ReadByte() << 16) | 
                                (src.ReadByte() << 8) | src.ReadByte();
                        return;
                    case xmp.uint64:
                        value = ((long)src.ReadByte() <<56) | ((long)src.ReadByte() << 48) | 
                                ((long)src.ReadByte() << 40) | ((long)src.ReadByte() << 32) |
                                ((long)src.ReadByte() << 24) | ((long)src.ReadByte() << 16) | 
                                ((long)src.ReadByte() <<  8) | (long)src.ReadByte();
                        return;
                    case xmp.int8:
                        value = (sbyte)src.ReadByte();
                        return;
                    case xmp.int16:
                        value = (short)((src.ReadByte() << 8) | src.ReadByte());
                        return;
                    case xmp.int32:
                        value = (src.ReadByte() <<24) | (src.ReadByte() << 16) | 
                                (src.ReadByte() << 8) | src.ReadByte();
                        return;
                    case xmp.int64:
                        value = ((long)src.ReadByte() <<56) | ((long)src.ReadByte() << 48) | 
                                ((long)src.ReadByte() << 40) | ((long)src.ReadByte() << 32) |
                                ((long)src.ReadByte() << 24) | ((long)src.ReadByte() << 16) | 
                                ((long)src.ReadByte() <<  8) | (long)src.ReadByte();
                        return;
                }
                // Reached for a header in 0x80..0xdf that is not an integer marker.
                throw new System.Exception("XMP : expected integer header");
            }
        }
        public long DefaultValue() { return 0L; }
    }
}
}
}
