/*
 * Shows a single pseudo-scene rooted at the ObjectManager's sceneObjects transform, and shrinks
 * the panel to a strip of menuCompactHeight whenever that root item is collapsed. Start builds the
 * pseudo-scene and points every drag-drop listener at the same root. It also records the panel's
 * starting bottom offset and begins in the compact layout. Refresh watches the root item's
 * expansion and switches layout only when it changes, with rootWasExpanded holding the last
 * applied state. Selection flows both ways: tree clicks go to ObjectManager.SelectTarget, and
 * ObjectManager.TargetChanged selects back in the tree only while it is expanded.
 */
using UnityEngine.UI;
using UnityEngine;
using RuntimeInspectorNamespace;
using RalmeTor.Studio;
using GARTATRO.XRSuite.UI;
using XRTwin.AppLogic;
using XRTwin.Data;

namespace RuntimeInspectorNamespace
{
    public class StudioRuntimeHierarchy : RuntimeHierarchy
    {
        /// <summary>
        /// Raised with true at the end of ExpandHierarchy and with false at the end of
        /// CompactHierarchy, after the layout has been applied.
        /// </summary>
        public delegate void ExpandToggledDelegate(bool value);
        public event ExpandToggledDelegate OnExpandToggled;

        /// <summary>
        /// Found once in Start and used by every selection handler below.
        /// </summary>
        ObjectManager objectManager;

        /// <summary>
        /// Height of the strip CompactHierarchy leaves visible; ExpandHierarchy also adds it to the
        /// top offset.
        /// </summary>
        public int menuCompactHeight = 30;

        RectTransform rectTransform;
        /// <summary>
        /// Last expansion state turned into a layout. Refresh compares the root item against it so
        /// the layout changes only on a transition, and ChangeSelection skips all work while it is
        /// false.
        /// </summary>
        bool rootWasExpanded;
        /// <summary>
        /// Captured in Start before the first CompactHierarchy, so both layout methods measure from
        /// the panel's designed position rather than from an offset they already changed.
        /// </summary>
        float initialPositionY;

        protected override void Awake()
        {
            base.Awake();
            // Cached here because Start reads offsetMin from it before any anchors change.
            rectTransform = GetComponent<RectTransform>();
        }

        protected override void Start()
        {
            // Set before base.Start, so the only scene listed is the pseudo-scene created next.
            m_exposeUnityScenes = false;
            base.Start();
            CreatePseudoScene("Hierarchy");
            objectManager = FindObjectOfType<ObjectManager>();
            //Adjust parent since we are working with the small instance for the hierarchy
            HierarchyDragDropListener[] draggings = FindObjectsOfType<HierarchyDragDropListener>();

            foreach (HierarchyDragDropListener item in draggings)
            {
                if (item != null)
                {
                    // Gives every drag-drop listener in the scene the same root transform that the
                    // pseudo-scene displays.
                    item.defaultParent = objectManager.sceneObjects.transform;
                }
            }

            AddToPseudoScene("Hierarchy", objectManager.sceneObjects.transform);
            // Must be read before CompactHierarchy rewrites the offsets.
            initialPositionY = rectTransform.offsetMin.y;
            ((HierarchyItem)sceneDrawers[0]).IsExpanded = false;
            rootWasExpanded = false;
            // Leaves the layout and rootWasExpanded in agreement with the collapsed root item set
            // just above.
            CompactHierarchy();
            OnSelectionChanged += ChangeObjectManagerSelection;
            OnItemDoubleClicked += RecenterCamera;
            OnExpandToggled += UpdateSelectionOnExpand;

            // Removed again in OnDestroy, which checks objectManager for null first.
            objectManager.TargetChanged += ChangeSelection;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (objectManager != null)
            {
                objectManager.TargetChanged -= ChangeSelection;
            }
        }

        /// <summary>
        /// After the base rebuild, detects whether the root item's expand state was toggled and
        /// applies the matching layout.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            // While search results are shown, the root of the search tree is the item that is
            // watched instead.
            if (drawAreaSearchResults.gameObject.activeInHierarchy)
            {
                if (searchSceneDrawers.Count > 0)
                {
                    // Example: the user expands the root, so IsExpanded is true and
                    // rootWasExpanded is false; ExpandHierarchy runs and the flag becomes true,
                    // and later refreshes do nothing until the root is collapsed.
                    if (((HierarchyItem)searchSceneDrawers[0]).IsExpanded != rootWasExpanded)
                    {
                        if (((HierarchyItem)searchSceneDrawers[0]).IsExpanded)
                        {
                            ExpandHierarchy();
                        }
                        else
                        {
                            CompactHierarchy();
                        }
                        rootWasExpanded = ((HierarchyItem)searchSceneDrawers[0]).IsExpanded;
                    }
                }
            }
            else if (sceneDrawers.Count > 0)
            {
                if (((HierarchyItem)sceneDrawers[0]).IsExpanded != rootWasExpanded)
                {
                    if (((HierarchyItem)sceneDrawers[0]).IsExpanded)
                    {
                        ExpandHierarchy();
                    }
                    else
                    {
                        CompactHierarchy();
                    }
                    rootWasExpanded = ((HierarchyItem)sceneDrawers[0]).IsExpanded;
                }
            }
        }

        /// <summary>
        /// Stretches the panel down the parent's left edge: the bottom offset becomes 0 and the top
        /// offset becomes initialPositionY + menuCompactHeight, e.g. -40 + 30 = -10.
        /// rootWasExpanded is not updated here, so after an outside call the next Refresh sees the
        /// difference, applies the same layout again and then records it.
        /// </summary>
        public void ExpandHierarchy()
        {
            if (sceneDrawers.Count > 0)
            {
                ((HierarchyItem)sceneDrawers[0]).IsExpanded = true;
            }
            // The search bar shows only while expanded; the selected-path background shows only
            // when search results are also visible.
            searchBarLayoutElement.gameObject.SetActive(true);
            if (drawAreaSearchResults.gameObject.activeInHierarchy)
            {
                selectedPathBackground.gameObject.SetActive(true);
            }
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 0);
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, initialPositionY + menuCompactHeight);
            OnExpandToggled?.Invoke(true);
        }

        /// <summary>
        /// Pins the panel to the parent's top-left corner, menuCompactHeight tall, inset from the
        /// top by -initialPositionY - menuCompactHeight. Example: -40 and 30 give an inset of 10
        /// and a height of 30.
        /// </summary>
        public void CompactHierarchy()
        {
            if (sceneDrawers.Count > 0)
            {
                ((HierarchyItem)sceneDrawers[0]).IsExpanded = false;
            }

            searchBarLayoutElement.gameObject.SetActive(false);
            selectedPathBackground.gameObject.SetActive(false);
            rectTransform.anchorMin = new Vector2(0, 1);
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -initialPositionY - menuCompactHeight, menuCompactHeight);
            OnExpandToggled?.Invoke(false);
        }

        public void ChangeObjectManagerSelection(Transform selection)
        {
            objectManager.SelectTarget(selection);
        }

        /// <summary>
        /// Selects the double-clicked item like a single click does. If a MouseManager is present,
        /// it also makes that item the camera target and recenters on it.
        /// </summary>
        public void RecenterCamera(Transform selection)
        {
            objectManager.SelectTarget(selection);
            MouseManager mouseManager = FindObjectOfType<MouseManager>();
            if (mouseManager)
            {
                mouseManager.cameraTarget = selection;
                mouseManager.RecenterCamera();
            }
        }

        /// <summary>
        /// When the tree opens, highlights ObjectManager's current target in the rows that have
        /// just become visible.
        /// </summary>
        public void UpdateSelectionOnExpand(bool value)
        {
            if (value)
            {
                Select(objectManager.CurrentTarget);
            }
        }

        /// <summary>
        /// Reacts to ObjectManager target changes only while expanded. It refreshes first so the
        /// new target has a row, then selects that row only in TREE selection mode.
        /// </summary>
        public void ChangeSelection()
        {
            if (rootWasExpanded)
            {
                Refresh();
                if (objectManager.SelectMode == ObjectManager.SelectionMode.TREE)
                {
                    Select(objectManager.CurrentTarget);
                }
            }
        }
    }
}
