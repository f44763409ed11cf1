/*
 * A runtime editor window that forwards arrow-key actions to the hierarchy tree controller. Its
 * input actions are enabled only while the window is activated and disabled on deactivation.
 */
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.InputSystem;
using XRTwin.UI;

namespace XRTwin.RTE.TreeView
{
    public class XRHierarchyWindow : RuntimeWindow
    {
        [SerializeField]
        private HierarchyViewController m_treeViewController;
        private HierarchyInputs m_hierarchyInputs;

        protected override void AwakeOverride()
        {
            // The input actions are created in Awake, so Start and activation can use them.
            m_hierarchyInputs = new HierarchyInputs();
            base.AwakeOverride();
        }

        private void Start()
        {
            m_hierarchyInputs.Hierarchy.Arrows.performed += OnArrowPerformed;
            // Both performed and canceled go to the same handler, so MoveSelection also receives
            // the key release and must tell the two apart from the context.
            m_hierarchyInputs.Hierarchy.Arrows.canceled += OnArrowPerformed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_hierarchyInputs.Hierarchy.Arrows.performed -= OnArrowPerformed;
            m_hierarchyInputs.Hierarchy.Arrows.canceled -= OnArrowPerformed;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            m_hierarchyInputs.Enable();

        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            m_hierarchyInputs.Disable();
        }

        private void OnArrowPerformed(InputAction.CallbackContext p_context)
        {
            m_treeViewController.MoveSelection(p_context);
        }

    }
}
