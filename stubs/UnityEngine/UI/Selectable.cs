// Stand-in for Unity's UI package: Selectable, the base of the interactive controls (state, no drawing).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [System.Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f, fadeDuration = 0.1f };
    }

    [System.Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [System.Serializable]
    public class SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();
        public static Selectable[] allSelectablesArray => s_Selectables.ToArray();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        private bool m_Pointer, m_Pressed, m_Selected;

        /// <summary>
        /// These setters only store the value. Unity's setters redo the state transition when
        /// colors, spriteState, navigation or transition change.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; } = new SpriteState();
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            // Turning interactable off leaves the selection alone here. Unity also clears the
            // EventSystem selection if this object holds it.
            set { if (m_Interactable == value) return; m_Interactable = value; OnInteractableChanged(); }
        }

        protected bool IsPointerOver => m_Pointer;

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : m_Pressed ? SelectionState.Pressed : m_Selected ? SelectionState.Selected : m_Pointer ? SelectionState.Highlighted : SelectionState.Normal;

        protected override void OnEnable() { s_Selectables.Add(this); }
        /// <summary>
        /// m_Selected survives a disable here, while Unity also clears the selection flag when the
        /// control is disabled.
        /// </summary>
        protected override void OnDisable() { s_Selectables.Remove(this); m_Pointer = m_Pressed = false; }

        protected virtual void OnInteractableChanged() { DoStateTransition(currentSelectionState, false); }
        /// <summary>
        /// Empty here, so no state changes colors, sprites or animation. Unity applies the
        /// transition to the target graphic.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_Pressed = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; m_Pressed = false; DoStateTransition(currentSelectionState, false); }
        public virtual void OnPointerEnter(PointerEventData eventData) { m_Pointer = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_Pointer = false; DoStateTransition(currentSelectionState, false); }
        public virtual void OnSelect(BaseEventData eventData) { m_Selected = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { m_Selected = false; DoStateTransition(currentSelectionState, false); }
    }
}
