/*
 * Posture frames in the newer format are written as one array whose first element is a version int
 * and whose remaining 46 elements are the posture parameters as doubles. XdeErgoSerializer uses
 * this class for FrameRecorders and FrameRecordersV85. Size mirrors Serialize so buffers are
 * allocated to the exact length. Deserialize accepts only version 0 and copies the doubles into
 * the posture's parameters.
 */
using System;
using UnityEngine;

using RalmeTor.Ergo;
using almedor.serialization.msgpack;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdePostureRecorder : ComponentSerializer<XdePosture>
    {
        private static int version = 0;

        public override int Size(XdePosture posture)
        {
            int size = 0;

            int n = 46;
            // The array length counts the version too: 1 + 46 = 47 elements.
            size += xsm_headers.headerSize3(1 + n);

            size += xde_types.xde_int.size(ref version);

            // Xde types
            for (int i = 0; i < n; i++)
            {
                // Copied to a local because the size call takes a ref.
                double val = posture.parameters[i];
                size += xde_types.xde_double.size(ref val);
            }

            return size;
        }

        public override int Serialize(byte[] dest, XdePosture posture, int offset)
        {
            int off = offset;
            
            int n = 46;
            // The header announces 47 elements, then the version and the 46 doubles follow.
            offset += xsm_headers.serializeArrayHeader(dest, 1 + n, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);

            for (int i = 0; i < n; i++)
            {
                offset += xde_types.xde_double.serialize(dest, posture.parameters[i], offset);
            }

            return offset - off;
        }

        public override int Deserialize(byte[] src, XdePosture posture, int offset)
        {
            int off = offset;

            int n = 0;
            // n is read to advance past the header; the loop below still reads a fixed 46 values.
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref n);

            int readVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref readVersion, offset);
            if (readVersion == version)
            {
                offset += DeserializeV0(src, posture, offset);
            }
            else
            {
                // After this error, only the header and version bytes are counted; posture keeps
                // its old values.
                Debug.LogError("Cannot deserialize Posture : version " + readVersion + " not supported");
            }

            return offset - off;
        }

        private static int DeserializeV0(byte[] src, XdePosture posture, int offset)
        {
            int off = offset;

            // Requires parameters to have room for 46 entries.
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
