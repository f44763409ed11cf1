/*
 * Tracks the PanelOpening and ILockable components under each named sub-window of the window
 * manager, and opens, closes, locks, unlocks or sets a default context on all of them at once.
 * Names are captured once in the constructor. The component maps are rebuilt from those names
 * after every AfterLayout of the window manager, so the bulk methods act only on panels present in
 * the latest layout.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using UnityEngine;
namespace GARTATRO.XRSuite.UI {
    public class PanelManager {
        private List<string> m_windowsName;
        protected Dictionary<string, PanelOpening> m_openingPanels;
        protected Dictionary<string, ILockable> m_lockablePanels;
        private IWindowManager m_windowManager;
        private object m_defaultContext;
        /// <summary>
        /// Pushes the value only to panels in the current map; panels first found after a later
        /// layout are not given it by this setter.
        /// </summary>
        public object DefaultContext { get => m_defaultContext; set {
                m_defaultContext = value;
                foreach (PanelOpening l_panel in m_openingPanels.Values) {
                    l_panel.DefaultContext = value;
                }
            } }

        public PanelManager(IWindowManager p_windowManager, SubWindow[] p_subwindows) {
            m_windowManager = p_windowManager;
            m_openingPanels = new Dictionary<string, PanelOpening>();
            m_lockablePanels = new Dictionary<string, ILockable>();
            m_windowsName = new List<string>();
            foreach (SubWindow l_subWindow in p_subwindows) {
                m_windowsName.Add(l_subWindow.name);
            }
            m_windowManager.AfterLayout += OnAfterLayout;
        }
        ~PanelManager() {
            m_windowManager.AfterLayout -= OnAfterLayout;
        }
        public void ClosePanels() {
            foreach (PanelOpening l_panel in m_openingPanels.Values) {
                l_panel.Close();
            }
        }
        public void OpenPanels(object p_context) {
            foreach (PanelOpening l_panel in m_openingPanels.Values) {
                // Passes true for p_doesPlayAnimation, so each panel that is not yet open animates
                // to its stored open width, while an already open panel only raises ContentOpened
                // with p_context.
                l_panel.Open(p_context, true);
            }
        }

        public void LockPanels() {
            foreach (ILockable l_panel in m_lockablePanels.Values) {
                l_panel.Lock();
            }
        }
        public void UnlockPanels() {
            foreach (ILockable l_panel in m_lockablePanels.Values) {
                l_panel.Unlock();
            }
        }
        private void OnAfterLayout(IWindowManager p_windowManager) {
            ResetOpeningPanels();
            ResetLockablePanels();
        }

        /// <summary>
        /// Rebuilds the map from scratch. A name is left out when its window is missing or
        /// destroyed (Unity's bool test on the Transform) or has no PanelOpening below it. Two
        /// sub-windows with the same name would make Add throw.
        /// </summary>
        protected virtual void ResetOpeningPanels() {
            m_openingPanels.Clear();
            foreach (string l_name in m_windowsName) {
                Transform l_subwindow = m_windowManager.GetWindow(l_name);
                if (l_subwindow) {
                    PanelOpening l_panel = l_subwindow.GetComponentInChildren<PanelOpening>();
                    if (l_panel) {
                        m_openingPanels.Add(l_name, l_panel);
                    }
                }
            }
        }

        protected virtual void ResetLockablePanels() {
            m_lockablePanels.Clear();
            foreach (string l_name in m_windowsName) {
                Transform l_subwindow = m_windowManager.GetWindow(l_name);
                if (l_subwindow) {
                    ILockable l_panel = l_subwindow.GetComponentInChildren<ILockable>();
                    if (l_panel != null) {
                        m_lockablePanels.Add(l_name, l_panel);
                    }
                }
            }
        }
    }
}
