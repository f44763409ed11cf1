/*
 * Handles the "tracker" menu command: Execute asks the application's window manager for the dialog
 * registered under that command name and sets its header text.
 */
using GARTATRO.RuntimeEditor;

namespace XRTwin.UI
{
    /// <summary>
    /// Opens the tracker settings dialog (TrackerDialog); this command is always enabled.
    /// </summary>
    public class TrackerController : ICommandHandler
    {
        private const string TRACKER_CMD = "tracker";

        private readonly XRApplication m_application;

        public string[] Commands => new[] { TRACKER_CMD };

        public TrackerController(XRApplication p_application)
        {
            m_application = p_application;
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            return true;
        }

        public void Execute(string p_cmd)
        {
            // The same string is both the command name and the dialog key, so changing TRACKER_CMD
            // changes both.
            Dialog l_window = m_application.WindowManager.CreateDialogWindow(TRACKER_CMD);
            l_window.HeaderText = "Tracker Settings";
        }
    }
}
