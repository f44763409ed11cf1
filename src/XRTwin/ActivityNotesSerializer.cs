/*
 * Turns a record's lists of activities and notes into xde values and back, as a static helper
 * working at an offset the caller gives. Size adds up the bytes Serialize will write, and both
 * treat a null list as empty, so it is stored with a count of 0. Deserialize reads the two counts
 * back to size new lists and rebuilds each entry through its constructor, returning the number of
 * bytes consumed.
 */
using System.Collections.Generic;
using UnityEngine;
using xde_types;

namespace XRTwin
{
    /// <summary>
    /// Bytes of a record's activities and notes: a version, then the count and fields of each
    /// activity, then the count and fields of each note. Field order must match across Size,
    /// Serialize and Deserialize.
    /// </summary>
    public static class ActivityNotesSerializer
    {
        /// <summary>
        /// Written first; Deserialize accepts only 0.
        /// </summary>
        static int version = 0;

        public static int Size(RecordActivityNotes p_notes)
        {
            List<RecordActivity> activities = p_notes.m_Activities ?? new List<RecordActivity>();
            List<RecordNote> notes = p_notes.m_Notes ?? new List<RecordNote>();
            // Both counts are summed here next to the version, while Serialize writes each count
            // just before its entries; the total is the same. For 2 activities and 1 note, this
            // covers the version and both counts, then 2 × (four ints and a label), then 1 × (two
            // ints and a description).
            int size = IntSize(version) + IntSize(activities.Count) + IntSize(notes.Count);
            foreach (RecordActivity a in activities)
            {
                size += IntSize(a.startSample) + IntSize(a.sampleDuration) + IntSize(a.activityColorIndex)
                      + IntSize(a.isActive) + xde_string.size(a.label);
            }
            foreach (RecordNote n in notes)
            {
                size += IntSize(n.startSample) + IntSize(n.noteTypeInt) + xde_string.size(n.description);
            }
            return size;
        }

        /// <summary>
        /// Copies the value into a parameter so that any field or property can be measured by the
        /// ref-taking xde_int.size.
        /// </summary>
        static int IntSize(int p_value) { return xde_int.size(ref p_value); }

        public static int Serialize(byte[] dest, RecordActivityNotes p_notes, int offset)
        {
            int initialOffset = offset;
            List<RecordActivity> activities = p_notes.m_Activities ?? new List<RecordActivity>();
            List<RecordNote> notes = p_notes.m_Notes ?? new List<RecordNote>();
            // The order is version, activity count, activities, note count, notes, which is the
            // order Deserialize reads them in.
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_int.serialize(dest, activities.Count, offset);
            foreach (RecordActivity a in activities)
            {
                offset += xde_int.serialize(dest, a.startSample, offset);
                offset += xde_int.serialize(dest, a.sampleDuration, offset);
                offset += xde_int.serialize(dest, a.activityColorIndex, offset);
                // isActive is stored as an int, not as a bool.
                offset += xde_int.serialize(dest, a.isActive, offset);
                offset += xde_string.serialize(dest, a.label, offset);
            }
            offset += xde_int.serialize(dest, notes.Count, offset);
            foreach (RecordNote n in notes)
            {
                offset += xde_int.serialize(dest, n.startSample, offset);
                offset += xde_int.serialize(dest, n.noteTypeInt, offset);
                offset += xde_string.serialize(dest, n.description, offset);
            }
            return offset - initialOffset;
        }

        /// <summary>
        /// Replaces p_notes' activities and notes by those read. A version other than 0 is logged
        /// and leaves them as they were.
        /// </summary>
        public static int Deserialize(byte[] src, RecordActivityNotes p_notes, int offset)
        {
            int initialOffset = offset;
            int loadedVersion = 0;
            offset += xde_int.deserialize(src, ref loadedVersion, offset);
            if (loadedVersion != 0)
            {
                Debug.LogError("Cannot deserialize record activities and notes : version " + loadedVersion + " not supported");
                return offset - initialOffset;
            }
            int count = 0;
            offset += xde_int.deserialize(src, ref count, offset);
            // New lists replace the old ones, so entries already in p_notes are dropped rather
            // than merged; a count of 0 gives an empty list.
            p_notes.m_Activities = new List<RecordActivity>(count);
            for (int i = 0; i < count; i++)
            {
                int start = 0, duration = 0, color = 0, active = 0;
                string label = "";
                offset += xde_int.deserialize(src, ref start, offset);
                offset += xde_int.deserialize(src, ref duration, offset);
                offset += xde_int.deserialize(src, ref color, offset);
                offset += xde_int.deserialize(src, ref active, offset);
                offset += xde_string.deserialize(src, ref label, offset);
                // isActive is set after construction because the constructor takes only start,
                // duration, color and label.
                p_notes.m_Activities.Add(new RecordActivity(start, duration, color, label) { isActive = active });
            }
            // count is reused for the notes and is overwritten here by the second stored count.
            offset += xde_int.deserialize(src, ref count, offset);
            p_notes.m_Notes = new List<RecordNote>(count);
            for (int i = 0; i < count; i++)
            {
                int start = 0, type = 0;
                string description = "";
                offset += xde_int.deserialize(src, ref start, offset);
                offset += xde_int.deserialize(src, ref type, offset);
                offset += xde_string.deserialize(src, ref description, offset);
                p_notes.m_Notes.Add(new RecordNote(start, type, description));
            }
            return offset - initialOffset;
        }
    }
}
