/*
 * Writes a Transform's local pose into a msgpack byte buffer and reads it back onto a Transform.
 * Size, Serialize and Deserialize share one layout: an array header counting 2 or 3, then
 * position, rotation and, for a count of 3, scale. Each returns the bytes it used, so the caller
 * can advance its offset by that amount. The writer chooses the scale element through its flag,
 * while the reader chooses it from the header count, so no flag travels with the record.
 */
using UnityEngine;
using almedor.serialization.msgpack;
using xde_types;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// A local pose as an array of position and rotation, with the scale as a third element when
    /// asked; reading applies what the array holds. No transform writes the identity and reads into
    /// nothing.
    /// </summary>
    public static class TransformSerializer
    {
        public static int Size(Transform value, bool scale)
        {
            // The same fallbacks as Serialize stand in for a null transform, so the size computed
            // here matches the bytes that method writes.
            Vector3 p = value != null ? value.localPosition : Vector3.zero;
            Quaternion q = value != null ? value.localRotation : Quaternion.identity;
            Vector3 s = value != null ? value.localScale : Vector3.one;
            return xsm_headers.headerSize3(scale ? 3 : 2) + xde_vector3f.size(ref p) + xde_quaternionf.size(ref q) + (scale ? xde_vector3f.size(ref s) : 0);
        }

        public static int Serialize(byte[] dest, Transform value, int offset, bool scale)
        {
            int start = offset;
            offset += xsm_headers.serializeArrayHeader(dest, scale ? 3 : 2, offset);
            offset += xde_vector3f.serialize(dest, value != null ? value.localPosition : Vector3.zero, offset);
            offset += xde_quaternionf.serialize(dest, value != null ? value.localRotation : Quaternion.identity, offset);
            if (scale)
                offset += xde_vector3f.serialize(dest, value != null ? value.localScale : Vector3.one, offset);
            return offset - start;
        }

        public static int Deserialize(byte[] src, Transform value, int offset)
        {
            int start = offset;
            int count = 0;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            // Values are read into locals first, so the offset moves past the whole record even
            // when value is null.
            Vector3 p = Vector3.zero, s = Vector3.one;
            Quaternion q = Quaternion.identity;
            offset += xde_vector3f.deserialize(src, ref p, offset);
            offset += xde_quaternionf.deserialize(src, ref q, offset);
            // A 2-element record carries no scale, and the transform then keeps its current local
            // scale.
            if (count > 2)
                offset += xde_vector3f.deserialize(src, ref s, offset);
            if (value != null)
            {
                value.localPosition = p;
                value.localRotation = q;
                if (count > 2)
                    value.localScale = s;
            }
            return offset - start;
        }
    }
}
