// Stand-in for Battlehub's runtime editor: the box selection of a scene window (the rectangle dragged with the
// pointer selects the rendered objects whose centre lies in it, a click the one whose mesh the pointer's ray meets
// first) and its input, which subclasses may drive instead.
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

        /// <summary>
        /// The rendered objects whose bounds' centre the window's camera sees inside the rectangle; for a click (no
        /// rectangle), the one whose mesh the ray under the pointer meets first.
        /// </summary>
        public GameObject[] Pick()
        {
            Camera camera = m_window != null ? m_window.Camera : null;
            if (camera == null) return new GameObject[0];
            Vector2 end = Editor.Input.GetPointerXY(0);
            Rect rect = new Rect(Mathf.Min(m_start.x, end.x), Mathf.Min(m_start.y, end.y), Mathf.Abs(end.x - m_start.x), Mathf.Abs(end.y - m_start.y));
            Renderer[] renderers = FindObjectsOfType<Renderer>().Where(r => r.enabled).ToArray();
            if (rect.width < 1 && rect.height < 1)
            {
                Ray ray = camera.ScreenPointToRay(end);
                Renderer hit = renderers.Where(r => !float.IsInfinity(Distance(r, ray))).OrderBy(r => Distance(r, ray)).FirstOrDefault();
                return hit != null ? new[] { hit.gameObject } : new GameObject[0];
            }
            return renderers.Where(r => { Vector3 p = camera.WorldToScreenPoint(r.bounds.center); return p.z > 0 && rect.Contains(p); })
                .Select(r => r.gameObject).Distinct().ToArray();
        }

        /// <summary>How far along the ray the nearest triangle of the renderer's mesh lies (infinity where it meets none).</summary>
        static float Distance(Renderer p_renderer, Ray p_ray)
        {
            MeshFilter filter = p_renderer.GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null) return float.PositiveInfinity;
            Vector3[] v = filter.sharedMesh.vertices.Select(p_renderer.transform.TransformPoint).ToArray();
            int[] t = filter.sharedMesh.triangles;
            float nearest = float.PositiveInfinity;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 e1 = v[t[i + 1]] - v[t[i]], e2 = v[t[i + 2]] - v[t[i]], p = Vector3.Cross(p_ray.direction, e2), s = p_ray.origin - v[t[i]], q = Vector3.Cross(s, e1);
                float det = Vector3.Dot(e1, p), u = Vector3.Dot(s, p) / det, w = Vector3.Dot(p_ray.direction, q) / det, d = Vector3.Dot(e2, q) / det;
                if (Mathf.Abs(det) > 1e-9f && u >= 0 && w >= 0 && u + w <= 1 && d > 0) nearest = Mathf.Min(nearest, d);
            }
            return nearest;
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
