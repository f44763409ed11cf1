// Stand-in for the Unity package Unity.Netcode: NetworkVariable<T>, a value whose change is reported to OnValueChanged
// with the previous and new value. SetDirty marks a change made inside the value for sending; with no remote client
// nothing is sent.
using System.Collections.Generic;

namespace Unity.Netcode
{
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;

        T m_Value;
        bool m_IsDirty;

        public NetworkVariable(T value = default) { m_Value = value; }

        public T Value
        {
            get { return m_Value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value)) return;
                T l_previous = m_Value;
                m_Value = value;
                m_IsDirty = true;
                OnValueChanged?.Invoke(l_previous, m_Value);
            }
        }

        public bool IsDirty() { return m_IsDirty; }
        public void SetDirty(bool isDirty) { m_IsDirty = isDirty; }
    }
}
