/*
 * Maps core component types to the serializers that turn them into msgpack records and back. The
 * rigid body has a hand-written record; every other registered type goes through a
 * reflection-based serializer that finds its fields once per type and writes them in a fixed
 * order. Both kinds put an int version first and stop reading, with an error log, at a version
 * they do not accept. Every method returns the bytes it used, and Size must equal what Serialize
 * writes so a buffer can be sized first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using almedor.serialization.msgpack;
using xde_types;
using RalmeTor.Assembly;
using RalmeTor.Core;
using xde.unity.math;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Registers the RalmeTor core components that the modules' records refer to: the rigid body, the
    /// joints and the unit joint's PD controller that the kinematics make, the scenario, its steps,
    /// their keypoints and the cartesian coupling of a robot move, that the scenario edition makes, and
    /// the trackers (an OpenVR device and its position based manipulators) that the tracker settings make.
    /// </summary>
    public class XdeCoreSerializer : PluginSerializer
    {
        /// <summary>
        /// The expression body builds a new dictionary with new serializer instances on each read,
        /// so changes made to a returned dictionary are not kept.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> Serializers => new Dictionary<Type, IComponentSerializer>
        {
            { typeof(XdeRigidBody), new XdeRigidBodySerializer() },
            { typeof(XdeFixedJoint), new XdeFieldsSerializer<XdeFixedJoint>() },
            { typeof(XdeFreeJoint), new XdeFieldsSerializer<XdeFreeJoint>() },
            { typeof(XdeHingeJoint), new XdeFieldsSerializer<XdeHingeJoint>() },
            { typeof(XdePrismaticJoint), new XdeFieldsSerializer<XdePrismaticJoint>() },
            { typeof(XdeHelicalJoint), new XdeFieldsSerializer<XdeHelicalJoint>() },
            { typeof(XdeBallJoint), new XdeFieldsSerializer<XdeBallJoint>() },
            { typeof(XdeMappedJoint), new XdeFieldsSerializer<XdeMappedJoint>() },
            { typeof(XdeWeldableJoint), new XdeFieldsSerializer<XdeWeldableJoint>() },
            { typeof(XdeUnitJointPDController), new XdeFieldsSerializer<XdeUnitJointPDController>() },
            { typeof(XdeCartesianPDcoupling), new XdeFieldsSerializer<XdeCartesianPDcoupling>() },
            { typeof(XdeAsbScenario), new XdeFieldsSerializer<XdeAsbScenario>() },
            { typeof(XdeAsbTempo), new XdeFieldsSerializer<XdeAsbTempo>() },
            { typeof(XdeAsbPlacing), new XdeFieldsSerializer<XdeAsbPlacing>() },
            { typeof(XdeAsbRobotMove), new XdeFieldsSerializer<XdeAsbRobotMove>() },
            { typeof(XdeAsbKeypoint), new XdeFieldsSerializer<XdeAsbKeypoint>() },
            { typeof(XdeAsbRobotKeypoint), new XdeFieldsSerializer<XdeAsbRobotKeypoint>() },
            { typeof(XdeOpenVRDevice), new XdeFieldsSerializer<XdeOpenVRDevice>() },
            { typeof(XdePositionBasedManipulator), new XdeFieldsSerializer<XdePositionBasedManipulator>() },
        };

        /// <summary>
        /// No global or per-frame recorders are registered for these types.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> GlobalRecorders => new Dictionary<Type, IComponentSerializer>();

        public override Dictionary<Type, IComponentSerializer> FrameRecorders => new Dictionary<Type, IComponentSerializer>();
    }
}

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// An array of the version and the body's mass properties: mass, weight on start, centre of
    /// gravity (with its override flag), moments of inertia (with theirs), composite offset and the
    /// mesh collider persistence flag.
    /// </summary>
    public class XdeRigidBodySerializer : ComponentSerializer<XdeRigidBody>
    {
        /// <summary>
        /// Written first in each record; Deserialize accepts only 0.
        /// </summary>
        static int version = 0;

        public override int Size(XdeRigidBody body)
        {
            // The header counts 9: the version plus the 8 body fields, in the order Serialize
            // writes them.
            return xsm_headers.headerSize3(9) + xde_int.size(ref version) + xde_double.size(ref body.mass) + xde_bool.size(ref body.weightEnabledOnStart)
                + xde_bool.size(ref body.overwriteCOG) + xde_vector3f.size(ref body.centerOfGravity) + xde_bool.size(ref body.customMomentsOfInertia)
                + xde_vector3f.size(ref body.momentsOfInertia) + xde_double.size(ref body.compositeOffset) + xde_bool.size(ref body.useMeshColliderPersistence);
        }

        /// <summary>
        /// This order must match Size and Deserialize element for element; adding a field means
        /// changing all three and the header count.
        /// </summary>
        public override int Serialize(byte[] dest, XdeRigidBody body, int offset)
        {
            int start = offset;
            offset += xsm_headers.serializeArrayHeader(dest, 9, offset);
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_double.serialize(dest, body.mass, offset);
            offset += xde_bool.serialize(dest, body.weightEnabledOnStart, offset);
            offset += xde_bool.serialize(dest, body.overwriteCOG, offset);
            offset += xde_vector3f.serialize(dest, body.centerOfGravity, offset);
            offset += xde_bool.serialize(dest, body.customMomentsOfInertia, offset);
            offset += xde_vector3f.serialize(dest, body.momentsOfInertia, offset);
            offset += xde_double.serialize(dest, body.compositeOffset, offset);
            offset += xde_bool.serialize(dest, body.useMeshColliderPersistence, offset);
            return offset - start;
        }

        public override int Deserialize(byte[] src, XdeRigidBody body, int offset)
        {
            int start = offset;
            int count = 0, readVersion = 0;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            offset += xde_int.deserialize(src, ref readVersion, offset);
            // An unknown version logs an error and returns only the bytes of the header and the
            // version, and the body keeps its current values.
            if (readVersion != 0)
            {
                Debug.LogError("Cannot deserialize XdeRigidBody : version " + readVersion + " not supported");
                return offset - start;
            }
            // Fields are read through ref straight into the body, in the order they were written.
            offset += xde_double.deserialize(src, ref body.mass, offset);
            offset += xde_bool.deserialize(src, ref body.weightEnabledOnStart, offset);
            offset += xde_bool.deserialize(src, ref body.overwriteCOG, offset);
            offset += xde_vector3f.deserialize(src, ref body.centerOfGravity, offset);
            offset += xde_bool.deserialize(src, ref body.customMomentsOfInertia, offset);
            offset += xde_vector3f.deserialize(src, ref body.momentsOfInertia, offset);
            offset += xde_double.deserialize(src, ref body.compositeOffset, offset);
            offset += xde_bool.deserialize(src, ref body.useMeshColliderPersistence, offset);
            return offset - start;
        }
    }
}

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// A component's serialized fields (public or [SerializeField], as Unity keeps them, from its class
    /// up to the engine's), as an array of the version and their values: flags, numbers, enums (their
    /// integer), strings, vectors, rotations, displacements, and references to components or lists of
    /// them (the ids of their objects, -1 for none, read back through SceneSerializer.oldUidToNewGO).
    /// Fields of other types (events, assets) are not written.
    /// </summary>
    public class XdeFieldsSerializer<T> : ComponentSerializer<T> where T : Component
    {
        static int version = 0;
        /// <summary>
        /// Built once per closed type T when the class is first used, and shared by writing and
        /// reading, so both walk the fields in the same order.
        /// </summary>
        static readonly FieldInfo[] fields = Fields().ToArray();

        static IEnumerable<FieldInfo> Fields()
        {
            // Walks from T up through its base types and stops at the first type from the assembly
            // that defines Component, so engine classes such as MonoBehaviour add no fields.
            // DeclaredOnly keeps an inherited field from being listed once per level, and the
            // fields of T come before those of its bases.
            for (Type t = typeof(T); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && IsWritten(f.FieldType))
                        yield return f;
        }

        static bool IsWritten(Type type)
        {
            // Only a List<> of components counts as a list: a List<int> or an array of components
            // is left out, since ElementOf unwraps List<> alone.
            return type.IsEnum || new[] { typeof(bool), typeof(int), typeof(float), typeof(double), typeof(string), typeof(Vector3), typeof(Quaternion), typeof(Displacement) }.Contains(type)
                || typeof(Component).IsAssignableFrom(ElementOf(type));
        }

        /// <summary>The type of a list's items, else the type itself.</summary>
        static Type ElementOf(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : type;

        /// <summary>
        /// Values that are not components, null references and destroyed components give -1.
        /// Otherwise the id of the GameObject is written, not that of the component, and reading
        /// resolves it by type on that object.
        /// </summary>
        static int Id(object value) => value is Component c && c != null ? c.gameObject.GetInstanceID() : -1;

        /// <summary>
        /// Sizing runs the same Write with no destination, so the size cannot drift from what
        /// Serialize writes.
        /// </summary>
        public override int Size(T value) => Write(null, value, 0);

        public override int Serialize(byte[] dest, T value, int offset) => Write(dest, value, offset);

        /// <summary>Writes the record at offset, or, with no destination, tells its size.</summary>
        static int Write(byte[] dest, T value, int offset)
        {
            int start = offset;
            // One element per field, plus one for the version.
            offset += Header(dest, fields.Length + 1, offset);
            offset += Value(dest, version, offset);
            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(value);
                // A field is a list when its type differs from its element type, that is, when it
                // is a List<> of components.
                if (f.FieldType != ElementOf(f.FieldType))
                {
                    // A null list is written as an empty array.
                    IList list = (IList)v ?? new object[0];
                    offset += Header(dest, list.Count, offset);
                    foreach (object item in list)
                        offset += Value(dest, Id(item), offset);
                }
                else
                    offset += Value(dest, typeof(Component).IsAssignableFrom(f.FieldType) ? Id(v) : v ?? "", offset);
            }
            return offset - start;
        }

        static int Header(byte[] dest, int count, int offset) => dest == null ? xsm_headers.headerSize3(count) : xsm_headers.serializeArrayHeader(dest, count, offset);

        static int Value(byte[] dest, object value, int offset)
        {
            switch (value)
            {
                case bool b: return dest == null ? xde_bool.size(ref b) : xde_bool.serialize(dest, b, offset);
                // Enums are written as their int value; an enum whose value does not fit an int
                // makes Convert.ToInt32 throw OverflowException.
                case Enum e: return Value(dest, Convert.ToInt32(e), offset);
                case int i: return dest == null ? xde_int.size(ref i) : xde_int.serialize(dest, i, offset);
                case float f: return dest == null ? xde_float.size(ref f) : xde_float.serialize(dest, f, offset);
                case double d: return dest == null ? xde_double.size(ref d) : xde_double.serialize(dest, d, offset);
                case Vector3 v: return dest == null ? xde_vector3f.size(ref v) : xde_vector3f.serialize(dest, v, offset);
                case Quaternion q: return dest == null ? xde_quaternionf.size(ref q) : xde_quaternionf.serialize(dest, q, offset);
                case Displacement p: return dest == null ? xde_displacementf.size(ref p) : xde_displacementf.serialize(dest, p, offset);
                // Strings reach the default case; component ids were already handled as ints.
                default: string s = (string)value; return dest == null ? xde_string.size(ref s) : xde_string.serialize(dest, s, offset);
            }
        }

        public override int Deserialize(byte[] src, T value, int offset)
        {
            int start = offset;
            int count = 0, readVersion = 0;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref count);
            offset += xde_int.deserialize(src, ref readVersion, offset);
            // Unlike the rigid body, the check is against the class's own version field.
            if (readVersion != version)
            {
                Debug.LogError("Cannot deserialize " + typeof(T).Name + " : version " + readVersion + " not supported");
                return offset - start;
            }
            foreach (FieldInfo f in fields)
            {
                Type type = f.FieldType;
                if (type != ElementOf(type))
                {
                    int n = 0;
                    offset += xsm_headers.deserializeArrayHeader(src, offset, ref n);
                    // A new list of the field's declared type replaces the existing one rather
                    // than filling it.
                    var list = (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < n; i++)
                        list.Add(Read(src, ElementOf(type), ref offset));
                    f.SetValue(value, list);
                }
                else
                    f.SetValue(value, Read(src, type, ref offset));
            }
            return offset - start;
        }

        static object Read(byte[] src, Type type, ref int offset)
        {
            if (type == typeof(bool)) { bool b = false; offset += xde_bool.deserialize(src, ref b, offset); return b; }
            if (type == typeof(float)) { float f = 0; offset += xde_float.deserialize(src, ref f, offset); return f; }
            if (type == typeof(double)) { double d = 0; offset += xde_double.deserialize(src, ref d, offset); return d; }
            if (type == typeof(string)) { string s = ""; offset += xde_string.deserialize(src, ref s, offset); return s; }
            if (type == typeof(Vector3)) { Vector3 v = Vector3.zero; offset += xde_vector3f.deserialize(src, ref v, offset); return v; }
            if (type == typeof(Quaternion)) { Quaternion q = Quaternion.identity; offset += xde_quaternionf.deserialize(src, ref q, offset); return q; }
            if (type == typeof(Displacement)) { Displacement p = Displacement.identity; offset += xde_displacementf.deserialize(src, ref p, offset); return p; }
            // Every type not matched above was written as an int: an enum, an int or a component
            // id.
            int i = 0;
            offset += xde_int.deserialize(src, ref i, offset);
            // Enum.ToObject accepts an int that has no named member, which then becomes an unnamed
            // enum value.
            if (type.IsEnum) return Enum.ToObject(type, i);
            if (type == typeof(int)) return i;
            GameObject go;
            // -1, an id missing from SceneSerializer.oldUidToNewGO, or a destroyed object gives
            // null. Otherwise the result is the first component of the field's type on the mapped
            // object, or null when it has none. For example, an id written as 1234 and mapped to a
            // new object yields that object's component.
            return i != -1 && SceneSerializer.oldUidToNewGO.TryGetValue(i, out go) && go != null ? go.GetComponent(type) : null;
        }
    }
}
