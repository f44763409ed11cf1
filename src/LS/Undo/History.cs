using System.Collections.Generic;

namespace LS.Undo
{
    /// <summary>
    /// Records in the order they were done, with a cursor: the records before it can be undone,
    /// the ones from it on can be redone.
    /// </summary>
    public class History
    {
        private readonly List<IRecord> m_records = new List<IRecord>();

        public int Count => m_records.Count;

        /// <summary>
        /// Number of records that are done (before the cursor).
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// The record the next undo reverts, or null.
        /// </summary>
        public IRecord GetPrevious() => Position > 0 ? m_records[Position - 1] : null;

        /// <summary>
        /// The record the next redo applies, or null.
        /// </summary>
        public IRecord GetNext() => Position < m_records.Count ? m_records[Position] : null;

        /// <summary>
        /// Appends after the cursor and returns the records that can no longer be redone.
        /// </summary>
        internal List<IRecord> Push(IRecord p_record)
        {
            List<IRecord> l_dropped = m_records.GetRange(Position, m_records.Count - Position);
            m_records.RemoveRange(Position, m_records.Count - Position);
            m_records.Add(p_record);
            Position = m_records.Count;
            return l_dropped;
        }

        /// <summary>
        /// Removes the oldest records until at most p_limit remain, and returns them.
        /// </summary>
        internal List<IRecord> Trim(int p_limit)
        {
            int l_count = p_limit > 0 ? System.Math.Max(0, m_records.Count - p_limit) : 0;
            List<IRecord> l_dropped = m_records.GetRange(0, l_count);
            m_records.RemoveRange(0, l_count);
            Position -= l_count;
            return l_dropped;
        }

        internal IRecord StepBack() => m_records[--Position];

        internal IRecord StepForward() => m_records[Position++];

        internal List<IRecord> Clear()
        {
            List<IRecord> l_dropped = new List<IRecord>(m_records);
            m_records.Clear();
            Position = 0;
            return l_dropped;
        }
    }
}
