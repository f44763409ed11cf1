/*
 * Attaches an AnimationViewOverride component to every window that contains an AnimationView. Once
 * the editor exists, it subscribes to the window manager: WindowCreated handles each new window,
 * and AfterLayout rescans all open windows. Both handlers are removed when the editor closes or
 * this object is destroyed.
 */
using Battlehub.RTEditor;
using Battlehub.RTCommon;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public class RegisterAnimationViewOverride : EditorOverride
    {
        private IWindowManager m_wm;

        protected override void OnEditorExist()
        {
            base.OnEditorExist();
            m_wm = IOC.Resolve<IWindowManager>();
            m_wm.WindowCreated += OnWindowCreated;
            m_wm.AfterLayout += OnAfterLayout;
        }

        protected override void OnEditorClosed()
        {
            base.OnEditorClosed();
            // m_wm is set only in OnEditorExist, so the check covers closing before the editor
            // existed.
            if (m_wm != null)
            {
                m_wm.WindowCreated -= OnWindowCreated;
                m_wm.AfterLayout -= OnAfterLayout;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_wm != null)
            {
                m_wm.WindowCreated -= OnWindowCreated;
                m_wm.AfterLayout -= OnAfterLayout;
            }
        }

        private void OnWindowCreated(Transform p_wndTransform)
        {
            AddAnimationViewOverride(p_wndTransform);
        }

        private void OnAfterLayout(IWindowManager p_wm)
        {
            foreach (Transform wndTransform in m_wm.GetWindows())
            {
                AddAnimationViewOverride(wndTransform);
            }
        }


        private static void AddAnimationViewOverride(Transform p_wndTransform)
        {
            // GetComponentInChildren searches the window's whole hierarchy. The override goes on
            // the GameObject holding the AnimationView, not on the window root.
            RuntimeWindow animation = p_wndTransform.GetComponentInChildren<AnimationView>();
            if (animation != null)
            {
                // A window seen by both handlers keeps the override it already has.
                if (animation.gameObject.GetComponent<AnimationViewOverride>() == null)
                {
                    animation.gameObject.AddComponent<AnimationViewOverride>();
                }
            }
        }
    }
}
