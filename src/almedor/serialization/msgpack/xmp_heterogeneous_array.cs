/*
 * Encodes a HeterogeneousArray by writing an array header and then copying each item's stored
 * bytes verbatim. Decoding copies each encoded element into its own pooled stream without
 * interpreting it.
 */
using System.IO;
using System;

namespace almedor.serialization.msgpack
{
    public class xmp_heterogeneous_array : ISerializer<HeterogeneousArray>
    {
        public void Write(Stream dest, HeterogeneousArray value)
        {
            xsm_headers.WriteArrayHeader(value.Count, dest);
            for (int i = 0; i < value.Count; ++i)
                value.GetSerializedItem(i).WriteTo(dest);
        }

        public void Read(Stream src, ref HeterogeneousArray value)
        {
            value.Clear();
            int array_size = xsm_headers.ReadArrayHeader(src);
            for (int i = 0; i < array_size; ++i)
            {
                MemoryStream temp = MemoryPool.getObject();
                xmp_object.Read(temp, src);
                value.AddSerializedItem(temp);
            }
        }

        public HeterogeneousArray DefaultValue()
        {
            return new HeterogeneousArray();
        }
    }
}
