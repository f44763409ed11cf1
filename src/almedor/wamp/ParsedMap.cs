/*
 * Indexes a MessagePack map in place. setData parses the header and walks the key/value pairs
 * once, recording where each key and each value starts in two parallel arrays. Lookups by key scan
 * the entries in order, decoding each key as a string through Registry, so their cost grows with
 * the map size. The positional readers and GetSerializedValue use the recorded offsets directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using almedor.serialization.msgpack;

namespace almedor.wamp
{
    public class ParsedMap
    {
        uint[] key_idx = new uint[15];
        uint[] value_idx = new uint[15];
        uint size;
        byte[] data;

        public void setData(byte[] array, uint offset)
        {
            data = array;
            // 0xde and 0xdf are the map headers with 2- and 4-byte lengths. Any other byte is read
            // as a fixmap whose entry count is that byte minus 0x80.
            if (array[offset] == 0xde)
            {
                key_idx[0] = offset + 3;
                size = MsgPackObject.GetShortSize(data, offset);
            }
            else if (array[offset] == 0xdf)
            {
                key_idx[0] = offset + 5;
                size = MsgPackObject.GetIntSize(data, offset);
            }
            else
            {
                size = (uint)(array[offset] - 0x80);
                key_idx[0] = offset + 1;
            }
            // Each entry needs at least one byte for its key and one for its value, hence the
            // halved limit.
            if (key_idx[0] > (uint)data.Length || size > ((uint)data.Length - key_idx[0]) / 2)
            {
                throw new InvalidDataException("map size exceeds available data");
            }
            // Unlike ParsedArray, these arrays hold exactly size entries, one per pair. When they
            // grow, only the first key offset, already computed, is carried over.
            if (size > (uint)(key_idx.Length))
            {
                uint size0 = key_idx[0];
                key_idx = new uint[size];
                value_idx = new uint[size];
                key_idx[0] = size0;
            }
            if (size > 0)
            {
                // A value starts where its key ends, and the next key starts where that value
                // ends. For example, 82 a1 61 01 a1 62 02 at offset 0 gives key_idx {1, 4} and
                // value_idx {3, 6}.
                value_idx[0] = key_idx[0] + MsgPackObject.GetSize(data, key_idx[0]);
                if (value_idx[0] > (uint)data.Length)
                {
                    throw new InvalidDataException("map entry exceeds available data");
                }
                if (size > 1)
                {
                    for (uint i = 1; i < size; ++i)
                    {
                        key_idx[i] = value_idx[i - 1] + MsgPackObject.GetSize(data, value_idx[i - 1]);
                        if (key_idx[i] > (uint)data.Length)
                        {
                            throw new InvalidDataException("map entry exceeds available data");
                        }
                        value_idx[i] = key_idx[i] + MsgPackObject.GetSize(data, key_idx[i]);
                        if (value_idx[i] > (uint)data.Length)
                        {
                            throw new InvalidDataException("map entry exceeds available data");
                        }
                    }
                }
            }
        }

        public uint Size
        {
            get { return size; }
        }

        /// <summary>
        /// Returns the value of the first matching key, so with duplicate keys the earliest one
        /// wins. A missing key throws KeyNotFoundException.
        /// </summary>
        public T Read<T>(string key)
        {
            for (uint i = 0; i < size; ++i)
            {
                MemoryStream key_stream = new MemoryStream(data, (int)(key_idx[i]), (int)(data.Length - key_idx[i]));
                string item_key = "";
                Registry.Read(key_stream, ref item_key);
                if (item_key.Equals(key))
                {
                    MemoryStream value_stream = new MemoryStream(data, (int)(value_idx[i]), (int)(data.Length - value_idx[i]));
                    T rv = Registry.DefaultValue<T>();
                    Registry.Read(value_stream, ref rv);
                    return rv;
                }
            }
            throw new KeyNotFoundException(key);
        }

        public void ReadValue<T>(uint idx, ref T value)
        {
            if (idx >= value_idx.Length)
            {
                throw new IndexOutOfRangeException();
            }
            Registry.Read(new MemoryStream(data, (int)(value_idx[(int)idx]), (int)(data.Length - value_idx[(int)idx])), ref value);
        }

        public void ReadKey<T>(uint idx, ref T value)
        {
            if (idx >= key_idx.Length)
            {
                throw new IndexOutOfRangeException();
            }
            Registry.Read(new MemoryStream(data, (int)(key_idx[(int)idx]), (int)(data.Length - key_idx[(int)idx])), ref value);
        }

        public void GetSerializedValue(uint idx, ref byte[] result)
        {
            if (idx >= value_idx.Length)
            {
                throw new IndexOutOfRangeException();
            }
            int offset = (int)(value_idx[(int)idx]);
            int max = data.Length;
            // A value ends where the next key starts, while the last value runs to the end of the
            // buffer, including any bytes after the map. In the example above, value 0 copies one
            // byte from offset 3.
            if (idx < Size - 1)
            {
                max = (int)(key_idx[(int)idx + 1]);
            }
            int size = max - offset;
            // result is reused when it is long enough, so it may be longer than the copied bytes
            // and keep earlier contents past size.
            if (result == null || result.Length < size)
            {
                result = new byte[size];
            }

            System.Buffer.BlockCopy(data, offset, result, 0, size);
        }

        /// <summary>
        /// The same scan as Read, without decoding any value.
        /// </summary>
        public bool ContainsKey(string key)
        {
            for (uint i = 0; i < size; ++i)
            {
                MemoryStream key_stream = new MemoryStream(data, (int)(key_idx[i]), (int)(data.Length - key_idx[i]));
                string item_key = "";
                Registry.Read(key_stream, ref item_key);
                if (item_key.Equals(key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
