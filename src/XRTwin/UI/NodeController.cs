using System;
using GARTATRO.RuntimeEditor;

namespace XRTwin.UI
{
    /// <summary>
    /// Creates an empty node at the root of the scene, selected, in design mode.
    /// </summary>
    public class NodeController : ICommandHandler, IDisposable
    {
        private const string NODE_CMD = "node";

        private readonly XRApplication m_application;

        public string[] Commands => new[] { NODE_CMD };

        public NodeController(XRApplication p_application)
        {
            m_application = p_application;
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            return m_application.ApplicationModeMachine.CurrentState.Mode == XRApplicationMode.DESIGN;
        }

        public void Execute(string p_cmd)
        {
            m_application.DataModel.Managers.Nodes.CreateNode();
        }

        /// <summary>
        /// The controller holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
