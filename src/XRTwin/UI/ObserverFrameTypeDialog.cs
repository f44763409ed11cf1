using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.UI
{
    /// <summary>
    /// Wraps a LibraryDialog to choose a camera frame type from an observer mode library. Awake
    /// maps each list index to the library's camera frame in library order and subscribes to the
    /// inner dialog's events. OnDestroy removes those handlers. InitDialog turns a camera frame
    /// back into a list position to preselect it. Selection only records the index; on accept or
    /// double-click the frame at that index is raised through OkButtonClicked, so both actions
    /// reach subscribers of that one event. FinishedInitDialog forwards the inner dialog's signal
    /// with this component.
    /// </summary>
    public class ObserverFrameTypeDialog : MonoBehaviour
    {
        [SerializeField] GARTATRO.RuntimeEditor.LibraryDialog m_item;
        [SerializeField] ObserverModeLibrary m_libraryPartType;

        private Dictionary<int, ManipulatorComplement.CameraFrame> m_controllerType;
        /// <summary>
        /// Stays 0 until a selection arrives, so accepting before any selection reports the first
        /// frame.
        /// </summary>
        private int m_lastSelected;
        public event Action<ManipulatorComplement.CameraFrame> OkButtonClicked;
        public event Action<ManipulatorComplement.CameraFrame> DoubleClicked;
        public event Action<ObserverFrameTypeDialog> FinishedInitDialog;

        private void Awake()
        {
            m_controllerType = new Dictionary<int, ManipulatorComplement.CameraFrame>();
            for (int i = 0; i < m_libraryPartType.CameraFrames.Count(); i++)
            {
                m_controllerType.Add(i, m_libraryPartType.CameraFrames.ElementAt(i).m_cameraFrame);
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


        public void InitDialog(ManipulatorComplement.CameraFrame p_cameraFrame)
        {
            // A frame not in the map gives -1, which is passed on to SetSelectedItemID.
            int l_index = Array.IndexOf(m_controllerType.Values.ToArray(), p_cameraFrame);
            m_item.SetSelectedItemID(l_index);
        }


        void OnSelectionChanged(int p_index)
        {
            m_lastSelected = p_index;
        }

        void OnDoubleClicked()
        {
           // Raises OkButtonClicked, not DoubleClicked, so double-click behaves like OK for
           // subscribers.
           OnOkButtonClicked(m_controllerType[m_lastSelected]); 
        }

        void OnOkButtonClicked(GARTATRO.RuntimeEditor.DialogContent p_obj)
        {
            OnOkButtonClicked(m_controllerType[m_lastSelected]);
        }

        void OnOkButtonClicked(ManipulatorComplement.CameraFrame p_cameraFrame)
        {
            OkButtonClicked?.Invoke(p_cameraFrame);
        }

        private void OnDoubleClicked(ManipulatorComplement.CameraFrame p_cameraFrame)
        {
            DoubleClicked?.Invoke(p_cameraFrame);
        }

        void OnFinishedInitDialog()
        {
            FinishedInitDialog?.Invoke(this);
        }
    }
}
