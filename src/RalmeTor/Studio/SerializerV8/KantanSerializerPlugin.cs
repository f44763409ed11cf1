/*
 * Serializers for the same three point-cloud components. Every record starts with an array header
 * from xsm_headers that gives its element count, followed by a version int and the fields. Size
 * adds headerSize3 for the same count that Serialize writes, and each method returns the number of
 * bytes moved past offset. Deserialize reads the header, ignores its count, and picks a reader by
 * version.
 */
using System;
using almedor.serialization.msgpack;
using cysario_int = xde_types.xde_int;
using cysario_float = xde_types.xde_float;
using cysario_string = xde_types.xde_string;
using cysario_uint32 = xde_types.xde_uint32;
using UnityEngine;
using almedor;
using cysario.unity;

namespace RalmeTor.Studio.SerializerV8
{
    public class OctopclTreeServerSerializer : ComponentSerializer<cysario.unity.OctopclTreeServer>
    {
        /// <summary>
        /// Records written here carry version 1; Deserialize also accepts version 0.
        /// </summary>
        static int version = 1;

        public override int Size(OctopclTreeServer treeServer)
        {
            uint pointBudgetu = (uint)treeServer.pointBudget;
            uint pointBudgetMemu = (uint)treeServer.pointBudgetMem;

            return
                0 +
                almedor.serialization.msgpack.xsm_headers.headerSize3(6) +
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

            offset += xsm_headers.serializeArrayHeader(dest, 6, offset);
            offset += cysario_int.serialize(dest, version, offset);
            offset += cysario_string.serialize(dest, treeServer.filePath, offset);
            offset += cysario_uint32.serialize(dest, (uint)treeServer.pointBudget, offset);
            offset += cysario_uint32.serialize(dest, (uint)treeServer.pointBudgetMem, offset);
            offset += cysario_float.serialize(dest, treeServer.minProjectedSize, offset);
            offset += cysario_int.serialize(dest, treeServer.downstreamChunk, offset);

            return offset - startOffset;
        }

        public override int Deserialize(byte[] src, OctopclTreeServer treeServer, int offset)
        {
            int startOffset = offset;
            int dummy = 0;
            // The element count is read only to move past the header.
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref dummy);

            int oldVersion = 0;

            // Read version first to know which version has to be deserialized
            offset += cysario_int.deserialize(src, ref oldVersion, offset);

            // Versions 0 and 1 share one layout, and only the legacy flag differs: a stored
            // minProjectedSize of 80 loads as 10 from version 0 data and as 80 from version 1
            // data, so records written by this class load back unchanged.
            if (oldVersion == 0) // Old Version
            {
                offset += DeserializeV0(src, treeServer, offset, true);
            }
            else if(oldVersion == 1) // Current version
            {
                offset += DeserializeV0(src, treeServer, offset, false);
            }
            else // Unknwown version
            {
                // Any other version is logged, and the component is left as it was.
                Debug.LogError("Cannot deserialize OctopclTreeServer : version " + oldVersion.ToString() + " not supported");
            }

            return offset - startOffset;
        }

        static int DeserializeV0(byte[] src, OctopclTreeServer treeServer, int offset, bool legacy)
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

            if (legacy) // what was that?
                treeServer.minProjectedSize /= 8.0f;

            offset += cysario_int.deserialize(src, ref treeServer.downstreamChunk, offset);

            return offset - startOffset;
        }
    }

    public class OctopclAppearanceSerializer : ComponentSerializer<OctopclAppearance>
    {
        /// <summary>
        /// Appearance records stay at version 0, the only version Deserialize accepts.
        /// </summary>
        static int version = 0;
        public override int Size(OctopclAppearance appearance)
        {
            int appEnum = (int)appearance.appearance;
            int ppEnum = (int)appearance.postProcess;
            return
                0 +
                almedor.serialization.msgpack.xsm_headers.headerSize3(4) + 
                cysario_int.size(ref version) +
                cysario_float.size(ref appearance._splat_size) +
                cysario_int.size(ref appEnum) +
                cysario_int.size(ref ppEnum);
        }

        public override int Serialize(byte[] dest, OctopclAppearance appearance, int offset)
        {
            int startOffset = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, offset);
            offset += cysario_int.serialize(dest, version, offset);
            offset += cysario_float.serialize(dest, appearance._splat_size, offset);
            offset += cysario_int.serialize(dest, (int)appearance.appearance, offset);
            offset += cysario_int.serialize(dest, (int)appearance.postProcess, offset);

            return offset - startOffset;
        }

        public override int Deserialize(byte[] src, OctopclAppearance appearance, int offset)
        {
            int startOffset = offset;

            int arraysize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraysize);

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

            appearance.appearance = (cysario.unity.Appearance) app;
            // The casts are not range-checked; a stored int with no matching member gives an
            // unnamed enum value.
            appearance.postProcess = (cysario.unity.PostProcess) pp;

            return offset - startOffset;
        }
    }

    /// <summary>
    /// Unlike the V7 collider serializer, this one writes a one-element array holding only the
    /// version, so its record is not empty.
    /// </summary>
    public class OctopclTreeColliderSerializer : ComponentSerializer<OctopclTreeCollider>
    {
        static int version = 0;
        public override int Size(OctopclTreeCollider treeCollider)
        {
            return
                0 +
                almedor.serialization.msgpack.xsm_headers.headerSize3(1) +
                cysario_int.size(ref version);
        }

        public override int Serialize(byte[] dest, OctopclTreeCollider treeCollider, int offset)
        {
            int startOffset = offset;

            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset);
            offset += cysario_int.serialize(dest, version, offset);

            return offset - startOffset;
        }

        public override int Deserialize(byte[] src, OctopclTreeCollider treeCollider, int offset)
        {
            int startOffset = offset;

            int arraysize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraysize);

            int oldVersion = 0;

            // Read version first to know which version has to be deserialized
            offset += cysario_int.deserialize(src, ref oldVersion, offset);

            if (oldVersion == 0) // Old Version
            {
                offset += DeserializeV0(src, treeCollider, offset);
            }
            else // Unknwown version
            {
                Debug.LogError("Cannot deserialize OctopclTreeCollider : version " + oldVersion.ToString() + " not supported");
            }

            return offset - startOffset;
        }

        /// <summary>
        /// No fields follow the version, so nothing is read and the method returns 0.
        /// </summary>
        static int DeserializeV0(byte[] src, OctopclTreeCollider treeCollider, int offset)
        {
            int startOffset = offset;

            return offset - startOffset;
        }
    }
    
}
