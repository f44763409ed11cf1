using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Turns on and off the scene components of the scene views of the main window: the behaviours
    /// under a scene window (selection, handles, navigation gizmo…) other than the window itself, its
    /// camera and its UI graphics. Clearing also empties the editor's selection.
    /// </summary>
    public class SceneViewManager
    {
        private readonly WindowReference m_windowReference;

        public SceneViewManager(WindowReference p_windowReference)
        {
            m_windowReference = p_windowReference;
        }

        public void EnableComponents()
        {
            SetComponentsEnabled(true);
        }

        public void DisableComponents()
        {
            SetComponentsEnabled(false);
        }

        public void ClearSceneComponents()
        {
            IRTE editor = IOC.Resolve<IRTE>();
            if (editor != null) editor.Selection.objects = null;
            SetComponentsEnabled(false);
        }

        private void SetComponentsEnabled(bool p_enabled)
        {
            foreach (Behaviour component in SceneComponents())
            {
                component.enabled = p_enabled;
            }
        }

        private IEnumerable<Behaviour> SceneComponents()
        {
            if (m_windowReference == null || m_windowReference.manager == null) return Enumerable.Empty<Behaviour>();
            return m_windowReference.manager.GetWindows()
                .Where(p_window => p_window != null)
                .SelectMany(p_window => p_window.GetComponentsInChildren<RuntimeWindow>(true))
                .Where(p_window => p_window is ISceneView || p_window.WindowType == RuntimeWindowType.Scene)
                .SelectMany(p_window => p_window.GetComponentsInChildren<Behaviour>(true))
                .Where(p_component => !(p_component is RuntimeWindow) && !(p_component is Camera) && !(p_component is UIBehaviour))
                .Distinct();
        }
    }
}
