using System;
using System.Collections.Generic;

namespace XRTwin.Data.Binary
{
    /// <summary>
    /// DataChunk are general object representing any kind of
    /// data that will be on the binary.
    /// </summary>
    public class DataChunk
    {
        /// <summary>
        /// Size of the header ( size of <see cref="ChunkHeader"/> )
        /// </summary>
        public uint HeaderSize => ChunkHeader.HEADER_SIZE;
        /// <summary>
        /// Size of the current special header, if one.
        /// </summary>
        public int SpecialHeaderSize => m_specialHeaderSize;
        /// <summary>
        /// Size of all the nested chunks combined.
        /// </summary>
        public uint NestedSize => m_nestedSize;
        /// <summary>
        /// Total size of a data chunk, as well as every nested chunk inside.
        /// </summary>
        public uint TotalSize => HeaderSize + (uint)SpecialHeaderSize + (uint)m_contentSize + NestedSize;
        /// <summary>
        /// The special header, if one.
        /// </summary>
        public ISpecialHeader SpecialHeader
        {
            get
            {
                return m_specialHeader;
            }
            set
            {
                m_specialHeader = value;
                // A null header takes no space; otherwise its Offset is its size in bytes.
                m_specialHeaderSize = m_specialHeader?.Offset ?? 0;
            }
        }
        /// <summary>
        /// The content of the current chunk, without nested ones.
        /// </summary>
        public byte[] Content => m_content;

        /// <summary>
        /// Type of the data chunk.
        /// </summary>
        private readonly ChunkHeader.ChunkType m_type;
        /// <summary>
        /// All the data chunk nested in this one.
        /// </summary>
        private readonly List<DataChunk> m_nestedChunk;
        /// <summary>
        /// Content of the data chunk (without nested chunk).
        /// </summary>
        private readonly byte[] m_content;
        /// <summary>
        /// The special header.
        /// </summary>
        private ISpecialHeader m_specialHeader;
        /// <summary>
        /// The content as a raw data array.
        /// </summary>
        private byte[] m_rawData;
        /// <summary>
        /// Size of all the nested chunks combined.
        /// </summary>
        private uint m_nestedSize;
        /// <summary>
        /// Size of the current special header, if one.
        /// </summary>
        private int m_specialHeaderSize;
        /// <summary>
        /// Content size of the chunk, without nested ones.
        /// </summary>
        private readonly int m_contentSize;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_type">The type of the data chunk.</param>
        /// <param name="p_content">The raw data that need to be represented in this chunk, if one.</param>
        public DataChunk(ChunkHeader.ChunkType p_type, byte[] p_content = null)
        {
            m_type = p_type;
            m_content = p_content;
            m_nestedChunk = new List<DataChunk>();

            m_content = p_content;
            m_contentSize = m_content?.Length ?? 0;
        }

        /// <summary>
        /// Insert a data chunk before the ones already nested.
        /// </summary>
        /// <param name="p_data">The data chunk to insert.</param>
        public void InsertNestChunk(DataChunk p_data)
        {
            m_nestedChunk.Insert(0, p_data);
            // Sizes are added when a chunk is nested, so a child changed later will not update its
            // parent's size.
            m_nestedSize += p_data.TotalSize;
        }
        /// <summary>
        /// Add a data chunk to the nested ones.
        /// </summary>
        /// <param name="p_data">The data chunk to add.</param>
        public void AddNestedChunk(DataChunk p_data)
        {
            m_nestedChunk.Add(p_data);
            m_nestedSize += p_data.TotalSize;
        }

        /// <summary>
        /// Generate the byte array containing the full hierarchy of this data chunk.
        /// </summary>
        /// <param name="p_targetRawData">The target raw data array.</param>
        /// <param name="p_root">The data chunk root of the hierarchy.</param>
        /// <param name="p_offset">An initial offset in p_targetRawData if you wish so. Default to 0.</param>
        public static void GenerateRawData(ref byte[] p_targetRawData, DataChunk p_root, int p_offset = 0)
        {
            // use a stack to be able to save memory, without using a recursive function.
            Stack<DataChunk> dataStack = new Stack<DataChunk>();
            dataStack.Push(p_root);
            // The buffer must be at least p_offset plus the root's TotalSize bytes long.
            uint currentOffset = (uint)p_offset;

            while (dataStack.Count > 0)
            {
                DataChunk currentData = dataStack.Pop();
                // TotalSize covers the header, special header, content and all nested chunks.
                byte[] chunkSize = BitConverter.GetBytes(Convert.ToUInt32(currentData.TotalSize));

                // Generate Chunk Header
                // First two bytes : chunk id
                BitConverter.GetBytes(Convert.ToInt16(currentData.m_type)).CopyTo(p_targetRawData, currentOffset);
                // Next four bytes : chunk size
                chunkSize.CopyTo(p_targetRawData, currentOffset + 2);

                // Generate special header
                currentData.SpecialHeader?.GenerateRaw(ref p_targetRawData, (int)currentOffset + ChunkHeader.HEADER_SIZE);

                // Update offset
                currentOffset += currentData.HeaderSize + (uint)currentData.SpecialHeaderSize;

                // Write content
                if (currentData.m_content != null)
                {
                    // Write content
                    currentData.m_content.CopyTo(p_targetRawData, currentOffset);
                    // Update offset
                    currentOffset += (uint)currentData.m_content.Length;
                }

                // Pushed in reverse order so they pop in the original order, which writes a
                // depth-first, pre-order layout.
                for (int i = currentData.m_nestedChunk.Count - 1; i >= 0; i--)
                {
                    dataStack.Push(currentData.m_nestedChunk[i]);
                }
            }
        }
    }
}
