/*
 * Reads and writes a Color as an array of four float channels. A Color32 is read through the same
 * layout and narrowed back afterwards. Each method returns the number of bytes it went through, so
 * callers can add it to their own offset.
 */
using UnityEngine;
using almedor.serialization.msgpack;
using xde_types;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// A colour as an array of its four float channels r, g, b, a.
    /// </summary>
    public static class ColorSerializer
    {
        public static int Size(Color value)
        {
            // This must give exactly the bytes Serialize writes, since callers size the buffer
            // with it; the header is sized for the count of 4 that Serialize writes.
            return xsm_headers.headerSize3(4) + xde_float.size(ref value.r) + xde_float.size(ref value.g) + xde_float.size(ref value.b) + xde_float.size(ref value.a);
        }

        public static int Serialize(byte[] dest, Color value, int offset)
        {
            int start = offset;
            offset += xsm_headers.serializeArrayHeader(dest, 4, offset);
            offset += xde_float.serialize(dest, value.r, offset);
            offset += xde_float.serialize(dest, value.g, offset);
            offset += xde_float.serialize(dest, value.b, offset);
            offset += xde_float.serialize(dest, value.a, offset);
            return offset - start;
        }

        public static int Deserialize(byte[] src, ref Color value, int offset)
        {
            int start = offset;
            int count = 0;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            offset += xde_float.deserialize(src, ref value.r, offset);
            offset += xde_float.deserialize(src, ref value.g, offset);
            offset += xde_float.deserialize(src, ref value.b, offset);
            offset += xde_float.deserialize(src, ref value.a, offset);
            return offset - start;
        }

        public static int Deserialize(byte[] src, ref Color32 value, int offset)
        {
            // Color32 is widened to Color for the shared reader, then narrowed back by Unity's
            // conversion, which clamps each channel to 0..1 and scales by 255, so a stored 1.0 and
            // a stored 2.0 both become 255.
            Color color = value;
            int read = Deserialize(src, ref color, offset);
            value = color;
            return read;
        }
    }
}
