// Stand-in for the Unity engine: ComputeBuffer, kept in memory (there is no GPU).
using System;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        byte[] m_Data;
        uint m_Counter;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        /// <summary>
        /// The type argument is ignored and the data lives in a managed byte array, while Unity
        /// allocates a GPU buffer of that type.
        /// </summary>
        public ComputeBuffer(int count, int stride, ComputeBufferType type) { this.count = count; this.stride = stride; m_Data = new byte[count * stride]; }

        public int count { get; }
        public int stride { get; }
        public bool IsValid() { return m_Data != null; }

        public void SetData(Array data) { Buffer.BlockCopy(data, 0, m_Data, 0, Math.Min(Buffer.ByteLength(data), m_Data.Length)); }
        public void SetData<T>(System.Collections.Generic.List<T> data) where T : struct
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            var h = System.Runtime.InteropServices.GCHandle.Alloc(data.ToArray(), System.Runtime.InteropServices.GCHandleType.Pinned);
            try { System.Runtime.InteropServices.Marshal.Copy(h.AddrOfPinnedObject(), m_Data, 0, Math.Min(size * data.Count, m_Data.Length)); }
            finally { h.Free(); }
        }
        public void GetData(Array data) { Buffer.BlockCopy(m_Data, 0, data, 0, Math.Min(Buffer.ByteLength(data), m_Data.Length)); }
        public void SetCounterValue(uint counterValue) { m_Counter = counterValue; }
        public void Release() { m_Data = null; }
        public void Dispose() { Release(); }
    }
}
