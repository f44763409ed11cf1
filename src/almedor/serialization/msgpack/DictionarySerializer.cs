/*
 * Encodes a Dictionary<K, V> as a MessagePack map: a header with the pair count, then each key
 * followed by its value. The serializers for K and V are looked up once from the Registry when the
 * instance is created.
 */
using System.Collections.Generic;
using System.IO;

namespace almedor.serialization.msgpack
{
    public class DictionarySerializer<K, V> : ISerializer<Dictionary<K, V>>
    {
        ISerializer<K> key_serializer = Registry.getSerializer<K>();
        ISerializer<V> value_serializer = Registry.getSerializer<V>();
        public void Write(Stream dest, Dictionary<K, V> value)
        {
            xsm_headers.WriteMapHeader(value.Count, dest);
            foreach (KeyValuePair<K, V> entry in value)
            {
                key_serializer.Write(dest, entry.Key);
                value_serializer.Write(dest, entry.Value);
            }
        }

        /// <summary>
        /// The target must be non-null and is emptied first. Each pair is decoded into fresh
        /// default values, and because assignment uses the indexer, a key repeated in the input
        /// keeps its last value.
        /// </summary>
        public void Read(Stream src, ref Dictionary<K, V> value)
        {
            value.Clear();
            int pairs = xsm_headers.ReadMapHeader(src);
            for (int i = 0; i < pairs; i++)
            {
                K key = key_serializer.DefaultValue();
                V val = value_serializer.DefaultValue();

                key_serializer.Read(src, ref key);
                value_serializer.Read(src, ref val);

                value[key] = val;
            }
        }

        public Dictionary<K, V> DefaultValue()
        {
            return new Dictionary<K, V>();
        }
    }

}
