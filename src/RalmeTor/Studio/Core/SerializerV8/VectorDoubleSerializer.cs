/*
 * Encodes a double array as a msgpack array header followed by each element, and decodes it back.
 * Every method returns the bytes it used, and Size must agree with Serialize so a buffer can be
 * sized before writing. Size and Serialize read value.Length, so value must not be null.
 */
using almedor.serialization.msgpack;
using xde_types;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// An array of doubles as a msgpack array; reading replaces the array with one of the read length.
    /// </summary>
    public static class VectorDoubleSerializer
    {
        public static int Size(double[] value)
        {
            int size = xsm_headers.headerSize3(value.Length);
            for (int i = 0; i < value.Length; i++)
                size += xde_double.size(ref value[i]);
            return size;
        }

        public static int Serialize(byte[] dest, double[] value, int offset)
        {
            int start = offset;
            offset += xsm_headers.serializeArrayHeader(dest, value.Length, offset);
            foreach (double d in value)
                offset += xde_double.serialize(dest, d, offset);
            return offset - start;
        }

        public static int Deserialize(byte[] src, ref double[] value, int offset)
        {
            int start = offset;
            int count = 0;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            // The caller's array is replaced, not filled, so a header count of 0 yields an empty
            // array.
            value = new double[count];
            for (int i = 0; i < count; i++)
                offset += xde_double.deserialize(src, ref value[i], offset);
            return offset - start;
        }
    }
}
