/*
 * Starts and ends box selection from the selection tool's mouse click and release events, not from
 * the per-frame polling the base class does. Start links the click, release, tool change and
 * active window events, and OnDestroy unlinks them. BeginClick starts a box only when the
 * selection window is active and no navigation is going on, recording this in m_isSelecting.
 * EndClick reads that flag, passes the multiselect result to SelectGO under the right conditions
 * and always closes the box, while tool changes set whether the selection controller may select.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class XRBoxSelectionInput : BoxSelectionInput
    {
        #region ATTRIBUTES

        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        protected SelectionController m_selectionController;

        /// <summary>
        /// True only between a BeginClick that started a box and the EndClick that closes it;
        /// EndClick does nothing while it is false.
        /// </summary>
        private bool m_isSelecting;
        #endregion

        #region METHODS

        protected override void Start()
        {
            m_editor = Battlehub.RTCommon.IOC.Resolve<Battlehub.RTCommon.IRTE>();
            if (m_boxSelection == null)
            {
                m_boxSelection = GetComponent<BoxSelection>();
            }
            // Replaces the editor resolved above, so the box selection's own editor is the one
            // used from here on.
            m_editor = m_boxSelection.Editor;

            ToolsController toolsController = Battlehub.RTCommon.IOC.Resolve<ToolsController>();
            toolsController.ToolChanged += OnToolChanged;
            // Only the selection tool's mouse events start and end boxes; other tools' clicks are
            // ignored.
            MouseInteractions mouseInteractions = toolsController.GetMouseInteractions(InteractiveTool.SELECTION);
            mouseInteractions.Click.Action += BeginClick;
            mouseInteractions.Release.Action += EndClick;


            m_editor.ActiveWindowChanged += ActiveRuntimeWindowChanged;
        }

        protected void OnDestroy()
        {
            ToolsController toolsController = Battlehub.RTCommon.IOC.Resolve<ToolsController>();
            toolsController.ToolChanged -= OnToolChanged;
            MouseInteractions mouseInteractions = toolsController.GetMouseInteractions(InteractiveTool.SELECTION);
            mouseInteractions.Click.Action -= BeginClick;
            mouseInteractions.Release.Action -= EndClick;

            m_editor.ActiveWindowChanged -= ActiveRuntimeWindowChanged;
        }

        protected override void LateUpdate()
        {
            // This method is empty to remove the default behavior of the base class
        }

        /// <summary>
        /// If a scene window becomes active while a box is open, the selection is finished right
        /// away rather than left open.
        /// </summary>
        private void ActiveRuntimeWindowChanged(RuntimeWindow p_window)
        {
            if (p_window != null && p_window.WindowType == RuntimeWindowType.Scene && m_isSelecting)
            {
                EndClick();
            }
        }

        private void BeginClick()
        {
            // Cleared first so a click that returns early, for example while navigating, cannot
            // leave an earlier box marked open.
            m_isSelecting = false;

            if (m_application.NavigationController.IsNavigating)
            { 
                return;
            }

            if (m_editor.ActiveWindow == m_selectionController.Window && m_boxSelection.enabled && m_boxSelection.IsWindowActive)
            {
                // Skipped when the box selection is already the active tool, so a second box is
                // not begun on top of it.
                if (m_editor.Tools.ActiveTool == null || m_editor.Tools.ActiveTool != m_boxSelection)
                {
                    m_boxSelection.BeginSelect();
                    m_isSelecting = true;
                }
            }
        }

        private void EndClick()
        {
            if (!m_isSelecting)
            {
                return;
            }

            // The result is passed on only if the selection window is still active, the selection
            // tool is active and the pointer is over that window.
            if (m_editor.ActiveWindow == m_selectionController.Window && m_selectionController.CanSelect && m_selectionController.Window.IsPointerOver && SelectGO != null)
            {
                SelectGO.Invoke(MultiselectAction());
            }
            // Runs even when no selection was made, so the box is always closed once it was
            // started.
            m_boxSelection.EndSelect();
            m_isSelecting = false;
        }

        private void OnToolChanged(InteractiveTool p_interactiveTool)
        {
            // Only the SELECTION tool allows selection; EndClick checks this flag before passing
            // on a result.
            m_selectionController.CanSelect = p_interactiveTool == InteractiveTool.SELECTION;
        }
        #endregion
    }
}
