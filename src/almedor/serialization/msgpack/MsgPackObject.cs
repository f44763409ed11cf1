using System.IO;

namespace almedor.serialization.msgpack
{
    /// <summary>
    /// One encoded msgpack object left in its buffer: the bytes from offset for GetSize(data, offset)
    /// bytes. The static helpers measure an object in place without decoding it.
    /// </summary>
    public class MsgPackObject
    {
        public readonly byte[] data;
        public readonly uint offset;

        public MsgPackObject(byte[] data, uint offset)
        {
            this.data = data;
            this.offset = offset;
        }

        /// <summary>
        /// The 16-bit big-endian count or length that follows the header byte at offset.
        /// </summary>
        public static uint GetShortSize(byte[] data, uint offset)
        {
            return ((uint)data[offset + 1] << 8) | data[offset + 2];
        }

        /// <summary>
        /// The 32-bit big-endian count or length that follows the header byte at offset.
        /// </summary>
        public static uint GetIntSize(byte[] data, uint offset)
        {
            return ((uint)data[offset + 1] << 24) | ((uint)data[offset + 2] << 16) | ((uint)data[offset + 3] << 8) | data[offset + 4];
        }

        static uint GetElementsSize(byte[] data, uint offset, uint header, uint count)
        {
            uint size = header;
            for (uint i = 0; i < count; ++i)
                size += GetSize(data, offset + size);
            return size;
        }

        /// <summary>
        /// Bytes taken by the whole object at offset, header, payload and nested objects included.
        /// </summary>
        public static uint GetSize(byte[] data, uint offset)
        {
            byte b = data[offset];
            if (b <= 0x7f || b >= 0xe0) return 1;                                   // fixint
            if (b <= 0x8f) return GetElementsSize(data, offset, 1, 2u * (b - 0x80u));  // fixmap
            if (b <= 0x9f) return GetElementsSize(data, offset, 1, b - 0x90u);         // fixarray
            if (b <= 0xbf) return 1u + (b - 0xa0u);                                    // fixstr
            switch (b)
            {
                case 0xc0: case 0xc2: case 0xc3: return 1;                              // nil, false, true
                case 0xc4: case 0xd9: return 2u + data[offset + 1];                     // bin8, str8
                case 0xc5: case 0xda: return 3u + GetShortSize(data, offset);           // bin16, str16
                case 0xc6: case 0xdb: return 5u + GetIntSize(data, offset);             // bin32, str32
                case 0xc7: return 3u + data[offset + 1];                                // ext8
                case 0xc8: return 4u + GetShortSize(data, offset);                      // ext16
                case 0xc9: return 6u + GetIntSize(data, offset);                        // ext32
                case 0xca: return 5;                                                    // float32
                case 0xcb: return 9;                                                    // float64
                case 0xcc: case 0xd0: return 2;                                         // (u)int8
                case 0xcd: case 0xd1: return 3;                                         // (u)int16
                case 0xce: case 0xd2: return 5;                                         // (u)int32
                case 0xcf: case 0xd3: return 9;                                         // (u)int64
                case 0xd4: return 3; case 0xd5: return 4; case 0xd6: return 6;          // fixext 1, 2, 4
                case 0xd7: return 10; case 0xd8: return 18;                             // fixext 8, 16
                case 0xdc: return GetElementsSize(data, offset, 3, GetShortSize(data, offset));      // array16
                case 0xdd: return GetElementsSize(data, offset, 5, GetIntSize(data, offset));        // array32
                case 0xde: return GetElementsSize(data, offset, 3, 2 * GetShortSize(data, offset));  // map16
                case 0xdf: return GetElementsSize(data, offset, 5, 2 * GetIntSize(data, offset));    // map32
            }
            throw new InvalidDataException("invalid msgpack header " + b);
        }
    }
}
