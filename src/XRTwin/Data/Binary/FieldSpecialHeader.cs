using System;

namespace XRTwin.Data.Binary
{
    /// <summary>
    /// A special header used to represent a variable / field of a behaviour.
    /// </summary>
    public class FieldSpecialHeader : ISpecialHeader
    {
        public enum FieldType
        {
            NONE,
            STRING, // Size determine by content size of DataChunk
            FLOAT,
            SHORT,
            INT,
            USHORT,
            UINT,
            BOOLEAN,
            VECTOR3,
            COLOR,
            /// <summary>
            /// Shape data is a 40-byte base followed by the line data.
            /// </summary>
            SHAPE, // SHAPE_HEADER + LINES (+ 48 bytes per line).
            OBJECT, // nested
            FIXED_ARRAY, // nested
            DYNAMIC_ARRAY, // nested
            FIXED_COLLECTION,
            DYNAMIC_COLLECTION,
            ENUM,
            ULONG,
            DATETIME, // datetime are expressed in ticks
            UTF8_STRING, // a STRING with a character above 255, its content in UTF-8
        }

        // offsets to get the data out of the buffer.
        public class ShapeOffsets
        {
            public const int TYPE_OFFSET = 0;
            /// <summary>
            /// A ushort at byte 4; bytes 8, 20 and 32 hold the centre, the axis and the radius.
            /// </summary>
            public const int SHAPE_ID_OFFSET = 4; // ushort
            public const int CENTER_OFFSET = 8;
            public const int AXIS_OFFSET = 20;
            public const int RADIUS_OFFSET = 32;
            public const int AMOUNT_OFFSET = 36;
            public const int LINES_OFFSET = 40;
            public const int BASE_SIZE = 40; // without line data
        }

        /// <summary>
        /// Two Int16 values: the field type, then the id.
        /// </summary>
        public const int SIZE = 4;
        private const int TYPE_OFFSET = 0;
        private const int ID_OFFSET = 2;

        /// <summary>
        /// Offset to read the data in the raw data array (== this.SIZE).
        /// </summary>
        public int Offset => SIZE;
        /// <summary>
        /// Id of the variable.
        /// </summary>
        public int Id => m_id;
        /// <summary>
        /// Type of the variable.
        /// </summary>
        public FieldType Type => m_type;

        private FieldType m_type;
        // id of the variable in the behaviour, expressed as a ushort.
        private int m_id;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_type">Type of the variable.</param>
        /// <param name="p_id">Id of the variable in the behaviour.</param>
        public FieldSpecialHeader(FieldType p_type, int p_id)
        {
            m_type = p_type;
            m_id = p_id;
        }

        /// <summary>
        /// Constructor to generate a FieldSpecialHeader from the byte array.
        /// </summary>
        /// <param name="p_rawData">Raw data array to read.</param>
        /// <param name="p_offset">Offset to read from.</param>
        public FieldSpecialHeader(ref byte[] p_rawData, int p_offset = 0)
        {
            ReadRaw(ref p_rawData, p_offset);
        }

        public void GenerateRaw(ref byte[] p_rawData, int p_offset)
        {
            if (p_offset + SIZE > p_rawData.Length)
            {
                throw new Exception("Can't write in buffer given, too small.");
            }

            byte[] typeVal = BitConverter.GetBytes(Convert.ToInt16(m_type));
            // Convert.ToInt16 throws OverflowException for an id above 32767.
            byte[] idVal = BitConverter.GetBytes(Convert.ToInt16(m_id));

            typeVal.CopyTo(p_rawData, p_offset);
            idVal.CopyTo(p_rawData, p_offset + ID_OFFSET);
        }

        public void ReadRaw(ref byte[] p_rawData, int p_offset)
        {
            m_type = (FieldType)BitConverter.ToInt16(p_rawData, p_offset);
            // The id is read back signed, so only 0 to 32767 round-trips unchanged.
            m_id = BitConverter.ToInt16(p_rawData, p_offset + ID_OFFSET);
        }

        public static ushort GetTypeSize(FieldType p_type)
        {
            switch (p_type)
            {
                case FieldType.BOOLEAN:
                    return 1;
                case FieldType.SHORT:
                case FieldType.USHORT:
                    return 2;
                case FieldType.FLOAT:
                case FieldType.INT:
                case FieldType.UINT:
                case FieldType.ENUM:
                    return 4;
                case FieldType.ULONG:
                case FieldType.DATETIME:
                    return 8;
                case FieldType.VECTOR3:
                    return 12; // Vector3 are 3 float, so 12 bytes in total.
                case FieldType.COLOR:
                    return 16;
                // A 0 means a variable or nested size, such as strings, shapes, objects and
                // arrays.
                default:
                    return 0;
            }
        }
    }
}
