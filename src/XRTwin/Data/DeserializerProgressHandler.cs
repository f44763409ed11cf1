/*
 * Turns a running byte count into a 0–1 fraction of the total set by Init, and raises Progressed
 * only when that fraction has grown by more than 0.025 since the last report.
 */
using System;

namespace XRTwin.Data
{
    public class DeserializerProgressHandler
    {

        private uint m_totalBytes;
        private uint m_bytesRead;

        private float m_lastProgress;

        public event Action<float> Progressed;

        public void Init(uint p_totalBytes)
        {
            m_totalBytes = p_totalBytes;
            m_bytesRead = 0;
            m_lastProgress = 0.0f;
        }

        public void SetProgress(uint p_bytesRead)
        {
            m_bytesRead = p_bytesRead;
            var l_progress = (float)m_bytesRead / (float)m_totalBytes;
            // Example: total 1000 and last 0.02; at 40 bytes the step is 0.02 and nothing fires,
            // at 50 bytes the step is 0.03 and 0.05 is reported.
            if (l_progress - m_lastProgress > 0.025f)
            {
                m_lastProgress = l_progress;
                Progressed?.Invoke(m_lastProgress);
            }
        }
    }
}
