using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.XRSuite.Launcher
{
    /// <summary>A project's tile in the launcher grid: its name, and a toggle of the grid's group that selects it.</summary>
    public class LauncherItem : GridViewItem<LauncherItemData>
    {
        [SerializeField]
        private Toggle m_toggle;

        [SerializeField]
        private TextMeshProUGUI m_name;

        private void Awake()
        {
            m_toggle.onValueChanged.AddListener(OnSelectionChanged);
        }

        public override void SetToggleGroup(ToggleGroup p_group)
        {
            m_toggle.group = p_group;
        }

        public override void SetItemData(LauncherItemData p_itemData)
        {
            base.SetItemData(p_itemData);
            m_name.text = p_itemData.Name;
        }

        public override void Select() { m_toggle.isOn = true; }

        public override void UnSelect() { m_toggle.isOn = false; }

        /// <summary>Tiles sort as their projects do: the one opened last first.</summary>
        public override int CompareTo(object p_other)
        {
            return p_other is LauncherItem l_other ? m_item.CompareTo(l_other.m_item) : 1;
        }
    }
}
