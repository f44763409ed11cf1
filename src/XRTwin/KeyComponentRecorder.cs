/*
 * Writes and reads a KeysComponent's task and activity lists as one msgpack-style byte stream.
 * Size returns the byte count that Serialize will write, so the two must visit the same values in
 * the same order. Serialize emits an array header, the static format version, the task count and
 * the activity count, then every task's fields followed by every activity's fields. Deserialize
 * reads the header and version, then hands the rest to DeserializeV0, which reads the two counts
 * and rebuilds each item. The field order in Size, Serialize and DeserializeV0 must stay
 * identical, so a field added to one must be added to all three at the same position.
 */
using RalmeTor.Studio.SerializerV8;
using almedor.serialization.msgpack;
using xde_types;

namespace XRTwin
{
    public class KeyComponentRecorder : ComponentSerializer<KeysComponent>
    {
        #region members


        /// <summary>
        /// Format version written right after the header; Deserialize only understands 0. It is
        /// static, so every instance writes the same value, and it is passed by ref because the xde
        /// size helpers take their argument by ref.
        /// </summary>
        static int s_version = 0;

        #endregion members

        public override bool IsSingleton()
        {
            return true;
        }


        /// <summary>
        /// Adds up the encoded size of each value in the exact order Serialize writes them. String
        /// sizes depend on each string's current content, so the result holds only for the
        /// component as it is at call time.
        /// </summary>
        public override int Size(KeysComponent p_value)
        {
            int l_size = 0;
            // The header count is derived from the activity count alone as Activities.Count * 34 +
            // 3, e.g. 2 activities give 71 and an empty list gives 3. Serialize uses the same
            // expression, so the header length counted here matches the header written there.
            int l_arraySize = p_value.Activities.Count * 34 + 3;
            int l_taskNb = p_value.Tasks.Count;
            int l_activityNb = p_value.Activities.Count;
            l_size += xsm_headers.headerSize3(l_arraySize);
            l_size += xde_int.size(ref s_version);
            l_size += xde_int.size(ref l_taskNb);
            l_size += xde_int.size(ref l_activityNb);

            // Per task, in order: title, active flag, guid, start and end frame ids, description,
            // index and picto colour; this order is part of the stream format.
            foreach (XrTwinTask l_task in p_value.Tasks)
            {
                l_size += xde_string.size(ref l_task.m_title);
                l_size += xde_bool.size(ref l_task.m_active);
                l_size += xde_string.size(ref l_task.m_guid);
                l_size += xde_uint32.size(ref l_task.m_frameId);
                l_size += xde_uint32.size(ref l_task.m_endFrameId);
                l_size += xde_string.size(ref l_task.m_description);
                l_size += xde_int.size(ref l_task.m_index);
                l_size += ColorSerializer.Size(l_task.m_colorPicto);
            }

            // Per activity there are 27 values, from guid to background colour, matching Serialize
            // and DeserializeV0 one for one.
            foreach (XrTwinActivity l_activity in p_value.Activities)
            {
                l_size += xde_string.size(ref l_activity.m_guid);
                l_size += xde_int.size(ref l_activity.m_index);
                l_size += xde_uint32.size(ref l_activity.m_frameId);
                l_size += xde_int.size(ref l_activity.m_activityNumber);
                l_size += xde_string.size(ref l_activity.m_title);
                l_size += xde_string.size(ref l_activity.m_location);
                l_size += xde_string.size(ref l_activity.m_impact);
                l_size += xde_string.size(ref l_activity.m_activityName);
                l_size += xde_string.size(ref l_activity.m_preMeasuresDescription);
                l_size += xde_string.size(ref l_activity.m_taskAttached);
                l_size += xde_bool.size(ref l_activity.m_active);
                l_size += ColorSerializer.Size(l_activity.m_colorPicto);
                l_size += xde_int.size(ref l_activity.m_hazardType);
                l_size += xde_int.size(ref l_activity.m_loPreMeasures);
                l_size += xde_int.size(ref l_activity.m_fePreMeasures);
                l_size += xde_int.size(ref l_activity.m_dphPreMeasures);
                l_size += xde_int.size(ref l_activity.m_npPreMeasures);
                l_size += xde_float.size(ref l_activity.m_hrnPreMeasures);
                l_size += xde_string.size(ref l_activity.m_riskPreMeasures);
                l_size += xde_int.size(ref l_activity.m_loPostMeasures);
                l_size += xde_int.size(ref l_activity.m_fePostMeasures);
                l_size += xde_int.size(ref l_activity.m_dphPostMeasures);
                l_size += xde_int.size(ref l_activity.m_npPostMeasures);
                l_size += xde_float.size(ref l_activity.m_hrnPostMeasures);
                l_size += xde_string.size(ref l_activity.m_riskPostMeasures);
                l_size += xde_string.size(ref l_activity.m_postMeasuresDescription);
                l_size += ColorSerializer.Size(l_activity.m_backgroundColor);
            }


            return l_size;
        }

        /// <summary>
        /// Writes the component into p_dest starting at p_offset and returns the number of bytes
        /// written. Each helper writes directly at the advancing offset, so p_dest must already
        /// hold at least Size(p_value) bytes from p_offset.
        /// </summary>
        public override int Serialize(byte[] p_dest, KeysComponent p_value, int p_offset)
        {
            // The start is kept so the return value is a byte count rather than the end position.
            int l_start = p_offset;
            int l_arraySize = p_value.Activities.Count * 34 + 3;
            int l_taskNb = p_value.Tasks.Count;
            int l_activityNb = p_value.Activities.Count;
            p_offset += xsm_headers.serializeArrayHeader(p_dest, l_arraySize, p_offset);
            // The version comes first after the header, so Deserialize can pick a reader before it
            // reads anything else.
            p_offset += xde_int.serialize(p_dest, s_version, p_offset);
            // Both counts are written before any item; this is how DeserializeV0 knows how many
            // tasks and activities to read back.
            p_offset += xde_int.serialize(p_dest, l_taskNb, p_offset);
            p_offset += xde_int.serialize(p_dest, l_activityNb, p_offset);
            //TASK
            foreach (XrTwinTask l_task in p_value.Tasks)
            {
                p_offset += xde_string.serialize(p_dest, l_task.m_title, p_offset);
                p_offset += xde_bool.serialize(p_dest, l_task.m_active, p_offset);
                p_offset += xde_string.serialize(p_dest, l_task.m_guid, p_offset);
                p_offset += xde_uint32.serialize(p_dest, l_task.m_frameId, p_offset);
                p_offset += xde_uint32.serialize(p_dest, l_task.m_endFrameId, p_offset);
                p_offset += xde_string.serialize(p_dest, l_task.m_description, p_offset);
                p_offset += xde_int.serialize(p_dest, l_task.m_index, p_offset);
                p_offset += ColorSerializer.Serialize(p_dest, l_task.m_colorPicto, p_offset);
            }
            //ACTIVITY
            foreach (XrTwinActivity l_activity in p_value.Activities)
            {
                p_offset += xde_string.serialize(p_dest, l_activity.m_guid, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_index, p_offset);
                p_offset += xde_uint32.serialize(p_dest, l_activity.m_frameId, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_activityNumber, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_title, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_location, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_impact, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_activityName, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_preMeasuresDescription, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_taskAttached, p_offset);
                p_offset += xde_bool.serialize(p_dest, l_activity.m_active, p_offset);
                p_offset += ColorSerializer.Serialize(p_dest, l_activity.m_colorPicto, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_hazardType, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_loPreMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_fePreMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_dphPreMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_npPreMeasures, p_offset);
                p_offset += xde_float.serialize(p_dest, l_activity.m_hrnPreMeasures, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_riskPreMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_loPostMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_fePostMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_dphPostMeasures, p_offset);
                p_offset += xde_int.serialize(p_dest, l_activity.m_npPostMeasures, p_offset);
                p_offset += xde_float.serialize(p_dest, l_activity.m_hrnPostMeasures, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_riskPostMeasures, p_offset);
                p_offset += xde_string.serialize(p_dest, l_activity.m_postMeasuresDescription, p_offset);
                p_offset += ColorSerializer.Serialize(p_dest, l_activity.m_backgroundColor, p_offset);
            }
            return p_offset - l_start;
        }

        /// <summary>
        /// Reads a component starting at p_offset and returns the bytes consumed. The array header
        /// is read only to step past it; its count is not used.
        /// </summary>
        public override int Deserialize(byte[] p_src, KeysComponent p_value, int p_offset)
        {
            int l_start = p_offset;
            int l_arraySize = 0;
            p_offset += xsm_headers.deserializeArrayHeader(p_src, p_offset, ref l_arraySize);

            int l_version = 0;
            p_offset += xde_int.deserialize(p_src, ref l_version, p_offset);

            // Only version 0 is understood. For any other version an error is logged and only the
            // header and version bytes are counted as consumed, so the rest of the payload stays
            // unread and p_value is left unchanged.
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
        /// Reads the two counts, then builds each task and activity as a new object and appends it
        /// to p_value's lists. Items are added to whatever the lists already hold, so reading into
        /// a populated component merges the data rather than replacing it.
        /// </summary>
        private static int DeserializeV0(byte[] p_src, KeysComponent p_value, int p_offset)
        {
            int l_start = p_offset;
            int l_taskNb = 0;
            int l_activityNb = 0;
            p_offset += xde_int.deserialize(p_src, ref l_taskNb, p_offset);
            p_offset += xde_int.deserialize(p_src, ref l_activityNb, p_offset);
            // A count of 0 skips the loop. Every field of every item must still be read, even for
            // items later dropped as duplicates, or the offset would fall out of step with the
            // stream.
            for (int i = 0; i < l_taskNb; ++i)
            {
                XrTwinTask l_task = new XrTwinTask();
                p_offset += xde_string.deserialize(p_src, ref l_task.m_title, p_offset);
                p_offset += xde_bool.deserialize(p_src, ref l_task.m_active, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_task.m_guid, p_offset);
                p_offset += xde_uint32.deserialize(p_src, ref l_task.m_frameId, p_offset);
                p_offset += xde_uint32.deserialize(p_src, ref l_task.m_endFrameId, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_task.m_description, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_task.m_index, p_offset);
                p_offset += ColorSerializer.Deserialize(p_src, ref l_task.m_colorPicto, p_offset);
                // An item for which the list's Contains returns true is not added again; what
                // counts as equal depends on the item type's equality.
                if (!p_value.Tasks.Contains(l_task))
                    p_value.Tasks.Add(l_task);
            }

            for (int i = 0; i < l_activityNb; ++i)
            {
                XrTwinActivity l_activity = new XrTwinActivity();
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_guid, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_index, p_offset);
                p_offset += xde_uint32.deserialize(p_src, ref l_activity.m_frameId, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_activityNumber, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_title, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_location, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_impact, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_activityName, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_preMeasuresDescription, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_taskAttached, p_offset);
                p_offset += xde_bool.deserialize(p_src, ref l_activity.m_active, p_offset);
                p_offset += ColorSerializer.Deserialize(p_src, ref l_activity.m_colorPicto, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_hazardType, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_loPreMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_fePreMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_dphPreMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_npPreMeasures, p_offset);
                p_offset += xde_float.deserialize(p_src, ref l_activity.m_hrnPreMeasures, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_riskPreMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_loPostMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_fePostMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_dphPostMeasures, p_offset);
                p_offset += xde_int.deserialize(p_src, ref l_activity.m_npPostMeasures, p_offset);
                p_offset += xde_float.deserialize(p_src, ref l_activity.m_hrnPostMeasures, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_riskPostMeasures, p_offset);
                p_offset += xde_string.deserialize(p_src, ref l_activity.m_postMeasuresDescription, p_offset);
                p_offset += ColorSerializer.Deserialize(p_src, ref l_activity.m_backgroundColor, p_offset);
                // Activities get the same duplicate check; their bytes have already been consumed
                // whether or not the item is added.
                if (!p_value.Activities.Contains(l_activity))
                    p_value.Activities.Add(l_activity);
            }

            return p_offset - l_start;
        }
    }
}
