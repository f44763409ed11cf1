/*
 * Holds values of mixed types, each already encoded in its own MemoryStream borrowed from a shared
 * pool. AddItem encodes a value when it is added, and GetItem decodes it on demand with a type the
 * caller chooses, which must match the type used when writing. Dispose hands every stream back to
 * the pool for reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace almedor.serialization.msgpack
{
    internal class MemoryPool
    {
        /// <summary>
        /// The reset action rewinds and truncates a stream when it leaves the pool, so a reused
        /// stream starts empty before an encoder appends to it.
        /// </summary>
        static ObjectPool<MemoryStream> pool = new ObjectPool<MemoryStream>(10, (m) => {
            m.Position = 0;
            m.SetLength(0);
        });
        public static MemoryStream getObject()
        {
            return pool.getObject();
        }
        public static void releaseObject(MemoryStream m)
        {
            pool.releaseObject(m);
        }
    }
    public class HeterogeneousArray : IDisposable
    {
        List<MemoryStream> content = new List<MemoryStream>();

        public HeterogeneousArray()
        {
        }
        /// <summary>
        /// Drops the streams without returning them to the pool, unlike Dispose.
        /// </summary>
        public void Clear()
        {
            content.Clear();
        }

        public void AddItem<T>(T value)
        {
            MemoryStream temp = MemoryPool.getObject();
            Registry.Write(temp, value);
            content.Add(temp);
        }

        public T GetItem<T>(int idx)
        {
            // Rewinding is needed because the stream is left at its end after writing or after a
            // previous read.
            content[idx].Position = 0;
            T value = Registry.getSerializer<T>().DefaultValue();
            Registry.Read(content[idx], ref value);
            return value;
        }
        public MemoryStream GetSerializedItem(int idx)
        {
            return content[idx];
        }
        public void AddSerializedItem(MemoryStream data)
        {
            content.Add(data);
        }
        public int Count
        {
            get { return content.Count; }
        }

        public void Dispose()
        {
            foreach (var item in content)
                MemoryPool.releaseObject(item);
            content.Clear();
        }
    }
}
