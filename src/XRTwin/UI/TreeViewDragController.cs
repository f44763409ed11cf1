/*
 * Drives the drag side of hierarchy moves: it shows a drag marker with the dragged row's label and
 * icon, keeps it under the pointer, and asks the entity model on each move whether a drop at the
 * pointer would be allowed. The marker is enabled when a drag begins and disabled when it ends.
 * The latest validation result is kept, and its error text is shown on the marker.
 */
using System;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.UI
{
    public class TreeViewDragController : BaseItemDragController
    {
        private readonly XREntityModel m_model;
        private readonly DragMarker m_marker;
        private Camera m_uiCamera;
        /// <summary>
        /// Latest answer from CanChangeHierarchy; its Result cancels drag enter and its Error fills
        /// the marker message.
        /// </summary>
        private ResultHolder m_result;

        public TreeViewDragController(Battlehub.RTCommon.IRTE p_editor, TreeView p_treeView, XREntityModel p_model, DragMarker p_dragMarker) : base(p_editor, p_treeView)
        {
            m_model = p_model;
            m_marker = p_dragMarker;
        }

        /// <summary>
        /// Validates only the first dragged item with the single-argument CanChangeHierarchy,
        /// cancelling entry when that check fails.
        /// </summary>
        public override void OnItemDragEnter(object p_sender, Battlehub.UIControls.ItemDropCancelArgs p_args)
        {
            base.OnItemDragEnter(p_sender, p_args);
            m_result = m_model.CanChangeHierarchy(((Battlehub.UIControls.ItemDropArgs)p_args).DragItems[0] as SceneEntity);
            p_args.Cancel = !m_result.Result;
        }
        public override void OnItemBeginDrag(object p_sender, Battlehub.UIControls.ItemArgs p_args)
        {
            base.OnItemBeginDrag(p_sender, p_args);

            m_marker.SetEnabled(true);
            // The camera is looked up by the object name UICamera on the first drag only, then
            // cached.
            if (m_uiCamera == null)
            {
                m_uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
            }

            IItemDelegate l_delegate = TreeView.GetTreeViewItem(p_args.Items[0]).ItemDelegate;
            m_marker.Label = l_delegate.GetLabel();
            m_marker.Icon = l_delegate.GetIcon();
        }

        public override void OnItemDrag(object p_sender, Battlehub.UIControls.ItemArgs p_args)
        {
            base.OnItemDrag(p_sender, p_args); 
            
            RectTransform l_markerTransform = m_marker.transform as RectTransform;
            RectTransform l_treeTransform = TreeView.transform as RectTransform;
            if (l_markerTransform == null || l_treeTransform == null)
            {
                return;
            }
            // The pointer's screen position goes through the UI camera into world space and then
            // into the tree's local space, which becomes the marker's anchored position.
            Vector3 l_position = m_uiCamera.ScreenToWorldPoint(p_args.PointerEventData.position);
            Vector2 l_localPosition = (Vector2)l_treeTransform.InverseTransformPoint(l_position);
            l_markerTransform.anchoredPosition = l_localPosition;

            SceneEntity l_target = TreeView.DropTarget as SceneEntity;

            // With no entity under the pointer, the marker message is cleared.
            if (l_target == null)
            {
                SwitchDropAvailabilityMarker(true);
                return;
            }

            SceneEntity l_source = p_args.Items[0] as SceneEntity;
            // Any SetLastChild drop validates the target as the new parent.
            if (TreeView.DropAction == Battlehub.UIControls.ItemDropAction.SetLastChild)
            {
                m_result = m_model.CanChangeHierarchy(l_source, l_target);
                SwitchDropAvailabilityMarker(m_result.Result, m_result.Error);
                return;
            }

            // Other drop actions place the item beside the target, so the target's parent is
            // checked as the new parent; that parent may be null for a top-level target.
            m_result = m_model.CanChangeHierarchy(l_source, l_target.Parent);
            SwitchDropAvailabilityMarker(m_result.Result, m_result.Error);
        }

        /// <summary>
        /// A null error clears the message.
        /// </summary>
        private void SwitchDropAvailabilityMarker(bool p_value, string p_errorMessage = null)
        {
            m_marker.Message = p_errorMessage ?? String.Empty;
        }

        public override void OnItemEndDrag(object p_sender, Battlehub.UIControls.ItemArgs p_args)
        {
            m_marker.SetEnabled(false);
            base.OnItemEndDrag(p_sender, p_args);
        }
    }
}
