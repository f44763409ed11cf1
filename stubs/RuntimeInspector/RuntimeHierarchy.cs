// Stand-in for the Runtime Inspector & Hierarchy asset (namespace RuntimeInspectorNamespace): the runtime hierarchy
// panel, its items and its drag-and-drop target. Nothing is drawn: the panel keeps its pseudo scenes (named groups of
// transforms), one root item per pseudo scene with its expanded state, the selection, and its child objects (search
// bar, search results area, selected path background) as plain objects that layouts switch on and off. Select
// raises OnSelectionChanged when the selection changes; a double click is not simulated.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RuntimeInspectorNamespace
{
    public class HierarchyItem
    {
        public string Name { get; }
        public List<Transform> Children { get; } = new List<Transform>();
        public bool IsExpanded { get; set; } = true;

        public HierarchyItem(string p_name) { Name = p_name; }
    }

    public class RuntimeHierarchy : MonoBehaviour
    {
        public delegate void SelectionChangedDelegate(Transform selection);
        public delegate void DoubleClickDelegate(Transform selection);

        [SerializeField] protected bool m_exposeUnityScenes = true;
        [SerializeField] protected LayoutElement searchBarLayoutElement;
        [SerializeField] protected RectTransform drawAreaSearchResults;
        [SerializeField] protected RectTransform selectedPathBackground;

        protected readonly List<HierarchyItem> sceneDrawers = new List<HierarchyItem>();
        protected readonly List<HierarchyItem> searchSceneDrawers = new List<HierarchyItem>();

        public SelectionChangedDelegate OnSelectionChanged;
        public DoubleClickDelegate OnItemDoubleClicked;

        private Transform m_selection;

        protected virtual void Awake()
        {
            if (searchBarLayoutElement == null) searchBarLayoutElement = Child<LayoutElement>("SearchBar");
            if (drawAreaSearchResults == null) drawAreaSearchResults = Child<RectTransform>("SearchResults");
            if (selectedPathBackground == null) selectedPathBackground = Child<RectTransform>("SelectedPath");
            drawAreaSearchResults.gameObject.SetActive(false);
        }

        protected virtual void Start()
        {
            if (m_exposeUnityScenes) CreatePseudoScene("Scene");
        }

        protected virtual void OnDestroy() { }

        /// <summary>
        /// Drops the destroyed transforms from the pseudo scenes.
        /// </summary>
        public virtual void Refresh()
        {
            foreach (HierarchyItem l_item in sceneDrawers)
            {
                l_item.Children.RemoveAll(t => t == null);
            }
        }

        public void CreatePseudoScene(string p_scene)
        {
            if (Find(p_scene) == null) sceneDrawers.Add(new HierarchyItem(p_scene));
        }

        public void AddToPseudoScene(string p_scene, Transform p_transform)
        {
            CreatePseudoScene(p_scene);
            HierarchyItem l_item = Find(p_scene);
            if (!l_item.Children.Contains(p_transform)) l_item.Children.Add(p_transform);
        }

        public void Select(Transform p_selection)
        {
            if (m_selection == p_selection) return;
            m_selection = p_selection;
            OnSelectionChanged?.Invoke(p_selection);
        }

        private HierarchyItem Find(string p_scene) => sceneDrawers.Find(i => i.Name == p_scene);

        private T Child<T>(string p_name) where T : Component
        {
            GameObject l_child = new GameObject(p_name, typeof(RectTransform));
            l_child.transform.SetParent(transform, false);
            return l_child.GetComponent<T>() ?? l_child.AddComponent<T>();
        }
    }

    /// <summary>
    /// Drop target of the hierarchy: objects dropped on the panel itself go under <see cref="defaultParent"/>.
    /// </summary>
    public class HierarchyDragDropListener : MonoBehaviour
    {
        public Transform defaultParent;
    }
}
