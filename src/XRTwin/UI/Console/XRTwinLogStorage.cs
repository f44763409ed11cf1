/*
 * Keeps console logs both as a list and as one concatenated string, putting a platform newline
 * before an entry only when it asks for one and text already exists. AddLog appends, trims the
 * oldest entries while a positive limit is exceeded and grows the builder by doubling. RemoveLog
 * cuts the newest entry's text off the end, and Clear empties both. The list and builder are
 * created in OnEnable, so the asset must have been enabled before any call.
 */
using QFSW.QC;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace XRTwin.UI.Console
{
    [CreateAssetMenu(fileName = nameof(XRTwinLogStorage), menuName = "XRTwin/XRTwinLogStorage")]
    public class XRTwinLogStorage : ScriptableObject, ILogStorage
    {
        private List<ILog> m_consoleLogs;
        private StringBuilder m_logTraceBuilder;

        /// <summary>
        /// Trimming runs only when the value is above zero, so zero or a negative value keeps every
        /// log.
        /// </summary>
        [Tooltip("Set 0 value for not limit")]
        [SerializeField]
        private int m_maxStoredLogs = 0;

        public int MaxStoredLogs
        {
            get => m_maxStoredLogs;
            set => m_maxStoredLogs = value;
        }
        public IReadOnlyList<ILog> Logs => m_consoleLogs;

        void OnEnable()
        {
            m_consoleLogs = new List<ILog>(10);
            m_logTraceBuilder = new StringBuilder(2048);
        }

        public void AddLog(ILog p_log)
        {
            m_consoleLogs.Add(p_log);

            // Predicted builder length after this append, used only to size the capacity below.
            int length = m_logTraceBuilder.Length + p_log.Text.Length;
            if (p_log.NewLine && m_logTraceBuilder.Length > 0) length += System.Environment.NewLine.Length;

            if (MaxStoredLogs > 0)
            {
                while (m_consoleLogs.Count > MaxStoredLogs)
                {
                    int firstSize = m_consoleLogs[0].Text.Length;

                    // The second entry's separator goes with the first entry's text, because that
                    // entry becomes the first and the first entry carries none.
                    if (m_consoleLogs.Count > 1 && m_consoleLogs[1].NewLine)
                    {
                        firstSize += System.Environment.NewLine.Length;
                    }

                    // Capped because the new log is already in the list but not yet in the
                    // builder. E.g. limit 1, stored "ab", new "cd" with NewLine: firstSize is 2
                    // plus the newline, capped to 2, so the builder empties and "cd" is appended
                    // without a separator.
                    firstSize = Mathf.Min(firstSize, m_logTraceBuilder.Length);
                    length -= firstSize;
                    m_logTraceBuilder.Remove(0, firstSize);
                    m_consoleLogs.RemoveAt(0);
                }
            }

            int newCapacity = m_logTraceBuilder.Capacity;
            while (newCapacity < length) newCapacity *= 2;
            m_logTraceBuilder.EnsureCapacity(newCapacity);

            if (p_log.NewLine && m_logTraceBuilder.Length > 0) m_logTraceBuilder.Append(System.Environment.NewLine);
            m_logTraceBuilder.Append(p_log.Text);
        }

        public void RemoveLog()
        {
            if (m_consoleLogs.Count > 0)
            {
                ILog log = m_consoleLogs[m_consoleLogs.Count - 1];
                m_consoleLogs.RemoveAt(m_consoleLogs.Count - 1);

                int lengthToRemove = log.Text.Length;
                // A separator sits before the removed text only if it asked for one and an entry
                // remains before it, matching AddLog's rule that the first entry has none.
                if (log.NewLine && m_consoleLogs.Count > 0)
                {
                    lengthToRemove += System.Environment.NewLine.Length;
                }

                m_logTraceBuilder.Remove(m_logTraceBuilder.Length - lengthToRemove, lengthToRemove);
            }
        }

        public void Clear()
        {
            m_consoleLogs.Clear();
            // Setting Length to zero empties the text but keeps the allocated capacity.
            m_logTraceBuilder.Length = 0;
        }

        public string GetLogString()
        {
            return m_logTraceBuilder.ToString();
        }
    }
}
