/*
 * Serializes a distance value as a three-element array holding the float gap and the two points
 * point_1 and point_2, in that order. Sizing, buffer writes, buffer reads and stream writes and
 * reads all follow that same order. Each buffer method advances by the bytes its parts report, so
 * the methods return the total length handled.
 */
using almedor.serialization.msgpack; 
using System.IO; 
namespace xde_types.core
{
    ///<summary>
    ///  This type describes a distance vector between two bodies and its norm.
    ///</summary>
    public class xde_distance : ISerializer<distance>
    {
        /// <summary>
        /// Adds the header size for 3 to the sizes of gap and both points, giving the space
        /// serialize needs from offset.
        /// </summary>
        public static int size(ref distance _value)
        {
            int __ret = 0;
            {
                const int __count = 3;

                __ret += xsm_headers.headerSize3(__count);
                __ret += xde_float.size(ref _value.gap);
                __ret += xde_vector3f.size(ref _value.point_1);
                __ret += xde_vector3f.size(ref _value.point_2);
            }
            return __ret;
        }
        /// <summary>
        /// Writes the fields back to back. For example, at offset 0 with a 1-byte header, gap
        /// starts at 1 and point_1 starts right after gap's bytes.
        /// </summary>
        public static int serialize(byte[] dest, distance value, int offset)
        {
            int __ret = 0;
            {
                const int __count = 3;

                var header_size = xsm_headers.serializeArrayHeader(dest, __count, offset + __ret);
                __ret += header_size;
                __ret += xde_float.serialize(dest, value.gap, offset + __ret);
                __ret += xde_vector3f.serialize(dest, value.point_1, offset + __ret);
                __ret += xde_vector3f.serialize(dest, value.point_2, offset + __ret);
            }
            return __ret;
        }
        /// <summary>
        /// Reads gap, then point_1, then point_2 by ref into the given value and returns the bytes
        /// consumed, so a caller can continue reading after it.
        /// </summary>
        public static int deserialize(byte[] src, ref distance _value, int offset)
        {
            int __ret = 0;
            {
                var __temp_count = 0;
                var header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __temp_count);
                __ret += header_size;
                __ret += xde_float.deserialize(src, ref _value.gap, offset + __ret);
                __ret += xde_vector3f.deserialize(src, ref _value.point_1, offset + __ret);
                __ret += xde_vector3f.deserialize(src, ref _value.point_2, offset + __ret);
            }
            return __ret;
        }
        /// <summary>
        /// True only when the float and vector3f serializers are both fixed; then every distance
        /// encodes to the same length.
        /// </summary>
        public static bool fixedSize { get { if (!xde_float.fixedSize) {return false;}
        if (!xde_vector3f.fixedSize) {return false;}
        if (!xde_vector3f.fixedSize) {return false;}
        return true; } }
        /// <summary>
        /// Each part comes from its own serializer's default.
        /// </summary>
        public static distance default_value()
        {
            return new distance{ gap = xde_float.default_value(), point_1 = xde_vector3f.default_value(), point_2 = xde_vector3f.default_value() };
        }
        public static distance random_value()
        {
            return new distance{ gap = xde_float.random_value(), point_1 = xde_vector3f.random_value(), point_2 = xde_vector3f.random_value() };
        }

        /// <summary>
        /// Writes a 3-count header and then each part through Registry, in the same order as
        /// serialize.
        /// </summary>
        public void Write(Stream dest, distance value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write(dest, value.gap);
            Registry.Write(dest, value.point_1);
            Registry.Write(dest, value.point_2);
        }

        /// <summary>
        /// Reads the header without using it, then each part in write order.
        /// </summary>
        public void Read(Stream src, ref distance value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.gap);
            Registry.Read(src, ref value.point_1);
            Registry.Read(src, ref value.point_2);
        }
        public distance DefaultValue()=> default_value();
    }
}
