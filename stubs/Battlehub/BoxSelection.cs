// Stand-in for Battlehub's runtime editor: the box selection of a scene window (the rectangle dragged with the
// pointer selects the rendered objects whose centre lies in it) and its input, which subclasses may drive instead.
using System;
using System.Linq;
using UnityEngine;

namespace Battlehub.RTCommon
{
    /// <summary>How a box selection combines with the current selection.</summary>
    public enum BoxSelectionMethod { Default, Union, Subtract }

    public class BoxSelection : MonoBehaviour
    {
        [SerializeField] RuntimeWindow m_window;
        Vector2 m_start;

        public IRTE Editor => IOC.Resolve<IRTE>();
        public RuntimeWindow Window { get => m_window; set => m_window = value; }
        public bool IsWindowActive => m_window != null && Editor != null && Editor.ActiveWindow == m_window;
        public bool IsSelecting { get; private set; }

        /// <summary>Starts the rectangle at the pointer; the box holds the editor's pointer until EndSelect.</summary>
        public void BeginSelect()
        {
            m_start = Editor.Input.GetPointerXY(0);
            IsSelecting = true;
            Editor.Tools.ActiveTool = this;
        }

        public void EndSelect()
        {
            IsSelecting = false;
            if (Editor.Tools.ActiveTool == this) Editor.Tools.ActiveTool = null;
        }

        /// <summary>The rendered objects whose bounds' centre the window's camera sees inside the rectangle.</summary>
        public GameObject[] Pick()
        {
            Camera camera = m_window != null ? m_window.Camera : null;
            if (camera == null) return new GameObject[0];
            Vector2 end = Editor.Input.GetPointerXY(0);
            Rect rect = new Rect(Mathf.Min(m_start.x, end.x), Mathf.Min(m_start.y, end.y), Mathf.Abs(end.x - m_start.x), Mathf.Abs(end.y - m_start.y));
            return FindObjectsOfType<Renderer>().Where(r => r.enabled)
                .Where(r => { Vector3 p = camera.WorldToScreenPoint(r.bounds.center); return p.z > 0 && rect.Contains(p); })
                .Select(r => r.gameObject).Distinct().ToArray();
        }

        /// <summary>Applies the picked objects to the editor's selection.</summary>
        public void Select(BoxSelectionMethod method)
        {
            GameObject[] picked = Pick();
            UnityEngine.Object[] current = Editor.Selection.objects ?? new UnityEngine.Object[0];
            switch (method)
            {
                case BoxSelectionMethod.Union: Editor.Selection.objects = current.Union(picked).ToArray(); break;
                case BoxSelectionMethod.Subtract: Editor.Selection.objects = current.Except(picked).ToArray(); break;
                default: Editor.Selection.objects = picked; break;
            }
        }
    }

    /// <summary>Drives a box selection from the pointer each frame: press in its window begins, release selects.</summary>
    public class BoxSelectionInput : MonoBehaviour
    {
        [SerializeField] protected BoxSelection m_boxSelection;
        protected IRTE m_editor;
        protected Action<BoxSelectionMethod> SelectGO;

        protected virtual void Awake()
        {
            SelectGO = method => m_boxSelection.Select(method);
        }

        protected virtual void Start()
        {
            m_editor = IOC.Resolve<IRTE>();
            if (m_boxSelection == null) m_boxSelection = GetComponent<BoxSelection>();
        }

        protected virtual void LateUpdate()
        {
            if (m_editor.Input.GetPointerDown(0) && m_boxSelection.IsWindowActive) m_boxSelection.BeginSelect();
            else if (m_editor.Input.GetPointerUp(0) && m_boxSelection.IsSelecting)
            {
                SelectGO(MultiselectAction());
                m_boxSelection.EndSelect();
            }
        }

        /// <summary>Shift adds to the selection, Control takes away from it.</summary>
        protected virtual BoxSelectionMethod MultiselectAction()
        {
            if (m_editor.Input.GetKey(KeyCode.LeftShift) || m_editor.Input.GetKey(KeyCode.RightShift)) return BoxSelectionMethod.Union;
            if (m_editor.Input.GetKey(KeyCode.LeftControl)) return BoxSelectionMethod.Subtract;
            return BoxSelectionMethod.Default;
        }
    }
}
