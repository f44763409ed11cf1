/*
 * Connects the scenario-building UI to the scene's assembly scenario. It handles menu commands,
 * opens the builder, placing, media and animate-object dialogs, and creates, duplicates, binds and
 * deletes scenario steps for those dialogs. After data deserialization it makes sure a scenario
 * entity exists and rebuilds two pieces of shared state: the list of initialised media steps and a
 * map from each target entity to the part or coupling entities moved onto it. Step additions and
 * deletions go to ScenarioManager, and the class then raises ActionAdded or ActionDeleted.
 * StopSimulation restores coupling start flags saved by StartSimulation, so the two are meant to
 * run as a pair.
 */
using GARTATRO.RuntimeEditor;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Studio;
using XRTwin.AppLogic;
using XRTwin.Data;
using XRTwin.UI;
using System;
using Battlehub.RTCommon;
using Zenject;
using _Tools = GARTATRO.Tools.Utility;

namespace XRTwin.Physics.UI
{
    /// <summary>
    /// Implements ICommandHandler so the application can route menu commands here through Validate
    /// and Execute once Start has registered it.
    /// </summary>
    public class ScenarioController : MonoBehaviour, ICommandHandler
    {
        [Header("XR Twin settings")]
        [SerializeField] private XRApplication m_application;
        [SerializeField] private RalmeTor.Studio.ScenarioManager m_scenarioManager;
        [SerializeField] private Transform m_sceneObject;

        /// <summary>
        /// Cached from the application's data model in Start, so every method that uses these
        /// managers depends on Start having run first.
        /// </summary>
        private ScenarioEntityManager m_scenarioEntityManager;
        private TargetEntityManager m_targetEntityManager;
        /// <summary>
        /// Scenario component of the current scenario entity. It is the source of every series and
        /// step read here and is handed to the scenario dialog.
        /// </summary>
        private XdeAsbScenario m_scenario;
        /// <summary>
        /// Maps each target entity to the set of part or coupling entities whose placing or robot
        /// move step points at it. A target can gather several parts, e.g. two placings onto target
        /// T with parts A and B give T → {A, B}.
        /// </summary>
        private Dictionary<SceneEntity, HashSet<SceneEntity>> m_targetBasedActions;
        /// <summary>
        /// Media steps that have been initialised against an entity. StartSimulation disables these
        /// and StopSimulation returns them to their initial state.
        /// </summary>
        private List<IAsbMedia> m_asbMedia;

        //Commands
        private const string SCENARIO_CMD = "scenario";
        /// <summary>
        /// These three command ids are only used as dialog window keys by the Open methods; Execute
        /// does not act on them.
        /// </summary>
        private const string PLACING_CMD = "placingaction";
        private const string MEDIA_ACTION_CMD = "mediaaction";
        private const string ROBOT_MOVE_CMD = "robotmoveaction";

        public event Action ActionAdded;
        public event Action ActionDeleted;

        DiContainer m_zenjectContainer;

        /// <summary>
        /// Returns the live dictionary itself, so callers see, and can change, the same sets this
        /// class updates.
        /// </summary>
        public Dictionary<SceneEntity, HashSet<SceneEntity>> TargetBasedActions { get => m_targetBasedActions; }
        /// <summary>
        /// Builds a new array on each access, listing every command id this handler declares.
        /// </summary>
        public string[] Commands => new string[] { SCENARIO_CMD,     // Scenario builder dialog
                                                   PLACING_CMD,      // Placing settings dialog
                                                   MEDIA_ACTION_CMD, // Media or audio action dialog
                                                   ROBOT_MOVE_CMD }; // Animate object dialog

        /// <summary>
        /// Registering in Awake, before any Start runs, lets other components resolve the scenario
        /// manager and this controller from IOC during their own Start.
        /// </summary>
        private void Awake()
        {
            IOC.Register(m_scenarioManager);
            IOC.Register(this);
            // Each time the application enters design mode, the scenario task lists are shown
            // again.
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += RefreshTaskList;
        }

        /// <summary>
        /// The collections must exist before the handlers below are subscribed, since
        /// OnEndDataDeserialization and OnTargetEntitiesRemoved write into them.
        /// </summary>
        private void Start()
        {
            m_targetBasedActions = new Dictionary<SceneEntity, HashSet<SceneEntity>>();
            m_asbMedia = new List<IAsbMedia>();
            m_scenarioEntityManager = m_application.DataModel.Managers.Scenario;
            m_targetEntityManager = m_application.DataModel.Managers.Targets;
            m_application.RegisterHandler(this);
            m_application.DataModel.EndDataDeserialization += OnEndDataDeserialization;
            m_application.DataModel.Managers.Targets.EntitiesRemoved += OnTargetEntitiesRemoved;
            // The Zenject container from the scene context is used later to create step and
            // keypoint components so that they receive their injected dependencies.
            m_zenjectContainer = FindObjectOfType<SceneContext>().Container;
        }

        /// <summary>
        /// Unsubscribes from the same three events subscribed in Awake and Start, so the destroyed
        /// controller is no longer called back.
        /// </summary>
        private void OnDestroy()
        {
            m_application.DataModel.EndDataDeserialization -= OnEndDataDeserialization;
            m_application.DataModel.Managers.Targets.EntitiesRemoved -= OnTargetEntitiesRemoved;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= RefreshTaskList;
        }

        private void OnPostLoadingEnded()
        {
            if (m_scenarioEntityManager.Current == null)
            {
                CreateEmptyScenario();
            }
            else
            {
                InitActions();
            }
            m_scenario = m_scenarioManager.GetRelevantScenarios().FirstOrDefault();
            ScenarioManager.RemoveComponent(m_scenarioEntityManager.Current.ScenePart, typeof(XdeAsbOutline));
        }

        public void RefreshTaskList()
        {
            m_scenarioManager.ShowScenarioTaskLists();
        }

        /// <summary>
        /// Runs after scene data is deserialized. A scenario entity is created when none exists;
        /// otherwise the media and target maps are rebuilt from the loaded steps. Visual helpers
        /// are then reset for every relevant scenario, and all keypoint previews are hidden.
        /// </summary>
        private void OnEndDataDeserialization(IEnumerable<SceneEntity> p_obj)
        {
            if (m_scenarioEntityManager.Current == null)
            {
                CreateEmptyScenario();
            }
            else
            {
                InitActions();
            }

            // Read after the branch above, because CreateEmptyScenario is what supplies Current
            // when the loaded data held no scenario.
            m_scenario = m_scenarioEntityManager.Current.ScenePart.GetComponent<XdeAsbScenario>();

            foreach (var asbScenario in m_scenarioManager.GetRelevantScenarios())
            {
                asbScenario.ClearVisualHelpers();
                // Helpers are cleared and outlines removed before InitialiseVisualHelpers, so each
                // scenario is rebuilt from a bare state rather than layered on the old helpers.
                ScenarioManager.RemoveComponent(asbScenario.gameObject, typeof(XdeAsbOutline));
                asbScenario.InitialiseVisualHelpers();
            }
            foreach (var keypoint in GetScenarioKeypoints())
            {
                keypoint.SetShowPreview(false);
            }
            if (m_scenarioEntityManager.Current != null)
            {
                // Copies the scenario component's task-list setting onto the entity's handler, so
                // the entity reflects what was loaded.
                m_scenarioEntityManager.Current.ScenarioHandler.ShowTaskList = ScenarioManager.GetScenarioTaskListEnable(m_scenario);
            }
        }

        /// <summary>
        /// Only entries keyed by a removed target are dropped. Removed entities that sit inside
        /// another target's set are left in place.
        /// </summary>
        private void OnTargetEntitiesRemoved(IEnumerable<SceneEntity> p_entities)
        {
            foreach (var entity in p_entities)
            {
                if (m_targetBasedActions.ContainsKey(entity))
                {
                    m_targetBasedActions.Remove(entity);
                }
            }
        }

        /// <summary>
        /// Walks every series of the current scenario in order and appends the keypoints of each
        /// step, so the result follows scenario order. Steps without keypoints add nothing.
        /// </summary>
        public List<XdeAsbKeypoint> GetScenarioKeypoints()
        {
            var keypoints = new List<XdeAsbKeypoint>();
            foreach (var series in ScenarioManager.GetScenarioSeries(m_scenario))
            {
                foreach (var step in series)
                {
                    keypoints = keypoints.Concat(GetStepKeypoints(step)).ToList();
                }
            }
            return keypoints.ToList();
        }

        /// <summary>
        /// Only placing and robot move steps carry keypoints here; any other step type yields an
        /// empty list.
        /// </summary>
        public List<XdeAsbKeypoint> GetStepKeypoints(XdeAsbStep p_xdeAsbStep)
        {
            var list = new List<XdeAsbKeypoint>();
            if (p_xdeAsbStep is XdeAsbPlacing xdeAsbPlacing)
            {
                foreach (var keypoint in xdeAsbPlacing.keypoints)
                {
                    // Unity's bool conversion is false for null or destroyed objects, so only live
                    // keypoints are returned.
                    if (keypoint)
                    {
                        list.Add(keypoint);
                    }
                }
            }
            else if (p_xdeAsbStep is XdeAsbRobotMove xdeAsbRobotMove)
            {
                foreach (var keypoint in xdeAsbRobotMove.keypoints)
                {
                    if (keypoint)
                    {
                        list.Add(keypoint);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Registered on robot move completion so that the coupling which drove the move is
        /// switched off once the step finishes.
        /// </summary>
        private void DisableCoupling(XdeAsbStep p_step)
        {
            (p_step as XdeAsbRobotMove).robotCoupling.EnableCoupling(false);
        }

        /// <summary>
        /// Rebuilds m_asbMedia and m_targetBasedActions from the components under the scene object.
        /// Both are cleared first, so each call reflects only the current scene.
        /// </summary>
        private void InitActions()
        {
            m_asbMedia.Clear();
            m_targetBasedActions.Clear();
            // Init media actions
            foreach (var media in GetCustomActions())
            {
                // Media steps store the ScenePart of their source. The serializer's mapping turns
                // that into the rebuilt GameObject, whose instance ID then locates the scene
                // entity. Media whose source cannot be found are only logged and stay out of
                // m_asbMedia.
                if (SceneSerializer.oldUidToNewGO.ContainsKey(media.ScenePart) && m_application.DataModel.SceneParts.TryGetValue(SceneSerializer.oldUidToNewGO[media.ScenePart].GetInstanceID(), out var entity))
                {
                    media.Init(m_application, entity);
                    m_asbMedia.Add(media);
                }
                else
                {
                    Debug.LogWarning($"Media entity with instance ID : {media.ScenePart} of {nameof(IAsbMedia)} not found in XRScene.");
                }
            }
            // Init placing actions
            foreach (var placing in m_scenarioManager.GetScenePlacings().ToArray())
            {
                // A placing is mapped only when its first interest point and its first keypoint
                // both resolve to scene entities. Steps missing either are skipped.
                if (placing.interestPoints.FirstOrDefault() != null && m_application.DataModel.SceneParts.TryGetValue(placing.interestPoints.FirstOrDefault().gameObject.GetInstanceID(), out var placingEntity))
                {
                    var keypoint = placing.keypoints.FirstOrDefault();
                    if (keypoint != null && m_application.DataModel.SceneParts.TryGetValue(keypoint.gameObject.GetInstanceID(), out var placingTargetEntity))
                    {
                        // When the target already has a set, that same set is extended.
                        // ContainsValue then finds it by reference, so Add runs only for a newly
                        // made set. Example: placings A→T then B→T give T → {A} first, then the
                        // same set becomes {A, B}.
                        var entities = new HashSet<SceneEntity>();
                        if (m_targetBasedActions.ContainsKey(placingTargetEntity))
                        {
                            entities = m_targetBasedActions[placingTargetEntity];
                        }
                        entities.Add(placingEntity);
                        if (!m_targetBasedActions.ContainsValue(entities))
                        {
                            m_targetBasedActions.Add(placingTargetEntity, entities);
                        }
                        var placingTargetObj = placingTargetEntity as TargetEntity;
                        // The target's handler is pointed at the part, the keypoint and this step,
                        // so the target entity can drive the placing.
                        placingTargetObj.TargetPointHandler.PartToPlace = placing.interestPoints.FirstOrDefault()?.transform;
                        placingTargetObj.TargetPointHandler.Target = placing.keypoints.FirstOrDefault()?.transform;
                        placingTargetObj.TargetPointHandler.Step = placing;
                    }
                }
            }
            // Init robot move actions
            ClearAllAssemblyScenarios();
            foreach (var rbMove in GetXdeAsbRobotMoveActions())
            {
                // Each robot move gets the listener that switches its coupling off when the step
                // completes.
                rbMove.completedEvent.AddListener(DisableCoupling);
                // For robot moves the grouped entity is the coupling's object, not an interest
                // point, and both it and the first keypoint must resolve to entities.
                if (rbMove.robotCoupling != null && m_application.DataModel.SceneParts.TryGetValue(rbMove.robotCoupling.gameObject.GetInstanceID(), out var entity))
                {
                    var keypoint = rbMove.keypoints.FirstOrDefault();
                    if (keypoint != null && m_application.DataModel.SceneParts.TryGetValue(keypoint.gameObject.GetInstanceID(), out var targetEntity))
                    {
                        var entities = new HashSet<SceneEntity>();
                        if (m_targetBasedActions.ContainsKey(targetEntity))
                        {
                            entities = m_targetBasedActions[targetEntity];
                        }
                        entities.Add(entity);
                        if (!m_targetBasedActions.ContainsValue(entities))
                        {
                            m_targetBasedActions.Add(targetEntity, entities);
                        }
                        var asbTargetObj = targetEntity as TargetEntity;
                        asbTargetObj.TargetPointHandler.PartToPlace = rbMove.robotCoupling.transform;
                        asbTargetObj.TargetPointHandler.Target = rbMove.keypoints.FirstOrDefault()?.transform;
                        asbTargetObj.TargetPointHandler.Step = rbMove;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the whole hierarchy under the scene object, so steps of every scenario child
        /// are included.
        /// </summary>
        private IAsbMedia[] GetCustomActions()
        {
            return m_sceneObject.GetComponentsInChildren<IAsbMedia>();
        }

        private XdeAsbRobotMove[] GetXdeAsbRobotMoveActions()
        {
            return m_sceneObject.GetComponentsInChildren<XdeAsbRobotMove>();
        }

        /// <summary>
        /// The Begin/EndOperation pair brackets the creation, so the entity manager treats it as
        /// one creation operation. The new object is parented under the scene object, where
        /// GetCustomActions and the other searches look.
        /// </summary>
        private void CreateEmptyScenario()
        {
            m_scenarioEntityManager.BeginOperation(EntityOperation.CREATION);
            var gameObj = new GameObject("Scenario");
            gameObj.transform.SetParent(m_sceneObject);
            ScenarioManager.AddAssemblyScenario(gameObj);
            // Creates scenario entity whether there is a scenario in the scene or not
            m_scenarioEntityManager.CreateScenario(gameObj);
            m_scenarioEntityManager.EndOperation();
        }

        /// <summary>
        /// Delegates to the scenario manager and completes when its reset completes.
        /// </summary>
        public async Task ResetAllAssemblyScenarios()
        {
            await m_scenarioManager.ResetAllAssemblyScenarios();
        }

        public async Task SetCurrentStateAsInitStateAsync()
        {
            await m_scenarioManager.SetCurrentStateAsInitStateAsync();
        }

        private void ClearAllAssemblyScenarios()
        {
            ScenarioManager.ClearAllAssemblyScenarios();
        }

        private void CleanAssemblyLayers()
        {
            ScenarioManager.CleanAssemblyLayers();
        }

        /// <summary>
        /// Removes assembly steps from each direct child of the scene object in turn.
        /// </summary>
        public void RemoveAllAssemblyActions()
        {
            for (int i = 0; i < m_sceneObject.childCount; i++)
            {
                ScenarioManager.RemoveAllAssemblySteps(m_sceneObject.transform.GetChild(i));
            }
        }

        /// <summary>
        /// Only the scenario command can be refused, and only when the build-scenario feature is
        /// unavailable. Any other command validates as true.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            return !(p_args.Command == SCENARIO_CMD && !m_application.FeatureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.BUILD_SCENARIO));
        }

        /// <summary>
        /// Only the scenario command is handled here; the other dialogs are opened through the Open
        /// methods, which callers invoke directly.
        /// </summary>
        public void Execute(string p_cmd)
        {
            if (p_cmd == SCENARIO_CMD && m_application.FeatureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.BUILD_SCENARIO))
            {
                var actionDialog = m_application.WindowManager.CreateDialogWindow(SCENARIO_CMD);
                actionDialog.HeaderText = "Scenario builder";
                // On cancel, the previews of keypoints that belong to currently selected target
                // entities stay visible; every other scenario keypoint preview is hidden.
                actionDialog.CancelAction += (Dialog sender, DialogCancelArgs args) =>
                {
                    var selectedPoints = m_application.DataModel.Selection.Entities.OfType<TargetEntity>().Select(t => t.TargetPointHandler.Keypoint).ToList();
                    foreach (var keypoint in GetScenarioKeypoints())
                    {
                        if (!selectedPoints.Contains(keypoint))
                        {
                            keypoint.SetShowPreview(false);
                        }
                    }
                };

                // The dialog content is given this controller, the scenario and the application,
                // and its add, delete and enable events are routed to the handlers below.
                var actionDialogue = actionDialog.GetDialogContent<ScenarioDialog>().FirstOrDefault();
                actionDialogue.ScenarioController = this;
                actionDialogue.Scenario = m_scenario;
                actionDialogue.Application = m_application;
                actionDialogue.ActionAdded += OnActionAdded;
                actionDialogue.ActionDeleted += OnActionDeleted;
                actionDialogue.ActionDisabled += OnSwitchActionEnabled;
            }
        }

        /// <summary>
        /// Returns the placing dialog content so the caller can fill it. Step deletion requested by
        /// the dialog runs through OnActionDeleted.
        /// </summary>
        public PlacingDialog OpenPlacingDialog()
        {
            var placingDialog = m_application.WindowManager.CreateDialogWindow(PLACING_CMD);
            placingDialog.HeaderText = "Placing settings";

            var placingSettings = placingDialog.GetDialogContent<PlacingDialog>().FirstOrDefault();
            placingSettings.ScenarioController = this;
            placingSettings.DeleteStep = OnActionDeleted;

            return placingSettings;
        }

        public MediaDialog OpenMediaActionDialog(ActionType p_actionType)
        {
            var mediaDialog = m_application.WindowManager.CreateDialogWindow(MEDIA_ACTION_CMD);
            // ActionType.MEDIA gives "Watch media"; any other action type gives "Listen to audio".
            mediaDialog.HeaderText = p_actionType == ActionType.MEDIA ? "Watch media" : "Listen to audio";

            var mediaDialogue = mediaDialog.GetDialogContent<MediaDialog>().FirstOrDefault();

            mediaDialogue.ScenarioController = this;
            return mediaDialogue;
        }

        /// <summary>
        /// Like the placing dialog, deletion from this dialog goes through OnActionDeleted so the
        /// target map and previews are updated.
        /// </summary>
        public RobotMoveDialog OpenRobotMoveAction()
        {
            var robotMoveDialog = m_application.WindowManager.CreateDialogWindow(ROBOT_MOVE_CMD);
            robotMoveDialog.HeaderText = "Animate object";

            var robotMoveDialogue = robotMoveDialog.GetDialogContent<RobotMoveDialog>().FirstOrDefault();

            robotMoveDialogue.ScenarioController = this;
            robotMoveDialogue.DeleteStep = OnActionDeleted;
            return robotMoveDialogue;
        }


        #region CreationUpdateActions

        /// <summary>
        /// Inserts or places the step at p_index in the scenario through ScenarioManager, then
        /// raises ActionAdded.
        /// </summary>
        private void OnActionAdded(XdeAsbStep p_action, int p_index, bool p_insert)
        {
            ScenarioManager.AddAssemblyStep(m_scenario, p_index, p_action, p_insert);
            OnActionAdded();
        }
        /// <summary>
        /// Removes the step's link from the target map and hides its keypoint preview before
        /// deleting the step itself. The preview is kept only when the target entity is selected.
        /// </summary>
        private void OnActionDeleted(XdeAsbStep p_action)
        {
            if (p_action is IAsbMedia media)
            {
                m_asbMedia.Remove(media);
            }
            XdeAsbKeypoint keypoint = null;
            GameObject targetInstance = null;
            XdeCartesianPDcoupling robotCoupling = null;
            // For a placing, the keypoint is the target and the first interest point is the part
            // that was grouped under it.
            if (p_action is XdeAsbPlacing xdeAsbPlacing && xdeAsbPlacing.keypoints.Count > 0)
            {
                keypoint = xdeAsbPlacing.keypoints.FirstOrDefault();
                var interestPoint = xdeAsbPlacing.interestPoints.FirstOrDefault();
                if (interestPoint)
                {
                    targetInstance = interestPoint.gameObject;
                }
            }

            // For a robot move, the grouped entity is the coupling's object. A present coupling
            // sets targetInstance even when the step has no keypoints, though the map is only
            // touched when a keypoint was found.
            if (p_action is XdeAsbRobotMove xdeAsbRobotMove)
            {
                if (xdeAsbRobotMove.keypoints.Count > 0)
                {
                    keypoint = xdeAsbRobotMove.keypoints.FirstOrDefault();
                    targetInstance = xdeAsbRobotMove.robotCoupling?.gameObject;
                }
                robotCoupling = xdeAsbRobotMove.robotCoupling;
                if (robotCoupling)
                {
                    targetInstance = robotCoupling.gameObject;
                }
            }

            if (keypoint != null && targetInstance != null && m_application.DataModel.SceneParts.TryGetValue(keypoint.gameObject.GetInstanceID(), out var targetEntity))
            {
                // Removes only the part or coupling entity from the target's set. The target keeps
                // its entry even when its set becomes empty.
                if (m_application.DataModel.SceneParts.TryGetValue(targetInstance.GetInstanceID(), out var placingEntity) && m_targetBasedActions[targetEntity].Contains(placingEntity))
                {
                    m_targetBasedActions[targetEntity].Remove(placingEntity);
                }
                if (!m_application.DataModel.Selection.Entities.Contains(targetEntity))
                {
                    keypoint.SetShowPreview(false);
                }
            }

            // The step is deleted after the map update, because the lookups above still read its
            // keypoints, interest points and coupling.
            ScenarioManager.DeleteAssemblyStep(p_action);
            OnActionDeleted();
        }

        private bool HasMoveActionsWithPDcoupling(XdeCartesianPDcoupling p_robotCoupling)
        {
            foreach (var series in ScenarioManager.GetScenarioSeries(m_scenario))
            {
                if (series.Any(p_data => p_data is XdeAsbRobotMove && (p_data as XdeAsbRobotMove).robotCoupling == p_robotCoupling))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enables or disables the step component itself, which is also the state DuplicateAction
        /// copies.
        /// </summary>
        private void OnSwitchActionEnabled(bool p_value, XdeAsbStep p_action)
        {
            p_action.enabled = p_value;
        }

        /// <summary>
        /// Builds a new step of the same kind from the source's settings: tempo value, part and
        /// target, coupling and target, or media source and timing. Its enabled state matches the
        /// source. Any other step type gives null.
        /// </summary>
        public XdeAsbStep DuplicateAction(XdeAsbStep p_action)
        {
            XdeAsbStep _newAction = null;
            if (p_action is XdeAsbTempo xdeAsbTempoAction)
            {
                _newAction = CreateTempoAction(xdeAsbTempoAction.tempo);
            }
            else if (p_action is XdeAsbPlacing xdeAsbPlacingAction)
            {
                var _part = xdeAsbPlacingAction.interestPoints.FirstOrDefault()?.transform;
                var _target = xdeAsbPlacingAction.keypoints.FirstOrDefault()?.transform;
                // The copy is created and then bound to the same target, so it joins that target's
                // set in m_targetBasedActions and the target becomes the selection.
                var _newPlacing = CreatePlacingAction(_part);
                BindPlacingTarget(_newPlacing, _target);
                _newAction = _newPlacing;
            }
            else if (p_action is XdeAsbRobotMove xdeAsbRobotMove)
            {
                var _robotCoupling = xdeAsbRobotMove.robotCoupling.transform;
                var _target = xdeAsbRobotMove.keypoints.FirstOrDefault()?.transform;
                var _newRobotAction = CreateRobotMoveAction(_robotCoupling);
                BindRobotMoveTarget(_newRobotAction, _target);
                _newAction = _newRobotAction;
            }
            else if (p_action is IAsbMedia media)
            {
                _newAction = CreateMediaAction(media.SceneEntity.ScenePart, media.DisplayDuration, media.HideWhenCompete) as XdeAsbStep;
            }
            if (_newAction != null)
            {
                _newAction.enabled = p_action.enabled;
            }
            return _newAction;
        }

        /// <summary>
        /// The step object sits under the current scenario entity. Its base name comes from the
        /// tempo, e.g. 2 gives "Wait for 2 sec", and the names of all data-model entities go to the
        /// incremental-name helper.
        /// </summary>
        public XdeAsbTempo CreateTempoAction(float p_tempo)
        {
            var _tempoActionObj = new GameObject();
            _tempoActionObj.transform.SetParent(m_application.DataModel.Managers.Scenario.Current.ScenePart.transform);
            _tempoActionObj.name = _Tools.GetIncrementalName($"Wait for {p_tempo} sec", m_application.DataModel.Entities.Select(p_data => p_data.Name).ToList());
            // Created through the Zenject container so the component gets its injected
            // dependencies.
            var _tempoAction = m_zenjectContainer.InstantiateComponent<XdeAsbTempo>(_tempoActionObj);
            _tempoAction.tempo = p_tempo;
            return _tempoAction;
        }

        /// <summary>
        /// Returns null, creating nothing, when the part is not physicalized. Otherwise the step
        /// gets exactly one interest point, the part's XdeAsbPart component, since the list is
        /// cleared first.
        /// </summary>
        public XdeAsbPlacing CreatePlacingAction(Transform p_part)
        {
            if (!KinematicsManager.IsPartPhysicalized(p_part))
            {
                return null;
            }
            var _placingActionObj = new GameObject();
            _placingActionObj.transform.SetParent(m_application.DataModel.Managers.Scenario.Current.ScenePart.transform);
            // The name is checked against the step names of the first series only. With no series
            // an empty list is used.
            _placingActionObj.name = _Tools.GetIncrementalName($"Placing {p_part.name}" + $" on {p_part.name}", (ScenarioManager.GetScenarioSeries(m_scenario).FirstOrDefault() ?? new List<XdeAsbStep>()).Select(p_data => p_data.name).ToList());
            var _placingAction = m_zenjectContainer.InstantiateComponent<XdeAsbPlacing>(_placingActionObj);
            _placingAction.interestPoints.Clear();
            _placingAction.interestPoints.Add(p_part.GetComponent<XdeAsbPart>());
            return _placingAction;
        }

        /// <summary>
        /// Creates an inactive keypoint object at the part's position and rotation and makes it the
        /// step's keypoint. It then wraps that object in a new, visible target entity whose handler
        /// points at the part.
        /// </summary>
        public TargetEntity CreatePlacingTarget(XdeAsbPlacing p_placingStep, Transform p_part)
        {
            // Creates GO at the center of the scene by default
            var _targetOnPartObj = new GameObject { name = _Tools.GetIncrementalName($"{p_part.gameObject.name}" + "_Target", m_application.DataModel.Entities.Select(p_data => p_data.Name).ToList()) };
            var _targetTransform = _targetOnPartObj.transform;
            if (p_part != null)
            {
                _targetTransform.SetPositionAndRotation(p_part.position, p_part.rotation);
            }
            // The keypoint object is deactivated before its keypoint component is added.
            _targetOnPartObj.gameObject.SetActive(false);
            m_zenjectContainer.InstantiateComponent<XdeAsbKeypoint>(_targetOnPartObj);
            p_placingStep.unweldParts = false;
            StepService.SetPlacingKeypoint(p_placingStep, _targetOnPartObj.transform);
            var _targetEntity = m_targetEntityManager.CreateTargetEntity(_targetOnPartObj.transform);
            _targetEntity.TargetPointHandler.PartToPlace = p_part;
            _targetEntity.SetVisibility(true);
            return _targetEntity;
        }

        /// <summary>
        /// Renames the placing after its part and target, sets the target as its keypoint, and adds
        /// the part to the target's set. The target entity is then selected. When the target is not
        /// a scene entity, no map or handler update happens.
        /// </summary>
        public void BindPlacingTarget(XdeAsbPlacing p_xdeAsbPlacing, Transform p_target = null)
        {
            var _part = p_xdeAsbPlacing.interestPoints.FirstOrDefault()?.gameObject;
            p_xdeAsbPlacing.name = _Tools.GetIncrementalName($"Placing {_part.name}" + $" on {p_target.name}", (ScenarioManager.GetScenarioSeries(m_scenario).FirstOrDefault() ?? new List<XdeAsbStep>()).Select(p_data => p_data.name).ToList());
            StepService.SetPlacingKeypoint(p_xdeAsbPlacing, p_target);
            p_xdeAsbPlacing.unweldParts = false;
            if (m_application.DataModel.SceneParts.TryGetValue(_part.GetInstanceID(), out var _partEntity))
            {
                if (m_application.DataModel.SceneParts.TryGetValue(p_target.gameObject.GetInstanceID(), out var _targetEntity))
                {
                    var entities = new HashSet<SceneEntity>();
                    if (m_targetBasedActions.ContainsKey(_targetEntity))
                    {
                        entities = m_targetBasedActions[_targetEntity];
                    }
                    entities.Add(_partEntity);
                    // As in InitActions, ContainsValue compares sets by reference, so an existing
                    // set fetched above is not added twice.
                    if (!m_targetBasedActions.ContainsValue(entities))
                    {
                        m_targetBasedActions.Add(_targetEntity, entities);
                    }
                    var placingTargetObj = _targetEntity as TargetEntity;
                    placingTargetObj.TargetPointHandler.PartToPlace = p_xdeAsbPlacing.interestPoints.FirstOrDefault()?.transform;
                    placingTargetObj.TargetPointHandler.Target = p_xdeAsbPlacing.keypoints.FirstOrDefault()?.transform;
                    placingTargetObj.TargetPointHandler.Step = p_xdeAsbPlacing;
                }
                m_application.DataModel.Selection.Entities = new SceneEntity[] { _targetEntity };
            }
        }

        /// <summary>
        /// With p_isParentedToScenario false, the parent is null and the new object stays at the
        /// scene root.
        /// </summary>
        public T CreateEmptyAction<T>(bool p_isParentedToScenario = true) where T : XdeAsbStep
        {
            var _actionObj = new GameObject();
            Transform _actionParent = p_isParentedToScenario ? m_application.DataModel.Managers.Scenario.Current.ScenePart.transform : null;
            _actionObj.transform.SetParent(_actionParent);
            return m_zenjectContainer.InstantiateComponent<T>(_actionObj);
        }
        /// <summary>
        /// The robot is added to the part first, so a coupling can be found among its children. The
        /// coupling is set not to enable on start, and the step switches it off again when it
        /// completes.
        /// </summary>
        public XdeAsbRobotMove CreateRobotMoveAction(Transform p_partToPlace)
        {
            ScenarioManager.AddRobotToTarget(p_partToPlace);
            var _robotMoveActionObj = new GameObject();
            _robotMoveActionObj.transform.SetParent(m_application.DataModel.Managers.Scenario.Current.ScenePart.transform);
            _robotMoveActionObj.name = _Tools.GetIncrementalName($"{p_partToPlace.name}" + $" move to {p_partToPlace.name}", (ScenarioManager.GetScenarioSeries(m_scenario).FirstOrDefault() ?? new List<XdeAsbStep>()).Select(p_data => p_data.name).ToList());
            var _robotMoveAction = m_zenjectContainer.InstantiateComponent<XdeAsbRobotMove>(_robotMoveActionObj);
            _robotMoveAction.robotCoupling = p_partToPlace.GetComponentInChildren<XdeCartesianPDcoupling>();
            _robotMoveAction.robotCoupling.enableOnStart = false;
            _robotMoveAction.completedEvent.AddListener(DisableCoupling);
            return _robotMoveAction;
        }

        /// <summary>
        /// Adds the robot to the target and returns the coupling component found on that same
        /// transform.
        /// </summary>
        public XdeCartesianPDcoupling CreateRobotCoupling(Transform p_target)
        {
            ScenarioManager.AddRobotToTarget(p_target);
            return p_target.GetComponent<XdeCartesianPDcoupling>();
        }

        /// <summary>
        /// Creates a target object at the coupling's position and rotation, sets it as the step's
        /// keypoint and wraps it in a visible target entity.
        /// </summary>
        public TargetEntity CreateRobotMoveTarget(XdeAsbRobotMove p_robotMoveStep, Transform p_robotCoupling)
        {
            // Creates GO at the center of the scene by default
            var _targetOnCouplingObj = new GameObject { name = _Tools.GetIncrementalName($"{p_robotCoupling.gameObject.name}" + "_Target", m_application.DataModel.Entities.Select(p_data => p_data.Name).ToList()) };
            var _targetTransform = _targetOnCouplingObj.transform;
            if (p_robotCoupling != null)
            {
                _targetTransform.SetPositionAndRotation(p_robotCoupling.position, p_robotCoupling.rotation);
            }
            StepService.SetRobotKeypoint(p_robotMoveStep, _targetOnCouplingObj.transform);
            var _targetEntity = m_targetEntityManager.CreateTargetEntity(_targetOnCouplingObj.transform);
            _targetEntity.TargetPointHandler.PartToPlace = p_robotCoupling;
            // The moved part is linked to its new target, as a bound target is.
            if (m_application.DataModel.SceneParts.TryGetValue(p_robotCoupling.gameObject.GetInstanceID(), out var _partEntity))
            {
                // Indexer assignment replaces any existing set for this target, so the new target
                // starts with only the coupling's entity.
                m_targetBasedActions[_targetEntity] = new HashSet<SceneEntity> { _partEntity };
            }
            _targetEntity.SetVisibility(true);
            return _targetEntity;
        }
        /// <summary>
        /// Renames the move after the coupling and the target, sets the target as its keypoint and
        /// adds the coupling's entity to the target's set. The target entity is then selected.
        /// </summary>
        public void BindRobotMoveTarget(XdeAsbRobotMove p_robotMove, Transform p_target = null)
        {
            var _robotCouplingObj = p_robotMove.robotCoupling.gameObject;
            p_robotMove.name = _Tools.GetIncrementalName($"{p_robotMove.robotCoupling.gameObject.name}" + $" move to {p_target.name}", (ScenarioManager.GetScenarioSeries(m_scenario).FirstOrDefault() ?? new List<XdeAsbStep>()).Select(p_data => p_data.name).ToList());
            // Checked before SetRobotKeypoint runs, so it reflects the target as it was before
            // binding. Default handler values are applied only when this check was false.
            bool hasValidValues = StepService.IsRobotKeypoint(p_target);
            StepService.SetRobotKeypoint(p_robotMove, p_target);
            if (m_application.DataModel.SceneParts.TryGetValue(_robotCouplingObj.GetInstanceID(), out var _partEntity))
            {
                if (m_application.DataModel.SceneParts.TryGetValue(p_target.gameObject.GetInstanceID(), out var _targetEntity))
                {
                    var entities = new HashSet<SceneEntity>();
                    if (m_targetBasedActions.ContainsKey(_targetEntity))
                    {
                        entities = m_targetBasedActions[_targetEntity];
                    }
                    entities.Add(_partEntity);
                    if (!m_targetBasedActions.ContainsValue(entities))
                    {
                        m_targetBasedActions.Add(_targetEntity, entities);
                    }
                    var robotMoveTargetObj = _targetEntity as TargetEntity;
                    robotMoveTargetObj.TargetPointHandler.PartToPlace = p_robotMove.robotCoupling.transform;
                    robotMoveTargetObj.TargetPointHandler.Target = p_robotMove.keypoints.FirstOrDefault()?.transform;
                    robotMoveTargetObj.TargetPointHandler.Step = p_robotMove;
                    if (!hasValidValues)
                        robotMoveTargetObj.TargetPointHandler.SetDefaultValues();
                }
                m_application.DataModel.Selection.Entities = new SceneEntity[] { _targetEntity };
            }
        }

        /// <summary>
        /// Picks the component from the entity type: image entities get AsbImage, video entities
        /// get AsbVideo, and any other entity gets AsbAudio with a "Listen to" name. Returns null
        /// when p_target is not a scene entity.
        /// </summary>
        public IAsbMedia CreateMediaAction(GameObject p_target, float p_displayDuration, bool p_hideWhenComplete)
        {
            if (m_application.DataModel.SceneParts.TryGetValue(p_target.GetInstanceID(), out var entity))
            {
                IAsbMedia media;
                GameObject newGo;
                if (entity is ImageEntity)
                {
                    newGo = new GameObject();
                    media = newGo.AddComponent<AsbImage>();
                    newGo.name = "Watch " + entity.Name;
                }
                else if (entity is VideoEntity)
                {
                    newGo = new GameObject();
                    media = newGo.AddComponent<AsbVideo>();
                    newGo.name = "Watch " + entity.Name;
                }
                else
                {
                    newGo = new GameObject();
                    media = newGo.AddComponent<AsbAudio>();
                    newGo.name = "Listen to " + entity.Name;
                }
                newGo.transform.SetParent(m_application.DataModel.Managers.Scenario.Current.ScenePart.transform);

                media.DisplayDuration = p_displayDuration;
                media.HideWhenCompete = p_hideWhenComplete;
                // Initialised against the entity and added to m_asbMedia, so simulation start and
                // stop reach the new media step.
                media.Init(m_application, entity);
                m_asbMedia.Add(media);
                return media;
            }
            else { return null; }
        }
        #endregion

        /// <summary>
        /// One saved enableOnStart flag per robot move step, stored in the order
        /// GetXdeAsbRobotMoveActions returns them.
        /// </summary>
        List<bool> m_cpdcEnableOnStart = new List<bool>();
        private void SaveXdeCpdcEnableOnStart()
        {
            m_cpdcEnableOnStart.Clear();
            foreach (var rbMove in GetXdeAsbRobotMoveActions())
            {
                m_cpdcEnableOnStart.Add(rbMove.robotCoupling.enableOnStart);
            }
        }

        /// <summary>
        /// Values are paired with steps by index, so this relies on the same robot move steps, in
        /// the same order, as when the flags were saved.
        /// </summary>
        private void RestoreXdeCpdcEnableOnStart()
        {
            var rbMoveSteps = GetXdeAsbRobotMoveActions();
            for (int i = 0; i < rbMoveSteps.Length; i++)
            {
                rbMoveSteps[i].robotCoupling.enableOnStart = m_cpdcEnableOnStart[i];
            }
        }

        /// <summary>
        /// Scenarios are initialised, then coupling start flags are saved, then every media step is
        /// disabled.
        /// </summary>
        public void StartSimulation()
        {
            m_scenarioManager.InitAllAssemblyScenarios();
            SaveXdeCpdcEnableOnStart();
            foreach (var media in m_asbMedia)
            {
                media.Disable();
            }
        }
        /// <summary>
        /// Undoes StartSimulation: scenarios are cleared, the saved coupling flags are written back
        /// and every media step returns to its initial state.
        /// </summary>
        public void StopSimulation()
        {
            ClearAllAssemblyScenarios();
            RestoreXdeCpdcEnableOnStart();
            foreach (var media in m_asbMedia)
            {
                media.SetAtInitialState();
            }
        }

        /// <summary>
        /// Raises ActionAdded for subscribers after a step has been added to the scenario.
        /// </summary>
        private void OnActionAdded()
        {
            ActionAdded?.Invoke();
        }

        private void OnActionDeleted()
        {
            ActionDeleted?.Invoke();
        }
    }
}
