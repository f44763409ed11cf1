/*
 * Undo service for the XR editor. It owns the EntityMapping shared by all actions, switches itself
 * on and off with the application mode, and keeps the Edit menu's Undo and Redo labels in step
 * with the history. Entering the launcher clears the history and disables the service, design and
 * reporting restore the activation flag given at construction, and simulation disables it. Each
 * history change rewrites both menu labels.
 */
using Battlehub.UIControls;

using GARTATRO;
using GARTATRO.RuntimeEditor;
using LS.Undo;

using System;

namespace XRTwin.Data
{
    public class XRUndoService : UndoService
    {
        public readonly EntityMapping EntityMapping;

        private readonly Action<string, string, MenuItemInfo> m_setMenuInfo;
        private readonly Func<string, string, MenuItemInfo> m_getMenuInfo;

        private string m_undoBaseLabel;
        private string m_redoBaseLabel;

        /// <summary>
        /// Activation chosen at construction; design and reporting modes return to this value
        /// rather than to true.
        /// </summary>
        private readonly bool m_isServiceActivated;

        private const string MENU_NAME = "Edit";
        private readonly string m_undoPath = "Undo";
        private readonly string m_redoPath = "Redo";

        public XRUndoService(int p_limitSize, Func<string, string, MenuItemInfo> p_getMenuInfo, Action<string, string, MenuItemInfo> p_setMenuInfo, bool p_isActivated, ApplicationStateMachine p_appStateMachine)
        {
            m_getMenuInfo = p_getMenuInfo;
            m_setMenuInfo = p_setMenuInfo;

            LimitSize = p_limitSize;
            EntityMapping = new EntityMapping(p_limitSize);

            m_isServiceActivated = p_isActivated;
            IsEnabled = m_isServiceActivated;

            RegisterEvents(p_appStateMachine);
        }

        private void RegisterEvents(ApplicationStateMachine p_appStateMachine)
        {
            HistoryStateChanged += OnStateChanged;

            p_appStateMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            p_appStateMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            p_appStateMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
            p_appStateMachine[XRApplicationMode.REPORTING].Entered += OnReportingEntered;
        }

        private void OnLauncherEntered()
        {
            Reset();
            IsEnabled = false;
        }

        private void OnDesignEntered()
        {
            IsEnabled = m_isServiceActivated;
        }

        private void OnReportingEntered()
        {
            IsEnabled = m_isServiceActivated;
        }

        private void OnSimulationEntered()
        {
            IsEnabled = false;
        }

        private void UpdateUndoMenuLabel()
        {
            MenuItemInfo l_menuItem = m_getMenuInfo(MENU_NAME, m_undoPath);

            // The menu text is read once and kept as the base, so each update starts from it and
            // suffixes never pile up. For example, base "Undo" with a previous record named
            // "create node" gives "Undo create node", and the next update rebuilds from "Undo"
            // again.
            if (m_undoBaseLabel == null)
            {
                m_undoBaseLabel = l_menuItem.m_text;
            }

            l_menuItem.m_text = m_undoBaseLabel;
            if (CanUndo)
            {
                // Only records implementing IXRRecord contribute a name; others leave the base
                // label.
                IXRRecord l_record = m_history.GetPrevious() as IXRRecord;
                if (l_record != null)
                {
                    l_menuItem.m_text += " " + l_record.Name;
                }
            }

            m_setMenuInfo(MENU_NAME, m_undoPath, l_menuItem);
        }

        private void UpdateRedoMenuLabel()
        {
            MenuItemInfo l_menuItem = m_getMenuInfo(MENU_NAME, m_redoPath);

            if (m_redoBaseLabel == null)
            {
                m_redoBaseLabel = l_menuItem.m_text;
            }

            l_menuItem.m_text = m_redoBaseLabel;
            if (CanRedo)
            {
                // Same base-label caching as the undo label, with the name taken from the record
                // returned by GetNext.
                IXRRecord l_record = m_history.GetNext() as IXRRecord;
                if (l_record != null)
                {
                    l_menuItem.m_text += " " + l_record.Name;
                }
            }

            m_setMenuInfo(MENU_NAME, m_redoPath, l_menuItem);
        }

        private void OnStateChanged()
        {
            UpdateUndoMenuLabel();
            UpdateRedoMenuLabel();
        }
    }
}
