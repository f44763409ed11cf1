using System;
using System.Collections.Generic;
using UnityEngine;
using almedor.serialization.msgpack;
using xde_types;
using RalmeTor.Core;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Registers the RalmeTor core component that the modules' records refer to: the rigid body.
    /// </summary>
    public class XdeCoreSerializer : PluginSerializer
    {
        public override Dictionary<Type, IComponentSerializer> Serializers => new Dictionary<Type, IComponentSerializer>
        {
            { typeof(XdeRigidBody), new XdeRigidBodySerializer() }
        };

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
        static int version = 0;

        public override int Size(XdeRigidBody body)
        {
            return xsm_headers.headerSize3(9) + xde_int.size(ref version) + xde_double.size(ref body.mass) + xde_bool.size(ref body.weightEnabledOnStart)
                + xde_bool.size(ref body.overwriteCOG) + xde_vector3f.size(ref body.centerOfGravity) + xde_bool.size(ref body.customMomentsOfInertia)
                + xde_vector3f.size(ref body.momentsOfInertia) + xde_double.size(ref body.compositeOffset) + xde_bool.size(ref body.useMeshColliderPersistence);
        }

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
            if (readVersion != 0)
            {
                Debug.LogError("Cannot deserialize XdeRigidBody : version " + readVersion + " not supported");
                return offset - start;
            }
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
