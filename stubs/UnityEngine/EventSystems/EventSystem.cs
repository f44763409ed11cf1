// Stand-in for Unity's UI package: EventSystem, which keeps the selected object and asks the raycasters
// what lies under a pointer. No input is read: events come from the code that calls it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private GameObject m_CurrentSelected;

        /// <summary>The system enabled first; the stand-in's own behaviours get no messages (PlayerLoop.FindMethod), so one
        /// that none enabled is the scene's active one.</summary>
        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : FindObjectOfType<EventSystem>(); }
            set { s_Systems.Remove(value); s_Systems.Insert(0, value); }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public GameObject firstSelectedGameObject { get; set; }
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
        public bool alreadySelecting { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;

        protected override void OnEnable() { s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == m_CurrentSelected) return;
            alreadySelecting = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in FindObjectsOfType<BaseRaycaster>().Where(r => r.IsActive()))
                raycaster.Raycast(eventData, raycastResults);
            raycastResults.Sort((a, b) => b.depth.CompareTo(a.depth));
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        public bool IsPointerOverGameObject(int pointerId)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public virtual void Process() { }
    }

    public class StandaloneInputModule : BaseInputModule { }

    /// <summary>Finds the objects under a screen position.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        public virtual Camera eventCamera => null;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
