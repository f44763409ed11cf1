/*
 * Wraps a LibraryDialog so that environments can be chosen by their ushort identifier rather than
 * by list position. Awake maps each list index to an identifier from the environment library,
 * defaults the current identifier to the second entry, and subscribes to the inner dialog's
 * events. Selecting an entry updates the stored identifier, and OK or double-click re-raise it
 * through this component's own events. InitDialog runs the other way, from identifier to list
 * position, to preselect an entry. OnDestroy removes the handlers that Awake added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.UI
{
    public class EnvironmentDialog : MonoBehaviour
    {
        [SerializeField] GARTATRO.RuntimeEditor.LibraryDialog m_item;
        [SerializeField] EnvironmentLibrary m_environmentLibrary;

        private Dictionary<int, ushort> m_environments;
        /// <summary>
        /// The identifier of the entry last selected, which OK and double-click both report.
        /// </summary>
        private ushort m_id;

        public event System.Action<ushort> OkButtonClicked;
        public event System.Action<ushort> DoubleClicked;
        public event System.Action<EnvironmentDialog> FinishedInitDialog;

        private void Awake()
        {
            m_environments = new Dictionary<int, ushort>();
            // The loop is bounded by LibraryItem but reads Environments, so Environments must have
            // at least as many entries as LibraryItem or ElementAt throws.
            for (int i = 0; i < m_environmentLibrary.LibraryItem.Count(); i++)
            {
                m_environments.Add(i, m_environmentLibrary.Environments.ElementAt(i).identifier);
            }
            // Needs at least two entries; with fewer, key 1 is missing and the lookup throws.
            m_id = m_environments[1];

            m_item.SelectionChanged += OnSelectionChanged;
            m_item.FinishedInitDialog += OnFinishedInitDialog;
            m_item.OkButtonClicked += OnOkButtonClicked;
            m_item.DoubleClicked += OnDoubleClicked;
        }

        private void OnDestroy()
        {
            m_item.SelectionChanged -= OnSelectionChanged;
            m_item.FinishedInitDialog -= OnFinishedInitDialog;
            m_item.OkButtonClicked -= OnOkButtonClicked;
            m_item.DoubleClicked -= OnDoubleClicked;
        }

        public void InitDialog(ushort p_index)
        {
            // An identifier not in the map gives -1, which is passed on to SetSelectedItemID as
            // is.
            int index = System.Array.IndexOf(m_environments.Values.ToArray(), p_index);
            m_item.SetSelectedItemID(index);
        }

        void OnSelectionChanged(int p_index)
        {
            // The index must be one built in Awake; any other index throws KeyNotFoundException.
            m_id = m_environments[p_index];
        }

        void OnDoubleClicked()
        {
            OnDoubleClicked(m_id);
        }

        void OnOkButtonClicked()
        {
            OnOkButtonClicked(m_id);
        }

        void OnOkButtonClicked(ushort p_id)
        {
            OkButtonClicked?.Invoke(p_id);
        }

        protected virtual void OnDoubleClicked(ushort p_arg1)
        {
            DoubleClicked?.Invoke(p_arg1);
        }

        void OnFinishedInitDialog()
        {
            FinishedInitDialog?.Invoke(this);
        }
    }
}
