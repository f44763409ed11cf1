/*
 * Maps each type to its MessagePack serializer and provides generic Read, Write and DefaultValue
 * entry points that dispatch on T. The static constructor registers scalar, string, byte array,
 * math and heterogeneous container types. List and Dictionary go through open generic serializer
 * types, which getSerializer closes over the requested type arguments on first use and then
 * caches. Each struct helper frames a fixed field sequence with an array header, so a ReadStruct
 * call must list its fields in the same order as the matching WriteStruct.
 */
using System;
using System.IO;


using xde.unity.math;
using UnityEngine;
using System.Collections.Generic;

namespace almedor.serialization.msgpack
{
    public class Registry
    {
        /// <summary>
        /// Holds boxed ISerializer&lt;T&gt; instances keyed by typeof(T), covering both registered
        /// serializers and container serializers built on demand.
        /// </summary>
        private static Dictionary<Type, object> registry = new Dictionary<Type, object>();
        /// <summary>
        /// Maps an open generic container type such as List&lt;&gt; to the open serializer type
        /// that handles it.
        /// </summary>
        private static Dictionary<Type, Type> generic_registry = new Dictionary<Type, Type>();

        /// <summary>
        /// Replaces any serializer already registered for T.
        /// </summary>
        public static void Register<T>(ISerializer<T> s)
        {
            registry[typeof(T)] = s;
        }
        public static void RegisterContainer(Type container_type, Type serializerType)
        {
            generic_registry[container_type] = serializerType;
        }
        /// <summary>
        /// Checks only the exact-type table, so a List&lt;int&gt; that has not yet been requested
        /// reports false even though getSerializer can build a serializer for it.
        /// </summary>
        public static bool IsRegistered(Type t)
        {
            return registry.ContainsKey(t);
        }

        static Registry()
        {
            Register<bool>(new xmp_bool());
            Register<int>(new xmp_integer());
            Register<long>(new xmp_long_integer());
            Register<uint>(new xmp_fixed32_integer());
            Register<float>(new xmp_float());
            Register<double>(new xmp_double());
            Register<string>(new xmp_string());
            Register<byte[]>(new xmp_bytearray());
            Register<Displacementd>(new xmp_displacementd());
            Register<Vector2d>(new xmp_vector2d());
            Register<Vector3d>(new xmp_vector3d());
            Register<Quaterniond>(new xmp_quaterniond());
            Register<Twistd>(new xmp_twistd());
            Register<Wrenchd>(new xmp_wrenchd());
            Register<Displacement>(new xmp_displacementf());
            Register<Wrench>(new xmp_wrench());
            Register<Twist>(new xmp_twist());
            Register<Vector2>(new xmp_vector2f());
            Register<Vector3>(new xmp_vector3f());
            Register<Quaternion>(new xmp_quaternionf());
            Register<HeterogeneousArray>(new xmp_heterogeneous_array());
            Register<HeterogeneousMap>(new xmp_heterogeneous_map());

            RegisterContainer(typeof(List<>), typeof(ListSerializer<>));
            RegisterContainer(typeof(Dictionary<,>), typeof(DictionarySerializer<,>));
        }
        /// <summary>
        /// Exact-type lookup comes first. Otherwise, a constructed generic whose definition is
        /// registered gets a serializer built by closing the open type; for example,
        /// List&lt;int&gt; yields ListSerializer&lt;int&gt;, which is cached so the next call takes
        /// the first branch. Nested types resolve recursively because container serializers look up
        /// their element serializers in field initializers. An exception thrown there reaches the
        /// caller wrapped in a TargetInvocationException from Activator.CreateInstance, and any
        /// other unknown type throws.
        /// </summary>
        public static ISerializer<T> getSerializer<T>()
        {
            Type t = typeof(T);
            if (registry.ContainsKey(t))
            {
                ISerializer<T> s = (ISerializer<T>)registry[t];
                return s;
            }
            else if (t.IsGenericType && generic_registry.ContainsKey(t.GetGenericTypeDefinition()))
            {
                // The closed serializer type needs a public parameterless constructor for
                // Activator.CreateInstance to build it.
                var serializerType = generic_registry[t.GetGenericTypeDefinition()].MakeGenericType(t.GetGenericArguments());
                object s = Activator.CreateInstance(serializerType);
                registry[t] = s;
                return (ISerializer<T>)s;
            }
            throw new Exception("type " + t + " not registered");
        }

        /// <summary>
        /// Resolves the serializer on every call; once a container type has been requested, this is
        /// a single dictionary hit.
        /// </summary>
        public static void Read<T>(Stream src, ref T value)
        {
            getSerializer<T>().Read(src, ref value);
        }

        public static void Write<T>(Stream dst, T value)
        {
            getSerializer<T>().Write(dst, value);
        }
        public static T DefaultValue<T>()
        {
            return getSerializer<T>().DefaultValue();
        }

        /// <summary>
        /// These header helpers expose xsm_headers to callers that frame their own arrays and maps;
        /// the ref readers store the decoded element count.
        /// </summary>
        public static void WriteArrayHeader(Stream dst, int size)
        {
            xsm_headers.WriteArrayHeader(size, dst);
        }
        public static void ReadArrayHeader(Stream src, ref int size)
        {
            size = xsm_headers.ReadArrayHeader(src);
        }

        public static void WriteMapHeader(Stream dst, int size)
        {
            xsm_headers.WriteMapHeader(size, dst);
        }
        public static void ReadMapHeader(Stream src, ref int size)
        {
            size = xsm_headers.ReadMapHeader(src);
        }

        public static void WriteEnum<T>(Stream dst, T value)
        {
            // Going through object unboxes the enum, which works only when T's underlying type is
            // int; any other underlying type throws InvalidCastException.
            int val = (int)(object)value;
            Write(dst, val);
        }
        public static void ReadEnum<T>(Stream src, ref T value)
        {
            int val = 0;
            Read(src, ref val);
            // Boxing the int and unboxing it as T likewise requires an int-based enum, and values
            // that are not named members of the enum pass through as they are.
            value = (T)(object)val;
        }

        /// <summary>
        /// Each WriteStruct overload writes an array header holding its field count, then the
        /// fields in argument order; for example, WriteStruct(dst, 1, 2) emits 0x92 followed by two
        /// ints.
        /// </summary>
        public static void WriteStruct<F1>(Stream dst, F1 field1)
        {
            xsm_headers.WriteArrayHeader(1, dst);
            Write(dst, field1);
        }

        /// <summary>
        /// Each ReadStruct overload reads past the array header without using its count, then
        /// decodes exactly its own number of fields in order. It must be paired with the
        /// WriteStruct of the same arity and field order.
        /// </summary>
        public static void ReadStruct<F1>(Stream src, ref F1 field1)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref field1);
        }

        public static void WriteStruct<F1, F2>(Stream dst, F1 f1, F2 f2)
        {
            xsm_headers.WriteArrayHeader(2, dst);
            Write(dst, f1);
            Write(dst, f2);
        }

        public static void ReadStruct<F1, F2>(Stream src, ref F1 f1, ref F2 f2)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
        }

        public static void WriteStruct<F1, F2, F3>(Stream dst, F1 f1, F2 f2, F3 f3)
        {
            xsm_headers.WriteArrayHeader(3, dst);
            Write(dst, f1);
            Write(dst, f2);
            Write(dst, f3);
        }

        public static void ReadStruct<F1, F2, F3>(Stream src, ref F1 f1, ref F2 f2, ref F3 f3)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
            Read(src, ref f3);
        }

        public static void WriteStruct<F1, F2, F3, F4>(Stream dst, F1 f1, F2 f2, F3 f3, F4 f4)
        {
            xsm_headers.WriteArrayHeader(4, dst);
            Write(dst, f1);
            Write(dst, f2);
            Write(dst, f3);
            Write(dst, f4);
        }

        public static void ReadStruct<F1, F2, F3, F4>(Stream src, ref F1 f1, ref F2 f2, ref F3 f3, ref F4 f4)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
            Read(src, ref f3);
            Read(src, ref f4);
        }
        public static void WriteStruct<F1, F2, F3, F4, F5>(Stream dst, F1 f1, F2 f2, F3 f3, F4 f4, F5 f5)
        {
            xsm_headers.WriteArrayHeader(5, dst);
            Write(dst, f1);
            Write(dst, f2);
            Write(dst, f3);
            Write(dst, f4);
            Write(dst, f5);
        }

        public static void ReadStruct<F1, F2, F3, F4, F5>(Stream src, ref F1 f1, ref F2 f2, ref F3 f3, ref F4 f4, ref F5 f5)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
            Read(src, ref f3);
            Read(src, ref f4);
            Read(src, ref f5);
        }

        public static void WriteStruct<F1, F2, F3, F4, F5, F6>(Stream dst, F1 f1, F2 f2, F3 f3, F4 f4, F5 f5, F6 f6)
        {
            xsm_headers.WriteArrayHeader(6, dst);
            Write(dst, f1);
            Write(dst, f2);
            Write(dst, f3);
            Write(dst, f4);
            Write(dst, f5);
            Write(dst, f6);
        }

        public static void ReadStruct<F1, F2, F3, F4, F5, F6>(Stream src, ref F1 f1, ref F2 f2, ref F3 f3, ref F4 f4, ref F5 f5, ref F6 f6)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
            Read(src, ref f3);
            Read(src, ref f4);
            Read(src, ref f5);
            Read(src, ref f6);
        }

        public static void WriteStruct<F1, F2, F3, F4, F5, F6, F7>(Stream dst, F1 f1, F2 f2, F3 f3, F4 f4, F5 f5, F6 f6, F7 f7)
        {
            xsm_headers.WriteArrayHeader(7, dst);
            Write(dst, f1);
            Write(dst, f2);
            Write(dst, f3);
            Write(dst, f4);
            Write(dst, f5);
            Write(dst, f6);
            Write(dst, f7);
        }

        public static void ReadStruct<F1, F2, F3, F4, F5, F6, F7>(Stream src, ref F1 f1, ref F2 f2, ref F3 f3, ref F4 f4, ref F5 f5, ref F6 f6, ref F7 f7)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
            Read(src, ref f3);
            Read(src, ref f4);
            Read(src, ref f5);
            Read(src, ref f6);
            Read(src, ref f7);
        }

        public static void WriteStruct<F1, F2, F3, F4, F5, F6, F7, F8>(Stream dst, F1 f1, F2 f2, F3 f3, F4 f4, F5 f5, F6 f6, F7 f7, F8 f8)
        {
            xsm_headers.WriteArrayHeader(8, dst);
            Write(dst, f1);
            Write(dst, f2);
            Write(dst, f3);
            Write(dst, f4);
            Write(dst, f5);
            Write(dst, f6);
            Write(dst, f7);
            Write(dst, f8);
        }

        public static void ReadStruct<F1, F2, F3, F4, F5, F6, F7, F8>(Stream src, ref F1 f1, ref F2 f2, ref F3 f3, ref F4 f4, ref F5 f5, ref F6 f6, ref F7 f7, ref F8 f8)
        {
            xsm_headers.ReadArrayHeader(src);
            Read(src, ref f1);
            Read(src, ref f2);
            Read(src, ref f3);
            Read(src, ref f4);
            Read(src, ref f5);
            Read(src, ref f6);
            Read(src, ref f7);
            Read(src, ref f8);
        }
    }
}
