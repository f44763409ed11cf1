// Stand-in for the Unity package XR Core Utilities (Unity.XR.CoreUtils.Collections): ReadOnlyList<T>, a read-only view
// of a list that follows the list's changes.
using System.Collections;
using System.Collections.Generic;

namespace Unity.XR.CoreUtils.Collections
{
    public class ReadOnlyList<T> : IReadOnlyList<T>
    {
        readonly List<T> m_List;
        public ReadOnlyList(List<T> list) { m_List = list; }
        public int Count { get { return m_List.Count; } }
        public T this[int index] { get { return m_List[index]; } }
        public IEnumerator<T> GetEnumerator() { return m_List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
