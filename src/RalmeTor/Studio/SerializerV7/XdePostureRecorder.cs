/*
 * The legacy posture record is a version int followed by exactly 46 doubles, with no array header.
 * XdeErgoSerializer uses it for the V81 and V82 frame recorders. Size and Serialize walk the same
 * fields in the same order, so the size computed first matches the bytes written.
 */
using System;
using UnityEngine;

using RalmeTor.Ergo;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio.SerializerV7
{
    public class XdePostureRecorder : ComponentSerializer<XdePosture>
    {
        /// <summary>
        /// Both written and compared on read; 0 is the only version accepted.
        /// </summary>
        private static int version = 0;

        public override int Size(XdePosture posture)
        {
            int size = 0;

            size += xde_types.xde_int.size(ref version);

            // Xde types
            for (int i = 0; i < 46; i++)
            {
                // The value is copied to a local because the size call takes it by ref.
                double val = posture.parameters[i];
                size += xde_types.xde_double.size(ref val);
            }

            return size;
        }

        public override int Serialize(byte[] dest, XdePosture posture, int offset)
        {
            int off = offset;

            // Each call returns the bytes it wrote, so offset advances field by field. The result
            // is the total written.
            offset += xde_types.xde_int.serialize(dest, version, offset);

            for (int i = 0; i < 46; i++)
            {
                offset += xde_types.xde_double.serialize(dest, posture.parameters[i], offset);
            }

            return offset - off;
        }

        public override int Deserialize(byte[] src, XdePosture posture, int offset)
        {
            int off = offset;
            
            int readVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref readVersion, offset);
            // On a version mismatch, only the version int is consumed: parameters stay untouched
            // and the returned count excludes the 46 doubles.
            if (readVersion == version)
            {
                offset += DeserializeV60(src, posture, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize Posture : version " + readVersion + " not supported");
            }

            return offset - off;
        }

        private static int DeserializeV60(byte[] src, XdePosture posture, int offset)
        {
            int off = offset;

            // Assumes parameters holds at least 46 entries.
            for (int i = 0; i < 46; i++)
            {
                Double val = 0.0;
                offset += xde_types.xde_double.deserialize(src, ref val, offset);
                posture.parameters[i] = val;
            }

            return offset - off;
        }
    }
}
