using System.Collections.Generic;

namespace XRTwin
{
    /// <summary>
    /// The activities and notes of a record, kept in its metadata (XRTwin_Activities_Notes).
    /// </summary>
    [System.Serializable]
    public class RecordActivityNotes
    {
        public List<RecordActivity> m_Activities = new List<RecordActivity>();
        public List<RecordNote> m_Notes = new List<RecordNote>();

        public override string ToString()
        {
            return $"{m_Activities?.Count ?? 0} activities: {string.Join("; ", m_Activities ?? new List<RecordActivity>())}\n"
                 + $"{m_Notes?.Count ?? 0} notes: {string.Join("; ", m_Notes ?? new List<RecordNote>())}";
        }
    }
}
