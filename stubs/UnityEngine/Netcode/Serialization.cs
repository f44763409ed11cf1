// Stand-in for the Unity package Unity.Netcode: the serialization of network data. FastBufferWriter and
// FastBufferReader write and read values in a byte buffer (unmanaged values as their bytes, strings as a length and
// UTF-16 characters, arrays as a count and their items); BufferSerializer runs one NetworkSerialize method either way.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        void SerializeValue(ref string s, bool oneByteChars = false);
        void SerializeValue(ref Vector3 value);
        void SerializeValue(ref Quaternion value);
        void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>;
        void SerializeValue<T>(ref T[] value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>;
        void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new();
        void SerializeValue<T>(ref T[] value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new();
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        readonly TReaderWriter m_Implementation;

        internal BufferSerializer(TReaderWriter implementation) { m_Implementation = implementation; }

        public bool IsReader { get { return m_Implementation.IsReader; } }
        public bool IsWriter { get { return m_Implementation.IsWriter; } }

        public void SerializeValue(ref string s, bool oneByteChars = false) { m_Implementation.SerializeValue(ref s, oneByteChars); }
        public void SerializeValue(ref Vector3 value) { m_Implementation.SerializeValue(ref value); }
        public void SerializeValue(ref Quaternion value) { m_Implementation.SerializeValue(ref value); }
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> { m_Implementation.SerializeValue(ref value, unused); }
        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> { m_Implementation.SerializeValue(ref value, unused); }
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() { m_Implementation.SerializeValue(ref value, unused); }
        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() { m_Implementation.SerializeValue(ref value, unused); }
    }

    public class BufferSerializerWriter : IReaderWriter
    {
        readonly FastBufferWriter m_Writer;
        public BufferSerializerWriter(FastBufferWriter writer) { m_Writer = writer; }
        public bool IsReader { get { return false; } }
        public bool IsWriter { get { return true; } }
        /// <summary>
        /// oneByteChars is ignored here, so each char is written as two bytes. Netcode writes one
        /// byte per char when it is true.
        /// </summary>
        public void SerializeValue(ref string s, bool oneByteChars = false) { m_Writer.WriteValue(s); }
        public void SerializeValue(ref Vector3 value) { m_Writer.WriteValue(value.x); m_Writer.WriteValue(value.y); m_Writer.WriteValue(value.z); }
        public void SerializeValue(ref Quaternion value) { m_Writer.WriteValue(value.x); m_Writer.WriteValue(value.y); m_Writer.WriteValue(value.z); m_Writer.WriteValue(value.w); }
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> { m_Writer.WriteValue(value); }
        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> { m_Writer.WriteValue(value); }
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() { m_Writer.WriteNetworkSerializable(value); }
        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() { m_Writer.WriteValue(value); }
    }

    public class BufferSerializerReader : IReaderWriter
    {
        readonly FastBufferReader m_Reader;
        public BufferSerializerReader(FastBufferReader reader) { m_Reader = reader; }
        public bool IsReader { get { return true; } }
        public bool IsWriter { get { return false; } }
        public void SerializeValue(ref string s, bool oneByteChars = false) { m_Reader.ReadValue(out s); }
        public void SerializeValue(ref Vector3 value) { m_Reader.ReadValue(out value.x); m_Reader.ReadValue(out value.y); m_Reader.ReadValue(out value.z); }
        public void SerializeValue(ref Quaternion value) { m_Reader.ReadValue(out value.x); m_Reader.ReadValue(out value.y); m_Reader.ReadValue(out value.z); m_Reader.ReadValue(out value.w); }
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> { m_Reader.ReadValue(out value); }
        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> { m_Reader.ReadValue(out value); }
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() { m_Reader.ReadNetworkSerializable(out value); }
        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() { m_Reader.ReadNetworkSerializable(out value); }
    }

    public class FastBufferWriter : IDisposable
    {
        public struct ForPrimitives { }
        public struct ForNetworkSerializable { }

        readonly List<byte> m_Buffer;

        /// <summary>
        /// The allocator and maxSize are ignored here, and the list grows with each write, so
        /// writes never run out of room. Netcode's writer has a fixed capacity of size bytes and
        /// can grow only up to maxSize when that is larger.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1) { m_Buffer = new List<byte>(Math.Max(0, size)); }

        public int Length { get { return m_Buffer.Count; } }
        public byte[] ToArray() { return m_Buffer.ToArray(); }
        /// <summary>
        /// Nothing is freed here. Netcode's writer releases the native memory it allocated.
        /// </summary>
        public void Dispose() { }

        public unsafe void WriteValue<T>(T value, ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            byte* l_bytes = (byte*)&value;
            for (int i = 0; i < sizeof(T); i++) m_Buffer.Add(l_bytes[i]);
        }

        public void WriteValue<T>(T[] value, ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            WriteValue(value.Length);
            foreach (T l_item in value) WriteValue(l_item);
        }

        public void WriteValue(string s)
        {
            WriteValue(s == null ? -1 : s.Length);
            if (s != null) foreach (char l_char in s) WriteValue(l_char);
        }

        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable
        {
            value.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
        }

        public void WriteValue<T>(T[] value, ForNetworkSerializable unused = default) where T : INetworkSerializable
        {
            WriteValue(value.Length);
            foreach (T l_item in value) WriteNetworkSerializable(l_item);
        }
    }

    public class FastBufferReader : IDisposable
    {
        readonly byte[] m_Buffer;

        public FastBufferReader(byte[] buffer) { m_Buffer = buffer; }
        public FastBufferReader(FastBufferWriter writer, Allocator allocator) : this(writer.ToArray()) { }

        public int Position { get; private set; }
        public int Length { get { return m_Buffer.Length; } }
        public void Seek(int where) { Position = Math.Max(0, Math.Min(where, Length)); }
        public bool TryBeginRead(int bytes) { return Position + bytes <= Length; }
        public void Dispose() { }

        public unsafe void ReadValue<T>(out T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            if (Position + sizeof(T) > Length) throw new OverflowException("Reading past the end of the buffer.");
            T l_value;
            byte* l_bytes = (byte*)&l_value;
            for (int i = 0; i < sizeof(T); i++) l_bytes[i] = m_Buffer[Position++];
            value = l_value;
        }

        public void ReadValue<T>(out T[] value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
        {
            ReadValue(out int l_count);
            value = new T[l_count];
            for (int i = 0; i < l_count; i++) ReadValue(out value[i]);
        }

        public void ReadValue(out string s)
        {
            ReadValue(out int l_length);
            if (l_length < 0) { s = null; return; }
            var l_chars = new char[l_length];
            for (int i = 0; i < l_length; i++) ReadValue(out l_chars[i]);
            s = new string(l_chars);
        }

        public void ReadNetworkSerializable<T>(out T value) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }

        public void ReadNetworkSerializable<T>(out T[] value) where T : INetworkSerializable, new()
        {
            ReadValue(out int l_count);
            value = new T[l_count];
            for (int i = 0; i < l_count; i++) ReadNetworkSerializable(out value[i]);
        }
    }
}
