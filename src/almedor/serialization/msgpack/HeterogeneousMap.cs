/*
 * Maps string keys to values of mixed types, each stored encoded in a pooled MemoryStream. It uses
 * the same encode-on-set, decode-on-get scheme as HeterogeneousArray, and Dispose returns all the
 * streams to the pool.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace almedor.serialization.msgpack
{
    public class HeterogeneousMap : IDisposable
    {
        Dictionary<string, MemoryStream> content = new Dictionary<string, MemoryStream>();
        public HeterogeneousMap()
        {
        }
        public void Clear()
        {
            content.Clear();
        }
        public void Dispose()
        {
            foreach (var p in content)
                MemoryPool.releaseObject(p.Value);
            content.Clear();
        }
        public int Count
        {
            get { return content.Count; }
        }

        /// <summary>
        /// The new value is encoded first; then any old stream for the key is returned to the pool,
        /// and the entry is replaced.
        /// </summary>
        public void SetItem<T>(string key, T value)
        {
            MemoryStream temp = MemoryPool.getObject();
            Registry.Write(temp, value);
            MemoryStream old;
            if (content.TryGetValue(key, out old))
                MemoryPool.releaseObject(old);
            content[key] = temp;
        }

        public T GetItem<T>(string key)
        {
            // An absent key throws KeyNotFoundException. The position is reset so that repeated
            // reads start at the first byte.
            content[key].Position = 0;
            T value = Registry.getSerializer<T>().DefaultValue();
            Registry.Read(content[key], ref value);
            return value;
        }
        public MemoryStream GetSerializedItem(string key)
        {
            return content[key];
        }
        /// <summary>
        /// Uses Dictionary.Add, so a key already present throws ArgumentException. The map takes
        /// over the stream, and Dispose will return it to the pool.
        /// </summary>
        public void AddSerializedItem(string key, MemoryStream data)
        {
            content.Add(key, data);
        }

        public Dictionary<string, MemoryStream>.KeyCollection Keys
        {
            get { return content.Keys; }
        }
    }
}
