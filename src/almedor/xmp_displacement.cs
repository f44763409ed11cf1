/*
 * Serializes the Displacement and Displacementd types, each a rotation with x, y, z, w and a
 * position with x, y, z, in float and double precision. Each encoding is a defined151 marker byte
 * followed by the seven components in a fixed order: rotation x, y, z, w, then position x, y, z.
 * The buffer methods call xmp_float or xmp_double directly and return the bytes used, while the
 * stream methods route each component through Registry. Readers skip the marker byte without
 * checking it, so all four methods of a class must keep the component order identical.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    public class xmp_displacementf : ISerializer<xde.unity.math.Displacement>
    {
        public static bool fixedSize { get { return true; } }

        /// <summary>
        /// The fixed 36 must equal what serialize returns: the marker byte plus 35 bytes for the
        /// seven floats.
        /// </summary>
        public static int size(ref xde.unity.math.Displacement value) { return 36; }

        /// <summary>
        /// dest must have 36 bytes free from offset; o advances by each float's returned length, so
        /// the components sit back to back.
        /// </summary>
        public static int serialize(byte[] dest, xde.unity.math.Displacement value, int offset)
        {
            dest[offset] = (byte)xmp.defined151;
            int o = 1;

            o += xmp_float.serialize(dest, value.rotation.x, offset + o);
            o += xmp_float.serialize(dest, value.rotation.y, offset + o);
            o += xmp_float.serialize(dest, value.rotation.z, offset + o);
            o += xmp_float.serialize(dest, value.rotation.w, offset + o);
            o += xmp_float.serialize(dest, value.position.x, offset + o);
            o += xmp_float.serialize(dest, value.position.y, offset + o);
            o += xmp_float.serialize(dest, value.position.z, offset + o);
            return o;
        }

        public void Write(Stream dest, xde.unity.math.Displacement value) 
        {
            // The marker goes first so the byte layout matches serialize; Read and deserialize
            // step over it.
            dest.WriteByte((byte)xmp.defined151);
            Registry.Write(dest, value.rotation.x);
            Registry.Write(dest, value.rotation.y);
            Registry.Write(dest, value.rotation.z);
            Registry.Write(dest, value.rotation.w);
            Registry.Write(dest, value.position.x);
            Registry.Write(dest, value.position.y);
            Registry.Write(dest, value.position.z);
        }

        public void Read(Stream src, ref xde.unity.math.Displacement value) 
        {
            // The first byte is consumed as the marker without being compared to defined151.
            src.ReadByte();
            Registry.Read(src, ref value.rotation.x);
            Registry.Read(src, ref value.rotation.y);
            Registry.Read(src, ref value.rotation.z);
            Registry.Read(src, ref value.rotation.w);
            Registry.Read(src, ref value.position.x);
            Registry.Read(src, ref value.position.y);
            Registry.Read(src, ref value.position.z);
        }

        /// <summary>
        /// o starts at 1 to step over the marker at offset, which is not checked; each float is
        /// decoded into tmp and then copied into its component.
        /// </summary>
        public static int deserialize(byte[] src, ref xde.unity.math.Displacement value, int offset)
        {
            float tmp = 0f;
            int o = 1;
            o += xmp_float.deserialize(src, ref tmp, offset + o);  
            value.rotation.x = tmp;          
            o += xmp_float.deserialize(src, ref tmp, offset + o);  
            value.rotation.y = tmp;          
            o += xmp_float.deserialize(src, ref tmp, offset + o);  
            value.rotation.z = tmp;          
            o += xmp_float.deserialize(src, ref tmp, offset + o);  
            value.rotation.w = tmp;          
            o += xmp_float.deserialize(src, ref tmp, offset + o); 
            value.position.x = tmp;           
            o += xmp_float.deserialize(src, ref tmp, offset + o); 
            value.position.y = tmp;           
            o += xmp_float.deserialize(src, ref tmp, offset + o); 
            value.position.z = tmp;
            
            return o;
        }
        /// <summary>
        /// Uses Displacement.identity, while the double form below builds its quaternion (0,0,0,1)
        /// explicitly.
        /// </summary>
        public xde.unity.math.Displacement DefaultValue() { return xde.unity.math.Displacement.identity; }
    }

    public class xmp_displacementd : ISerializer<xde.unity.math.Displacementd>
    {
        public static bool fixedSize { get { return true; } }

        /// <summary>
        /// As in the float form, 64 must equal serialize's return: one marker byte plus 63 bytes
        /// for the seven doubles.
        /// </summary>
        public static int size(ref xde.unity.math.Displacementd value) { return 64; }

        public static int serialize(byte[] dest, xde.unity.math.Displacementd v, int offset)
        {
            dest[offset] = (byte)xmp.defined151;
            int o = 1;
            o += xmp_double.serialize(dest, v.rotation.x, offset + o);
            o += xmp_double.serialize(dest, v.rotation.y, offset + o);
            o += xmp_double.serialize(dest, v.rotation.z, offset + o);
            o += xmp_double.serialize(dest, v.rotation.w, offset + o);
            o += xmp_double.serialize(dest, v.position.x, offset + o);
            o += xmp_double.serialize(dest, v.position.y, offset + o);
            o += xmp_double.serialize(dest, v.position.z, offset + o);
            return o;
        }

        /// <summary>
        /// o starts past the unchecked marker, and the doubles decode straight into the fields of v
        /// through ref, in the order serialize wrote them.
        /// </summary>
        public static int deserialize(byte[] src, ref xde.unity.math.Displacementd v, int offset)
        {
            int o = 1;
            o += xmp_double.deserialize(src, ref v.rotation.x, offset + o);
            o += xmp_double.deserialize(src, ref v.rotation.y, offset + o);
            o += xmp_double.deserialize(src, ref v.rotation.z, offset + o);
            o += xmp_double.deserialize(src, ref v.rotation.w, offset + o);
            o += xmp_double.deserialize(src, ref v.position.x, offset + o);
            o += xmp_double.deserialize(src, ref v.position.y, offset + o);
            o += xmp_double.deserialize(src, ref v.position.z, offset + o);
            return o;
        }

        public void Write(Stream dest, xde.unity.math.Displacementd v) 
        {
            dest.WriteByte((byte)xmp.defined151);
            Registry.Write(dest, v.rotation.x);
            Registry.Write(dest, v.rotation.y);
            Registry.Write(dest, v.rotation.z);
            Registry.Write(dest, v.rotation.w);
            Registry.Write(dest, v.position.x);
            Registry.Write(dest, v.position.y);
            Registry.Write(dest, v.position.z);
        }

        public void Read(Stream src, ref xde.unity.math.Displacementd value) 
        {
            // Discards the marker byte, as the float Read does.
            src.ReadByte();
            Registry.Read(src, ref value.rotation.x);
            Registry.Read(src, ref value.rotation.y);
            Registry.Read(src, ref value.rotation.z);
            Registry.Read(src, ref value.rotation.w);
            Registry.Read(src, ref value.position.x);
            Registry.Read(src, ref value.position.y);
            Registry.Read(src, ref value.position.z);
        }

        /// <summary>
        /// The quaternion (0,0,0,1) is the no-rotation quaternion, and position is a
        /// default-constructed Vector3d.
        /// </summary>
        public xde.unity.math.Displacementd DefaultValue() 
        {
            return new xde.unity.math.Displacementd() 
            {   rotation=new xde.unity.math.Quaterniond(0,0,0,1), 
                position=new xde.unity.math.Vector3d() 
            };
        }
    }
} 
} 
}
