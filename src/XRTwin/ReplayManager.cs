/*
 * Opens the replay dialog window and fills it with the given scene and replay files.
 */
using GARTATRO.RuntimeEditor;
using System.Linq;


namespace XRTwin
{
    public static class ReplayManager
    {
        #region ATTRIBUTES

        /// <summary>
        /// Dialog type name passed to the window manager to create the replay window.
        /// </summary>
        const string REPLAY_VIEW = "replay";
        #endregion

        #region METHODS

        public static void OpenReplayDialog(XRApplication p_application, string p_selectedScene, string[] p_replayFiles)
        {
            var dialogWindow = p_application.WindowManager.CreateDialogWindow(REPLAY_VIEW);
            dialogWindow.HeaderText = "Replay";
            var replayDialog = dialogWindow.GetDialogContent<ReplayDialog>().FirstOrDefault();
            replayDialog.Init(p_selectedScene, p_replayFiles);
        }
        #endregion
    }
}
