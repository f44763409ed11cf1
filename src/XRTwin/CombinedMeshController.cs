/*
 * Merges a scene entity's hierarchy into one optimized combined mesh and splits it back again. It
 * works both as a menu command handler and as the grouping and uncombine callback installed on the
 * data model managers. A merge runs as a coroutine: it reparents the entity's scene part under a
 * new anchor object, steps the combine enumerator while feeding a progress dialog, then wraps the
 * result in a new group entity that carries the COMBINED feature and paired entity-id and
 * submesh-index lists. An unmerge hands the scene part back to the original child, restores
 * rigidbody physics data and destroys the group. The optimize command first fills the shared
 * m_lastSoughtCombinables and shows counts in a dialog; on OK it merges those entities one after
 * another under a single progress dialog, held in m_progressDialog, which every progress update
 * needs open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tools;
using UnityEngine;
using xde.unity.combinedmesh;
using RalmeTor.Core;
using Assert = UnityEngine.Assertions.Assert;
using GARTATRO.XRSuite.UI;
using XRTwin.Physics.UI;
using XRTwin.AppLogic;
using XRTwin.Physics;
using Debug = UnityEngine.Debug;

namespace XRTwin
{
    public class CombinedMeshController : MonoBehaviour, ICommandHandler
    {
        private const string PROGRESS_POPUP_TYPE = "progress";
        private const string OPTIMIZE_POPUP_TYPE = "optimize";
        private const string OPTIMIZE_CMD = "optimize";
        private const string COMBINE_SELECTION_CMD = "combineselection";

        /// <summary>
        /// Minimum change in progress, as a 0–1 fraction, before a coroutine yields a frame; e.g.
        /// going from 0.30 to 0.305 keeps working in the same frame, while 0.30 to 0.32 yields.
        /// </summary>
        private const float PROGRESS_THRESHOLD = 0.01f;

        /// <summary>
        /// Hierarchy and inspector configurations given to every entity inside a merge, and to
        /// combined entities after data is loaded.
        /// </summary>
        [SerializeField]
        private XRTwin.Data.HierarchyConfiguration m_combinedHierarchyConfig;
        [SerializeField]
        private XRTwin.Data.InspectorConfiguration m_combinedInspectorConfig;
        [SerializeField]
        private XRApplication m_application;


        [SerializeField]
        private PhysicsController m_physicsController;
        [SerializeField]
        private ToolsController m_toolsController;
        [SerializeField]
        private XRToggle m_toolCombinesMesh;

        /// <summary>
        /// Physics data held only during the rigidbody branch of UncombineCoroutine, where
        /// OnEntityPhysicalized copies it into the retyped entity; null outside that window.
        /// </summary>
        private XRTwin.Data.RigidbodyBehaviour m_rigidbodyCopy;
        /// <summary>
        /// Builds a new list on every access, so Commands returns a new array holding the two
        /// command strings each time.
        /// </summary>
        private List<string> m_commands => new string[] { OPTIMIZE_CMD, COMBINE_SELECTION_CMD }.ToList();
        public string[] Commands => m_commands.ToArray();

        /// <summary>
        /// Caches triangle converters by entity id; created in Awake.
        /// </summary>
        private CombinedTriangleConverterService m_converterService;

        /// <summary>
        /// Retrieves the optimized combined mesh triangle converter for the specified entity.
        /// </summary>
        /// <param name="p_entity">The entity for which to retrieve the triangle converter.</param>
        /// <returns>The optimized combined mesh triangle converter for the specified entity.</returns>
        public OptimizedCombinedMeshTriangleConverter GetTriangleConverter(Data.SceneEntity p_entity)
        {
            int l_entityId = p_entity.Id;
            // Creates the converter on the first request for an entity id and returns the cached
            // one afterwards, so repeated calls for one entity share an instance.
            if (!m_converterService.HasConverter(l_entityId))
            {
                m_converterService.CreateConverter(p_entity);
            }

            return m_converterService[p_entity.Id];
        }

        private void Awake()
        {
            // Awake runs before OnEnable, so the handler, the list and the converter service exist
            // before any command or callback can use them.
            m_application.RegisterHandler(this);

            m_lastSoughtCombinables = new List<Data.SceneEntity>();
            m_converterService = new CombinedTriangleConverterService();
        }

        private void OnEnable()
        {
            // Grouping in the Models and Nodes managers is routed to Combine, and their CanGroup
            // checks to CombinedMeshUtils.CanCombine, so grouping in the data model produces a
            // combined mesh.
            m_application.DataModel.Managers.Models.GroupHierarchy = Combine;
            m_application.DataModel.Managers.Nodes.GroupHierarchy = Combine;
            m_application.DataModel.Managers.Models.CanGroup = CombinedMeshUtils.CanCombine;
            m_application.DataModel.Managers.Nodes.CanGroup = CombinedMeshUtils.CanCombine;

            // Uncombine requests from the Groups and RigidBodies managers start
            // UncombineCoroutine.
            m_application.DataModel.Managers.Groups.UncombineEntity = Uncombine;
            m_application.DataModel.Managers.RigidBodies.UncombineEntity = Uncombine;
            m_application.DataModel.EndDataDeserialization += OnEndDataDeserialization;

            // A new WarningManager is created on each enable.
            m_warningManager = new Data.WarningManager(m_application);
        }

        private void OnDisable()
        {
            // Clears the grouping and uncombine delegates and the deserialization listener set in
            // OnEnable.
            m_application.DataModel.Managers.Models.GroupHierarchy = null;
            m_application.DataModel.Managers.Nodes.GroupHierarchy = null;
            m_application.DataModel.Managers.Groups.UncombineEntity = null;
            m_application.DataModel.Managers.RigidBodies.UncombineEntity = null;
            m_application.DataModel.EndDataDeserialization -= OnEndDataDeserialization;
        }
        
        public bool Validate(MenuItemValidationArgs p_args)
        {
            // Combine-selection is enabled only when exactly one entity is selected and it can be
            // combined; every other command is always enabled.
            if (p_args.Command == COMBINE_SELECTION_CMD)
            {
                return m_application.DataModel.Selection.Entities.Count() == 1 && CombinedMeshUtils.CanCombine(m_application.DataModel.Selection.Entities.First());
            }

            return true;
        }

        public void Execute(string p_cmd)
        {
            switch (p_cmd)
            {
                case OPTIMIZE_CMD:
                    InitDialog();
                    break;
                case COMBINE_SELECTION_CMD:
                    // Takes the first selected entity; Validate enables this command only with
                    // exactly one selection, and First throws on an empty selection.
                    Combine(m_application.DataModel.Selection.Entities.First());
                    break;
            }
        }

        /// <summary>
        /// Turns the combine tool toggle off without firing its change event; used on cancel and
        /// when optimization finishes.
        /// </summary>
        private void CancelToggle()
        {
            m_toolCombinesMesh.SetOnWithoutNotify(false);
        }

        private OptimizeDialog m_optimizeDialog;
        /// <summary>
        /// Combinables found by the last InitDialog; OptimizeSceneCoroutine merges this list when
        /// OK is pressed.
        /// </summary>
        private List<Data.SceneEntity> m_lastSoughtCombinables;
        private void InitDialog()
        {
            string l_mainText, l_descriptionText;
            Dialog l_dialog = m_application.WindowManager.CreateDialogWindow(OPTIMIZE_POPUP_TYPE);
            l_dialog.HeaderText = "Optimize";

            // We do not need to signal optimization after the operation has been completed
            // because the act of optimizing will trigger the building of the mesh collider
            l_dialog.OkAction = (p_dialog, p_args) => OptimizeScene();
            l_dialog.CancelAction = (p_dialog, p_args) => CancelToggle();

            m_optimizeDialog = l_dialog.GetDialogContent<OptimizeDialog>().FirstOrDefault();

            // The scene root is the parent of the first root entity; with no root entities or no
            // parent the no-merge branch runs.
            var l_root = m_application.DataModel.RootEntities.FirstOrDefault()?.Parent;
            if (l_root != null)
            {
                // Collects the combinable entities under the root; their deep children are added
                // below only for counting.
                m_lastSoughtCombinables = CombinedMeshUtils.SeekCombinable(l_root, true).Cast<Data.SceneEntity>().ToList();
                int l_combinedCount = m_lastSoughtCombinables.Count;
                List<Data.Entity> l_combinedEntities = new List<Data.Entity>();
                l_combinedEntities.AddRange(m_lastSoughtCombinables);
                if (l_combinedCount > 0)
                {
                    foreach (var l_entity in m_lastSoughtCombinables)
                    {
                        l_combinedEntities.AddRange(l_entity.GetDeepChildren());
                    }

                    // Counts entities that are not NODE across combinables and their descendants;
                    // e.g. 2 node combinables with 3 mesh descendants each gives "6 static objects
                    // found mergeable in 2 groups", and 1 combinable uses the singular "group".
                    l_mainText = l_combinedEntities.Count(x => x.EntityType != Data.EntityType.NODE) + " static objects found mergeable in " + l_combinedCount + " group" + (l_combinedCount > 1 ? "s" : "");
                    l_descriptionText = "When you are done preparing your scene, the optimization will analyze \n the hierarchy and merge all static objects. This action can be undone \n by selecting objects and unmerging them manually.";
                }
                else
                {
                    ThatwasA_NoClusterError();
                }
            }
            else
            {
                // There is not even a hierarchy
                ThatwasA_NoClusterError();
            }

            // Both texts are assigned either in the branch above or by the local function before
            // reaching here.
            m_optimizeDialog.SetMainText(l_mainText);
            m_optimizeDialog.SetDescription(l_descriptionText);

            // Sets the no-merge texts and disables OK, so OptimizeScene cannot start from this
            // dialog.
            void ThatwasA_NoClusterError()
            {
                l_mainText = "No mergeable objects found";
                l_descriptionText = "Your scene is already optimized";

                m_optimizeDialog.DisableOkButton();
            }
        }

        private void Combine(Data.SceneEntity p_entity)
        {
            // Removes the entity from the selection before merging; CombineCoroutine later updates
            // the selection with the new group.
            if (m_application.DataModel.Selection.Entities.Contains(p_entity))
            {
                m_application.DataModel.Selection.RemoveEntities(new[] { p_entity });
            }

            StartCoroutine(CombineCoroutine(p_entity));
        }
        private void Uncombine(Data.SceneEntity p_entity)
        {
            StartCoroutine(UncombineCoroutine(p_entity));
        }

        private void OpenProgressDialog(string p_header, string p_action, string p_text, int p_fileCount = 0, float p_max = 1)
        {
            // Only one dialog is tracked: opening another replaces the m_progressDialog reference
            // used by the update and close helpers.
            var l_dialog = m_application.WindowManager.CreateDialogWindow(PROGRESS_POPUP_TYPE);
            l_dialog.HeaderText = p_header;
            m_progressDialog = l_dialog.GetDialogContent<ProgressDialog>().FirstOrDefault();

            m_progressDialog.Init(p_action, p_text, p_fileCount, p_max);
        }

        private void UpdateProgressDialog(float p_value)
        {
            m_progressDialog.ProgressBarManager.SetProgress(p_value);
        }

        private void CloseProgressDialog()
        {
            m_progressDialog.CloseDialog();
            // A null reference means no progress dialog is tracked.
            m_progressDialog = null;
        }

        private IEnumerator CombineCoroutine(Data.SceneEntity p_entity, bool p_manageProgressDialog = true)
        {
            // Entities over the size limit skip all work and only show a warning, so a caller
            // looping over several entities moves on to the next.
            if (!CombinedMeshUtils.IsExceedingSize(p_entity))
            {
                Stopwatch l_stopwatch = new Stopwatch();
                l_stopwatch.Start();
                if (p_manageProgressDialog)
                {
                    OpenProgressDialog("Combine", "Merging Objects",
                                   "We are optimizing your scene to enhance performance.\n The merge process may take a moment, depending on the complexity of your objects.",
                                   p_max: 1);
                }

                // Every descendant plus the entity itself; these form the scene-part lookup and
                // receive the combined configurations at the end.
                List<Data.SceneEntity> l_allEntities = p_entity.GetDeepChildren().Cast<Data.SceneEntity>().ToList();
                l_allEntities.Add(p_entity);

                // create the anchor group for combined mash (where the previous group's name were recorded)

                var l_siblingNames = p_entity.Parent.Children.Select(p_child => p_child.Name).ToHashSet();
                // The anchor takes a name unused among the entity's siblings and copies the scene
                // part's world position and rotation, so reparenting under it keeps the part where
                // it is.
                GameObject l_anchorGroup = new GameObject(Utility.GetIncrementalName("Group", l_siblingNames.ToList()));
                l_anchorGroup.transform.position = p_entity.ScenePart.transform.position;
                l_anchorGroup.transform.rotation = p_entity.ScenePart.transform.rotation;
                
                p_entity.ScenePart.transform.SetParent(l_anchorGroup.transform);

                // Each mesh renderer under the anchor has its mesh sanitized before combining.
                foreach (MeshRenderer l_renderer in l_anchorGroup.GetComponentsInChildren<MeshRenderer>())
                {
                    l_renderer.GetComponent<MeshFilter>().SanitizeMesh(l_renderer);
                }

                // The scene-part instance id to entity lookup is built before ClearScenePart(true)
                // runs; the combine result reports submesh indices keyed by those ids.
                Dictionary<int, Data.SceneEntity> l_goToEntity = l_allEntities.BuildScenePartToEntity();

                p_entity.ClearScenePart(true);

                var l_combinedResult = OptimizedCombinedMesh.CombineAllCoroutine(l_anchorGroup);

                float l_updateTimer = 0;
                // Steps the combine enumerator by hand: each step's Item1 is progress, scaled to
                // 90% of the bar, leaving the last 10% for building the group.
                while (l_combinedResult.MoveNext())
                {
                    // 90% for combination and 10% for instantiation
                    UpdateProgressDialog(l_combinedResult.Current.Item1 * 0.9f);

                    // Update only if the difference is above a threshold
                    if (Mathf.Abs(l_combinedResult.Current.Item1 - l_updateTimer) > PROGRESS_THRESHOLD)
                    {
                        // Holds the progress at the last yield; e.g. steps at 0.004 and 0.008 stay
                        // in one frame, 0.012 yields and becomes the new reference.
                        l_updateTimer = l_combinedResult.Current.Item1;
                        yield return null;
                    }

                }

                // the utility class instantiates the game object
                GameObject l_combined = l_combinedResult.Current.Result.Item1.gameObject;
                // Every combined object gets a MeshCollider, and also an XdeMeshCollider when some
                // parent has a rigidbody.
                l_combined.AddComponent<MeshCollider>();
                if (p_entity.HasRigidbodyInParents())
                {
                    l_combined.AddComponent<XdeMeshCollider>();
                }

                // Turns the result's instance-id-to-index pairs into entity-id-to-index pairs; ids
                // with no entity in the lookup are dropped.
                Dictionary<int, int> l_entityToIndex = new Dictionary<int, int>();
                foreach (KeyValuePair<int, int> l_entityScenePartInstanceId in l_combinedResult.Current?.Result.Item2)
                {
                    int l_index = l_entityScenePartInstanceId.Value;
                    if (l_goToEntity.ContainsKey(l_entityScenePartInstanceId.Key))
                    {
                        Data.SceneEntity l_childEntity = l_goToEntity[l_entityScenePartInstanceId.Key];
                        l_entityToIndex.Add(l_childEntity.Id, l_index);
                    }
                }

                // Creation, reparenting and the COMBINED feature all happen between BeginOperation
                // and EndOperation on the Groups manager.
                m_application.DataModel.Managers.Groups.BeginOperation(Data.EntityOperation.CREATION);
                var l_group = m_application.DataModel.Managers.Groups.CreateEntity(l_combined);

                var l_parentEntity = p_entity.Parent;
                if (l_parentEntity != null)
                {
                    // The group takes the entity's former position among its parent's children.
                    int l_originalIndex = l_parentEntity.GetChildIndex(p_entity);
                    l_parentEntity.InsertChild(l_group, l_originalIndex);
                }

                // This changes the parent of Destroyed scene part to group.
                // This is important to first set this in order to not mess up
                // with SceneEntity dependencies during scene features
                l_group.AddChildToRoot(p_entity);
                l_group.RefreshTransformHandler();

                l_group.AddFeature(Data.Feature.COMBINED);

                l_group.TryGetBehaviour(Data.Feature.COMBINED, out Data.CombinedBehaviour l_combinedBehaviour);
                // Keys and Values of one unmodified Dictionary enumerate in matching order, so the
                // two lists stay paired by position.
                l_combinedBehaviour.SetValues(l_entityToIndex.Keys.ToList(), l_entityToIndex.Values.ToList());

                m_application.DataModel.Managers.Groups.EndOperation();

                // This is important, elements will reattach themselves to this Group if we don't set it before. This generates a mess on the XR side.
                // RemoveEntities will seek the topmost "unselected entity" in the 
                // selection and reselect it if the operation renders the selection
                // empty
                m_application.DataModel.Selection.UpdateSelectionIfNecessary(new[] { l_group });
                // Every merged entity, the original root included, gets the combined hierarchy and
                // inspector configurations.
                SetCombinedConfiguration(l_allEntities);

                // Frees assets no longer referenced once the merge is done.
                Resources.UnloadUnusedAssets();
                // The bar is filled even when the caller owns the dialog, so m_progressDialog must
                // be open in both modes.
                UpdateProgressDialog(1);
                if (p_manageProgressDialog)
                {
                    CloseProgressDialog();
                }
                Debug.Log($"CombinedMeshController:: Combined in {l_stopwatch.Elapsed}ms");
            }
            else
            {
                // The limit case only warns; no dialog was opened and nothing was moved.
                m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, "Cannot merge", "Cannot combine " + p_entity.Name + ": the selected node exceeds the 2GB limit. Please merge a child node instead.", string.Empty);
            }
        }

        private IEnumerator UncombineCoroutine(Data.SceneEntity p_entity, bool p_manageProgressDialog = true)
        {
            Stopwatch l_stopwatch = new Stopwatch();
            l_stopwatch.Start();

            // Refused before any dialog opens, so nothing needs closing.
            if (!p_entity.HasFeature(Data.Feature.COMBINED))
            {
                m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, "Failed to unmerge", "Can't unmerge entity that is not GROUP type", string.Empty);
                yield break;
            }

            if (p_manageProgressDialog)
            {
                OpenProgressDialog("Combine", "Unmerging Objects",
                               "We're undoing the merge process to restore individual objects.\n The unmerge process may take some time, depending on the complexity of the merged elements.",
                               p_max: 1);
            }

            // The parent and the group's index are read before the group is dismantled; its
            // children go back to this index.
            var l_parent = p_entity.Parent;
            int l_entityIndex = l_parent.GetChildIndex(p_entity);

            OptimizedCombinedMesh l_combinedMesh
                = p_entity.ScenePart.GetComponent<OptimizedCombinedMesh>();

            // Every descendant of the parent, not only of the group, has its own manager register
            // configurations for its entity type.
            foreach (var l_sceneEntity in l_parent.GetDeepChildren().Cast<Data.SceneEntity>().ToList())
            {
                l_sceneEntity.Manager.RegisterConfigurations(l_sceneEntity, l_sceneEntity.EntityType);
            }

            // Uses the same stepping as merging: progress scaled to 90%, a frame yielded after
            // each rise above the threshold, and the final Current carries the result.
            var l_distributionProgress = l_combinedMesh.UncombineAllCoroutine();

            float l_updateTimer = 0;
            while (l_distributionProgress.MoveNext())
            {
                UpdateProgressDialog((float)l_distributionProgress.Current * .9f);

                // Update only if the difference is above a threshold
                if ((float)l_distributionProgress.Current - l_updateTimer > PROGRESS_THRESHOLD)
                {
                    l_updateTimer = (float)l_distributionProgress.Current;
                    yield return null;
                }

            }

            var l_managers = new HashSet<Data.IEntityManager>();

            // The group's first child is the original merged entity; DistributeScenePart gives the
            // uncombined result back to it using the stored id and index lists and collects the
            // managers it touched, whose operations are ended right after.
            var l_combinedChild = p_entity.Children.First() as Data.SceneEntity;
            p_entity.TryGetBehaviour(Data.Feature.COMBINED, out Data.CombinedBehaviour l_combinedBehaviour);

            l_combinedChild.DistributeScenePart(l_distributionProgress.Current.Result, l_combinedBehaviour, l_managers);

            foreach (Data.IEntityManager l_manager in l_managers)
            {
                l_manager.EndOperation();
            }

            // For a rigidbody group, when adding rigidbodies is available, its physics data is
            // copied and reapplied to the restored child; m_rigidbodyCopy must be set before
            // ChangeEntityType fires the event, and the listener is attached only around that
            // call.
            if (p_entity.EntityType == Data.EntityType.RIGIDBODY && m_application.FeatureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.ADD_RIGIDBODY))
            {
                p_entity.TryGetBehaviour(Data.Feature.PHYSICS, out Data.Behaviour l_rigidbodyDefaultData);
                m_rigidbodyCopy = new(l_rigidbodyDefaultData);
                m_application.DataModel.Managers.RigidBodies.EntitiesTypeChanged += OnEntityPhysicalized;
                m_physicsController.PhysicalizeObject(m_rigidbodyCopy.m_partType, l_combinedChild);
                m_application.DataModel.Managers.RigidBodies.ChangeEntityType(new[] { l_combinedChild });
                m_application.DataModel.Managers.RigidBodies.EntitiesTypeChanged -= OnEntityPhysicalized;
                m_rigidbodyCopy = null;
            }

            // Important, this will make Destroy signal that this element's parent
            // has changed. This will make it seek and reselect its parent
            // if it was selected
            foreach (var l_child in p_entity.Children)
            {
                // Each child goes to the group's former index before the group is destroyed.
                l_parent.InsertChild(l_child, l_entityIndex);
            }

            // A new set collects the managers touched by destroying the group, and each of them is
            // ended.
            l_managers = new HashSet<Data.IEntityManager>();

            p_entity.Destroy(l_managers);

            foreach (Data.IEntityManager l_manager in l_managers)
            {
                l_manager.EndOperation();
            }

            // The selection is reset to the restored entity alone.
            m_application.DataModel.Selection.ClearSelection();
            m_application.DataModel.Selection.UpdateSelectionIfNecessary(new[] { l_combinedChild });

            m_application.DataModel.Invalidate();

            Resources.UnloadUnusedAssets();

            UpdateProgressDialog(1);
            if (p_manageProgressDialog)
            {
                CloseProgressDialog();
            }

            Debug.Log($"CombinedMeshController:: Uncombined in {l_stopwatch.Elapsed}ms");
        }

        /// <summary>
        /// Copies the saved physics values into each entity's PHYSICS behaviour and syncs its
        /// rigidbody handler; each entity is cast to RigidBodyEntity, so rigidbody entities are
        /// expected here.
        /// </summary>
        private void OnEntityPhysicalized(IEnumerable<Data.SceneEntity> p_entities)
        {
            foreach (var l_entity in p_entities)
            {
                l_entity.TryGetBehaviour(Data.Feature.PHYSICS, out Data.Behaviour l_rigidbodyDefaultData);
                l_rigidbodyDefaultData.Copy(m_rigidbodyCopy);

                (l_entity as Data.RigidBodyEntity).RigidBodyHandler.SyncWithData();
            }
        }

        private ProgressDialog m_progressDialog;
        private Data.WarningManager m_warningManager;

        /// <summary>
        /// Runs as the optimize dialog's OK action.
        /// </summary>
        private void OptimizeScene()
        {
            this.StartCoroutine(OptimizeSceneCoroutine());
        }

        private IEnumerator OptimizeSceneCoroutine()
        {
            // One progress dialog spans the whole run, with its file count set to the number of
            // combinables.
            OpenProgressDialog("Combine", "Merging Objects",
                               "We are optimizing your scene to enhance performance.\n The merge process may take a moment, depending on the complexity of your objects.",
                               p_fileCount: m_lastSoughtCombinables.Count, p_max: 1);

            int l_count = 1;
            foreach (Data.SceneEntity l_combinableEntity in m_lastSoughtCombinables)
            {
                // Shows the 1-based position of the entity being merged and restarts the bar for
                // each one.
                m_progressDialog.ProgressBarManager.SetMessage(l_count.ToString());
                m_progressDialog.ProgressBarManager.Reset();

                // Waits for each merge to finish before starting the next; CombineCoroutine is
                // told not to open or close the dialog, which this loop owns.
                yield return this.StartCoroutine(CombineCoroutine(l_combinableEntity, false));
                l_count++;
            }

            // Closes the shared dialog and turns the tool toggle off after the last entity.
            CloseProgressDialog();
            CancelToggle();
        }

        private void SetCombinedConfiguration(Data.Entity p_entity)
        {
            p_entity.HierarchyConfiguration = m_combinedHierarchyConfig;
            p_entity.InspectorConfiguration = m_combinedInspectorConfig;
        }

        private void SetCombinedConfiguration(IEnumerable<Data.Entity> p_entities)
        {
            foreach (var l_entity in p_entities)
            {
                l_entity.HierarchyConfiguration = m_combinedHierarchyConfig;
                l_entity.InspectorConfiguration = m_combinedInspectorConfig;
            }
        }

        private void OnEndDataDeserialization(IEnumerable<Data.SceneEntity> p_entities)
        {
            // After data loads, each combined entity gets the combined configurations, and the
            // model is invalidated once at the end.
            foreach (var l_entity in p_entities)
            {
                if (l_entity.IsCombined)
                {
                    SetCombinedConfiguration(l_entity);
                }
            }

            m_application.DataModel.Invalidate();
        }
    }
}
