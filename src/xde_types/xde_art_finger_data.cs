/*
 * Converts art_finger_data to and from an encoded array of four entries: position, tip_radius,
 * phalanx_length and phalanx_angle, in that order. The static size, serialize and deserialize
 * methods work on a byte array at an offset the caller gives. Each returns the byte count it
 * covered, so a parent serializer can add it to its own running offset. Write and Read produce the
 * same layout over a stream through Registry. default_value and random_value build an instance
 * field by field from each field's own serializer.
 */
using almedor.serialization.msgpack;
namespace xde_types
{
    public class xde_art_finger_data : ISerializer<art_finger_data>
    {
        /// <summary>
        /// Adds the header for four entries to each field's own size, in the same order that
        /// serialize writes the fields.
        /// </summary>
        public static int size(ref art_finger_data _value)
        {
            return 0 + xsm_headers.headerSize3(4) + xde_displacementf.size(ref _value.position) + xde_float.size(ref _value.tip_radius) + xde_vector_float.size(ref _value.phalanx_length) + xde_vector_float.size(ref _value.phalanx_angle);
        }
        /// <summary>
        /// d is the running count of bytes written, so each field lands directly after the one
        /// before it at offset+d; the returned d is the total written.
        /// </summary>
        public static int serialize(byte[] dest, art_finger_data value, int offset)
        {
            int d = 0;
            d += xsm_headers.serializeArrayHeader(dest, 4, offset+d);
            d += xde_displacementf.serialize(dest, value.position, offset+d);
            d += xde_float.serialize(dest, value.tip_radius, offset+d);
            d += xde_vector_float.serialize(dest, value.phalanx_length, offset+d);
            d += xde_vector_float.serialize(dest, value.phalanx_angle, offset+d);
            return d;
        }
        public static int deserialize(byte[] src, ref art_finger_data _value, int offset)
        {
            int d = 0;
            int arrayFields = 0;
            // The field count is read only to move past the header; the four fields are then read
            // in fixed order whatever its value is.
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref arrayFields);
            d += xde_displacementf.deserialize(src, ref _value.position, offset+d);
            d += xde_float.deserialize(src, ref _value.tip_radius, offset+d);
            d += xde_vector_float.deserialize(src, ref _value.phalanx_length, offset+d);
            d += xde_vector_float.deserialize(src, ref _value.phalanx_angle, offset+d);
            return d;
        }
        /// <summary>
        /// Stream form of serialize, keeping the same header count of 4 and the same field order as
        /// the byte-array path.
        /// </summary>
        public void Write(System.IO.Stream dest, art_finger_data value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write<xde.unity.math.Displacement>(dest, value.position);
            Registry.Write<float>(dest, value.tip_radius);
            Registry.Write<vector_float>(dest, value.phalanx_length);
            Registry.Write<vector_float>(dest, value.phalanx_angle);
        }
        public void Read(System.IO.Stream src, ref art_finger_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Displacement>(src, ref value.position);
            Registry.Read<float>(src, ref value.tip_radius);
            Registry.Read<vector_float>(src, ref value.phalanx_length);
            Registry.Read<vector_float>(src, ref value.phalanx_angle);
        }
        /// <summary>
        /// True only when each field's serializer reports a fixed size; the hand serializer then
        /// sizes a finger list as Count times the first finger's size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_displacementf.fixedSize)
                {
                    return false;
                }
                if (!xde_float.fixedSize)
                {
                    return false;
                }
                if (!xde_vector_float.fixedSize)
                {
                    return false;
                }
                if (!xde_vector_float.fixedSize)
                {
                    return false;
                }
                return true;
            }
        }
        public art_finger_data DefaultValue()
        {
            return default_value();
        }
        public static art_finger_data default_value()
        {
            // Every field comes from its serializer's default_value, so the result matches the
            // layout the other methods expect.
            return new art_finger_data{position = xde_displacementf.default_value(), tip_radius = xde_float.default_value(), phalanx_length = xde_vector_float.default_value(), phalanx_angle = xde_vector_float.default_value()};
        }
        public static art_finger_data random_value()
        {
            return new art_finger_data{position = xde_displacementf.random_value(), tip_radius = xde_float.random_value(), phalanx_length = xde_vector_float.random_value(), phalanx_angle = xde_vector_float.random_value()};
        }
    }
}
