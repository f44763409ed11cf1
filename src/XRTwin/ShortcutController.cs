/*
 * Drives the shortcut system each frame from a scene object. Start resolves the editor and window
 * manager and resets every shortcut's cooldown; Update then builds the current window and input
 * focus context and passes it to all shortcuts.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class ShortcutController : MonoBehaviour
    {
        #region ATTRIBUTES

        [SerializeField]
        protected ShortcutSettings m_shortcutSettings;

        private Battlehub.RTCommon.IRTE m_editor;
        private IWindowManager m_windowManager;
        #endregion

        #region METHODS

        private void Start()
        {
            m_editor = Battlehub.RTCommon.IOC.Resolve<Battlehub.RTCommon.IRTE>();
            m_windowManager = Battlehub.RTCommon.IOC.Resolve<IWindowManager>();
            m_shortcutSettings.Init();
        }

        private void Update()
        {
            // With no active window the name is empty, which matches only a shortcut that lists an
            // empty window name.
            var context = new Shortcut.ExecutingContext(m_windowManager.ActiveWindow != null ? m_windowManager.ActiveWindow.name : string.Empty, m_editor.IsInputFieldFocused);
            m_shortcutSettings.DetectAndExecuteAll(context);
        }
        #endregion
    }
}
