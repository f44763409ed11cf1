/*
 * Binary serializers for the tree server, appearance and tree collider components, each writing
 * its fields back to back with no header. For the first two, a version int comes first, and
 * Deserialize reads it to choose a reader; only version 0 has one. Size must add up exactly the
 * fields Serialize writes, and every method returns the number of bytes it moved past offset. The
 * collider serializer writes and reads nothing.
 */
using System;
using UnityEngine;
using cysario.unity;
using cysario_int = xde_types.xde_int;
using cysario_float = xde_types.xde_float;
using cysario_string = xde_types.xde_string;
using cysario_uint32 = xde_types.xde_uint32;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio.SerializerV7
{
    public class OctopclTreeServerSerializer : ComponentSerializer<OctopclTreeServer>
    {
        /// <summary>
        /// Written at the start of every tree server record; Deserialize accepts only 0.
        /// </summary>
        static int version = 0; // FIRST VERSIONED COMPONENT

        public override int Size(OctopclTreeServer treeServer)
        {
            // ref needs variables of the written type, so the budgets are copied as uint to match
            // the casts in Serialize.
            uint pointBudgetu = (uint)treeServer.pointBudget;
            uint pointBudgetMemu = (uint)treeServer.pointBudgetMem;

            return
                0 +
                cysario_int.size(ref version) +
                cysario_string.size(ref treeServer.filePath) +
                cysario_uint32.size(ref pointBudgetu) +
                cysario_uint32.size(ref pointBudgetMemu) +
                cysario_float.size(ref treeServer.minProjectedSize) +
                cysario_int.size(ref treeServer.downstreamChunk);
        }

        public override int Serialize(byte[] dest, OctopclTreeServer treeServer, int offset)
        {
            int startOffset = offset;

            // The field order must match DeserializeV0 exactly, because records carry no field
            // names.
            offset += cysario_int.serialize(dest, version, offset);
            offset += cysario_string.serialize(dest, treeServer.filePath, offset);
            offset += cysario_uint32.serialize(dest, (uint)treeServer.pointBudget, offset);
            offset += cysario_uint32.serialize(dest, (uint)treeServer.pointBudgetMem, offset);
            offset += cysario_float.serialize(dest, treeServer.minProjectedSize, offset);
            offset += cysario_int.serialize(dest, treeServer.downstreamChunk, offset);

            // Returns the number of bytes written, which equals what Size reports for the same
            // component.
            return offset - startOffset;
        }

        public override int Deserialize(byte[] src, OctopclTreeServer treeServer, int offset)
        {
            int startOffset = offset;
            int oldVersion = 0;

            // Read version first to know which version has to be deserialized
            offset += cysario_int.deserialize(src, ref oldVersion, offset);

            if (oldVersion == 0) // Old Version
            {
                offset += DeserializeV0(src, treeServer, offset);
            }
            else // Unknwown version
            {
                // Any other version is logged, and no field of the component is changed.
                Debug.LogError("Cannot deserialize OctopclTreeServer : version " + oldVersion.ToString() + " not supported");
            }

            return offset - startOffset;
        }

        static int DeserializeV0(byte[] src, OctopclTreeServer treeServer, int offset)
        {
            int startOffset = offset;
            offset += cysario_string.deserialize(src, ref treeServer.filePath, offset);
            uint pointBudget = 0;
            uint pointBudgetmem = 0;
            offset += cysario_uint32.deserialize(src, ref pointBudget, offset);
            offset += cysario_uint32.deserialize(src, ref pointBudgetmem, offset);

            treeServer.pointBudget = pointBudget;
            treeServer.pointBudgetMem = pointBudgetmem;

            offset += cysario_float.deserialize(src, ref treeServer.minProjectedSize, offset);

            // The stored value is divided by 8 on reading; for example, 80 in the record becomes
            // 10 on the component.
            treeServer.minProjectedSize /= 8.0f; // what was that?

            offset += cysario_int.deserialize(src, ref treeServer.downstreamChunk, offset);

            return offset - startOffset;
        }
    }

    public class OctopclAppearanceSerializer : ComponentSerializer<OctopclAppearance>
    {
        static int version = 0;
        public override int Size(OctopclAppearance appearance)
        {
            // Enums are stored as their int values; copies are taken because ref cannot take a
            // cast expression.
            int appEnum = (int)appearance.appearance;
            int ppEnum = (int)appearance.postProcess;
            return
                0 +
                cysario_int.size(ref version) +
                cysario_float.size(ref appearance._splat_size) +
                cysario_int.size(ref appEnum) +
                cysario_int.size(ref ppEnum);
        }

        public override int Serialize(byte[] dest, OctopclAppearance appearance, int offset)
        {
            int startOffset = offset;

            offset += cysario_int.serialize(dest, version, offset);
            offset += cysario_float.serialize(dest, appearance._splat_size, offset);
            offset += cysario_int.serialize(dest, (int)appearance.appearance, offset);
            offset += cysario_int.serialize(dest, (int)appearance.postProcess, offset);

            return offset - startOffset;
        }

        public override int Deserialize(byte[] src, OctopclAppearance appearance, int offset)
        {
            int startOffset = offset;
            int oldVersion = 0;

            // Read version first to know which version has to be deserialized
            offset += cysario_int.deserialize(src, ref oldVersion, offset);

            if (oldVersion == 0) // Old Version
            {
                offset += DeserializeV0(src, appearance, offset);
            }
            else // Unknwown version
            {
                Debug.LogError("Cannot deserialize OctopclAppearance : version " + oldVersion.ToString() + " not supported");
            }

            return offset - startOffset;
        }

        static int DeserializeV0(byte[] src, OctopclAppearance appearance, int offset)
        {
            int startOffset = offset;
            offset += cysario_float.deserialize(src, ref appearance._splat_size, offset);
            int app = 0;
            int pp = 0;
            offset += cysario_int.deserialize(src, ref app, offset);
            offset += cysario_int.deserialize(src, ref pp, offset);

            // The casts are not range-checked, so an int with no matching member still becomes an
            // enum value, just an unnamed one.
            appearance.appearance = (Appearance)app;
            appearance.postProcess = (PostProcess)pp;

            return offset - startOffset;
        }
    }

    public class OctopclTreeColliderSerializer : ComponentSerializer<OctopclTreeCollider>
    {
        /// <summary>
        /// All three methods return 0, so a collider record takes no space in the stream.
        /// </summary>
        public override int Size(OctopclTreeCollider appearance)
        {
            return 0;
        }

        public override int Serialize(byte[] dest, OctopclTreeCollider appearance, int offset)
        {
            return 0;
        }

        public override int Deserialize(byte[] src, OctopclTreeCollider appearance, int offset)
        {
            return 0;
        }
    }

}
