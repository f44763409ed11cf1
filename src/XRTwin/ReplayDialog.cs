/*
 * Shows the replay files of a scene in a grid inside a dialog that hides its OK and Cancel
 * buttons. Init reads each file's metadata through the project manager and replaces the grid
 * model's data with the rows it could build. When the grid reports a deleted item, the dialog runs
 * Init again with the scene and file list it kept, and it closes itself when the launcher mode is
 * exited.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class ReplayDialog : DialogContent
    {
        #region ATTRIBUTES

        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private ReplayGridController m_replayGridController;

        [SerializeField]
        private XRTwinProjectManager m_project;

        /// <summary>
        /// Kept with m_replayFolder so RefreshView can run Init again with the same arguments.
        /// </summary>
        private string m_currentScene;
        private string[] m_replayFolder;
        #endregion

        #region METHODS

        private void OnEnable()
        {
            // Closes the dialog when the application leaves launcher mode, so it does not stay
            // open over another mode.
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Exited += OnLauncherExited;
            m_replayGridController.ItemDeleted += OnItemDelete;
        }

        protected override void OnDestroy()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Exited -= OnLauncherExited;
            m_replayGridController.ItemDeleted -= OnItemDelete;
        }

        protected override void InitDialog()
        {
            m_parent.IsOkVisible = false;
            m_parent.IsCancelVisible = false;
        }

        /// <summary>
        /// Example: three paths where one has metadata that cannot be read give a grid of two rows;
        /// that file is skipped without any message.
        /// </summary>
        public void Init(string p_selectedScene, string[] p_replayFolder)
        {
            m_replayFolder = p_replayFolder;
            m_currentScene = p_selectedScene;

            // With no model, no rows are built, but the UI appearance below is still applied.
            if (m_replayGridController.Model != null)
            {
                var items = new System.Collections.Generic.List<ReplayItemData>();
                foreach (var replayPath in m_replayFolder)
                {
                    if (m_project.ReadReplayMeta(replayPath, out var meta))
                    {
                        var item = new ReplayItemData()
                        {
                            path = replayPath,
                            duration = meta.duration,
                            modifyDate = meta.lastModifiedTime,
                            description = meta.description,
                            compatibility = m_project.CheckReplayCompatibility(m_project.CurrentProjectID, replayPath)
                        };
                        items.Add(item);
                    }
                }
                // Setting Data on the model swaps the delete subscriptions from the old rows to
                // these new ones.
                m_replayGridController.Model.Data = items;
            }
            m_application.ApplyUiAppearance(transform);
        }

        private void OnItemDelete()
        {
            RefreshView();
        }

        /// <summary>
        /// Does nothing until Init has stored a file list.
        /// </summary>
        private void RefreshView()
        {
            // The deleted file's path is still in the stored list, but its metadata read no longer
            // succeeds, so it drops out of the rebuilt rows.
            if (m_replayFolder != null)
                Init(m_currentScene, m_replayFolder);
        }

        private void OnLauncherExited() => Close();

        #endregion
    }
}
