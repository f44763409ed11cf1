/*
 * Defines optitrack_body_data, which holds a tracked body's id, its mean error and its position.
 * xde_optitrack_body_data encodes it as a three-entry array in that field order. size, serialize
 * and deserialize work on a byte array at a given offset and return the bytes covered, so the
 * frame serializer can place one body after another. Write and Read do the same over a stream
 * through Registry.
 */
using System;
using almedor.serialization.msgpack;
namespace xde_types
{
    public class optitrack_body_data
    {
        public int body_id;
        public float mean_error;
        public xde.unity.math.Displacement position;
        public override bool Equals(object d)
        {
            // Null or another type gives false; otherwise all three fields must match by their own
            // Equals.
            return d is optitrack_body_data && this.body_id.Equals(((optitrack_body_data)d).body_id) && this.mean_error.Equals(((optitrack_body_data)d).mean_error) && this.position.Equals(((optitrack_body_data)d).position);
        }
        public override int GetHashCode()
        {
            return 0 ^ body_id.GetHashCode() ^ mean_error.GetHashCode() ^ position.GetHashCode();
        }
        public static bool operator==(optitrack_body_data l, optitrack_body_data r)
        {
            // The object casts make these null checks plain reference tests rather than calls to
            // this operator.
            if (l as object == null)
                return r as object == null;
            if (r as object == null)
                return false;
            return true && l.body_id == r.body_id && l.mean_error == r.mean_error && l.position == r.position;
        }
        public static bool operator!=(optitrack_body_data l, optitrack_body_data r)
        {
            return !(l == r);
        }
    }
    public class xde_optitrack_body_data : ISerializer<optitrack_body_data>
    {
        public static int size(ref optitrack_body_data _value)
        {
            // A three-entry header plus each field's size; there is no list, so the total is the
            // same for every body whenever all three field serializers are fixed-size.
            return 0 + xsm_headers.headerSize3(3) + xde_int.size(ref _value.body_id) + xde_float.size(ref _value.mean_error) + xde_displacementf.size(ref _value.position);
        }
        public static int serialize(byte[] dest, optitrack_body_data value, int offset)
        {
            int d = 0;
            // The 3 and the field order here must match deserialize, Write and Read.
            d += xsm_headers.serializeArrayHeader(dest, 3, offset+d);
            d += xde_int.serialize(dest, value.body_id, offset+d);
            d += xde_float.serialize(dest, value.mean_error, offset+d);
            d += xde_displacementf.serialize(dest, value.position, offset+d);
            return d;
        }
        public static int deserialize(byte[] src, ref optitrack_body_data _value, int offset)
        {
            int d = 0;
            int arrayFields = 0;
            // arrayFields is only read past; the three fields follow in fixed order.
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref arrayFields);
            // The caller's body must be non-null, since its fields are written through ref.
            d += xde_int.deserialize(src, ref _value.body_id, offset+d);
            d += xde_float.deserialize(src, ref _value.mean_error, offset+d);
            d += xde_displacementf.deserialize(src, ref _value.position, offset+d);
            return d;
        }
        public void Write(System.IO.Stream dest, optitrack_body_data value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<int>(dest, value.body_id);
            Registry.Write<float>(dest, value.mean_error);
            Registry.Write<xde.unity.math.Displacement>(dest, value.position);
        }
        public void Read(System.IO.Stream src, ref optitrack_body_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.body_id);
            Registry.Read<float>(src, ref value.mean_error);
            Registry.Read<xde.unity.math.Displacement>(src, ref value.position);
        }
        /// <summary>
        /// True only if the int, float and displacement serializers are all fixed-size. The frame
        /// serializer then sizes a body list as Count times the first body's size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_int.fixedSize)
                {
                    return false;
                }
                if (!xde_float.fixedSize)
                {
                    return false;
                }
                if (!xde_displacementf.fixedSize)
                {
                    return false;
                }
                return true;
            }
        }
        public optitrack_body_data DefaultValue()
        {
            return default_value();
        }
        public static optitrack_body_data default_value()
        {
            // Every field comes from its serializer's default_value.
            return new optitrack_body_data{body_id = xde_int.default_value(), mean_error = xde_float.default_value(), position = xde_displacementf.default_value()};
        }
        public static optitrack_body_data random_value()
        {
            return new optitrack_body_data{body_id = xde_int.random_value(), mean_error = xde_float.random_value(), position = xde_displacementf.random_value()};
        }
    }
}
