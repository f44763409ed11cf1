/*
 * Encodes a List<K> as a MessagePack array header carrying the count, followed by each item. The
 * item serializer is resolved once from the Registry when the instance is built.
 */
using System.Collections.Generic;
using System.IO;

namespace almedor.serialization.msgpack
{
    public class ListSerializer<K> : ISerializer<List<K>>
    {
        ISerializer<K> item_serializer = Registry.getSerializer<K>();
        public void Write(Stream dest, List<K> value)
        {
            xsm_headers.WriteArrayHeader(value.Count, dest);
            foreach (K item in value)
                item_serializer.Write(dest, item);
        }

        /// <summary>
        /// The target list must be non-null. It is cleared, and then exactly as many items as the
        /// header states are decoded and appended in order.
        /// </summary>
        public void Read(Stream src, ref List<K> value)
        {
            value.Clear();
            int arraySize = xsm_headers.ReadArrayHeader(src);
            for (int i = 0; i < arraySize; ++i)
            {
                K item = item_serializer.DefaultValue();
                item_serializer.Read(src, ref item);
                value.Add(item);
            }
        }
        public List<K> DefaultValue()
        {
            return new List<K>();
        }
    }
}
