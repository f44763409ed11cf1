/*
 * Dense storage with stable handles: items live packed in m_holders for fast iteration, while each
 * handle points at a proxy slot that records the item's current holder index and a generation.
 * Remove fills the gap with the last holder and repoints its proxy, so handles stay valid while
 * item order changes. Freed proxies are queued for reuse and their generation rises on reuse, so
 * stale handles fail IsValid; Clear lifts every generation to the highest seen.
 */
using System.Collections;
using System.Collections.Generic;
using ModestTree;

namespace XRTwin.Utilities
{
    /// <summary>
    /// A handle is valid only while its proxy's generation equals the one stored here and that
    /// proxy still owns a holder.
    /// </summary>
    public struct SparseHandle
    {
        public readonly int proxyIndex;
        public readonly int generation;

        public SparseHandle(int p_index, int p_generation)
        {
            proxyIndex = p_index;
            generation = p_generation;
        }
    }

    public class SparseSet<T> : IEnumerable<T>
    {
        private struct Proxy
        {
            public int holderIndex;
            public int generation;

            public Proxy(int p_index, int p_generation)
            {
                holderIndex = p_index;
                generation = p_generation;
            }
        }

        private struct Holder
        {
            public readonly int proxyIndex;
            public readonly T data;

            public Holder(int p_index, T p_data)
            {
                proxyIndex = p_index;
                data = p_data;
            }
        }

        /// <summary>
        /// m_proxies grows past the initial capacity only when no freed slot is queued; Clear trims
        /// it back.
        /// </summary>
        private readonly List<Proxy> m_proxies;
        private readonly int m_initialProxyCapacity;
        private readonly List<Holder> m_holders;
        private readonly Queue<int> m_freeProxies;
        private int m_baseGeneration;

        public int Count
        {
            get => m_holders.Count;
        }
        public bool IsEmpty
        {
            get => m_holders.Count == 0;
        }

        /// <summary>
        /// The handle is not checked here; callers pass only handles that IsValid accepts.
        /// </summary>
        public T this[SparseHandle p_handle]
        {
            get
            {
                int index = m_proxies[p_handle.proxyIndex].holderIndex;
                return m_holders[index].data;
            }
        }

        public SparseSet(int p_initialProxyCapacity)
        {
            m_initialProxyCapacity = p_initialProxyCapacity;
            m_proxies = new List<Proxy>(m_initialProxyCapacity);
            m_holders = new List<Holder>();

            m_freeProxies = new Queue<int>();
            InitProxies();
        }

        public bool IsValid(SparseHandle p_handle)
        {
            if (p_handle.proxyIndex < 0 || p_handle.proxyIndex >= m_proxies.Count)
            {
                return false;
            }

            Proxy proxy = m_proxies[p_handle.proxyIndex];
            if (proxy.holderIndex < 0 || proxy.holderIndex >= m_holders.Count)
            {
                return false;
            }
            // A generation mismatch means the slot was reused or reset after this handle was made.
            if (proxy.generation != p_handle.generation)
            {
                return false;
            }

            Holder holder = m_holders[proxy.holderIndex];
            // Final cross-check that the holder found points back at the same proxy.
            return holder.proxyIndex == p_handle.proxyIndex;
        }

        public SparseHandle Add(T p_item)
        {
            int holderIndex = m_holders.Count;
            int proxyIndex = GetFreeProxyIndex();

            Proxy proxy = m_proxies[proxyIndex];
            proxy.holderIndex = holderIndex;
            // Incrementing on every use gives a new handle for a reused slot: slot 3 freed at
            // generation 1 comes back as generation 2, and the old handle (3, 1) is rejected.
            proxy.generation++;
            m_proxies[proxyIndex] = proxy;

            m_holders.Add(new Holder(proxyIndex, p_item));
            return new SparseHandle(proxyIndex, m_proxies[proxyIndex].generation);
        }

        public bool Remove(SparseHandle p_handle)
        {
            if (!IsValid(p_handle))
            {
                return false;
            }

            Proxy proxyToRemove = m_proxies[p_handle.proxyIndex];
            int holderIndex = proxyToRemove.holderIndex;
            int lastHolderIndex = m_holders.Count - 1;

            // Swap-remove: with holders [A, B, C], removing A moves C into index 0 and repoints
            // C's proxy to 0, then the last entry is dropped.
            if (holderIndex != lastHolderIndex)
            {
                Holder holderToSwap = m_holders[lastHolderIndex];

                m_holders[holderIndex] = holderToSwap;

                Proxy proxyToSwap = m_proxies[holderToSwap.proxyIndex];
                proxyToSwap.holderIndex = holderIndex;
                m_proxies[holderToSwap.proxyIndex] = proxyToSwap;
            }

            m_holders.RemoveAt(lastHolderIndex);

            // Marked -1 so IsValid rejects the freed slot until Add hands it out again.
            proxyToRemove.holderIndex = -1;
            m_proxies[p_handle.proxyIndex] = proxyToRemove;
            m_freeProxies.Enqueue(p_handle.proxyIndex);

            return true;
        }

        public void Clear()
        {
            m_holders.Clear();
            ResetProxies();
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_holders.Count; i++)
            {
                yield return m_holders[i].data;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int GetFreeProxyIndex()
        {
            // New slots start at the base generation, so their first handle is one above it.
            if (m_freeProxies.IsEmpty())
            {
                int proxyIndex = m_proxies.Count;
                m_proxies.Add(new Proxy(-1, m_baseGeneration));
                return proxyIndex;
            }
            return m_freeProxies.Dequeue();
        }

        private void ResetProxies()
        {
            // Shrinks back to the initial capacity and lifts the generations past any handed out,
            // so handles made before Clear stay invalid.
            for (int i = 0; i < m_proxies.Count; i++)
            {
                // With generations 2, 5 and 3 the base becomes 5, every kept slot is reset to 5,
                // and the next Add hands out 6, above any earlier handle.
                if (m_proxies[i].generation > m_baseGeneration)
                {
                    m_baseGeneration = m_proxies[i].generation;
                }
            }
            if (m_proxies.Count > m_initialProxyCapacity)
            {
                m_proxies.RemoveRange(m_initialProxyCapacity, m_proxies.Count - m_initialProxyCapacity);
            }
            m_freeProxies.Clear();

            for (int i = 0; i < m_proxies.Count; i++)
            {
                Proxy proxy = m_proxies[i];
                proxy.holderIndex = -1;
                proxy.generation = m_baseGeneration;
                m_proxies[i] = proxy;

                m_freeProxies.Enqueue(i);
            }
        }

        /// <summary>
        /// Slots start at generation 0 and are queued in index order, so the first Add returns
        /// proxy 0 with generation 1.
        /// </summary>
        private void InitProxies()
        {
            for (int i = 0; i < m_initialProxyCapacity; i++)
            {
                m_proxies.Add(new Proxy(-1, 0));
                m_freeProxies.Enqueue(i);
            }
        }
    }
}
