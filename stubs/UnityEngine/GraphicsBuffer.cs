// Stand-in for the Unity engine: GraphicsBuffer, its bytes kept in memory (there is no GPU).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed class GraphicsBuffer
    {
        public enum Target { Vertex = 1 }

        readonly byte[] m_Data;

        public GraphicsBuffer(Target target, int count, int stride) { this.count = count; this.stride = stride; m_Data = new byte[count * stride]; }

        public int count { get; }
        public int stride { get; }

        public void SetData(Array data) { Buffer.BlockCopy(data, 0, m_Data, 0, Math.Min(Buffer.ByteLength(data), m_Data.Length)); }
        /// <summary>count elements of the array's type, from element computeBufferStartIndex of the buffer to element managedBufferStartIndex of the array.</summary>
        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            int size = Marshal.SizeOf(data.GetType().GetElementType());
            Buffer.BlockCopy(m_Data, computeBufferStartIndex * size, data, managedBufferStartIndex * size, count * size);
        }
    }
}
