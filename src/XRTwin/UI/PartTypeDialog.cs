using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.UI.Inspector;
using static RalmeTor.Studio.KinematicsManager;

namespace XRTwin.UI
{
    /// <summary>
    /// Wraps a library dialog and turns its item indices into the kinematic joint types of the
    /// part type library, for subscribers.
    /// </summary>
    public class PartTypeDialog : MonoBehaviour
    {
        [SerializeField] GARTATRO.RuntimeEditor.LibraryDialog m_item;
        [SerializeField] LibraryPartTypeDescriptor m_libraryPartType;

        private Dictionary<int, PartType> m_partTypes;
        private int m_lastSelected;
        public event Action<PartType> OkButtonClicked;
        public event Action<PartType> DoubleClicked;
        public event Action<PartTypeDialog> FinishedInitDialog;

        private void Awake()
        {
            m_partTypes = new Dictionary<int, PartType>();
            // Index i matches item i of the library dialog, so the type order must match the list
            // order.
            for (int i = 0; i < m_libraryPartType.PartType.Count(); i++)
            {
                m_partTypes.Add(i, m_libraryPartType.PartType.ElementAt(i).m_partType);
            }

            m_item.SelectionChanged += OnSelectionChanged;
            m_item.FinishedInitDialog += OnFinishedInitDialog;
            m_item.Accepted += OnOkButtonClicked;
            m_item.DoubleClicked += OnDoubleClicked;
        }

        private void OnDestroy()
        {
            m_item.SelectionChanged -= OnSelectionChanged;
            m_item.FinishedInitDialog -= OnFinishedInitDialog;
            m_item.Accepted -= OnOkButtonClicked;
            m_item.DoubleClicked -= OnDoubleClicked;
        }

        /// <summary>
        /// Selects the item of the part's current joint type.
        /// </summary>
        public void InitDialog(PartType p_partType)
        {
            m_item.SetSelectedItemID(Array.IndexOf(m_partTypes.Values.ToArray(), p_partType));
        }

        void OnSelectionChanged(int p_index)
        {
            m_lastSelected = p_index;
        }

        void OnDoubleClicked()
        {
            DoubleClicked?.Invoke(m_partTypes[m_lastSelected]);
        }

        void OnOkButtonClicked(GARTATRO.RuntimeEditor.DialogContent p_obj)
        {
            OkButtonClicked?.Invoke(m_partTypes[m_lastSelected]);
        }

        void OnFinishedInitDialog()
        {
            FinishedInitDialog?.Invoke(this);
        }
    }
}
