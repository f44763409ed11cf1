/*
 * Drives the scene hierarchy tree view: it binds each row to its entity's name, icon, theme, lock
 * state and group background, mirrors selection both ways between the tree and the application
 * data model, and handles keyboard or gamepad navigation. Awake registers the instance and sets
 * the model and selection controller, and Start wires model, selection, drag-drop and panel events
 * and builds the hierarchy, drag, drop and edition controllers before calling the base Start. Tree
 * selection is written into the data model's selection, whose change event repaints the
 * highlighted rows. Model resets rebuild the tree while keeping expanded rows and the scroll
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.UIControls;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using XRTwin.Data;

namespace XRTwin.UI
{
    public class HierarchyViewController : AbstractTreeViewController<SceneEntity>, ILockable
    {
        /// <summary>
        /// Theme key for the control color that supplies the ACTIVE and LOCKED selection tints.
        /// </summary>
        private const string SELECTION_COLOR = "custom_selection";

        [SerializeField] private XRApplication m_application;
        [SerializeField] private GameObject m_iconPreview;
        [SerializeField] private DragDropTarget m_dragDropTarget;
        [SerializeField] private DragMarker m_dragMarker;
        [SerializeField] private PanelOpening m_panelOpening;

        /// <summary>
        /// Set to true in Start and not changed here; context menus are only filled while it is
        /// true.
        /// </summary>
        private bool m_isDesign;
        private IRTE m_editor;
        private DragDrop m_dragDrop;
        /// <summary>
        /// Entity that ScrollIntoView brings into view; set to the first selected entity after a
        /// selection change or a reset.
        /// </summary>
        private Entity m_entityToFocus;
        private Repeater m_navigateRepeater;
        /// <summary>
        /// True between Lock and Unlock; makes every row render and behave as unavailable.
        /// </summary>
        private bool m_lock;
        /// <summary>
        /// Last stick or arrow value read in MoveSelection; the repeater callback reads it each
        /// time it fires.
        /// </summary>
        private Vector2 m_inputDirection;
        /// <summary>
        /// Non-null only while a vertical input is held; Update ticks it each frame.
        /// </summary>
        private Repeater m_repeater;
        /// <summary>
        /// Maps each grouped row delegate to the tree data of its group root, so an indent change
        /// on that root can resize every member row's group background.
        /// </summary>
        private readonly Dictionary<EntityItemDelegate, TreeViewData> m_groupData = new Dictionary<EntityItemDelegate, TreeViewData>();
        public bool Interactable
        {
            get
            {
                return m_treeView.interactable;
            }
            set
            {
                m_treeView.interactable = value;
            }
        }

        /// <summary>
        /// Sets Model and SelectionController before OnEnable runs, which skips its subscriptions
        /// while Model is null.
        /// </summary>
        private void Awake()
        {
            IOC.Register<HierarchyViewController>(this);
            Model = m_application.DataModel;
            SelectionController = new EntitySelectionController(m_treeView, m_application.Theme);
        }
        /// <summary>
        /// Subscriptions and controllers are set up before base.Start; the drag marker is
        /// registered and the editor handed to the data model only after it.
        /// </summary>
        protected override void Start()
        {
            
            m_editor = IOC.Resolve<IRTE>();
            m_application.DataModel.Selection.SelectionChanged += OnEntitiesSelectionChanged;
            Model.DataBound += OnDataBound;
            Model.DataRefreshed += OnDataRefreshed;
            Model.VisibilityChanged += OnDataRefreshed;
            Model.DataSwitched += OnDataSwitched;
            Model.NameChanged += OnNameChanged;

            // Passing the filter model lets HierarchyController refuse expansion while a filter is
            // active.
            Hierarchy = new HierarchyController(Model, m_treeView, m_application.DataModel.Filter);
            DragController = new TreeViewDragController(m_editor, m_treeView, m_application.DataModel, m_dragMarker);
            DropController = new TreeViewDropController<SceneEntity>(m_editor, Hierarchy, m_application.DataModel, m_dragMarker);
            EditionController = new BaseItemEditionController();


            SelectionController.ItemContextRequested += TryGetContextMenu;
            SelectionController.ItemDoubleClicked += OnItemDoubleClicked;
            m_dragDropTarget.DragEnterEvent += OnDragEnterEvent;
            m_dragDropTarget.DragLeaveEvent += OnDragLeaveEvent;

            m_panelOpening.PreviewOpened += OpenPreview;
            m_panelOpening.ContentOpened += OpenWindow;

            // The preview icon starts hidden until the panel raises PreviewOpened.
            m_iconPreview.SetActive(false);
            m_isDesign = true;
            
            base.Start();

            IOC.Register<DragMarker>(m_dragMarker);
            // Kept as the concrete DragDrop so OnDragEnterEvent can call ResetCursor on it.
            m_dragDrop = m_editor.DragDrop as DragDrop;
            m_application.DataModel.Editor = m_editor;
        }

        public void OnEnable()
        {
            if (Model != null)
            {
                Model.ModelUpdated += OnResetHierarchy;
                SelectionController.SelectionChanged += OnSelectionChanged;
            }
        }
        /// <summary>
        /// Mirrors OnEnable, so the reset and tree selection handlers only run while the component
        /// is enabled.
        /// </summary>
        public void OnDisable()
        {
            Model.ModelUpdated -= OnResetHierarchy;
            SelectionController.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// Detaches the handlers attached in Start; those from OnEnable are detached in OnDisable.
        /// </summary>
        protected override void OnDestroy()
        {
            m_application.DataModel.Selection.SelectionChanged -= OnEntitiesSelectionChanged;
            SelectionController.ItemContextRequested -= TryGetContextMenu;
            SelectionController.ItemDoubleClicked -= OnItemDoubleClicked;
            Model.DataSwitched -= OnDataSwitched;
            Model.DataBound -= OnDataBound;
            Model.DataRefreshed -= OnDataRefreshed;
            Model.VisibilityChanged -= OnDataRefreshed;
            Model.NameChanged -= OnNameChanged;

            m_dragDropTarget.DragEnterEvent -= OnDragEnterEvent;
            m_dragDropTarget.DragLeaveEvent -= OnDragLeaveEvent;
            
            m_panelOpening.PreviewOpened -= OpenPreview;
            m_panelOpening.ContentOpened -= OpenWindow;

            base.OnDestroy();
        }

        public void SelectNext()
        {
            m_treeView.SelectNext();
        }

        public void SelectPrevious()
        {
            m_treeView.SelectPrevious();
        }

        /// <summary>
        /// Right input: a collapsed selected row is expanded first; only a row that is already open
        /// moves the selection to its first child.
        /// </summary>
        public void ExpandOrGoDown()
        {
            if (!m_treeView.IsExpanded(m_treeView.SelectedItem))
            {
                m_treeView.Expand(m_treeView.SelectedItem);
                return;
            }

            m_treeView.SelectFirstChild();
        }

        /// <summary>
        /// Left input mirrors ExpandOrGoDown: an open row is collapsed, otherwise the selection
        /// moves to the parent.
        /// </summary>
        public void CollapseOrGoUp()
        {
            if (m_treeView.IsExpanded(m_treeView.SelectedItem))
            {
                m_treeView.Collapse(m_treeView.SelectedItem);
                return;
            }

            m_treeView.SelectParentInHierarchy();
        }
        
        /// <summary>
        /// Called by the input system with a Vector2. A nonzero vertical part starts a new
        /// Repeater, with negative y stepping to the next row and positive y to the previous one,
        /// and a zero y clears it; the horizontal part acts once per call. For example (0, -1)
        /// keeps selecting the next row until input returns to zero, and (1, 0) on a collapsed row
        /// expands it.
        /// </summary>
        public void MoveSelection(InputAction.CallbackContext p_context)
        {
            m_inputDirection = p_context.ReadValue<Vector2>();

            if (m_inputDirection.y != 0)
            {
                m_repeater = new Repeater(Time.time, 0, 0.4f, 0.05f, () =>
                {
                    if (m_inputDirection.y < 0)
                    {
                        SelectNext();
                    }
                    else
                    {
                        SelectPrevious();
                    }
                });
            }
            else
            {
                m_repeater = null;
            }

            // Horizontal moves need a selected row to expand, collapse or move from; the vertical
            // repeater is already set up before this check.
            if (m_treeView.SelectedItem == null)
            {
                return;
            }

            if (m_inputDirection.x > 0)
            {
                ExpandOrGoDown();   
            }
            else if (m_inputDirection.x < 0)
            {
                CollapseOrGoUp();
            }
        }

        /// <summary>
        /// Advances the held vertical navigation each frame using the current time.
        /// </summary>
        private void Update()
        {
            if (m_repeater != null)
            {
                m_repeater.Repeat(Time.time);
            }
        }

        /// <summary>
        /// Only additions (p_value true) are handled: the passed objects filtered to SceneEntity
        /// become the data model selection, the ancestors of each are expanded so it gets a row,
        /// and the first selected entity is scrolled into view. Expansion is skipped while the
        /// component is not active and enabled.
        /// </summary>
        private void OnSelectionChanged(IEnumerable p_objects, bool p_value)
        {
            if (p_value)
            {
                IEnumerable<SceneEntity> l_e = p_objects.OfType<SceneEntity>();
                m_application.DataModel.Selection.Entities = l_e;

                foreach (Entity entity in l_e)
                {
                    if (entity.HasParent && !entity.IsRoot && isActiveAndEnabled)
                    {
                        Expand(entity.Parent);
                    }
                }

                m_entityToFocus = m_application.DataModel.Selection.Entities.FirstOrDefault();
                ScrollIntoView();
            }
        }

        private void OnEntitiesSelectionChanged()
        {
            UpdateTreeViewUI();
        }

        /// <summary>
        /// Pushes the data model selection back into the tree and recolors its rows: rows the tree
        /// marks selected get the LOCKED tint when the view is locked or the entity is unavailable,
        /// otherwise ACTIVE, and the others have their highlight hidden. Entities without a
        /// realized row are skipped.
        /// </summary>
        private void UpdateTreeViewUI()
        {
            List<SceneEntity> l_selectedItems = m_application.DataModel.Selection.Entities.ToList();
            m_treeView.SelectedItems = l_selectedItems;

            UIStateColor l_stateColor = m_application.Theme.GetControlColor(SELECTION_COLOR);
            foreach (SceneEntity entity in l_selectedItems)
            {
                ITreeViewItem l_item = m_treeView.GetTreeViewItem(entity);
                if (l_item != null)
                {
                    if (l_item.IsSelected)
                    {
                        bool l_locked = m_lock || !EvaluateEntityState(entity);
                        l_item?.ItemDelegate.ShowSelection();
                        l_item?.ItemDelegate.SetSelectionColor(l_locked ? l_stateColor.GetColor(State.LOCKED) : l_stateColor.GetColor(State.ACTIVE));
                    }
                    else
                    {
                        l_item?.ItemDelegate.HideSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Expands from the top down by recursion: an unexpanded parent of a non-root item is
        /// expanded first, then the item itself if it has children. For A &gt; B &gt; C, Expand(C)
        /// expands A, then B, and C only if it has children.
        /// </summary>
        protected void Expand(Entity p_item)
        {
            Entity l_parent = p_item.Parent;
            if (l_parent != null)
            {
                if (!p_item.IsRoot)
                {
                    if (!m_treeView.IsExpanded(l_parent))
                    {
                        Expand(l_parent);
                    }
                }
            }

            if (p_item.HasChildren)
            {
                m_treeView.Expand(p_item);
            }
        }

        /// <summary>
        /// Snapshot of the expanded entities among the tree's current items, taken before a reset
        /// so they can be re-expanded after it; empty when the tree has no items.
        /// </summary>
        private Entity[] FetchExpanded()
        {
            if (m_treeView.Items == null)
            {
                return new Entity[0];
            }

            return m_treeView.Items.OfType<Entity>().Where(p_child => m_treeView.IsExpanded(p_child)).ToArray();
        }

        private void OnItemDoubleClicked(object p_obj)
        {
            // A double-click runs the application's focus command.
            m_application.OnExecuteCommand("focus");
        }
        /// <summary>
        /// Lock and Unlock only change the flag and dragging; rows pick up the new state on their
        /// next bind, refresh or selection repaint.
        /// </summary>
        public void Lock()
        {
            m_lock = true;
            m_treeView.CanDrag = false;
        }

        public void Unlock()
        {
            m_lock = false;
            m_treeView.CanDrag = true;
        }

        /// <summary>
        /// Entering the drop target shows the drag marker and restores the normal cursor; leaving
        /// it shows the invalid-drag cursor and hides the marker along with its message.
        /// </summary>
        private void OnDragEnterEvent(PointerEventData p_pointerEventData)
        {
            m_dragMarker.SetEnabled(true);
            m_dragDrop.ResetCursor();
        }
        private void OnDragLeaveEvent(PointerEventData p_pointerEventData)
        {
            m_editor.DragDrop.SetCursor(Battlehub.Utils.KnownCursor.InvalidDrag);
            m_dragMarker.SetEnabled(false);
            m_dragMarker.ClearMessage();
        }
        /// <summary>
        /// The model fills the menu list only while m_isDesign is true; otherwise the list is left
        /// as given.
        /// </summary>
        private void TryGetContextMenu(object p_object, List<IMenuItem> p_menuInfo)
        {
            if (m_isDesign)
            {
                Model.GetContextMenu(p_object, p_menuInfo);
            }
        }
        /// <summary>
        /// Sets every visual property of the row on each bind, including its group mapping, so a
        /// delegate bound earlier to another entity carries nothing over.
        /// </summary>
        private void OnDataBound(Entity p_entity, IItemDelegate p_itemDelegate)
        {
            EntityItemDelegate l_entityDelegate = p_itemDelegate as EntityItemDelegate;
            l_entityDelegate.SetLabel(p_entity.Name);
            l_entityDelegate.SetIcon(m_application.IconLibrary.FetchHierarchy(p_entity.Icon).enabled);
            l_entityDelegate.Control.RegisterAppearance(m_application.UIAppearance);
            l_entityDelegate.Control.ApplyTheme(m_application.Theme);
            l_entityDelegate.UseIndentation = !m_application.DataModel.Filter.IsActive;

            // Available means visible, and for scenario entities also that scenario building is
            // available; the lock flag then disables the control even for an available entity.
            bool l_entityAvailable = EvaluateEntityState(p_entity);
            bool l_availableSelectable = !m_lock & l_entityAvailable;
            l_entityDelegate.Control.SetState(l_availableSelectable);

            ConfigureChangeButton(l_entityDelegate, p_entity);

            UIStateColor l_stateColor = m_application.Theme.GetControlColor(SELECTION_COLOR);
            // Unlike UpdateTreeViewUI, the tint here depends only on availability, not on m_lock.
            l_entityDelegate.SetSelectionColor(l_entityAvailable ? l_stateColor.GetColor(State.ACTIVE) : l_stateColor.GetColor(State.LOCKED));

            if (m_application.DataModel.Selection.Entities.Contains(p_entity))
            {
                p_itemDelegate.ShowSelection();
            }
            else
            {
                p_itemDelegate.HideSelection();
            }

            // The state icon is shown for hidden entities and hidden for visible ones.
            if (p_entity.IsVisible)
            {
                l_entityDelegate.DisableStateIcon();
            }
            else
            {
                l_entityDelegate.EnableStateIcon();
            }
            // IsGrouped follows the entity's IsCombined flag, while IsParentGroup is set when the
            // entity itself has the COMBINED feature.
            l_entityDelegate.IsGrouped = p_entity.IsCombined;
            l_entityDelegate.IsParentGroup = p_entity.HasFeature(Feature.COMBINED);
            l_entityDelegate.IsEnabled = !m_lock && l_entityAvailable;

            bool l_selected = m_application.DataModel.Selection.Entities.Contains(p_entity);
            // The old mapping is dropped before any new one is added, so a rebound delegate never
            // keeps its previous group.
            m_groupData.Remove(l_entityDelegate);
            if (l_entityDelegate.IsGrouped || l_entityDelegate.IsParentGroup)
            {
                // Group members that are not the group root have their control state turned off,
                // whatever availability decided above.
                if (!l_entityDelegate.IsParentGroup)
                {
                    l_entityDelegate.Control.SetState(false);
                }
                TreeViewData l_controlData = GetParentGoupData(p_entity);
                if (l_controlData != null)
                {
                    // The background width follows the group root's indent. Each row is mapped to
                    // its current group only, with one handler per group.
                    m_groupData[l_entityDelegate] = l_controlData;
                    l_controlData.IndentUpdated -= OnGroupIndentUpdated;
                    l_controlData.IndentUpdated += OnGroupIndentUpdated;
                    l_entityDelegate.RefreshGrpBackgroundSize(l_controlData.Indent);
                }
                
                // The group background color follows whether this entity is in the data model
                // selection.
                l_entityDelegate.RefreshGrpBackgroundColor(l_selected);

                l_entityDelegate.ShowGrpBackground();
            }
            else
            {
                l_entityDelegate.HideGrpBackground();
            }
        }

        /// <summary>
        /// Resizes the group background of every row currently mapped to the tree data whose indent
        /// changed.
        /// </summary>
        private void OnGroupIndentUpdated(TreeViewData p_treeViewData)
        {
            foreach (KeyValuePair<EntityItemDelegate, TreeViewData> l_pair in m_groupData)
            {
                if (l_pair.Value == p_treeViewData)
                {
                    l_pair.Key.RefreshGrpBackgroundSize(p_treeViewData.Indent);
                }
            }
        }

        /// <summary>
        /// Checks the entity itself, then its ancestors in the order GetAllParents returns them,
        /// and returns the tree data of the first one that has the COMBINED feature and has tree
        /// data. A group root therefore maps to its own data, and null comes back when none
        /// qualifies.
        /// </summary>
        private TreeViewData GetParentGoupData(Entity p_entity)
        {
            List<Entity> l_parents = new List<Entity>(p_entity.GetAllParents());
            l_parents.Insert(0, p_entity);

            foreach (Entity l_parent in l_parents)
            {
                if (l_parent.HasFeature(Feature.COMBINED))
                {
                    TreeViewData l_data = m_treeView.GetTreeViewData(l_parent);
                    if (l_data != null)
                    {
                        return l_data;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A SCENARIO entity is available only when it is visible and scenario building is
        /// available; any other entity only needs to be visible.
        /// </summary>
        private bool EvaluateEntityState(Entity p_entity)
        {
            if (p_entity.EntityType == EntityType.SCENARIO)
            {
                return m_application.FeatureRegistry.IsFeatureAvailable(AppLogic.FeatureRegistry.Feature.BUILD_SCENARIO) && p_entity.IsVisible;
            }

            return p_entity.IsVisible;
        }
        /// <summary>
        /// Environment, player and scenario rows get a configured change button that runs the
        /// matching application command. A scenario without the feature gets the button with no
        /// action and a licence message instead. Other entity types pass no action, false and empty
        /// text.
        /// </summary>
        private void ConfigureChangeButton(EntityItemDelegate p_itemDelegate, Entity p_entity)
        {
            Action l_method = null;
            bool l_config = false;
            string l_text = string.Empty;
            switch (p_entity.EntityType)
            {
                case EntityType.ENVIRONMENT:
                    l_config = true;
                    l_method = () => m_application.OnExecuteCommand("environment");
                    break;
                case EntityType.PLAYER:
                    l_config = true;
                    l_method = () => m_application.OnExecuteCommand("player");
                    break;
                case EntityType.SCENARIO:
                    l_config = true;
                    if (m_application.FeatureRegistry.IsFeatureAvailable(AppLogic.FeatureRegistry.Feature.BUILD_SCENARIO))
                    {
                        l_method = () => m_application.OnExecuteCommand("scenario");
                    }
                    else
                    {
                        l_text = "Upgrade your licence to access this feature";
                    }
                    break;
                default:
                    break;
            }
            p_itemDelegate.InitChangeButton(l_method, l_config, l_text);
        }
        /// <summary>
        /// Restyles the already realized rows of the given entities: icon, indentation,
        /// availability, change button, selection tint and state icon, leaving labels and group
        /// backgrounds as they are. It serves both data refreshes and visibility changes; entities
        /// without a row get their state on their next bind.
        /// </summary>
        private void OnDataRefreshed(IEnumerable<Entity> p_entities)
        {
            UIStateColor l_stateColor = m_application.Theme.GetControlColor(SELECTION_COLOR);
            foreach (Entity entity in p_entities)
            {
                ITreeViewItem l_item = m_treeView.GetTreeViewItem(entity);
                if (l_item != null)
                {
                    EntityItemDelegate l_entityItemDelegate = l_item.ItemDelegate as EntityItemDelegate;
                    l_entityItemDelegate.UseIndentation = !m_application.DataModel.Filter.IsActive;
                    l_entityItemDelegate?.SetIcon(m_application.IconLibrary.FetchHierarchy(entity.Icon).enabled);
                    bool l_entityAvailable = EvaluateEntityState(entity);
                    l_entityItemDelegate.IsEnabled = !m_lock && l_entityAvailable;
                    l_entityItemDelegate.Control.SetState(!m_lock & l_entityAvailable);
                    ConfigureChangeButton(l_entityItemDelegate, entity);

                    l_entityItemDelegate?.SetSelectionColor(l_entityAvailable ? l_stateColor.GetColor(State.ACTIVE) : l_stateColor.GetColor(State.LOCKED));

                    if (entity.IsVisible)
                    {
                        l_entityItemDelegate?.DisableStateIcon();
                    }
                    else
                    {
                        l_entityItemDelegate?.EnableStateIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Handles one entity replacing another: the tree is rebuilt, the new entity is expanded if
        /// the old one was, and the row now found for the old entity is restyled from the new
        /// entity's data. The expanded state is read before ResetHierarchyItems rebuilds the tree.
        /// </summary>
        private void OnDataSwitched(Entity p_oldEntity, Entity p_newEntity)
        {
            bool l_expanded = m_treeView.IsExpanded(p_oldEntity);

            ResetHierarchyItems();
            if (l_expanded)
            {
                Expand(p_newEntity);
            }

            UIStateColor l_stateColor = m_application.Theme.GetControlColor(SELECTION_COLOR);
            ITreeViewItem l_item = m_treeView.GetTreeViewItem(p_oldEntity);
            if (l_item == null)
            {
                return;
            }
            EntityItemDelegate l_entityItemDelegate = l_item.ItemDelegate as EntityItemDelegate;
            l_entityItemDelegate.UseIndentation = !m_application.DataModel.Filter.IsActive;
            l_entityItemDelegate?.SetIcon(m_application.IconLibrary.FetchHierarchy(p_newEntity.Icon).enabled);
            bool l_entityAvailable = EvaluateEntityState(p_newEntity);
            l_entityItemDelegate.IsEnabled = !m_lock && l_entityAvailable;
            l_entityItemDelegate.Control.SetState(!m_lock && l_entityAvailable);
            ConfigureChangeButton(l_entityItemDelegate, p_newEntity);

            l_entityItemDelegate?.SetSelectionColor(l_entityAvailable ? l_stateColor.GetColor(State.ACTIVE) : l_stateColor.GetColor(State.LOCKED));

            if (p_newEntity.IsVisible)
            {
                l_entityItemDelegate?.DisableStateIcon();
            }
            else
            {
                l_entityItemDelegate?.EnableStateIcon();
            }

        }
        /// <summary>
        /// Sets the new name on the rows of the selected entities; the loop returns at the first
        /// selected entity without a realized row, so later ones keep their label until rebound.
        /// </summary>
        private void OnNameChanged(string p_name)
        {
            foreach (Entity entity in m_application.DataModel.Selection.Entities)
            {
                ITreeViewItem l_item = m_treeView.GetTreeViewItem(entity);
                if (l_item == null)
                {
                    return;
                }
                l_item.ItemDelegate.SetLabel(p_name);
            }
        }
        /// <summary>
        /// Rebuilds the tree while keeping the user's view: the scroll index and expanded entities
        /// are captured, the hierarchy is reset, those entities are re-expanded, and the index is
        /// restored but capped so the last page stays full. For example with 50 items, 10 visible
        /// and a saved index of 45, the index becomes min(40, 45) = 40.
        /// </summary>
        private void ResetHierarchyItems()
        {
            VirtualizingScrollRect l_scroll = m_treeView.GetComponent<VirtualizingScrollRect>();
            int l_index = l_scroll.RoundedIndex;

            Entity[] l_entities = FetchExpanded();
            Hierarchy.Reset();

            foreach (Entity entity in l_entities)
            {
                Expand(entity);
            }

            int l_indexToSet = Mathf.Min(l_scroll.ItemsCount - l_scroll.VisibleItemsCount, l_index);
            l_scroll.RoundedIndex = l_indexToSet;
        }
        /// <summary>
        /// After the rebuild the tree selection is set from the data model and the first selected
        /// entity is scrolled to.
        /// </summary>
        private void OnResetHierarchy()
        {
            ResetHierarchyItems();
            m_treeView.SelectedItems = m_application.DataModel.Selection.Entities;
            m_entityToFocus = m_application.DataModel.Selection.Entities.FirstOrDefault();
            ScrollIntoView();
        }

        /// <summary>
        /// Scrolls only when the focus entity has tree data but no realized row; nothing happens
        /// for a null entity, for one absent from the tree, or for one whose row is already
        /// realized.
        /// </summary>
        private void ScrollIntoView()
        {
            if (m_entityToFocus == null)
            {
                return;
            }

            if (m_treeView.GetTreeViewData(m_entityToFocus) == null)
            {
                return;
            }

            if (m_treeView.GetTreeViewItem(m_entityToFocus) == null)
            {
                m_treeView.ScrollIntoView(m_entityToFocus);
            }
        }

        private void OpenPreview(object p_context) 
        {
            m_iconPreview.SetActive(true);
        }

        /// <summary>
        /// Opening the window content hides the preview, and the tree is rebuilt only when the data
        /// model holds at least one entity.
        /// </summary>
        private void OpenWindow(object p_context)
        {
            m_iconPreview.SetActive(false);

            if (m_application.DataModel.Entities.Any())
            {
                OnResetHierarchy();
            }
        }
    }
}
