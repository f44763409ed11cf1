// Stand-in for the Unity package Unity.Collections: NativeArray<T>, a fixed-size buffer in unmanaged memory that native
// code can write through its pointer (GetUnsafePtr). An array made by its constructor owns its memory until Dispose;
// one handed out by a mesh data view (GetVertexData, GetIndexData) points into that data and owns nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        internal void* m_Buffer;
        int m_Length;
        bool m_Owned;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            m_Buffer = (void*)Marshal.AllocHGlobal(Math.Max(1, length * sizeof(T)));
            m_Length = length;
            m_Owned = true;
            if (options == NativeArrayOptions.ClearMemory) for (int i = 0; i < length * sizeof(T); i++) ((byte*)m_Buffer)[i] = 0;
        }

        internal NativeArray(void* buffer, int length) { m_Buffer = buffer; m_Length = length; m_Owned = false; }

        public int Length { get { return m_Length; } }
        public bool IsCreated { get { return m_Buffer != null; } }

        public T this[int index]
        {
            get { Check(index); return ((T*)m_Buffer)[index]; }
            set { Check(index); ((T*)m_Buffer)[index] = value; }
        }

        void Check(int index) { if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + m_Length + "' Length."); }

        /// <summary>A view of count items from start; it owns nothing.</summary>
        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > m_Length) throw new ArgumentOutOfRangeException(nameof(start));
            return new NativeArray<T>((T*)m_Buffer + start, length);
        }

        /// <summary>The same bytes seen as items of another type of the same size.</summary>
        public NativeArray<U> Reinterpret<U>() where U : unmanaged
        {
            if (sizeof(U) != sizeof(T)) throw new InvalidOperationException("Types of different sizes.");
            return new NativeArray<U>(m_Buffer, m_Length);
        }

        public void CopyFrom(NativeArray<T> array)
        {
            if (array.Length != m_Length) throw new ArgumentException("Arrays of different lengths.");
            for (int i = 0; i < m_Length; i++) ((T*)m_Buffer)[i] = ((T*)array.m_Buffer)[i];
        }

        public T[] ToArray() { var a = new T[m_Length]; for (int i = 0; i < m_Length; i++) a[i] = ((T*)m_Buffer)[i]; return a; }

        public void Dispose()
        {
            if (m_Owned && m_Buffer != null) Marshal.FreeHGlobal((IntPtr)m_Buffer);
            m_Buffer = null;
            m_Length = 0;
        }

        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < m_Length; i++) yield return this[i]; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : unmanaged { return nativeArray.m_Buffer; }
    }
}
