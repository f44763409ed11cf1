/*
 * Builds the inspector panel for the current selection by instantiating one editor prefab per
 * matching feature from a feature-to-editor map. Selection changes, feature updates, model updates
 * and panel opening all trigger CreateEditor, which tears down the old views and rebuilds header,
 * feature editors, a combined read-only notice and the add-component button. It then activates
 * each editor with its index and a lock state. The first selected entity acts as the emitter: its
 * manager's visibility event re-locks or unlocks the editors. Tab-like navigation cycles through
 * the input fields collected while building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine.EventSystems;
using XRTwin.Utilities;
using UnityEngine.UI;
using XRTwin.Data;
using GARTATRO.XRSuite.UI;
using Component = UnityEngine.Component;

namespace XRTwin.UI.Inspector
{
    public class InspectorView : RuntimeWindow, ILockable, ICommandHandler
    {
        private const string NAVIGATE_SELECTION_CMD = "navigate";

        [SerializeField] private GameObject m_iconPreview;
        [SerializeField] private GameObject m_iconNoSelection;
        [SerializeField] private GameObject m_content;
        [SerializeField] private Transform m_panelHeaderTransform;
        [SerializeField] private Transform m_otherPanel;
        [SerializeField] private ScrollRect m_scrollView;
        [SerializeField] private AddComponentButton m_addComponentButton;
        [SerializeField] private XRApplication m_application;

        [SerializeField] private FeatureEditorMap m_featureEditorMap;

        [SerializeField] private GameObject m_inspectorHeader;
        [SerializeField] private GameObject m_separator;

        [SerializeField] private GARTATRO.XRSuite.UI.PanelOpening m_panelOpening;

        [SerializeField] private CombinedComponent m_combinedReadOnlyPrefab;

        [SerializeField] private List<UIControl> m_controls;

        /// <summary>
        /// Filled in Start from the map. CreateEditor walks m_order for a single selection and
        /// m_multiples, the entries allowing multiple entities, otherwise.
        /// </summary>
        private List<FeatureEditorMap.FeatureEditor> m_order;
        private List<FeatureEditorMap.FeatureEditor> m_multiples;
        /// <summary>
        /// Editors created by CreateEditorView, in creation order. ActivateEditors and
        /// OnVisibilityChanged drive them, and DestroyEditor empties the list.
        /// </summary>
        private List<InspectorEditor> m_editors;
        /// <summary>
        /// First selected entity. Its manager's EntitiesVisibilityChanged is subscribed while it is
        /// set.
        /// </summary>
        private Entity m_emitter;
        private bool m_isLocked;

        /// <summary>
        /// Sum of the rect heights of views created by the last CreateEditor. OnFeaturesUpdated
        /// compares it before and after a rebuild.
        /// </summary>
        private float m_size = 0;

        /// <summary>
        /// Input fields of all created views, in creation order. SelectNextSelectable cycles
        /// through them.
        /// </summary>
        private List<Selectable> m_inspectorSelectables;

        public string[] Commands
        {
            // Exposes the single navigate command that Execute handles.
            get { return new string[] { NAVIGATE_SELECTION_CMD }; }
        }

        protected override void AwakeOverride()
        {
            WindowType = RuntimeWindowType.Inspector;

            // Opening the panel shows the preview icon first. When its content opens, the editors
            // are rebuilt and the mode argument is applied.
            m_panelOpening.PreviewOpened += ShowPreview;
            m_panelOpening.ContentOpened += CreateEditorAndApplyMode;

            UIControl.InitControls(m_controls, m_application.UIAppearance);

            m_inspectorSelectables = new List<Selectable>();

            base.AwakeOverride();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            m_application.RegisterHandler(this);
            m_application.DataModel.Selection.SelectionChanged += OnSelectionChanged;
            m_application.DataModel.FeaturesUpdated += OnFeaturesUpdated;
            m_application.DataModel.ModelUpdated += CreateEditor;

            // Keeps an existing list on re-enable. Start replaces it with a fresh one.
            m_editors ??= new List<InspectorEditor>();

            // The no-selection icon and the content are kept mutually exclusive.
            m_iconNoSelection.SetActive(!m_application.DataModel.Selection.Entities.Any());
            m_content.SetActive(!m_iconNoSelection.activeSelf);

            // Attaches an emitter only when none is held; OnDisable releases it.
            if (m_emitter == null && m_application.DataModel.Selection.Entities.Any())
            {
                InitEmitter();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            m_application.DataModel.Selection.SelectionChanged -= OnSelectionChanged;
            m_application.DataModel.FeaturesUpdated -= OnFeaturesUpdated;
            m_application.DataModel.ModelUpdated -= CreateEditor;
            ResetEmitter();

            m_application.UnregisterHandler(this);
        }

        protected void Start()
        {
            m_editors = new List<InspectorEditor>();
            // Keeps the map's order, which decides the top-to-bottom order of the feature editors.
            m_order = m_featureEditorMap.Map.ToList();
            m_multiples = m_featureEditorMap.Map.Where(p_map => p_map.m_allowMultiple).ToList();

            CreateEditor();
        }

        protected override void OnDestroyOverride()
        {
            base.OnDestroyOverride();

            m_application.DataModel.Selection.SelectionChanged -= OnSelectionChanged;
            m_application.DataModel.FeaturesUpdated -= OnFeaturesUpdated;
            m_panelOpening.PreviewOpened -= ShowPreview;
            m_panelOpening.ContentOpened -= CreateEditorAndApplyMode;
        }

        public void Lock()
        {
            m_isLocked = true;
        }

        public void Unlock()
        {
            m_isLocked = false;
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            return true;
        }

        public void Execute(string p_cmd)
        {
            if (p_cmd == NAVIGATE_SELECTION_CMD) SelectNextSelectable();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            var editor = IOC.Resolve<IRTE>();
            // Clears the editor's dirty flag on deactivation, but only while something is
            // selected.
            if (editor.IsDirty && m_application.DataModel.Selection.Entities.Any())
                editor.IsDirty = false;
        }

        private void DestroyEditor()
        {
            foreach (var m_editor in m_editors)
            {
                // Editors are deactivated before their views are destroyed and the list is
                // cleared.
                m_editor.DeactivateEditor();
            }

            m_editors.Clear();

            // Destroys every child of both panels, separators included. Unity's Destroy takes
            // effect at the end of the frame.
            foreach (Transform t in m_panelHeaderTransform)
            {
                Destroy(t.gameObject);
            }

            foreach (Transform t in m_otherPanel)
            {
                Destroy(t.gameObject);
            }

            if (m_addComponentButton.gameObject != null)
            {
                m_addComponentButton.gameObject.SetActive(false);
            }

            // Stops navigation from reaching fields of destroyed views.
            m_inspectorSelectables.Clear();
        }

        private void CreateEditorAndApplyMode(object p_applicationMode)
        {
            CreateEditor();
            foreach (var editor in m_editors)
            {
                // The mode is applied only when the argument is an XRApplicationMode; otherwise
                // the editors are just rebuilt.
                if (p_applicationMode is XRApplicationMode mode)
                {
                    editor.ApplyMode(mode);
                }
            }
        }

        private void CreateEditor()
        {
            // The height total restarts because every view is recreated below.
            m_size = 0;
            DestroyEditor();

            // Reuses the selection's list when it already is a List<SceneEntity>.
            var entities = m_application.DataModel.Selection.Entities as List<SceneEntity> ??
                           m_application.DataModel.Selection.Entities.ToList();

            m_iconPreview.SetActive(false);

            // If any entity cannot be inspected, the panel stays empty after teardown, without
            // even a header. An empty selection passes this check.
            if (!entities.All(p_entity => p_entity.HierarchyConfiguration.canInspect))
            {
                return;
            }

            // The header goes into the header panel. With an empty selection it is the only view,
            // and it is not activated.
            var editor = CreateEditorView(m_inspectorHeader, true);
            m_size += editor.GetComponent<RectTransform>().rect.height;

            if (entities.Any())
            {
                bool multipleEntities = entities.Count() > 1;
                var featuresAndTypeIdentifiers = GetFeatures(entities);

                // With two or more entities only the map entries that allow multiples are
                // considered.
                foreach (var entry in multipleEntities ? m_multiples : m_order)
                {
                    var toActivate =
                        ShouldCreateEditor(featuresAndTypeIdentifiers, entry); // how many editors to create.

                    if (toActivate <= 0)
                    {
                        continue;
                    }

                    // Entries whose required features are not available are skipped and logged.
                    if (!m_application.FeatureRegistry.AreFeaturesAvailable(entry.m_requiredFeatures))
                    {
                        Debug.Log(
                            $"[{GetType().Name}] Filtered editor {entry.m_feature} because required features {entry.m_requiredFeatures} is not met");
                        continue;
                    }

                    if (multipleEntities)
                    {
                        // With several entities, only the first player entity's first device decides
                        // whether the device editor appears.
                        if (entry.m_feature == Feature.DEVICE)
                        {
                            var tempPlayer = entities.OfType<PlayerEntity>().FirstOrDefault();
                            if (tempPlayer != null && !CheckCanEditDevice(tempPlayer, 0))
                            {
                                continue;
                            }
                        }

                        // A multiple selection gets at most one view per entry, always with index
                        // 0.
                        editor = CreateEditorView(entry.m_editor, entry.m_feature == Feature.TRANSFORM);

                        m_size += editor.GetComponent<RectTransform>().rect.height;
                    }
                    else
                    {
                        // A single selection gets one view per matching feature pair. The loop
                        // index becomes the editor's Index, so each editor knows which feature
                        // instance it shows.
                        for (int index = 0; index < toActivate; index++)
                        {
                            if (entry.m_feature == Feature.DEVICE)
                            {
                                // Each index is checked against the same position in the player's
                                // DeviceHandler.
                                var tempPlayer = entities[0] as PlayerEntity;
                                if (!CheckCanEditDevice(tempPlayer, index))
                                {
                                    continue;
                                }
                            }

                            editor = CreateEditorView(entry.m_editor, entry.m_feature == Feature.TRANSFORM, index);
                            m_size += editor.GetComponent<RectTransform>().rect.height;
                        }
                    }
                }

                // Combined entities get a read-only notice. Only a single combined entity names
                // its nearest combined ancestor.
                var entitiesCombined = entities.Where(p_entity => p_entity.IsCombined).ToList();
                if (entitiesCombined.Any())
                {
                    var go = Instantiate(m_combinedReadOnlyPrefab, m_otherPanel.transform);
                    if (entitiesCombined.Count == 1)
                    {
                        string combinedParentName = GetCombinedParent(entitiesCombined[0]).Name;
                        go.SetTextSingleNodeName(combinedParentName);
                    }
                }

                UpdateAddComponentRoot();

                // Editors start locked when the panel is locked or when any selected entity is
                // hidden or combined.
                bool lockStatus = (m_isLocked || entities.Count(p_entity => !p_entity.IsVisible) > 0 ||
                                   entities.Any(p_entity => p_entity.IsCombined));
                ActivateEditors(lockStatus);
            }

            m_application.ApplyUiAppearance(transform);
        }

        private bool CheckCanEditDevice(PlayerEntity p_entity, int p_index)
        {
            // Device types missing from the switch stay editable.
            var deviceType = p_entity.DeviceHandler[p_index].Type;
            var isAvailable = true;
            switch (deviceType)
            {
                case DeviceController.ManipulatorType.SPACEMOUSE:
                    isAvailable =
                        m_application.FeatureRegistry.IsFeatureAvailable(
                            AppLogic.FeatureRegistry.Feature.EDIT_SPACEMOUSE);
                    break;
                case DeviceController.ManipulatorType.VIVE_TRACKER:
                    isAvailable =
                        m_application.FeatureRegistry.IsFeatureAvailable(
                            AppLogic.FeatureRegistry.Feature.EDIT_VIVETRACKER);
                    break;
                case DeviceController.ManipulatorType.VIRTUOSE:
                    isAvailable =
                        m_application.FeatureRegistry.IsFeatureAvailable(
                            AppLogic.FeatureRegistry.Feature.EDIT_VIRTUOSE);
                    break;
            }

            return isAvailable;
        }

        private int ShouldCreateEditor(IEnumerable<Tuple<Feature, EntityType>> p_identifiers,
            FeatureEditorMap.FeatureEditor p_editorId)
        {
            int quantity = 0;

            foreach (var t in p_identifiers)
            {
                // Counts the feature/type pairs whose feature equals the entry's and whose type
                // bits all lie in the entry's entity-type mask. For example, one entity listing
                // the same feature twice with a type inside the mask yields 2. A type outside the
                // mask yields 0.
                if (t.Item1 == p_editorId.m_feature &&
                    (p_editorId.m_entityType & t.Item2) == t.Item2)
                {
                    quantity++;
                }
            }

            return quantity;
        }

        private void ActivateEditors(bool p_isLocked)
        {
            foreach (var editor in m_editors)
            {
                // Every editor receives the whole selection plus its own index.
                editor.ActivateEditor(m_application.DataModel.Selection.Entities, editor.Index);
                editor.SetRestrictedMode(p_isLocked);
            }

            // When locked, active controls are also switched off. Nothing here switches them back
            // on; OnVisibilityChanged does that.
            if (p_isLocked)
            {
                foreach (var control in m_controls)
                {
                    if (control.gameObject.activeSelf)
                    {
                        control.SetState(false);
                    }
                }
            }
        }

        private void UpdateAddComponentRoot()
        {
            // Evaluate decides whether the button shows at all and which features it concerns.
            if (m_featureEditorMap.Evaluate(m_application.DataModel.Selection.Entities, out var features))
            {
                m_addComponentButton.gameObject.SetActive(true);

                var cmd = GetCmd(features);

                Action cbk = () => { m_application.OnExecuteCommand(cmd); };

                // Capitalises only the first letter; for example "physics" becomes "Physics". The
                // result is used for the "Add Physics" label and the icon lookup.
                string displayName = char.ToUpper(cmd[0]) + cmd.Substring(1).ToLower();
                var icon = m_application.IconLibrary.FetchHierarchy(displayName).enabled;
                m_addComponentButton.ConfigureButton("Add " + displayName, icon, cbk);

                // The validation result goes to the button, together with an upgrade message when
                // it is false.
                bool validate = m_application.ValidateCommand(cmd);

                m_addComponentButton.SetRestrictedMode(validate,
                    validate ? string.Empty : "Upgrade your licence to access this feature");
            }
            else
            {
                m_addComponentButton.gameObject.SetActive(false);
            }
        }

        private GameObject CreateEditorView(GameObject p_prefab, bool p_isHeaderOrTransform, int p_index = 0)
        {
            GameObject view;
            // The header and the transform editor go to the header panel, the rest to the lower
            // panel. Each view is followed by a separator.
            if (p_isHeaderOrTransform)
            {
                view = Instantiate(p_prefab, m_panelHeaderTransform);
                _ = Instantiate(m_separator, m_panelHeaderTransform, false);
            }
            else
            {
                view = Instantiate(p_prefab, m_otherPanel);
                _ = Instantiate(m_separator, m_otherPanel, false);
            }

            // Only views that carry an InspectorEditor are tracked for activation.
            var editor = view.GetComponent<InspectorEditor>();
            if (editor != null)
            {
                editor.Index = p_index;
                m_editors.Add(editor);
            }

            // Inactive fields are included, so the navigation order matches creation order.
            m_inspectorSelectables.AddRange(view.GetComponentsInChildren<TMP_InputField>(true));
            return view;
        }

        private void InitEmitter()
        {
            m_emitter = m_application.DataModel.Selection.Entities.First();
            m_emitter.Manager.EntitiesVisibilityChanged += OnVisibilityChanged;
        }

        private void ResetEmitter()
        {
            if (m_emitter != null)
            {
                m_emitter.Manager.EntitiesVisibilityChanged -= OnVisibilityChanged;
                m_emitter = null;
            }
        }

        private void OnSelectionChanged()
        {
            ResetEmitter();

            if (m_application.DataModel.Selection.Entities.Any())
            {
                m_iconNoSelection.SetActive(false);
                m_content.SetActive(!m_iconNoSelection.activeSelf);
                InitEmitter();
                CreateEditor();
            }
            else
            {
                m_iconNoSelection.SetActive(true);
                m_content.SetActive(!m_iconNoSelection.activeSelf);
            }
        }

        private void OnVisibilityChanged(IEnumerable<SceneEntity> p_event)
        {
            // Reacts only when the event includes the first selected entity. Changes to other
            // entities are ignored.
            var emitter = p_event.FirstOrDefault(p_entity => m_emitter == p_entity);

            if (emitter == null)
            {
                return;
            }

            if (emitter.IsVisible)
            {
                var entities = m_application.DataModel.Selection.Entities;
                // Unlike CreateEditor, this also keeps editors locked outside design mode.
                bool isLocked = m_application.CurrentMode != XRApplicationMode.DESIGN || m_isLocked ||
                                entities.Any(p_entity => !p_entity.IsVisible || p_entity.IsCombined);
                m_editors.ForEach(p_editor =>
                {
                    // Reactivates each editor with its own index.
                    p_editor.ActivateEditor(entities, p_editor.Index);
                    // Becoming visible unlocks editing only in design mode, and only when no panel,
                    // hidden or combined lock holds.
                    p_editor.SetRestrictedMode(isLocked);
                });


                if (!isLocked)
                {
                    foreach (var control in m_controls)
                    {
                        if (control.gameObject.activeSelf)
                        {
                            control.SetState(true);
                        }
                    }
                }
            }
            else
            {
                // A hidden emitter locks every editor and turns off every active control, whatever
                // the mode.
                m_editors.ForEach(p_editor => p_editor.SetRestrictedMode(true));
                foreach (var control in m_controls)
                {
                    if (control.gameObject.activeSelf)
                    {
                        control.SetState(false);
                    }
                }
            }
        }

        private void OnFeaturesUpdated()
        {
            // For example, a rebuild that shrinks the total from 600 to 450 resets the scroll to
            // normalized (0,0). A rebuild that grows it keeps the position.
            var height = m_size;
            CreateEditor();
            m_scrollView.content.RefreshContentFitter();

            if (m_size < height) m_scrollView.normalizedPosition = new Vector2(0, 0);
        }

        private string GetCmd(IEnumerable<Feature> p_features)
        {
            string cmd = string.Empty;
            // Only the first feature decides the command: PHYSICS gives "physics", ACTUATOR gives
            // "actuator" and USER gives "device". Any other feature leaves the string empty.
            switch (p_features.First())
            {
                case Feature.PHYSICS:
                    cmd = "physics";
                    break;
                case Feature.ACTUATOR:
                    cmd = "actuator";
                    break;
                case Feature.USER:
                    cmd = "device";
                    break;
            }

            return cmd;
        }

        private static List<Tuple<Feature, EntityType>> GetFeatures(
            List<SceneEntity> p_entities)
        {
            List<Tuple<Feature, EntityType>> features = new();

            // Produces one pair per feature of each entity, tagged with that entity's type, so
            // duplicates count separately.
            foreach (var entity in p_entities)
            {
                foreach (var f in entity.FeaturesTypes)
                {
                    features.Add(new Tuple<Feature, EntityType>(f, entity.EntityType));
                }
            }

            return features;
        }

        private void ShowPreview(object p_context)
        {
            m_iconPreview.SetActive(true);
        }

        private Entity GetCombinedParent(Entity p_entity)
        {
            // Walks up the parents to the first one with the COMBINED feature. It throws if the
            // entity is not combined or if the chain ends before such a parent is found.
            if (!p_entity.IsCombined)
            {
                throw new Exception();
            }

            if (p_entity.Parent == null)
            {
                throw new Exception();
            }

            if (p_entity.Parent.HasFeature(Feature.COMBINED))
            {
                return p_entity.Parent;
            }

            return GetCombinedParent(p_entity.Parent);
        }

        private void SelectNextSelectable()
        {
            var current = EventSystem.current.currentSelectedGameObject;
            if (current != null)
            {
                var selectable = current.GetComponent<Selectable>();
                if (selectable != null)
                {
                    int i = m_inspectorSelectables.IndexOf(selectable);
                    if (i != -1)
                    {
                        // Wraps around the list, skipping non-interactable or inactive fields. For
                        // example, with three fields and the current one at index 2, the search
                        // starts at 0. Nothing happens when the selected object is not one of the
                        // collected fields.
                        int next = (i + 1) % m_inspectorSelectables.Count;
                        while (!(m_inspectorSelectables[next].interactable &&
                                 m_inspectorSelectables[next].gameObject.activeInHierarchy))
                        {
                            next = (next + 1) % m_inspectorSelectables.Count;
                        }

                        m_inspectorSelectables[next].Select();
                    }
                }
            }
        }
    }
}
