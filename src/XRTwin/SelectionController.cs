/*
 * Routes viewport selection requests to the editor's selection and keeps highlights in step with
 * it. Select lets SelectionChanging handlers replace or cancel the objects before they are
 * assigned. The editor's SelectionChanged event then un-highlights what was dropped and highlights
 * what is now selected. Swapping HighlightService moves the highlight of the current selection to
 * the new service.
 */
using System;
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Selection in a viewport: Select asks SelectionChanging first (a handler may cancel), then
    /// sets the editor's selection; the selected objects are highlighted by HighlightService.
    /// Nothing is selected while CanSelect is off.
    /// </summary>
    public class SelectionController : MonoBehaviour
    {
        [SerializeField] private RuntimeWindow m_window;

        private IRuntimeSelection m_selection;
        private ObjectHighlightService m_highlightService;

        public RuntimeWindow Window => m_window;

        /// <summary>
        /// The editor is resolved lazily; while it cannot be resolved this returns null and lookup
        /// is tried again on the next access.
        /// </summary>
        public IRuntimeSelection Selection => m_selection ?? (m_selection = IOC.Resolve<IRTE>()?.Selection);

        public bool CanSelect { get; set; } = true;

        public event EventHandler<RuntimeSelectionChangingArgs> SelectionChanging;

        /// <summary>
        /// A new service takes over the highlight of the current selection.
        /// </summary>
        public ObjectHighlightService HighlightService
        {
            get => m_highlightService;
            set
            {
                // The selection is read once, so the old service un-highlights exactly the objects
                // the new service highlights.
                GameObject[] l_selected = Selection != null ? Selection.gameObjects : new GameObject[0];
                foreach (GameObject l_object in l_selected) m_highlightService?.Unhighlight(l_object);
                m_highlightService = value;
                foreach (GameObject l_object in l_selected) m_highlightService?.Highlight(l_object);
            }
        }

        private void OnEnable()
        {
            // The handler is subscribed only if the selection resolves at enable time; if it does
            // not, highlights are not updated until the next enable.
            if (Selection != null) Selection.SelectionChanged += OnSelectionChanged;
        }

        private void OnDisable()
        {
            if (Selection != null) Selection.SelectionChanged -= OnSelectionChanged;
        }

        public void Select(params UnityEngine.Object[] p_objects)
        {
            if (!CanSelect || Selection == null)
                return;

            // A null argument becomes an empty array, so unless a handler cancels, the selection
            // is cleared.
            RuntimeSelectionChangingArgs l_args = new RuntimeSelectionChangingArgs(p_objects ?? new UnityEngine.Object[0]);
            SelectionChanging?.Invoke(this, l_args);
            // Handlers may replace Selected, and their result is what gets selected.
            if (!l_args.Cancel)
                Selection.objects = l_args.Selected.ToArray();
        }

        private void OnSelectionChanged(UnityEngine.Object[] p_unselectedObjects)
        {
            if (m_highlightService == null)
                return;

            // Unselected objects that are not GameObjects are skipped. Then every selected object
            // is highlighted again, including those that were already highlighted.
            foreach (GameObject l_object in (p_unselectedObjects ?? new UnityEngine.Object[0]).OfType<GameObject>())
                m_highlightService.Unhighlight(l_object);
            foreach (GameObject l_object in Selection.gameObjects ?? new GameObject[0])
                m_highlightService.Highlight(l_object);
        }
    }
}
