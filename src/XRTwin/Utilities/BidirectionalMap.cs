using System.Collections.Generic;

namespace XRTwin.Utilities
{
    /// <summary>
    /// A simple wrapper class of double dictionaries to create a one-to-one bidirectional map.
    /// </summary>
    /// <typeparam name="T1">The type of the forward map items.</typeparam>
    /// <typeparam name="T2">The type of the reverse map items.</typeparam>
    public class BidirectionalMap<T1, T2>
    {
        /// <summary>
        /// A read only dictionary T1 -> T2.
        /// </summary>
        public IReadOnlyDictionary<T1, T2> Forward { get; private set; }
        /// <summary>
        /// A read only dictionary T2 -> T1.
        /// </summary>
        public IReadOnlyDictionary<T2, T1> Reverse { get; private set; }

        private Dictionary<T1, T2> m_forward;
        private Dictionary<T2, T1> m_reverse;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BidirectionalMap()
        {
            m_forward = new Dictionary<T1, T2>();
            m_reverse = new Dictionary<T2, T1>();

            Forward = m_forward;
            Reverse = m_reverse;
        }

        /// <summary>
        /// Add a mapping to the dictionaries bi-directionnaly. T2 -> T1 and T1 -> T2.
        /// </summary>
        /// <param name="p_firstValue">The T1 value.</param>
        /// <param name="p_secondValue">The T2 value.</param>
        public void Add(T1 p_firstValue, T2 p_secondValue)
        {
            // Both inserts throw on a duplicate key, but the forward one runs first, so a
            // duplicate T2 with a new T1 leaves the forward entry added and the map one-sided.
            m_forward.Add(p_firstValue, p_secondValue);
            m_reverse.Add(p_secondValue, p_firstValue);
        }

        /// <summary>
        /// Remove the T1 entry in the first dictionary (T1 -> T2),
        /// as well as its oppositely mapped T2 entry in the second one.
        /// </summary>
        /// <param name="p_key">The T1 key to remove from the mapping.</param>
        public void RemoveForward(T1 p_key)
        {
            // A missing key is a silent no-op rather than an exception.
            if (!m_forward.ContainsKey(p_key))
            {
                return;
            }
            // Read the paired value before removing, since it is the key to drop from the reverse
            // dictionary.
            T2 reverseKey = m_forward[p_key];
            m_forward.Remove(p_key);
            m_reverse.Remove(reverseKey);
        }
        /// <summary>
        /// Remove the T2 entry in the second dictionary (T2 -> T1),
        /// as well as its oppositely mapped T1 entry in the first one.
        /// </summary>
        /// <param name="p_key">The T2 key to remove from the mapping.</param>
        public void RemoveReverse(T2 p_key)
        {
            if (!m_reverse.ContainsKey(p_key))
            {
                return;
            }
            // Read the paired value before removing, since it is the key to drop from the forward
            // dictionary.
            T1 forwardKey = m_reverse[p_key];
            m_reverse.Remove(p_key);
            m_forward.Remove(forwardKey);
        }

        /// <summary>
        /// Checks whether the forward dictionary contains the given key.
        /// </summary>
        /// <param name="p_key">The key to check.</param>
        /// <returns>True if the forward dictionary contains the key, false otherwise.</returns>
        public bool ContainsForward(T1 p_key)
        {
            return m_forward.ContainsKey(p_key);
        }
        /// <summary>
        /// Checks whether the reverse dictionary contains the given key.
        /// </summary>
        /// <param name="p_key">The key to check.</param>
        /// <returns>True if the reverse dictionary contains the key, false otherwise.</returns>
        public bool ContainsReverse(T2 p_key)
        {
            return m_reverse.ContainsKey(p_key);
        }

        /// <summary>
        /// Empties both dictionaries.
        /// </summary>
        public void Clear()
        {
            // Both are cleared together so the two views never disagree.
            m_reverse.Clear();
            m_forward.Clear();
        }
    }
}
