using GARTATRO.RuntimeEditor;
using System;
using UnityEngine;

namespace XRTwin
{
    /* Rules
    * - If a tool different of SELECT is select --> Get back to select tool
    * - If the tool is the SELECT tool --> unselect entity
    */
    [Serializable]
    public class CancelRouter : ICommandRouter
    {
        [SerializeField] private ToolsController m_toolsController = default;
        [SerializeField] private XRApplication m_application;

        // Properties

        public ToolsController ToolsController { get => m_toolsController; set => m_toolsController = value; }
        public XRApplication Application { get => m_application; set => m_application = value; }

        // Constructors

        public CancelRouter(ToolsController p_toolsController, XRApplication p_application)
        {
            m_toolsController = p_toolsController;
            m_application = p_application;
        }

        /// <summary>
        /// Parameterless constructor for serialization; both references are null and Execute throws
        /// until they are set.
        /// </summary>
        public CancelRouter() : this(null, null) { }

        // ICommandRouter members
        public void Execute()
        {
            // Cancel works in two steps: the first press returns to the selection tool, and a
            // second press clears the selection.
            if (m_toolsController.CurrentTool != InteractiveTool.SELECTION)
            {
                m_toolsController.BackToSelection();
            }
            else // If we are on SELECT_TOOL
            {
                // unselect the entity
                m_application.DataModel.Selection.ClearSelection();
            }
        }

        public bool Validate()
        {
            return true;
        }
    }
}
