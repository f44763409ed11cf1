/*
 * Saves and restores a TorquesDisplayer as a version number followed by its monitor reference and
 * two floats, reductionRatio and sphereScale. Size, Serialize and the version 0 reader walk these
 * fields in the same order, so a change to one of the three needs the matching change in the
 * others. Deserialize reads the version first and then hands the rest of the buffer to the reader
 * for that layout.
 */
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;
using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
    /// <summary>
    /// Class TorquesDisplayerSerializer
    /// </summary>
    public class TorquesDisplayerSerializer : ComponentSerializer<TorquesDisplayer>
    {

        /*****************************************************************************************
        *                                      SERIALIZER VERSIONING
        */
        /// <summary>
        ///      Serializer version.
        /// </summary>
        private static int version = 0;

        /// <summary>
        /// Adds up the encoded sizes of the same four fields Serialize writes, so the count it
        /// returns matches the bytes Serialize will put in dest.
        /// </summary>
        public override int Size(TorquesDisplayer comp)
        {
            return      xde_int.size(ref version) +
                        ComponentIdSerializer.Size(comp.monitor) +
                        xde_float.size(ref comp.reductionRatio) +
                        xde_float.size(ref comp.sphereScale);
        }

        public override int Serialize(byte[] dest, TorquesDisplayer comp, int offset)
        {
            int writeStartOffset = offset;

            // serialize version
            offset += xde_int.serialize(dest, version, offset);

            // serialize monitor componentId
            offset += ComponentIdSerializer.Serialize(dest, comp.monitor, offset);
            // The two floats follow the monitor id, and DeserializeV0 reads them back in this same
            // order.
            offset += xde_float.serialize(dest, comp.reductionRatio, offset);
            offset += xde_float.serialize(dest, comp.sphereScale, offset);

            return offset - writeStartOffset;
        }



        public override int Deserialize(byte[] src, TorquesDisplayer comp, int offset)
        {
            int readStartOffset = offset;

            // deserialize version
            int persistedVersion = 0;
            offset += xde_int.deserialize(src, ref persistedVersion, offset);
            // Only layout 0 is known. Any other value logs an error and leaves comp unchanged, and
            // the returned count then covers the version field alone.
            if (persistedVersion == 0)
            {
                offset += DeserializeV0(src, comp, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize TorquesDisplayer : version " + persistedVersion + " not supported");
            }

            return offset - readStartOffset;
        }

        private static int DeserializeV0(byte[] src, TorquesDisplayer comp, int offset)
        {
            int readStartOffset = offset;

            offset += ComponentIdSerializer.Deserialize(src, ref comp.monitor, offset, null);
            offset += xde_float.deserialize(src, ref comp.reductionRatio, offset);
            offset += xde_float.deserialize(src, ref comp.sphereScale, offset);
            return offset - readStartOffset;
        }

    }
}
