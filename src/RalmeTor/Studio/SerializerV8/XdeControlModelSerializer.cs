/*
 * Saves and restores an XdeControlModel as a three-element msgpack array: a version int, the root
 * body reference written by ComponentIdSerializer, and the useGravity flag. Deserialize reads the
 * array header and the version. DeserializeV0 then restores the root body, calls UpdateBodies and
 * reads the flag.
 */
using UnityEngine;
using RalmeTor.Control;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeControlModelSerializer : ComponentSerializer<XdeControlModel>
    {
        public override int Size(XdeControlModel model)
        {
            int size = 0;
            // The 3 in the header matches the three values that follow. Adding a field means
            // raising this count here and in Serialize together.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
            size += xde_types.xde_int.size(ref version);
            size += ComponentIdSerializer.Size<RalmeTor.Core.XdeRigidBody>(model.rootBody);
            size += xde_types.xde_bool.size(ref model.useGravity);
            return size;
        }

        static int version = 0;
        public override int Serialize(byte[] dest, XdeControlModel model, int offset)
        {
            int offset_init = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset);
            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize<RalmeTor.Core.XdeRigidBody>(dest, model.rootBody, offset);
            offset += xde_types.xde_bool.serialize(dest, model.useGravity, offset);

            return offset - offset_init;
        }

        public override int Deserialize(byte[] src, XdeControlModel model, int offset)
        {
            int offset_init = offset;

            int arrayLength = 0;
            // The array length is read to step past the header; which reader runs depends on the
            // version alone.
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arrayLength);
            int version = 0;
            offset += xde_types.xde_int.deserialize(src, ref version, offset);
            if (version == 0)
            {
                offset += DeserializeV0(src, model, offset);
            }
            else
            {
                Debug.LogError($"Cannot deserialize XdeControlModel : version {version} not supported");
            }

            return offset - offset_init;
        }

        private static int DeserializeV0(byte[] src, XdeControlModel model, int offset)
        {
            int offset_init = offset;
            offset += ComponentIdSerializer.Deserialize<RalmeTor.Core.XdeRigidBody>(src, ref model.rootBody, offset, null);
            // UpdateBodies runs right after rootBody is restored and before useGravity is read, so
            // it sees the new root.
            model.UpdateBodies();
            offset += xde_types.xde_bool.deserialize(src, ref model.useGravity, offset);
            return offset - offset_init;
        }
    }
}
