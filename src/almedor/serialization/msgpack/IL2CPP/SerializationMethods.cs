/*
 * Makes the ahead-of-time compiler keep native code for every msgpack serializer member used at
 * run time, by naming each one in a method body. Two holder classes each carry one private static
 * method: BasicTypes covers a dictionary serializer, the bool, integer, floating-point, string and
 * byte-array types, the xde and Unity math types, and the heterogeneous array and map, while
 * XmpTypes covers the peer info and peer type. Each block builds a serializer object, takes its
 * DefaultValue as a typed local, and passes that local through the remaining calls, so every
 * signature is bound to the same value type. No local outlives its block's use, and in BasicTypes
 * every block shares the one stream and the one empty buffer declared at the top.
 */
using System;
using System.IO;

namespace almedor.serialization.msgpack.IL2CPP
{
    /// <summary>
    /// For IL2CPP ahead-of-time builds: each generic or instance method must appear in code to be
    /// generated. Preserve keeps this uncalled method from being stripped.
    /// </summary>
    class BasicTypes
    {
        /// <summary>
        /// Nothing in this class calls this method; it has no parameters and no result, so a new
        /// serializer type is added by extending this body, never by calling it.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        static void ForceRegistrationOfMethod()
        {
            // Each closed generic instantiation must be named explicitly, nested type arguments
            // included.
            new almedor.serialization.msgpack.DictionarySerializer<string, System.Collections.Generic.Dictionary<string, string>>();

            // basic types
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            // The empty buffer and fresh stream only serve as typed arguments; the calls matter as
            // references, not as work.
            Byte[] buffer = new Byte[0];

            // Each type block names the same members: DefaultValue, fixedSize, size, serialize,
            // deserialize, Read and Write. A new type needs the whole block. The order of Read and
            // Write within a block does not matter here.
            xmp_bool _xmp_bool = new xmp_bool();
            // DefaultValue is an instance member, so each block first needs the object built on
            // the line above; its return type, here System.Boolean, fixes the type of the local
            // that every later call in the block takes.
            System.Boolean _uint8_t = _xmp_bool.DefaultValue();
            // fixedSize is reached through the type, not the instance, and is read into a bool;
            // the read alone is enough to reference the member, and the local is never used again.
            System.Boolean _uint8_t_size = xmp_bool.fixedSize;
            // size takes its argument by ref, so the value has to be a variable of the exact type,
            // not a literal or a converted expression.
            xmp_bool.size(ref _uint8_t);
            // serialize and deserialize are static and take the buffer, the value and an int
            // offset, given as 0 in every block.
            xmp_bool.serialize(buffer, _uint8_t, 0);
            // deserialize passes the value by ref, like size, so the same local serves both calls.
            xmp_bool.deserialize(buffer, ref _uint8_t, 0);
            // Write takes the value directly and Read takes it by ref; both are instance members
            // and go through the object built at the start of the block.
            _xmp_bool.Write(stream, _uint8_t);
            _xmp_bool.Read(stream, ref _uint8_t);

            xmp_integer _xmp_integer = new xmp_integer();
            // The value type for xmp_integer is System.Int32, and the later calls bind to that
            // declared type whatever the local is named.
            System.Int32 _int32_t = _xmp_integer.DefaultValue();
            System.Boolean _int32_t_size = xmp_integer.fixedSize;
            xmp_integer.size(ref _int32_t);
            xmp_integer.serialize(buffer, _int32_t, 0);
            xmp_integer.deserialize(buffer, ref _int32_t, 0);
            _xmp_integer.Read(stream, ref _int32_t);
            _xmp_integer.Write(stream, _int32_t);

            xmp_long_integer _xmp_long_integer = new xmp_long_integer();
            // The long integer block binds the same members to System.Int64, a separate
            // instantiation from the Int32 one above.
            System.Int64 _int64_t = _xmp_long_integer.DefaultValue();
            System.Boolean _int64_t_size = xmp_long_integer.fixedSize;
            xmp_long_integer.size(ref _int64_t);
            xmp_long_integer.serialize(buffer, _int64_t, 0);
            xmp_long_integer.deserialize(buffer, ref _int64_t, 0);
            _xmp_long_integer.Read(stream, ref _int64_t);
            _xmp_long_integer.Write(stream, _int64_t);

            xmp_fixed32_integer _xmp_fixed32_integer = new xmp_fixed32_integer();
            // fixed32 carries System.UInt32, unsigned, so it needs its own block next to the
            // signed Int32 one.
            System.UInt32 _uint32_t = _xmp_fixed32_integer.DefaultValue();
            System.Boolean _uint32_t_size = xmp_fixed32_integer.fixedSize;
            xmp_fixed32_integer.size(ref _uint32_t);
            xmp_fixed32_integer.serialize(buffer, _uint32_t, 0);
            xmp_fixed32_integer.deserialize(buffer, ref _uint32_t, 0);
            _xmp_fixed32_integer.Read(stream, ref _uint32_t);
            _xmp_fixed32_integer.Write(stream, _uint32_t);

            xmp_float _xmp_float = new xmp_float();
            // The float and double serializers bind to System.Single and System.Double, one block
            // each.
            System.Single _float = _xmp_float.DefaultValue();
            System.Boolean _float_size = xmp_float.fixedSize;
            xmp_float.size(ref _float);
            xmp_float.serialize(buffer, _float, 0);
            xmp_float.deserialize(buffer, ref _float, 0);
            _xmp_float.Read(stream, ref _float);
            _xmp_float.Write(stream, _float);

            xmp_double _xmp_double = new xmp_double();
            System.Double _double = _xmp_double.DefaultValue();
            System.Boolean _double_size = xmp_double.fixedSize;
            xmp_double.size(ref _double);
            xmp_double.serialize(buffer, _double, 0);
            xmp_double.deserialize(buffer, ref _double, 0);
            _xmp_double.Read(stream, ref _double);
            _xmp_double.Write(stream, _double);

            xmp_string _xmp_string = new xmp_string();
            // The value type here is a reference type, System.String; the ref parameters still
            // need a declared local of that type.
            System.String _std_string = _xmp_string.DefaultValue();
            System.Boolean _std_string_size = xmp_string.fixedSize;
            xmp_string.size(ref _std_string);
            xmp_string.serialize(buffer, _std_string, 0);
            xmp_string.deserialize(buffer, ref _std_string, 0);
            _xmp_string.Read(stream, ref _std_string);
            _xmp_string.Write(stream, _std_string);

            xmp_bytearray _xmp_bytearray = new xmp_bytearray();
            // This serializer's value is itself a Byte[], separate from the buffer passed as the
            // first argument of serialize and deserialize.
            System.Byte[] _std_vector_uint8_t = _xmp_bytearray.DefaultValue();
            System.Boolean _std_vector_uint8_t_size = xmp_bytearray.fixedSize;
            xmp_bytearray.size(ref _std_vector_uint8_t);
            xmp_bytearray.serialize(buffer, _std_vector_uint8_t, 0);
            xmp_bytearray.deserialize(buffer, ref _std_vector_uint8_t, 0);
            _xmp_bytearray.Read(stream, ref _std_vector_uint8_t);
            _xmp_bytearray.Write(stream, _std_vector_uint8_t);

            xmp_displacementf _xmp_displacementf = new xmp_displacementf();
            // Displacement and Displacementd are the single- and double-precision forms of the
            // same xde math type, and each precision has its own serializer and its own block.
            xde.unity.math.Displacement _xde_unity_math_Displacement = _xmp_displacementf.DefaultValue();
            System.Boolean _xde_unity_math_Displacement_size = xmp_displacementf.fixedSize;
            xmp_displacementf.size(ref _xde_unity_math_Displacement);
            xmp_displacementf.serialize(buffer, _xde_unity_math_Displacement, 0);
            xmp_displacementf.deserialize(buffer, ref _xde_unity_math_Displacement, 0);
            _xmp_displacementf.Read(stream, ref _xde_unity_math_Displacement);
            _xmp_displacementf.Write(stream, _xde_unity_math_Displacement);

            xmp_displacementd _xmp_displacementd = new xmp_displacementd();
            xde.unity.math.Displacementd _xde_unity_math_Displacementd = _xmp_displacementd.DefaultValue();
            System.Boolean _xde_unity_math_Displacementd_size = xmp_displacementd.fixedSize;
            xmp_displacementd.size(ref _xde_unity_math_Displacementd);
            xmp_displacementd.serialize(buffer, _xde_unity_math_Displacementd, 0);
            xmp_displacementd.deserialize(buffer, ref _xde_unity_math_Displacementd, 0);
            _xmp_displacementd.Read(stream, ref _xde_unity_math_Displacementd);
            _xmp_displacementd.Write(stream, _xde_unity_math_Displacementd);

            xmp_wrench _xmp_wrench = new xmp_wrench();
            xde.unity.math.Wrench _xde_unity_math_Wrench = _xmp_wrench.DefaultValue();
            System.Boolean _xde_unity_math_Wrench_size = xmp_wrenchd.fixedSize;
            xmp_wrench.size(ref _xde_unity_math_Wrench);
            xmp_wrench.serialize(buffer, _xde_unity_math_Wrench, 0);
            xmp_wrench.deserialize(buffer, ref _xde_unity_math_Wrench, 0);
            _xmp_wrench.Read(stream, ref _xde_unity_math_Wrench);
            _xmp_wrench.Write(stream, _xde_unity_math_Wrench);

            xmp_twist _xmp_twist = new xmp_twist();
            xde.unity.math.Twist _xde_unity_math_Twist = _xmp_twist.DefaultValue();
            System.Boolean _xde_unity_math_Twist_size = xmp_twistd.fixedSize;
            xmp_twist.size(ref _xde_unity_math_Twist);
            xmp_twist.serialize(buffer, _xde_unity_math_Twist, 0);
            xmp_twist.deserialize(buffer, ref _xde_unity_math_Twist, 0);
            _xmp_twist.Read(stream, ref _xde_unity_math_Twist);
            _xmp_twist.Write(stream, _xde_unity_math_Twist);

            xmp_vector3f _xmp_vector3f = new xmp_vector3f();
            // Here the value type is Unity's own Vector3 rather than an xde type, so the calls
            // bind to UnityEngine.Vector3; the Vector2 and Quaternion blocks below do the same.
            UnityEngine.Vector3 _xde_unity_math_Vector3f = _xmp_vector3f.DefaultValue();
            System.Boolean _xde_unity_math_Vector3f_size = xmp_vector3f.fixedSize;
            xmp_vector3f.size(ref _xde_unity_math_Vector3f);
            xmp_vector3f.serialize(buffer, _xde_unity_math_Vector3f, 0);
            xmp_vector3f.deserialize(buffer, ref _xde_unity_math_Vector3f, 0);
            _xmp_vector3f.Read(stream, ref _xde_unity_math_Vector3f);
            _xmp_vector3f.Write(stream, _xde_unity_math_Vector3f);

            xmp_vector3d _xmp_vector3d = new xmp_vector3d();
            // The double-precision vectors and quaternion use the xde.unity.math types Vector3d,
            // Vector2d and Quaterniond instead of Unity structs.
            xde.unity.math.Vector3d _xde_unity_math_Vector3d = _xmp_vector3d.DefaultValue();
            System.Boolean _xde_unity_math_Vector3d_size = xmp_vector3d.fixedSize;
            xmp_vector3d.size(ref _xde_unity_math_Vector3d);
            xmp_vector3d.serialize(buffer, _xde_unity_math_Vector3d, 0);
            xmp_vector3d.deserialize(buffer, ref _xde_unity_math_Vector3d, 0);
            _xmp_vector3d.Read(stream, ref _xde_unity_math_Vector3d);
            _xmp_vector3d.Write(stream, _xde_unity_math_Vector3d);

            xmp_vector2d _xmp_vector2d = new xmp_vector2d();
            xde.unity.math.Vector2d _xde_unity_math_Vector2d = _xmp_vector2d.DefaultValue();
            System.Boolean _xde_unity_math_Vector2d_size = xmp_vector2d.fixedSize;
            xmp_vector2d.size(ref _xde_unity_math_Vector2d);
            xmp_vector2d.serialize(buffer, _xde_unity_math_Vector2d, 0);
            xmp_vector2d.deserialize(buffer, ref _xde_unity_math_Vector2d, 0);
            _xmp_vector2d.Read(stream, ref _xde_unity_math_Vector2d);
            _xmp_vector2d.Write(stream, _xde_unity_math_Vector2d);

            xmp_vector2f _xmp_vector2f = new xmp_vector2f();
            UnityEngine.Vector2 _xde_unity_math_Vector2f = _xmp_vector2f.DefaultValue();
            System.Boolean _xde_unity_math_Vector2f_size = xmp_vector2f.fixedSize;
            xmp_vector2f.size(ref _xde_unity_math_Vector2f);
            xmp_vector2f.serialize(buffer, _xde_unity_math_Vector2f, 0);
            xmp_vector2f.deserialize(buffer, ref _xde_unity_math_Vector2f, 0);
            _xmp_vector2f.Read(stream, ref _xde_unity_math_Vector2f);
            _xmp_vector2f.Write(stream, _xde_unity_math_Vector2f);

            xmp_quaternionf _xmp_quaternionf = new xmp_quaternionf();
            UnityEngine.Quaternion _xde_unity_math_Quaternionf = _xmp_quaternionf.DefaultValue();
            System.Boolean _xde_unity_math_Quaternionf_size = xmp_quaternionf.fixedSize;
            xmp_quaternionf.size(ref _xde_unity_math_Quaternionf);
            xmp_quaternionf.serialize(buffer, _xde_unity_math_Quaternionf, 0);
            xmp_quaternionf.deserialize(buffer, ref _xde_unity_math_Quaternionf, 0);
            _xmp_quaternionf.Read(stream, ref _xde_unity_math_Quaternionf);
            _xmp_quaternionf.Write(stream, _xde_unity_math_Quaternionf);

            xmp_quaterniond _xmp_quaterniond = new xmp_quaterniond();
            xde.unity.math.Quaterniond _xde_unity_math_Quaterniond = _xmp_quaterniond.DefaultValue();
            System.Boolean _xde_unity_math_Quaterniond_size = xmp_quaterniond.fixedSize;
            xmp_quaterniond.size(ref _xde_unity_math_Quaterniond);
            xmp_quaterniond.serialize(buffer, _xde_unity_math_Quaterniond, 0);
            xmp_quaterniond.deserialize(buffer, ref _xde_unity_math_Quaterniond, 0);
            _xmp_quaterniond.Read(stream, ref _xde_unity_math_Quaterniond);
            _xmp_quaterniond.Write(stream, _xde_unity_math_Quaterniond);

            // For the heterogeneous array and map, only DefaultValue, Read and Write are
            // referenced, so only these are registered.
            xmp_heterogeneous_array _xmp_heterogeneous_array = new xmp_heterogeneous_array();
            // The local is declared as HeterogeneousArray, and the Read and Write below bind to
            // that type.
            HeterogeneousArray _std_vector_xsm_HeterogeneousValue = _xmp_heterogeneous_array.DefaultValue();
            _xmp_heterogeneous_array.Read(stream, ref _std_vector_xsm_HeterogeneousValue);
            _xmp_heterogeneous_array.Write(stream, _std_vector_xsm_HeterogeneousValue);

            xmp_heterogeneous_map _xmp_heterogeneous_map = new xmp_heterogeneous_map();
            // The map block follows the same three calls, with HeterogeneousMap as the bound type.
            HeterogeneousMap _std_map_std_string_xsm_HeterogeneousValue = _xmp_heterogeneous_map.DefaultValue();
            _xmp_heterogeneous_map.Read(stream, ref _std_map_std_string_xsm_HeterogeneousValue);
            _xmp_heterogeneous_map.Write(stream, _std_map_std_string_xsm_HeterogeneousValue);
        }
    }

    /// <summary>
    /// The same registration for the peer message types.
    /// </summary>
    class XmpTypes
    {
        /// <summary>
        /// Like the method in BasicTypes, this one is private, static and uncalled in its class; it
        /// declares no buffer, because only the instance members DefaultValue, Write and Read
        /// appear here.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        static void ForceRegistrationOfMethod()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();

            xmp_peer_info _xmp_peer_info = new xmp_peer_info();
            // The value type comes from the xsm2 namespace, and Write and Read are bound to
            // xsm2.PeerInfo.
            xsm2.PeerInfo _xsm_PeerInfo = _xmp_peer_info.DefaultValue();
            _xmp_peer_info.Write(stream, _xsm_PeerInfo);
            _xmp_peer_info.Read(stream, ref _xsm_PeerInfo);

            // Each block below uses its own stream.
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            // The peer type serializer follows the same three calls as the peer info block, with
            // its own object.
            xmp_peer_type _xmp_peer_type = new xmp_peer_type();
            // DefaultValue fixes the local as xsm2.XsmPeerType, which the Write and Read on
            // stream1 then take.
            xsm2.XsmPeerType _xsm_XsmPeerType = _xmp_peer_type.DefaultValue();
            _xmp_peer_type.Write(stream1, _xsm_XsmPeerType);
            _xmp_peer_type.Read(stream1, ref _xsm_XsmPeerType);
        }
    }
}
