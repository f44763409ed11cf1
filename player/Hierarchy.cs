// The hierarchy window of the design layout, beside the 3D view, as its prefab holds it (the tree of the scene's entities,
// its rows made from the entity item prefab, its keys of multi-select and range-select, the drag marker, the drop area, the
// side panel's opening, the filters), the 3D view's selection (the selection tool's box selection) and the editor's UI
// raycaster. And the user's mouse on them: "click <name>" clicks the entity's row in the hierarchy ("click" alone, its empty
// space), "ctrlclick <name>" with the multi-select key held, "rightclick <name>" opens its context menu (its items told,
// "press <item>" picks one), "viewclick <name>" clicks the entity in the 3D view with the current tool.
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.UIControls;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XRTwin;
using XRTwin.Data;
using XRTwin.RTE.TreeView;
using XRTwin.UI;
using XRTwin.UI.Hierarchy;
using XRTwin.UI.Scene;
using TreeView = GARTATRO.RuntimeEditor.TreeView;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>
        /// The hierarchy: the window with the panel's content, which its opening shows and hides: the tree (its rows, its scroll,
        /// the keys of its multi-select, Control, and range-select, Shift) and the filters (the search, the toggle of the filter
        /// panel, closed, whose options are a check box per filter, and the cloud of the filters on); the drag marker (hidden)
        /// and the drop area as the window's own parts.
        /// </summary>
        static GameObject Hierarchy()
        {
            GameObject window = Scene.Prefab("Hierarchy");
            Scene.Add<RectTransform>(window);
            XRHierarchyWindow hierarchyWindow = Scene.Add<XRHierarchyWindow>(window);
            Scene.Set(hierarchyWindow, "m_windowType", RuntimeWindowType.Hierarchy);
            HierarchyViewController controller = Scene.Add<HierarchyViewController>(window);
            Scene.Set(hierarchyWindow, "m_treeViewController", controller);
            // the panel's opening: closed to its button's width, a preview on hover, the open and preview animations' durations
            GameObject content = Scene.Child(window, "content");
            PanelOpening opening = Part<PanelOpening>(controller, "m_panelOpening", window);
            Scene.Set(opening, "m_panelContent", content);
            Scene.Set(opening, "m_closedWidth", 40);
            Scene.Set(opening, "m_previewWidth", 250);
            Scene.Set(opening, "m_openDuration", 0.25f);
            Scene.Set(opening, "m_openPreviewDuration", 0.15f);
            // the drag marker, shown while rows are dragged
            Part<DragMarker>(controller, "m_dragMarker", window).gameObject.SetActive(false);
            GameObject tree = Scene.Child(content, "treeView");
            TreeView treeView = Scene.Add<TreeView>(tree);
            Scene.Add<VirtualizingScrollRect>(tree);
            Scene.Add<XRVirtualizingItemsControlInput>(tree);
            Scene.Set(treeView, "m_itemPrefab", EntityItemPrefab());
            Scene.Set(controller, "m_treeView", treeView);

            WorkingTree filters = Scene.Add<WorkingTree>(content);
            UnityEventTools.AddPersistentListener<string>(Scene.Add<TMPro.TMP_InputField>(Scene.Child(content, "search")).onValueChanged, filters.OnSearchChanged);
            Toggle filterToggle = Scene.Add<Toggle>(Scene.Child(content, "filterToggle"));
            Scene.Add<ClosableDeadZone>(filterToggle.gameObject);
            UnityEventTools.AddPersistentListener<bool>(filterToggle.onValueChanged, filters.ToggleFilterPanel);
            Scene.Set(filters, "m_filterToggle", filterToggle);
            GameObject filterPanel = Scene.Child(content, "filterPanel");
            filterPanel.SetActive(false);
            Scene.Set(filters, "m_filterPanel", Scene.Add<ClosablePanel>(filterPanel));
            GameObject option = Scene.Prefab("filterOption");
            Scene.Add<RectTransform>(option);
            Scene.Add<FilterOption>(option);
            Scene.Set(Part<OptionPanel>(filters, "m_optionPanel", filterPanel), "m_template", option);
            GameObject cloud = Scene.Prefab("filterCloud");
            Scene.Add<RectTransform>(cloud);
            Scene.Add<FilterCloud>(cloud);
            CloudPanel cloudPanel = Part<CloudPanel>(filters, "m_cloudPanel", content);
            Scene.Set(cloudPanel, "m_template", cloud);
            // the count of the filters on that the cloud hides, beside it (the cloud holds its filters only)
            Scene.Set(cloudPanel, "m_cloudCount", Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(content, "cloudCount")));
            return window;
        }

        /// <summary>
        /// A row of the tree: its indent (a spacer per depth, 20 wide), its expander, its content (the label, the change button
        /// with its tooltip; its other parts, the selection's background, the icons, the input, the group's background, laid by Wire).
        /// </summary>
        static EntityItem EntityItemPrefab()
        {
            GameObject row = Scene.Prefab("entityItem");
            Scene.Add<RectTransform>(row);
            EntityItem item = Scene.Add<EntityItem>(row);
            GameObject spacer = Scene.Prefab("spacer");
            Scene.Add<RectTransform>(spacer).sizeDelta = new Vector2(20, 0);
            Scene.Set(item, "m_spacer", new[] { spacer });
            RectTransform layout = Scene.Add<RectTransform>(Scene.Child(row, "layout"));
            Scene.Add<TreeViewExpander>(Scene.Child(layout.gameObject, "expander"));
            RectTransform content = Scene.Add<RectTransform>(Scene.Child(layout.gameObject, "content"));
            Scene.Set(item, "m_layout", layout);
            Scene.Set(item, "m_content", content);
            var itemDelegate = new EntityItemDelegate();
            Scene.Set(itemDelegate, "m_control", Scene.Add<UIControl>(content.gameObject));
            Scene.Set(itemDelegate, "m_label", Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(content.gameObject, "label")));
            GameObject change = Scene.Child(content.gameObject, "change");
            Scene.Add<Tooltip>(change);
            Scene.Set(itemDelegate, "m_change", Scene.Add<XRButton>(change));
            Scene.Set(item, "m_itemDelegate", itemDelegate);
            return item;
        }

        /// <summary>The filters the hierarchy offers, their labels (their icons blank, as missing art).</summary>
        static void FilterIcons(IconLibrary p_icons)
        {
            string[] labels = { "Nodes", "3D models", "Robots", "Point clouds", "Cameras", "Medias", "Users", "Rigid bodies" };
            Scene.Set(p_icons, "m_filter", labels.Select((p_label, p_index) => new EntityFilterSprite { filter = (EntityFilter)p_index, label = p_label }).ToList());
        }

        /// <summary>The 3D view's selection: its selection controller, the box selection of the view and the selection tool's input of it.</summary>
        static void ViewSelection(GameObject p_viewer, XRSceneView p_view)
        {
            SelectionController selection = Scene.Add<SelectionController>(Scene.Child(p_viewer, "SelectionController"));
            Scene.Set(selection, "m_window", p_view);
            Scene.Set(p_view, "m_selectionController", selection);
            BoxSelection box = Scene.Add<BoxSelection>(p_viewer);
            Scene.Set(box, "m_window", p_view);
            XRBoxSelectionInput input = Scene.Add<XRBoxSelectionInput>(p_viewer);
            Scene.Set(input, "m_boxSelection", box);
            Scene.Set(input, "m_selectionController", selection);
        }

        /// <summary>The editor (the desktop navigation's), with the UI raycaster that its frame asks what lies under the pointer.</summary>
        static void EditorRaycaster()
        {
            GameObject editor = Scene.Root("MainEditor");
            Scene.Add<MainEditor>(editor);
            Scene.Add<UIRaycaster>(Scene.Child(editor, "UIRaycaster"));
        }

        /// <summary>
        /// A click on the entity's row of the hierarchy (its parents' rows opened first, as their expanders open them): the left
        /// button, with the multi-select key held for ctrlclick, the right button for rightclick, whose context menu is told.
        /// With no name, a click on the tree's empty space.
        /// </summary>
        static void HierarchyClick(string p_click, string p_name)
        {
            // the tree shown: none while the panel is closed (its content hidden)
            TreeView tree = Object.FindObjectOfType<XRHierarchyWindow>()?.GetComponentInChildren<TreeView>();
            if (tree == null) { Debug.Log("[player] the hierarchy is not showing"); return; }
            var click = new PointerEventData(EventSystem.current) { button = p_click == "rightclick" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left, clickCount = 1 };
            if (p_name.Length == 0) { tree.OnPointerClick(click); return; }
            SceneEntity entity = s_application.DataModel.Entities.FirstOrDefault(p_entity => p_entity.Name == p_name);
            foreach (Entity parent in entity?.GetAllParents() ?? new Entity[0])
                if (tree.GetTreeViewItem(parent) is AbstractTreeViewItem parentRow) parentRow.IsExpanded = true;
            if (!(tree.GetTreeViewItem(entity) is AbstractTreeViewItem row)) { Debug.Log("[player] no entity " + p_name + " in the hierarchy"); return; }
            PlayerLoop.SetKey(KeyCode.LeftControl, p_click == "ctrlclick");
            row.OnPointerClick(click);
            PlayerLoop.SetKey(KeyCode.LeftControl, false);
            if (IOC.Resolve<IContextMenu>() is GARTATRO.RuntimeEditor.ContextMenu menu && menu.IsOpened)
                Debug.Log("[player] menu: " + string.Join(" | ", menu.Menu.Items.Select(p_item => p_item.Info.m_path + (menu.Menu.IsEnabled(p_item) ? "" : " (off)"))));
        }

        /// <summary>
        /// A click with the current tool on the entity in the 3D view: the pointer over it (the middle of the first triangle of
        /// its meshes that the view shows in front of the others) enters the view, moves and rests there half a second (the tool
        /// works out what it hovers), is pressed and released; the tool gets, with each, what the pointer's ray meets first among
        /// the scene's meshes (the engine's physics casts no ray), as the view's cursor hands it.
        /// </summary>
        static void ViewClick(string p_name)
        {
            XRSceneView view = Object.FindObjectOfType<XRSceneView>();
            GameObject part = s_application.DataModel.Entities.FirstOrDefault(p_entity => p_entity.Name == p_name)?.ScenePart;
            UniversalRaycastHit hit = new UniversalRaycastHit();
            foreach (MeshFilter mesh in view != null && view.Camera != null && part != null ? part.GetComponentsInChildren<MeshFilter>() : new MeshFilter[0])
            {
                int[] t = mesh.sharedMesh.triangles;
                Vector3[] v = mesh.sharedMesh.vertices;
                for (int i = 0; i + 2 < t.Length && hit.transform == null; i += 3)
                {
                    Vector3 pointer = view.Camera.WorldToScreenPoint(mesh.transform.TransformPoint((v[t[i]] + v[t[i + 1]] + v[t[i + 2]]) / 3));
                    UniversalRaycastHit first = Hit(view.Camera.ScreenPointToRay(pointer));
                    if (pointer.z <= 0 || !view.Camera.pixelRect.Contains(pointer) || first.transform == null || !first.transform.IsChildOf(part.transform)) continue;
                    PlayerLoop.MousePosition = pointer;
                    hit = first;
                }
            }
            if (hit.transform == null) { Debug.Log("[player] the 3D view shows no " + p_name); return; }
            ExecuteEvents.Execute(view.gameObject, new PointerEventData(EventSystem.current) { position = PlayerLoop.MousePosition }, ExecuteEvents.pointerEnterHandler);
            ToolsController tools = Object.FindObjectOfType<ToolsController>();
            MouseInteractions interactions = tools.GetMouseInteractions(tools.CurrentTool);
            foreach ((bool? pressed, InteractionAction action) in new[] { ((bool?)null, interactions.Hover), (true, interactions.Click), (false, interactions.Release) })
            {
                if (pressed != null) PlayerLoop.SetMouseButton(0, pressed.Value);
                PlayerLoop.Run(1);
                if (!action.CanDoAnyAction()) continue;
                action.OnAction();
                if (action.CanDoActionOnClosestHit()) action.OnActionOnClosestHit(hit);
                if (action.CanDoActionOnAllHits()) action.OnActionOnAllHits(new[] { hit });
                if (pressed == null) PlayerLoop.Run(30);
            }
        }

        /// <summary>The nearest triangle of the scene's drawn meshes that the ray meets: its object, point, normal and index.</summary>
        static UniversalRaycastHit Hit(Ray p_ray)
        {
            var hit = new UniversalRaycastHit { origin = p_ray.origin, direction = p_ray.direction };
            float nearest = float.PositiveInfinity;
            foreach (MeshFilter filter in Object.FindObjectsOfType<MeshFilter>().Where(p_filter => p_filter.sharedMesh != null && p_filter.GetComponent<Renderer>()?.enabled == true))
            {
                Vector3[] v = filter.sharedMesh.vertices.Select(filter.transform.TransformPoint).ToArray();
                int[] t = filter.sharedMesh.triangles;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 e1 = v[t[i + 1]] - v[t[i]], e2 = v[t[i + 2]] - v[t[i]], p = Vector3.Cross(p_ray.direction, e2), s = p_ray.origin - v[t[i]], q = Vector3.Cross(s, e1);
                    float det = Vector3.Dot(e1, p), u = Vector3.Dot(s, p) / det, w = Vector3.Dot(p_ray.direction, q) / det, d = Vector3.Dot(e2, q) / det;
                    if (Mathf.Abs(det) < 1e-9f || u < 0 || w < 0 || u + w > 1 || d <= 0 || d >= nearest) continue;
                    nearest = d;
                    hit = new UniversalRaycastHit { origin = p_ray.origin, direction = p_ray.direction, transform = filter.transform, collider = filter.GetComponent<Collider>(),
                        point = p_ray.GetPoint(d), normal = Vector3.Cross(e1, e2).normalized, distance = d, triangleIndex = i / 3, barycentricCoordinate = new Vector3(1 - u - w, u, w) };
                }
            }
            return hit;
        }
    }
}
