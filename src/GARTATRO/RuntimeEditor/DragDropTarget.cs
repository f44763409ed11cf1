using System;
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A drop area: tells when the pointer enters or leaves it while the editor drags items.
    /// </summary>
    public class DragDropTarget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public event Action<PointerEventData> DragEnterEvent;
        public event Action<PointerEventData> DragLeaveEvent;

        private IRTE m_editor;

        private void Awake()
        {
            m_editor = IOC.Resolve<IRTE>();
        }

        private bool IsDragging => m_editor != null && m_editor.DragDrop.InProgress;

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            if (IsDragging) DragEnterEvent?.Invoke(p_eventData);
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            if (IsDragging) DragLeaveEvent?.Invoke(p_eventData);
        }
    }
}
