using System;

namespace XRTwin.Data
{
    /// <summary>
    /// This class is used to gather serialization progress information.
    /// Attach a callback to it to have real-time information about how the serialization process is going.
    /// </summary>
    public class SerializerProgressHandler
    {
        private int m_totalEntities;

        private int m_entitiesProcessed;

        private float m_lastProgress; // progress percentage since last event raised

        public event Action<float> Progressed;

        /// <summary>
        /// Must be called before IncrementProgress, and again to restart the count.
        /// </summary>
        public void Init(int p_totalEntities)
        {
            m_totalEntities = p_totalEntities;
            m_entitiesProcessed = 0;
            m_lastProgress = .0f;
        }

        public void IncrementProgress()
        {
            ++m_entitiesProcessed;
            float current = (float)m_entitiesProcessed / m_totalEntities;
            // Raises only after more than 2.5% of progress since the last raise. With 100 entities
            // that is every third entity, so 1.0 may never be raised.
            if (current - m_lastProgress > .025f)
            {
                m_lastProgress = current;
                Progressed?.Invoke(m_lastProgress);
            }
        }
    }
}
