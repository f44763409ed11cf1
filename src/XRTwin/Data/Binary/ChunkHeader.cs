using System;

namespace XRTwin.Data.Binary
{
    public struct ChunkHeader
    {
        /// <summary>
        /// The type of chunk that will be followed in buffer.
        /// </summary>
        public enum ChunkType
        {
            METADATA = 0xBD,
            ENTITY = 0xFE,
            BEHAVIOUR = 0xED,
            FIELD = 0xDC,
        }

        public class WrongChunkTypeException : Exception
        {
            public WrongChunkTypeException(ChunkType p_givenType, ChunkType p_exceptedType) :
                base($"Wrong chunk type encountered. Expected {p_exceptedType} and got {p_givenType}.") { }
        }

        /// <summary>
        /// Layout: an Int16 type at byte 0, then a UInt32 total size at byte 2, in BitConverter's
        /// native byte order.
        /// </summary>
        public const int HEADER_SIZE = 6; // ( 2 (type) + 4 (total size) )
        public const int CHUNKTYPE_OFFSET = 0;
        public const int SIZE_OFFSET = 2;

        /// <summary>
        /// The chunk type, contained in the first two bytes of the header
        /// </summary>
        public ChunkType Type { get; private set; }
        /// <summary>
        /// The total size of the chunk ( header + content + sub chunks ) contained in the last four bytes of the header.
        /// </summary>
        public uint Size { get; private set; }
        /// <summary>
        /// The content offset of the chunk. 
        /// The header being the first thing to be write on buffer, content cannot start before the end of the header.
        /// </summary>
        public int Offset => HEADER_SIZE;

        private ChunkHeader(ChunkType p_type, uint p_size)
        {
            Type = p_type;
            Size = p_size;
        }

        /// <summary>
        /// Load the chunk header from a buffer starting from index 0.
        /// </summary>
        /// <param name="p_raw">The buffer to read from.</param>
        /// <param name="p_offset">An optional offset to use in the buffer.</param>
        public static ChunkHeader Load(ref byte[] p_raw, int p_offset = 0)
        {
            // The value is not checked against the enum, so unknown types load as they are.
            ChunkType type = (ChunkType)BitConverter.ToInt16(p_raw, p_offset);
            uint size = BitConverter.ToUInt32(p_raw, p_offset + SIZE_OFFSET);

            return new ChunkHeader(type, size);
        }
    }
}
