using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A row of an items control: the item it shows, its selection and what the user may do with it;
    /// a click on it goes to its items control.
    /// </summary>
    public class VirtualizingItemContainer : MonoBehaviour, IPointerClickHandler
    {
        protected bool m_isSelected;
        private object m_item;

        public TreeView ItemsControl { get; set; }
        public virtual object Item { get => m_item; set => m_item = value; }
        public virtual bool IsSelected { get => m_isSelected; set => m_isSelected = value; }
        public bool CanBeParent { get; set; } = true;
        public bool CanChangeParent { get; set; } = true;
        public bool CanEdit { get; set; } = true;
        public bool CanDrag { get; set; } = true;
        public bool CanSelect { get; set; } = true;

        private void Awake()
        {
            if (ItemsControl == null)
            {
                ItemsControl = GetComponentInParent<TreeView>();
            }
            AwakeOverride();
        }

        private void Start()
        {
            StartOverride();
        }

        public void OnPointerClick(PointerEventData p_eventData)
        {
            if (ItemsControl != null)
            {
                ItemsControl.OnItemClick(this, p_eventData);
            }
        }

        protected virtual void AwakeOverride()
        {
        }

        protected virtual void StartOverride()
        {
        }
    }
}
