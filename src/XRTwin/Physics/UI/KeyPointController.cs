/*
 * Handles the single "keypoint" command. Validate accepts every request, and Execute opens a
 * dialog window created under that same command key and titles it "Keypoints Settings".
 */
using UnityEngine;
using GARTATRO.RuntimeEditor;

namespace XRTwin.Physics.UI
{
    public class KeyPointController : ICommandHandler
    {
        private const string KEYPOINT_CMD = "keypoint";

        private XRApplication m_application;

        /// <summary>
        /// A new one-element array is built on each read.
        /// </summary>
        public string[] Commands
        {
            get
            {
                return new string[] { KEYPOINT_CMD };
            }
        }

        public KeyPointController(XRApplication p_application)
        {
            m_application = p_application;
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            return true;
        }

        public void Execute(string p_cmd)
        {
            Dialog window = m_application.WindowManager.CreateDialogWindow(KEYPOINT_CMD);
            window.HeaderText = "Keypoints Settings";
        }
    }
}
