/*
 * Lets the user pick a manipulator device type from a device library and adds it through the
 * application's command system. InitDialog maps each list position to a device type, preselects
 * the entry matching InitialType, and hooks the selection, double-click and accept events. Each
 * selection turns the chosen type into a command string, asks the application whether that command
 * is valid, and enables the OK button only if it is. Double-click (only when valid) or OK then
 * passes that command to the application to run. InitialType must be set before InitDialog runs
 * for the preselection to take effect.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.UI
{
    public class AddDeviceDialog : GARTATRO.RuntimeEditor.LibraryDialog
    {
        [Header("DeviceDialog")]
        [SerializeField] XRApplication m_application;
        DeviceLibrary m_deviceLibrary;
        public DeviceController.ManipulatorType InitialType { get; set; }
        /// <summary>
        /// List position to device type, filled in library order so it matches the indices the base
        /// dialog reports.
        /// </summary>
        private Dictionary<int, DeviceController.ManipulatorType> m_controllerType;
        private int m_lastSelected;
        private bool m_canAddLastSelected;

        protected override void InitDialog()
        {
            base.InitDialog();

            m_deviceLibrary = (DeviceLibrary)base.Library;

            m_controllerType = new Dictionary<int, DeviceController.ManipulatorType>();
            // Stays 0 when no entry matches InitialType, so the first entry is selected by
            // default.
            int l_index = 0;

            for(int i = 0; i < m_deviceLibrary.ControllerType.Count(); i++)
            {
                m_controllerType.Add(i, m_deviceLibrary.ControllerType.ElementAt(i).m_controllers);
                // If several entries share InitialType, the last one wins because the loop keeps
                // overwriting l_index.
                if (m_controllerType[i] == InitialType) 
                   l_index = i;
            }
            base.SelectionChanged += OnSelectionChanged;
            base.DoubleClicked += OnItemDoubleClicked;
            this.Accepted += OnOkButtonClicked;

            SetSelectedItemID(l_index);

        }

        void OnSelectionChanged(int p_index)
        {
            m_lastSelected = p_index;
            string l_command = GetCommand(m_controllerType[m_lastSelected]);
            // GetCommand returns null for unlisted types, so the application decides what a null
            // command means here.
            m_canAddLastSelected = m_application.ValidateCommand(l_command);
            m_parent.IsOkInteractable = m_canAddLastSelected;
        }

        void OnItemDoubleClicked()
        {
            if (m_canAddLastSelected)
            {
                OnDeviceChosed(m_controllerType[m_lastSelected]);
            }
        }

        void OnOkButtonClicked(GARTATRO.RuntimeEditor.DialogContent p_obj)
        {
            // No validity check here; this path relies on the OK button having been made
            // non-interactable for an invalid selection.
            OnDeviceChosed(m_controllerType[m_lastSelected]);
        }

        void OnDeviceChosed(DeviceController.ManipulatorType p_partType)
        {          
            m_application.OnExecuteCommand(GetCommand(p_partType));
        }

        /// <summary>
        /// Only SPACEMOUSE, VIVE_TRACKER and VIRTUOSE map to a command; any other type gives null.
        /// </summary>
        static string GetCommand(DeviceController.ManipulatorType p_type)
        {
            switch (p_type)
            {
                case DeviceController.ManipulatorType.SPACEMOUSE:
                    { return "addspacemouse"; }
                case DeviceController.ManipulatorType.VIVE_TRACKER:
                    { return "addvivetracker"; }
                case DeviceController.ManipulatorType.VIRTUOSE:
                    { return "addvirtuose"; }
                default:
                    { return null; }
            }
        }
    }
}
