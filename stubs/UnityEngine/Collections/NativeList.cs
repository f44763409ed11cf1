// Stand-in for the Unity package Unity.Collections: NativeList<T>, a growable list in unmanaged memory; AsArray gives a
// NativeArray view of its items, valid until the list grows or is disposed.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public unsafe struct NativeList<T> : IDisposable where T : unmanaged
    {
        T* m_Buffer;
        int m_Length;
        int m_Capacity;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        /// <summary>
        /// The allocator argument is ignored here: memory always comes from Marshal.AllocHGlobal,
        /// while Unity allocates with the given Allocator.
        /// </summary>
        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_Capacity = Math.Max(1, initialCapacity);
            m_Buffer = (T*)Marshal.AllocHGlobal(m_Capacity * sizeof(T));
            m_Length = 0;
        }

        public int Length { get { return m_Length; } }
        public bool IsCreated { get { return m_Buffer != null; } }

        public T this[int index]
        {
            get { Check(index); return m_Buffer[index]; }
            set { Check(index); m_Buffer[index] = value; }
        }

        void Check(int index) { if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + m_Length + "' Length."); }

        public void Add(in T value)
        {
            if (m_Length == m_Capacity)
            {
                m_Capacity *= 2;
                m_Buffer = (T*)Marshal.ReAllocHGlobal((IntPtr)m_Buffer, (IntPtr)(m_Capacity * sizeof(T)));
            }
            m_Buffer[m_Length++] = value;
        }

        public void Clear() { m_Length = 0; }
        public NativeArray<T> AsArray() { return new NativeArray<T>(m_Buffer, m_Length); }
        public T[] ToArray() { return AsArray().ToArray(); }

        public void Dispose()
        {
            if (m_Buffer != null) Marshal.FreeHGlobal((IntPtr)m_Buffer);
            m_Buffer = null;
            m_Length = m_Capacity = 0;
        }
    }
}
