using System;

namespace XRTwin.Data
{
    /// <summary>
    /// Process-wide id counter. Ids start at 1 and grow by one per call.
    /// </summary>
    public sealed class EntityGenerator
    {
        public static EntityGenerator Instance
        {
            get
            {
                return LAZY.Value;
            }
        }

        public int GetId()
        {
            // Returns the current value, then advances. After Reset(10), the next id is 10.
            return m_startingIndex++;
        }

        /// <summary>
        /// Reset the index of the Entity id counter and set it to the given number
        /// </summary>
        /// <param name="p_forceId">Index where the ids will be incremented</param>
        public void Reset(int p_forceId)
        {
            m_startingIndex = p_forceId;
        }

        public void Reset()
        {
            m_startingIndex = 1;
        }

        private EntityGenerator() 
        {
            m_startingIndex = 1;
        }
        /// <summary>
        /// Lazy builds the single instance on first access.
        /// </summary>
        private static readonly Lazy<EntityGenerator> LAZY = new Lazy<EntityGenerator>(() => { return new EntityGenerator(); });

        private int m_startingIndex;
    }
}
