/*
 * Encodes a HeterogeneousMap as a MessagePack map whose keys are written as strings and whose
 * values are the stored encoded bytes, copied verbatim. Decoding copies each value's raw bytes
 * into a pooled stream, keyed by the decoded string.
 */
using System.IO;
using System;

namespace almedor.serialization.msgpack
{
    public class xmp_heterogeneous_map : ISerializer<HeterogeneousMap>
    {
        static public bool fixedSize
        {
            get { return false; }
        }


        public void Write(Stream dest, HeterogeneousMap value)
        {
            xsm_headers.WriteMapHeader(value.Count, dest);
            foreach (string k in value.Keys)
            {
                Registry.Write(dest, k);
                value.GetSerializedItem(k).WriteTo(dest);
            }
        }

        public void Read(Stream src, ref HeterogeneousMap value)
        {
            value.Clear();
            int map_size = xsm_headers.ReadMapHeader(src);
            // One string variable is reused for every key, and each Read overwrites it. A key
            // repeated in the input makes AddSerializedItem throw ArgumentException.
            string str = "";
            for (int i = 0; i < map_size; ++i)
            {
                Registry.Read(src, ref str);
                MemoryStream temp = MemoryPool.getObject();
                xmp_object.Read(temp, src);
                value.AddSerializedItem(str, temp);
            }
        }

        public HeterogeneousMap DefaultValue()
        {
            return new HeterogeneousMap();
        }
    }
}
