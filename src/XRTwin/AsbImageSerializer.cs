/*
 * Converts an AsbImage component to and from a byte buffer. The layout is an array header, a
 * format version, a dependency count, one id per dependency step, then display duration, the
 * hide-when-complete flag and the scene part. Size adds up the sizes of the same items that
 * Serialize writes, in the same order. Deserialize reads the header and version and passes the
 * rest to DeserializeV0, which reads the fields back in the order they were written. Every method
 * returns a byte count, so callers advance their own offset by the result.
 */
using System;
using UnityEngine;

using almedor.serialization.msgpack;
using xde_types;

using RalmeTor.Assembly;
using RalmeTor.Studio.SerializerV8;

namespace XRTwin
{
    public class AsbImageSerializer : ComponentSerializer<AsbImage>
    {
        /// <summary>
        /// Format version written by Serialize. Deserialize only reads version 0, so data written
        /// with any other value here would not be readable by this class.
        /// </summary>
        private static int s_version = 0;

        public override int Size(AsbImage p_value)
        {
            int length = 0;
            int dependenciesCount = p_value.dependencies.Count;
            // The header element count is 4 plus one per dependency, so 2 dependencies announce 6.
            length += xsm_headers.headerSize3(4/*fields number must be increased when more fields are added*/ + dependenciesCount); // Header
            length += xde_int.size(ref s_version); // Version
            length += xde_int.size(ref dependenciesCount); // Number of dependencies
            for (int i = 0; i < dependenciesCount; ++i)
            {
                length += ComponentIdSerializer.Size<XdeAsbStep>(p_value.dependencies[i]); // Step
            }
            // The xde size helpers take their value by ref, and a property cannot be passed by
            // ref, so each property is copied into a local first.
            float DisplayDuration = p_value.DisplayDuration;
            length += xde_float.size(ref DisplayDuration); // Duration

            bool HideWhenCompete = p_value.HideWhenCompete;
            length += xde_bool.size(ref HideWhenCompete); // Hide when complete

            int ScenePart = p_value.ScenePart;
            length += xde_int.size(ref ScenePart); // Part

            return length;
        }

        /// <summary>
        /// Writes the fields in exactly the order Size counts them, so a field added to one method
        /// must be added to the other at the same position. p_offset is advanced after each write
        /// and the saved start is subtracted at the end: starting at 100 and ending at 117 returns
        /// 17.
        /// </summary>
        public override int Serialize(byte[] p_dest, AsbImage p_value, int p_offset)
        {
            int offset = p_offset;
            int dependenciesCount = p_value.dependencies.Count;
            p_offset += xsm_headers.serializeArrayHeader(p_dest, 4/*fields number must be increased when more fields are added*/ + dependenciesCount, p_offset); // Header
            p_offset += xde_int.serialize(p_dest, s_version, p_offset); // Version
            p_offset += xde_int.serialize(p_dest, dependenciesCount, p_offset); // Number of dependencies
            for (int i = 0; i < dependenciesCount; ++i)
            {
                p_offset += ComponentIdSerializer.Serialize<XdeAsbStep>(p_dest, p_value.dependencies[i], p_offset); // Step
            }
            float DisplayDuration = p_value.DisplayDuration;
            p_offset += xde_float.serialize(p_dest, DisplayDuration, p_offset); // Duration

            bool HideWhenCompete = p_value.HideWhenCompete;
            p_offset += xde_bool.serialize(p_dest, HideWhenCompete, p_offset); // Hide when complete

            int ScenePart = p_value.ScenePart;
            p_offset += xde_int.serialize(p_dest, ScenePart, p_offset); // Part
            return p_offset - offset;
        }

        /// <summary>
        /// Calls the base Create, discards its result and reports 0 bytes.
        /// </summary>
        public override int Create(byte[] p_src, GameObject p_value, int p_offset)
        {
            base.Create(p_src, p_value, p_offset);
            return 0;
        }

        /// <summary>
        /// Reads the header and the version, then dispatches on the version. For any version other
        /// than 0 it logs an error, and the returned count covers only the header and version
        /// bytes, leaving the remaining fields unread.
        /// </summary>
        public override int Deserialize(byte[] p_src, AsbImage p_value, int p_offset)
        {
            int offset = p_offset;
            int length = 0;
            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref length); // Header
            int version = 0;
            p_offset += xde_int.deserialize(p_src, ref version, p_offset); // Version
            if (0 == version)
            {
                p_offset += DeserializeV0(p_src, p_value, p_offset);
            }
            else
            {
                UnityEngine.Debug.LogError($"Cannot deserialize CustomComponent : version {version} not supported");
            }
            return p_offset - offset;
        }

        /// <summary>
        /// Reads the fields that follow the version, in the order Serialize wrote them. Each step
        /// is appended to p_value.dependencies, so entries already in the list stay in front. The
        /// scalar fields are collected in locals and assigned to p_value only after all of them
        /// have been read.
        /// </summary>
        private static int DeserializeV0(byte[] p_src, AsbImage p_value, int p_offset)
        {
            int offset = p_offset;
            // Dependencies count
            int dependencyCount = 0;
            p_offset += xde_int.deserialize(p_src, ref dependencyCount, p_offset); // Number of dependencies
            for (int j = 0; j < dependencyCount; ++j)
            {
                XdeAsbStep XdeAsbStep = null;
                p_offset += ComponentIdSerializer.Deserialize(p_src, ref XdeAsbStep, p_offset); // Step
                p_value.dependencies.Add(XdeAsbStep);
            }
            float DisplayDuration = 0.0f;
            p_offset += xde_float.deserialize(p_src, ref DisplayDuration, p_offset);

            bool HideWhenCompete = false;
            p_offset += xde_bool.deserialize(p_src, ref HideWhenCompete, p_offset);

            int ScenePart = 0;
            p_offset += xde_int.deserialize(p_src, ref ScenePart, p_offset);

            p_value.DisplayDuration = DisplayDuration;
            p_value.HideWhenCompete = HideWhenCompete;
            p_value.ScenePart = ScenePart;
            return p_offset - offset;
        }
    }
}
