/*
 * Converts Unity and xde math values to MessagePack arrays and back, in two forms per type. The
 * static serialize and deserialize work on a byte array at an offset, chaining xsm_headers for the
 * array header and xmp_float or xmp_double for each component, and return the bytes written or
 * consumed. The instance Write and Read implement ISerializer over a stream, writing the same
 * header and passing each component to Registry. Types with an f suffix or none use float32
 * components, their d counterparts float64, which is why the size of each pair differs.
 */
using System.IO;

namespace almedor {
namespace serialization {
namespace msgpack {
    // Vectors, quaternions, twists and wrenches are written as a fixed array of their components,
    // each a float32 or a float64: x, y(, z(, w)); angular then linear velocity; torque then force.
    // deserialize reads any array header and accepts float32 or float64 for each component, as
    // xmp_float and xmp_double do.
    public class xmp_vector2f : ISerializer<UnityEngine.Vector2>
    {
        /// <summary>
        /// size never looks at its argument and returns one constant, which is what fixedSize
        /// reports; an encoding that varied with the value would need both changed together.
        /// </summary>
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 11 is one fixarray header byte for two elements plus two float32 components of 5 bytes
        /// each (the 0xca marker and 4 data bytes).
        /// </summary>
        public static int size(ref UnityEngine.Vector2 value) { return 11; }
        public static int serialize(byte[] dest, UnityEngine.Vector2 v, int offset)
        {
            // o is the running count of bytes written since offset: each helper returns its own
            // length, so offset + o is the next free index and the final o is the total the caller
            // advances by.
            int o = xsm_headers.serializeArrayHeader(dest, 2, offset);
            o += xmp_float.serialize(dest, v.x, offset + o);
            o += xmp_float.serialize(dest, v.y, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref UnityEngine.Vector2 v, int offset)
        {
            int n = 0;
            // Mirrors serialize: o starts past the array header and grows with each component
            // read, x before y; the return value is the bytes consumed, letting a caller step to
            // the next object in src.
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            o += xmp_float.deserialize(src, ref v.x, offset + o);
            o += xmp_float.deserialize(src, ref v.y, offset + o);
            return o;
        }
        /// <summary>
        /// Stream counterpart of serialize with no offsets: the stream position moves with each
        /// write, and each component goes through Registry instead of xmp_float.
        /// </summary>
        public void Write(Stream dest, UnityEngine.Vector2 v)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write(dest, v.x);
            Registry.Write(dest, v.y);
        }
        public void Read(Stream src, ref UnityEngine.Vector2 v)
        {
            // The read order must stay x then y, as Write produces it; swapping the two lines
            // would exchange the components without any error.
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref v.x);
            Registry.Read(src, ref v.y);
        }
        /// <summary>
        /// A read starts from the zero vector, and both components are then overwritten.
        /// </summary>
        public UnityEngine.Vector2 DefaultValue() { return UnityEngine.Vector2.zero; }
    }
    public class xmp_vector2d : ISerializer<xde.unity.math.Vector2d>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 19 is one header byte plus two float64 components of 9 bytes each (the 0xcb marker and 8
        /// data bytes).
        /// </summary>
        public static int size(ref xde.unity.math.Vector2d value) { return 19; }
        public static int serialize(byte[] dest, xde.unity.math.Vector2d v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 2, offset);
            // Same two-element layout as xmp_vector2f but through xmp_double, so components keep
            // double precision; the result is 19 when each double takes 9 bytes.
            o += xmp_double.serialize(dest, v.x, offset + o);
            o += xmp_double.serialize(dest, v.y, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Vector2d v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            // Each xmp_double.deserialize returns the bytes it consumed, so o lands after y
            // holding the total read.
            o += xmp_double.deserialize(src, ref v.x, offset + o);
            o += xmp_double.deserialize(src, ref v.y, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Vector2d v)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            // The component order matches serialize: x then y, after a two-element header.
            Registry.Write(dest, v.x);
            Registry.Write(dest, v.y);
        }
        public void Read(Stream src, ref xde.unity.math.Vector2d v)
        {
            xsm_headers.ReadArrayHeader(src);
            // Must read in Write's order, x then y.
            Registry.Read(src, ref v.x);
            Registry.Read(src, ref v.y);
        }
        public xde.unity.math.Vector2d DefaultValue() { return new xde.unity.math.Vector2d(); }
    }
    public class xmp_vector3f : ISerializer<UnityEngine.Vector3>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 16 is one header byte plus three 5-byte float32 components.
        /// </summary>
        public static int size(ref UnityEngine.Vector3 value) { return 16; }
        public static int serialize(byte[] dest, UnityEngine.Vector3 v, int offset)
        {
            // A header for three elements, then x, y, z in that order; any reader of these bytes
            // must expect the same order.
            int o = xsm_headers.serializeArrayHeader(dest, 3, offset);
            o += xmp_float.serialize(dest, v.x, offset + o);
            o += xmp_float.serialize(dest, v.y, offset + o);
            o += xmp_float.serialize(dest, v.z, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref UnityEngine.Vector3 v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            // offset + o first skips the header bytes, so the first component read starts right
            // after the header whatever its length.
            o += xmp_float.deserialize(src, ref v.x, offset + o);
            o += xmp_float.deserialize(src, ref v.y, offset + o);
            o += xmp_float.deserialize(src, ref v.z, offset + o);
            return o;
        }
        public void Write(Stream dest, UnityEngine.Vector3 v)
        {
            // The stream layout follows serialize: a count of 3, then x, y, z.
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write(dest, v.x);
            Registry.Write(dest, v.y);
            Registry.Write(dest, v.z);
        }
        public void Read(Stream src, ref UnityEngine.Vector3 v)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref v.x);
            Registry.Read(src, ref v.y);
            Registry.Read(src, ref v.z);
        }
        /// <summary>
        /// Read fills every component, so the zero vector is only the starting point.
        /// </summary>
        public UnityEngine.Vector3 DefaultValue() { return UnityEngine.Vector3.zero; }
    }
    public class xmp_vector3d : ISerializer<xde.unity.math.Vector3d>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 28 is one header byte plus three 9-byte float64 components.
        /// </summary>
        public static int size(ref xde.unity.math.Vector3d value) { return 28; }
        public static int serialize(byte[] dest, xde.unity.math.Vector3d v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 3, offset);
            // Each double is written through xmp_double; o adds up to the total bytes, 28 when
            // every component is a 9-byte float64.
            o += xmp_double.serialize(dest, v.x, offset + o);
            o += xmp_double.serialize(dest, v.y, offset + o);
            o += xmp_double.serialize(dest, v.z, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Vector3d v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            o += xmp_double.deserialize(src, ref v.x, offset + o);
            o += xmp_double.deserialize(src, ref v.y, offset + o);
            o += xmp_double.deserialize(src, ref v.z, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Vector3d v)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write(dest, v.x);
            Registry.Write(dest, v.y);
            Registry.Write(dest, v.z);
        }
        public void Read(Stream src, ref xde.unity.math.Vector3d v)
        {
            xsm_headers.ReadArrayHeader(src);
            // Reads back x, y, z in Write's order.
            Registry.Read(src, ref v.x);
            Registry.Read(src, ref v.y);
            Registry.Read(src, ref v.z);
        }
        public xde.unity.math.Vector3d DefaultValue() { return new xde.unity.math.Vector3d(); }
    }
    public class xmp_quaternionf : ISerializer<UnityEngine.Quaternion>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 21 is one header byte plus four 5-byte float32 components.
        /// </summary>
        public static int size(ref UnityEngine.Quaternion value) { return 21; }
        public static int serialize(byte[] dest, UnityEngine.Quaternion v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 4, offset);
            // Components go out as x, y, z, w with w last; a consumer expecting w first would
            // decode a different rotation.
            o += xmp_float.serialize(dest, v.x, offset + o);
            o += xmp_float.serialize(dest, v.y, offset + o);
            o += xmp_float.serialize(dest, v.z, offset + o);
            o += xmp_float.serialize(dest, v.w, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref UnityEngine.Quaternion v, int offset)
        {
            int n = 0;
            // The four components are read straight into the quaternion's fields through ref, in
            // the same x, y, z, w order.
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            o += xmp_float.deserialize(src, ref v.x, offset + o);
            o += xmp_float.deserialize(src, ref v.y, offset + o);
            o += xmp_float.deserialize(src, ref v.z, offset + o);
            o += xmp_float.deserialize(src, ref v.w, offset + o);
            return o;
        }
        public void Write(Stream dest, UnityEngine.Quaternion v)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write(dest, v.x);
            Registry.Write(dest, v.y);
            Registry.Write(dest, v.z);
            Registry.Write(dest, v.w);
        }
        public void Read(Stream src, ref UnityEngine.Quaternion v)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref v.x);
            Registry.Read(src, ref v.y);
            Registry.Read(src, ref v.z);
            Registry.Read(src, ref v.w);
        }
        /// <summary>
        /// Identity (0, 0, 0, 1) rather than all zeros, which is not a unit quaternion and so not a
        /// valid rotation.
        /// </summary>
        public UnityEngine.Quaternion DefaultValue() { return UnityEngine.Quaternion.identity; }
    }
    public class xmp_quaterniond : ISerializer<xde.unity.math.Quaterniond>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 37 is one header byte plus four 9-byte float64 components.
        /// </summary>
        public static int size(ref xde.unity.math.Quaterniond value) { return 37; }
        public static int serialize(byte[] dest, xde.unity.math.Quaterniond v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 4, offset);
            // Double-precision counterpart of xmp_quaternionf with the same x, y, z, w order.
            o += xmp_double.serialize(dest, v.x, offset + o);
            o += xmp_double.serialize(dest, v.y, offset + o);
            o += xmp_double.serialize(dest, v.z, offset + o);
            o += xmp_double.serialize(dest, v.w, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Quaterniond v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            o += xmp_double.deserialize(src, ref v.x, offset + o);
            o += xmp_double.deserialize(src, ref v.y, offset + o);
            o += xmp_double.deserialize(src, ref v.z, offset + o);
            o += xmp_double.deserialize(src, ref v.w, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Quaterniond v)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write(dest, v.x);
            Registry.Write(dest, v.y);
            Registry.Write(dest, v.z);
            Registry.Write(dest, v.w);
        }
        public void Read(Stream src, ref xde.unity.math.Quaterniond v)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref v.x);
            Registry.Read(src, ref v.y);
            Registry.Read(src, ref v.z);
            Registry.Read(src, ref v.w);
        }
        /// <summary>
        /// Identity is the starting value, for the same reason as in xmp_quaternionf.
        /// </summary>
        public xde.unity.math.Quaterniond DefaultValue() { return xde.unity.math.Quaterniond.identity; }
    }
    public class xmp_twist : ISerializer<xde.unity.math.Twist>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 31 is one header byte plus six 5-byte float32 components.
        /// </summary>
        public static int size(ref xde.unity.math.Twist value) { return 31; }
        public static int serialize(byte[] dest, xde.unity.math.Twist v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 6, offset);
            // The two vectors are flattened into one six-element array: angular x, y, z at
            // positions 0 to 2 and linear x, y, z at 3 to 5, with no nested arrays.
            o += xmp_float.serialize(dest, v.angularVelocity.x, offset + o);
            o += xmp_float.serialize(dest, v.angularVelocity.y, offset + o);
            o += xmp_float.serialize(dest, v.angularVelocity.z, offset + o);
            o += xmp_float.serialize(dest, v.linearVelocity.x, offset + o);
            o += xmp_float.serialize(dest, v.linearVelocity.y, offset + o);
            o += xmp_float.serialize(dest, v.linearVelocity.z, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Twist v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            // ref reaches the nested vector fields directly, so each component is written into v
            // in place without building temporary vectors.
            o += xmp_float.deserialize(src, ref v.angularVelocity.x, offset + o);
            o += xmp_float.deserialize(src, ref v.angularVelocity.y, offset + o);
            o += xmp_float.deserialize(src, ref v.angularVelocity.z, offset + o);
            o += xmp_float.deserialize(src, ref v.linearVelocity.x, offset + o);
            o += xmp_float.deserialize(src, ref v.linearVelocity.y, offset + o);
            o += xmp_float.deserialize(src, ref v.linearVelocity.z, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Twist v)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            // The same flat order over the stream: three angular components, then three linear
            // ones.
            Registry.Write(dest, v.angularVelocity.x);
            Registry.Write(dest, v.angularVelocity.y);
            Registry.Write(dest, v.angularVelocity.z);
            Registry.Write(dest, v.linearVelocity.x);
            Registry.Write(dest, v.linearVelocity.y);
            Registry.Write(dest, v.linearVelocity.z);
        }
        public void Read(Stream src, ref xde.unity.math.Twist v)
        {
            xsm_headers.ReadArrayHeader(src);
            // Reading in any other order would put linear values in angular slots without error,
            // since all six are plain floats.
            Registry.Read(src, ref v.angularVelocity.x);
            Registry.Read(src, ref v.angularVelocity.y);
            Registry.Read(src, ref v.angularVelocity.z);
            Registry.Read(src, ref v.linearVelocity.x);
            Registry.Read(src, ref v.linearVelocity.y);
            Registry.Read(src, ref v.linearVelocity.z);
        }
        public xde.unity.math.Twist DefaultValue() { return new xde.unity.math.Twist(); }
    }
    public class xmp_twistd : ISerializer<xde.unity.math.Twistd>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 55 is one header byte plus six 9-byte float64 components.
        /// </summary>
        public static int size(ref xde.unity.math.Twistd value) { return 55; }
        public static int serialize(byte[] dest, xde.unity.math.Twistd v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 6, offset);
            // Same positions as xmp_twist, angular 0 to 2 and linear 3 to 5, with each component
            // going through xmp_double.
            o += xmp_double.serialize(dest, v.angularVelocity.x, offset + o);
            o += xmp_double.serialize(dest, v.angularVelocity.y, offset + o);
            o += xmp_double.serialize(dest, v.angularVelocity.z, offset + o);
            o += xmp_double.serialize(dest, v.linearVelocity.x, offset + o);
            o += xmp_double.serialize(dest, v.linearVelocity.y, offset + o);
            o += xmp_double.serialize(dest, v.linearVelocity.z, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Twistd v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            // Six double reads; o ends at the total consumed, 55 bytes for six float64 values.
            o += xmp_double.deserialize(src, ref v.angularVelocity.x, offset + o);
            o += xmp_double.deserialize(src, ref v.angularVelocity.y, offset + o);
            o += xmp_double.deserialize(src, ref v.angularVelocity.z, offset + o);
            o += xmp_double.deserialize(src, ref v.linearVelocity.x, offset + o);
            o += xmp_double.deserialize(src, ref v.linearVelocity.y, offset + o);
            o += xmp_double.deserialize(src, ref v.linearVelocity.z, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Twistd v)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            Registry.Write(dest, v.angularVelocity.x);
            Registry.Write(dest, v.angularVelocity.y);
            Registry.Write(dest, v.angularVelocity.z);
            Registry.Write(dest, v.linearVelocity.x);
            Registry.Write(dest, v.linearVelocity.y);
            Registry.Write(dest, v.linearVelocity.z);
        }
        public void Read(Stream src, ref xde.unity.math.Twistd v)
        {
            xsm_headers.ReadArrayHeader(src);
            // The stream is read in Write's angular-then-linear order.
            Registry.Read(src, ref v.angularVelocity.x);
            Registry.Read(src, ref v.angularVelocity.y);
            Registry.Read(src, ref v.angularVelocity.z);
            Registry.Read(src, ref v.linearVelocity.x);
            Registry.Read(src, ref v.linearVelocity.y);
            Registry.Read(src, ref v.linearVelocity.z);
        }
        public xde.unity.math.Twistd DefaultValue() { return new xde.unity.math.Twistd(); }
    }
    public class xmp_wrench : ISerializer<xde.unity.math.Wrench>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 31 is one header byte plus six 5-byte float32 components; this is the same shape as
        /// xmp_twist, with torque where the angular velocity goes and force where the linear
        /// velocity goes.
        /// </summary>
        public static int size(ref xde.unity.math.Wrench value) { return 31; }
        public static int serialize(byte[] dest, xde.unity.math.Wrench v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 6, offset);
            // torque x, y, z take positions 0 to 2 and force x, y, z positions 3 to 5 of the
            // array.
            o += xmp_float.serialize(dest, v.torque.x, offset + o);
            o += xmp_float.serialize(dest, v.torque.y, offset + o);
            o += xmp_float.serialize(dest, v.torque.z, offset + o);
            o += xmp_float.serialize(dest, v.force.x, offset + o);
            o += xmp_float.serialize(dest, v.force.y, offset + o);
            o += xmp_float.serialize(dest, v.force.z, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Wrench v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            // Components land directly in the torque and force fields through ref, in serialize's
            // order.
            o += xmp_float.deserialize(src, ref v.torque.x, offset + o);
            o += xmp_float.deserialize(src, ref v.torque.y, offset + o);
            o += xmp_float.deserialize(src, ref v.torque.z, offset + o);
            o += xmp_float.deserialize(src, ref v.force.x, offset + o);
            o += xmp_float.deserialize(src, ref v.force.y, offset + o);
            o += xmp_float.deserialize(src, ref v.force.z, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Wrench v)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            // The stream form keeps serialize's torque-first order.
            Registry.Write(dest, v.torque.x);
            Registry.Write(dest, v.torque.y);
            Registry.Write(dest, v.torque.z);
            Registry.Write(dest, v.force.x);
            Registry.Write(dest, v.force.y);
            Registry.Write(dest, v.force.z);
        }
        public void Read(Stream src, ref xde.unity.math.Wrench v)
        {
            xsm_headers.ReadArrayHeader(src);
            // Must follow Write exactly: torque first, then force.
            Registry.Read(src, ref v.torque.x);
            Registry.Read(src, ref v.torque.y);
            Registry.Read(src, ref v.torque.z);
            Registry.Read(src, ref v.force.x);
            Registry.Read(src, ref v.force.y);
            Registry.Read(src, ref v.force.z);
        }
        public xde.unity.math.Wrench DefaultValue() { return new xde.unity.math.Wrench(); }
    }
    public class xmp_wrenchd : ISerializer<xde.unity.math.Wrenchd>
    {
        public static bool fixedSize { get { return true; } }
        /// <summary>
        /// 55 is one header byte plus six 9-byte float64 components.
        /// </summary>
        public static int size(ref xde.unity.math.Wrenchd value) { return 55; }
        public static int serialize(byte[] dest, xde.unity.math.Wrenchd v, int offset)
        {
            int o = xsm_headers.serializeArrayHeader(dest, 6, offset);
            // Double-precision wrench with the torque-then-force positions of xmp_wrench.
            o += xmp_double.serialize(dest, v.torque.x, offset + o);
            o += xmp_double.serialize(dest, v.torque.y, offset + o);
            o += xmp_double.serialize(dest, v.torque.z, offset + o);
            o += xmp_double.serialize(dest, v.force.x, offset + o);
            o += xmp_double.serialize(dest, v.force.y, offset + o);
            o += xmp_double.serialize(dest, v.force.z, offset + o);
            return o;
        }
        public static int deserialize(byte[] src, ref xde.unity.math.Wrenchd v, int offset)
        {
            int n = 0;
            int o = xsm_headers.deserializeArrayHeader(src, offset, ref n);
            // o ends at the total bytes consumed from offset, which the caller adds to step past
            // this value.
            o += xmp_double.deserialize(src, ref v.torque.x, offset + o);
            o += xmp_double.deserialize(src, ref v.torque.y, offset + o);
            o += xmp_double.deserialize(src, ref v.torque.z, offset + o);
            o += xmp_double.deserialize(src, ref v.force.x, offset + o);
            o += xmp_double.deserialize(src, ref v.force.y, offset + o);
            o += xmp_double.deserialize(src, ref v.force.z, offset + o);
            return o;
        }
        public void Write(Stream dest, xde.unity.math.Wrenchd v)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            // The same torque-then-force order over the stream.
            Registry.Write(dest, v.torque.x);
            Registry.Write(dest, v.torque.y);
            Registry.Write(dest, v.torque.z);
            Registry.Write(dest, v.force.x);
            Registry.Write(dest, v.force.y);
            Registry.Write(dest, v.force.z);
        }
        public void Read(Stream src, ref xde.unity.math.Wrenchd v)
        {
            xsm_headers.ReadArrayHeader(src);
            // Reads the six components in Write's order into the nested torque and force fields.
            Registry.Read(src, ref v.torque.x);
            Registry.Read(src, ref v.torque.y);
            Registry.Read(src, ref v.torque.z);
            Registry.Read(src, ref v.force.x);
            Registry.Read(src, ref v.force.y);
            Registry.Read(src, ref v.force.z);
        }
        public xde.unity.math.Wrenchd DefaultValue() { return new xde.unity.math.Wrenchd(); }
    }
}
}
}
