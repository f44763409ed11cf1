using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>One choice of a WidgetToggle: the toggle that shows and picks it.</summary>
    [Serializable]
    public class ToggleItem
    {
        public Toggle m_toggle;
    }

    /// <summary>
    /// A widget of the scene view with one choice among several toggles; choosing another toggle
    /// raises ToggleItemChanged with its index.
    /// </summary>
    public class WidgetToggle : MonoBehaviour
    {
        [SerializeField] private List<ToggleItem> m_items = new List<ToggleItem>();
        private int m_current = -1;

        public event Action<int> ToggleItemChanged;

        private void Awake()
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                int index = i;
                m_items[i].m_toggle?.onValueChanged.AddListener(p_isOn => { if (p_isOn) SetCurrentToggle(index); });
            }
        }

        public ToggleItem GetToggleItem(int p_index)
        {
            return p_index >= 0 && p_index < m_items.Count ? m_items[p_index] : null;
        }

        public ToggleItem GetCurrentToggleItem()
        {
            return GetToggleItem(m_current);
        }

        /// <summary>Picks the choice at this index; picking the current one again raises nothing.</summary>
        public void SetCurrentToggle(int p_index)
        {
            if (p_index == m_current) return;
            m_current = p_index;
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].m_toggle?.SetIsOnWithoutNotify(i == p_index);
            }
            ToggleItemChanged?.Invoke(p_index);
        }
    }

    /// <summary>What a WidgetToggle's choices mean: each index stands for a value of T.</summary>
    public abstract class WidgetBehaviour<T> where T : Enum
    {
        public abstract int FromEnumToInt(T p_value);
        public abstract T FromIntToEnum(int p_index);
        public abstract void OnToggleChanged(int p_index);
    }
}
