/*
 * Stores an entity type as a fixed four-byte header in a byte buffer, either built from a known
 * type or read from raw data.
 */
using System;

namespace XRTwin.Data.Binary
{
    public class EntitySpecialHeader : ISpecialHeader
    {
        public const int SIZE = 4;

        private const int TYPE_OFFSET = 0;

        public int Offset => SIZE;
        public EntityType Type => m_type;

        private EntityType m_type;

        public EntitySpecialHeader(EntityType p_type)
        {
            m_type = p_type;
        }

        public EntitySpecialHeader(ref byte[] p_rawData, int p_offset = 0)
        {
            ReadRaw(ref p_rawData, p_offset);
        }

        public void GenerateRaw(ref byte[] p_rawData, int p_offset)
        {
            // Writes are bounds-checked: a 10-byte buffer accepts offsets 0 through 6.
            if (p_offset + SIZE > p_rawData.Length)
            {
                throw new Exception("Can't write in buffer given, too small.");
            }

            // Byte order follows BitConverter, which uses the machine's endianness.
            BitConverter.GetBytes(Convert.ToInt32(m_type)).CopyTo(p_rawData, p_offset);
        }

        public void ReadRaw(ref byte[] p_rawData, int p_offset)
        {
            // Reads back the four bytes that GenerateRaw writes, in the same byte order.
            m_type = (EntityType)BitConverter.ToInt32(p_rawData, p_offset);
        }
    }
}
