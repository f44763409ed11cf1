/*
 * A Moticon sole's frame is recorded as a three-element array: a version int, the total force as a
 * float and the centre of pressure as a 2D float vector. XdeErgoSerializer registers it in
 * FrameRecorders. Size must add up the same header and fields that Serialize writes, so the two
 * are kept in step. Deserialize reads the header and version, then fills the sole's fields in
 * place.
 */
using UnityEngine;

using RalmeTor.Ergo.Device;
using almedor.serialization.msgpack;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeMoticonSoleRecorder : ComponentSerializer<MoticonSole>
    {
        /// <summary>
        /// Written into every record; a reader accepts only this value.
        /// </summary>
        private static int version = 0;
        
        public override int Size(MoticonSole sole)
        {
            int size = 0;
            
            // The header is sized for 3 elements: version, force and cop, matching the count
            // Serialize writes.
            size += xsm_headers.headerSize3(3);
            size += xde_types.xde_int.size(ref version);
            size += xde_types.xde_float.size(ref sole.force);
            size += xde_types.xde_vector2f.size(ref sole.cop);
                        
            return size;
        }

        public override int Serialize(byte[] dest, MoticonSole sole, int offset)
        {
            int off = offset;
            
            offset += xsm_headers.serializeArrayHeader(dest, 3, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += xde_types.xde_float.serialize(dest, sole.force, offset);
            offset += xde_types.xde_vector2f.serialize(dest, sole.cop, offset);

            return offset - off;
        }

        public override int Deserialize(byte[] src, MoticonSole sole, int offset)
        {
            int off = offset;
            
            int n = 0;
            // n receives the element count; the fields that follow are read in fixed order.
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref n);
            
            int readVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref readVersion, offset);
            if (readVersion == version)
            {
                // On a version mismatch, the error is logged, force and cop keep their previous
                // values, and only the header and version bytes count toward the returned length.
                offset += DeserializeV0(src, sole, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize Moticon sole : version " + readVersion + " not supported");
            }

            return offset - off;
        }

        private static int DeserializeV0(byte[] src, MoticonSole sole, int offset)
        {
            int off = offset;

            // Reads straight into the sole's fields by ref, overwriting them in place.
            offset += xde_types.xde_float.deserialize(src, ref sole.force, offset);
            offset += xde_types.xde_vector2f.deserialize(src, ref sole.cop, offset);

            return offset - off;
        }
    }
}
