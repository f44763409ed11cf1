/*
 * Writes and reads a recording's session description, a version number followed by seven strings,
 * as one msgpack-style array. Size counts the same values Serialize writes, in the same order.
 * Deserialize reads the version before letting DeserializeV0 overwrite each string field of the
 * given object in place. A new field must be added to all three methods at the same position.
 */
using RalmeTor.Studio.SerializerV8;
using almedor.serialization.msgpack;
using xde_types;

namespace XRTwin
{
    public class SessionComponentRecorder : ComponentSerializer<CustomSessionData>
    {
        #region members


        /// <summary>
        /// Format version written after the header; Deserialize accepts only 0.
        /// </summary>
        static int s_version = 0;

        #endregion members

        public override bool IsSingleton()
        {
            return true;
        }


        public override int Size(CustomSessionData p_value)
        {
            int l_size = 0;
            // The header count is the fixed 9 that Serialize also passes, so the header bytes
            // counted here match those written.
            l_size += xsm_headers.headerSize3(9);
            l_size += xde_int.size(ref s_version);
            l_size += xde_string.size(ref p_value.m_recordName);
            l_size += xde_string.size(ref p_value.m_date);
            l_size += xde_string.size(ref p_value.m_site);
            l_size += xde_string.size(ref p_value.m_author);
            l_size += xde_string.size(ref p_value.m_workstation);
            l_size += xde_string.size(ref p_value.m_description);
            l_size += xde_string.size(ref p_value.m_scenePath);
            return l_size;
        }

        /// <summary>
        /// Returns the bytes written from p_offset; p_dest needs at least Size(p_value) bytes left
        /// from there.
        /// </summary>
        public override int Serialize(byte[] p_dest, CustomSessionData p_value, int p_offset)
        {
            int l_start = p_offset;
            p_offset += xsm_headers.serializeArrayHeader(p_dest, 9, p_offset);
            p_offset += xde_int.serialize(p_dest, s_version, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_recordName, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_date, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_site, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_author, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_workstation, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_description, p_offset);
            p_offset += xde_string.serialize(p_dest, p_value.m_scenePath, p_offset);
            return p_offset - l_start;
        }

        public override int Deserialize(byte[] p_src, CustomSessionData p_value, int p_offset)
        {
            int l_start = p_offset;
            int l_arraySize = 0;
            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref l_arraySize);

            int l_version = 0;
            p_offset += xde_int.deserialize(p_src, ref l_version, p_offset);

            // For any other version an error is logged, the strings keep their previous values,
            // and only the header and version bytes are reported as consumed.
            if (l_version == 0)
            {
                p_offset += DeserializeV0(p_src, p_value, p_offset);
            }
            else
            {
                UnityEngine.Debug.LogError("Cannot deserialize CustomComponent : version " + l_version.ToString() + " not supported");
            }

            return p_offset - l_start;
        }

        /// <summary>
        /// Assigns p_value's fields in place, in the order Serialize wrote them, rather than
        /// creating a new object.
        /// </summary>
        private static int DeserializeV0(byte[] p_src, CustomSessionData p_value, int p_offset)
        {
            int l_start = p_offset;
            p_offset += xde_string.deserialize(p_src, ref p_value.m_recordName, p_offset);
            p_offset += xde_string.deserialize(p_src, ref p_value.m_date, p_offset);
            p_offset += xde_string.deserialize(p_src, ref p_value.m_site, p_offset);
            p_offset += xde_string.deserialize(p_src, ref p_value.m_author, p_offset);
            p_offset += xde_string.deserialize(p_src, ref p_value.m_workstation, p_offset);
            p_offset += xde_string.deserialize(p_src, ref p_value.m_description, p_offset);
            p_offset += xde_string.deserialize(p_src, ref p_value.m_scenePath, p_offset);
            return p_offset - l_start;
        }
    }
}
