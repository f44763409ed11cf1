/*
 * Handles the single "robot" command. Validate accepts every request, and Execute opens a dialog
 * window created under that command key and titles it "Robot Settings".
 */
using UnityEngine;
using GARTATRO.RuntimeEditor;

namespace XRTwin.Physics.UI
{
    public class RobotController : ICommandHandler
    {
        private const string ROBOT_CMD = "robot";

        private XRApplication m_application;

        /// <summary>
        /// A new one-element array is returned on each read.
        /// </summary>
        public string[] Commands
        {
            get
            {
                return new string[] { ROBOT_CMD };
            }
        }

        public RobotController(XRApplication p_application)
        {
            m_application = p_application;
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            return true;
        }

        public void Execute(string p_cmd)
        {
            Dialog window = m_application.WindowManager.CreateDialogWindow(ROBOT_CMD);
            window.HeaderText = "Robot Settings";
        }
    }
}
