/*
 * Adds and removes physics part types and actuators on the selected scene entities in response to
 * the "physics", "actuator" and "dephysicalize" menu commands. Commands are gated by the feature
 * registry and by m_enableCommands, which follows entry into and exit from design mode. The
 * physics command opens a part-type dialog. Choosing a type either changes the joint of existing
 * rigid bodies or physicalizes other entities through KinematicsManager, and the manager is then
 * told to change their entity types. Dephysicalize asks for confirmation, then strips physics from
 * the selection and all descendants and restores their entity types. Actuator removals reported by
 * the manager also remove the kinematic controller from the target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GARTATRO.RuntimeEditor;
using RegistryFeature = XRTwin.AppLogic.FeatureRegistry.Feature;
using XRTwin.Data;
using XRTwin.UI;
using RalmeTor.Core;
using RalmeTor.Studio;

namespace XRTwin.Physics.UI
{
    public class PhysicsController : MonoBehaviour, ICommandHandler
    {
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private KinematicsManager m_kinematicsManager;

        /// <summary>
        /// The RigidBodies manager, set in OnEnable. Start and OnDestroy use it, and Unity runs
        /// OnEnable before Start.
        /// </summary>
        private RigidBodyEntityManager m_manager;
        private ProgressDialog m_progressDialog;

        /// <summary>
        /// Set to true by the DESIGN Entered event and to false by Exited. It is reset to false on
        /// each enable, so if the component is enabled while already in design mode, commands stay
        /// off until design mode is entered again.
        /// </summary>
        private bool m_enableCommands;

        private const string PHYSICS_CMD = "physics";
        private const string DEPHYSICALIZE_CMD = "dephysicalize";
        private const string ACTUATOR_CMD = "actuator";
        private const string PROGRESS_CMD = "progress";

        public string[] Commands
        {
            get
            {
                return new string[] { PHYSICS_CMD, ACTUATOR_CMD, DEPHYSICALIZE_CMD };
            }
        }

        private void OnEnable()
        {
            m_manager = m_application.DataModel.Managers.RigidBodies;
            m_manager.ComponentRemoved += OnComponentRemoved;
            m_enableCommands = false;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;
        }

        private void OnDisable()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;
        }

        private void OnDesignEntered()
        {
            m_enableCommands = true;
        }

        private void OnDesignExited()
        {
            m_enableCommands = false;
        }

        /// <summary>
        /// Registers this handler and gives the manager the data model's lookups by id and by game
        /// object. It then initializes the manager with the kinematics manager.
        /// </summary>
        private void Start()
        {
            m_application.RegisterHandler(this);
            m_application.DataModel.Managers.RigidBodies.ParentPartProvider = m_application.DataModel.GetEntityById;
            m_application.DataModel.Managers.RigidBodies.GetEntityFromGameobject = m_application.DataModel.GetEntityFromObject;

            m_manager.Init(m_kinematicsManager);
        }

        private void OnDestroy()
        {
            m_manager.ComponentRemoved -= OnComponentRemoved;
            m_application.UnregisterHandler(this);
        }

        /// <summary>
        /// The Any() checks matter because All() on an empty selection returns true. For example, a
        /// node plus a rigid body fails both cases: physics needs every entity to be a node or
        /// model, and dephysicalize needs every entity to be a rigid body or model.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            switch (p_args.Command)
            {
                case PHYSICS_CMD:
                    {
                        // only valid if a node or a model is selected
                        return (m_application.FeatureRegistry.IsFeatureAvailable(RegistryFeature.ADD_RIGIDBODY)
                            && m_enableCommands && m_application.DataModel.Selection.Entities.Any())
                            && m_application.DataModel.Selection.Entities.All((p_entity) =>
                            p_entity.EntityType == EntityType.NODE || p_entity.EntityType == EntityType.MODEL);
                    }
                case DEPHYSICALIZE_CMD:
                    {
                        // only valid if a rigid body or a model is selected
                        return m_enableCommands && m_application.DataModel.Selection.Entities.Any() &&
                        m_application.DataModel.Selection.Entities.All((p_entity) =>
                        p_entity.EntityType == EntityType.RIGIDBODY || p_entity.EntityType == EntityType.MODEL);
                    }
                // Actuator validation checks only the feature flag; Execute additionally checks
                // design mode. Commands not listed here validate as true.
                case ACTUATOR_CMD:
                    {
                        return m_application.FeatureRegistry.IsFeatureAvailable(RegistryFeature.ADD_ACTUATOR);
                    }
                default: return true;
            }
        }

        public void Execute(string p_cmd)
        {
            switch (p_cmd)
            {
                case ACTUATOR_CMD:
                    {
                        // Only rigid bodies that do not yet have an actuator get one, so repeating
                        // the command adds no duplicates.
                        if (!m_application.FeatureRegistry.IsFeatureAvailable(RegistryFeature.ADD_ACTUATOR) || !m_enableCommands) break;
                        foreach (var entity in m_application.DataModel.Selection.Entities)
                            if (entity.EntityType == EntityType.RIGIDBODY && !entity.HasFeature(Feature.ACTUATOR))
                                AddActuator(entity);
                        break;
                    }
                case PHYSICS_CMD:
                    {
                        // No design-mode check is made here; OpenPartTypeDialog checks only the
                        // feature flag.
                        OpenPartTypeDialog();
                        break;
                    }
                case DEPHYSICALIZE_CMD:
                    {
                        Dialog window = m_application.WindowManager.CreateDialogWindow("warning");
                        window.HeaderText = "Dephysicalize";
                        // OK runs DeepRemovePhysics on the current selection, and Cancel closes
                        // the window.
                        window.OkAction = (_, _) => { DeepRemovePhysics(); };
                        window.CancelAction = (p_sender, _) => { p_sender.Close(); };
                        window.GetDialogContent<WarningDialog>().FirstOrDefault().Init(
                            m_application.IconLibrary.FetchDialog("warning").icon,
                            "OK",
                            null,
                            "Do you want to remove all physical properties from the selected objects and their children?",
                            "This action cannot be undone.");

                        break;
                    }
            }
        }

        /// <summary>
        /// OK and double-click both route to OnKinematicJointSelected. FinishedInitDialog lets the
        /// dialog preselect the part type of the first selected entity. The handlers are attached
        /// to the new dialog instance each time it opens.
        /// </summary>
        public void OpenPartTypeDialog()
        {
            if (!m_application.FeatureRegistry.IsFeatureAvailable(RegistryFeature.ADD_RIGIDBODY))
                return;

            Dialog window = m_application.WindowManager.CreateDialogWindow(PHYSICS_CMD.ToLower());
            window.HeaderText = "Kinematic joints";

            var partTypeDialog = window.Content.GetComponent<PartTypeDialog>();
            partTypeDialog.OkButtonClicked += OnKinematicJointSelected;
            partTypeDialog.DoubleClicked += OnKinematicJointSelected;
            partTypeDialog.FinishedInitDialog += OnFinishedInitDialog;
        }

        /// <summary>
        /// Only RigidBodyEntity items are passed on. Unlike DeepRemovePhysics, their descendants
        /// are not visited.
        /// </summary>
        public void RemovePhysics(IEnumerable<Entity> p_entities)
        {
            var entities = p_entities.Where((p_entity => p_entity is RigidBodyEntity)).ToArray();
            RemovePhysicsInternal(entities);
        }

        /// <summary>
        /// Only the first selected entity is considered. If it is a rigid body, the dialog starts
        /// at its current part type; otherwise the dialog keeps its own initial state.
        /// </summary>
        private void OnFinishedInitDialog(PartTypeDialog p_partTypeDialog)
        {
            var sceneEntity = m_application.DataModel.Selection.Entities.First();
            if (sceneEntity.EntityType == EntityType.RIGIDBODY)
            {
                var rgbEntity = sceneEntity as RigidBodyEntity;
                p_partTypeDialog.InitDialog(rgbEntity.RigidBodyHandler.PartType);
            }
        }

        /// <summary>
        /// Rigid bodies only change joint type. Other entities are physicalized and, when the
        /// feature is available and they are not part of a robot, collected for ChangeEntityType.
        /// For a model plus a robot link, the model is collected and the link is only logged.
        /// ChangeEntityType is called even when nothing was collected.
        /// </summary>
        private void OnKinematicJointSelected(KinematicsManager.PartType p_partType)
        {
            List<SceneEntity> partEntities = new List<SceneEntity>();

            foreach (SceneEntity entity in m_application.DataModel.Selection.Entities)
            {
                if (entity.EntityType == EntityType.RIGIDBODY)
                {
                    var rgbEntity = entity as RigidBodyEntity;
                    ChangeJointType(rgbEntity, p_partType);
                }
                else
                {
                    PhysicalizeObject(p_partType, entity);
                    if (m_application.FeatureRegistry.IsFeatureAvailable(RegistryFeature.ADD_RIGIDBODY) &&
                        !RobotManager.IsPartOfRobot(entity.ScenePart.transform))
                        partEntities.Add(entity);
                }
            }
            m_application.DataModel.Managers.RigidBodies.ChangeEntityType(partEntities);
        }

        /// <summary>
        /// Any existing actuator is removed first and re-added only for PRISMATIC, HINGE or
        /// HELICAL, so switching to any other type drops it. The part type is then set and the
        /// manager is notified of the data change.
        /// </summary>
        private void ChangeJointType(RigidBodyEntity p_entity, KinematicsManager.PartType p_partType)
        {
            if (p_entity.HasFeature(Feature.ACTUATOR))
            {
                RemoveActuator(p_entity);

                if (p_partType == KinematicsManager.PartType.PRISMATIC ||
                    p_partType == KinematicsManager.PartType.HINGE ||
                    p_partType == KinematicsManager.PartType.HELICAL)
                {
                    AddActuator(p_entity);
                }
            }

            p_entity.RigidBodyHandler.PartType = p_partType;
            m_manager.OnEntitiesDataUpdated(p_entity);
        }

        /// <summary>
        /// Children are not physicalized (updateChildren is false). Axis min and max limits are
        /// switched off for every type. HINGE still gets axis values of -1 and 1, HELICAL gets a
        /// lead of 2, and WELDABLE gets a translation damping of 1.
        /// </summary>
        public void PhysicalizeObject(KinematicsManager.PartType p_partType, SceneEntity p_entity)
        {
            if (!m_application.FeatureRegistry.IsFeatureAvailable(RegistryFeature.ADD_RIGIDBODY)) return;

            // Parts of a robot are skipped and only logged.
            if (!RobotManager.IsPartOfRobot(p_entity.ScenePart.transform))
            {
                m_kinematicsManager.PhysicalizeTarget(p_entity.ScenePart.transform, designatedType: p_partType, updateChildren: false);
                KinematicsManager.SetTargetAxisMinUse(p_entity.ScenePart.transform, doUse: false);
                KinematicsManager.SetTargetAxisMaxUse(p_entity.ScenePart.transform, doUse: false);
                if (p_partType == KinematicsManager.PartType.HINGE)
                {
                    KinematicsManager.SetTargetAxisMinValue(p_entity.ScenePart.transform, value: -1);
                    KinematicsManager.SetTargetAxisMaxValue(p_entity.ScenePart.transform, value: 1);
                }
                if (p_partType == KinematicsManager.PartType.HELICAL)
                {
                    KinematicsManager.SetTargetHelicalLead(p_entity.ScenePart.transform, value: 2);
                }
                if (p_partType == KinematicsManager.PartType.WELDABLE)
                {
                    KinematicsManager.SetTargetTranslationDampingValue(p_entity.ScenePart.transform, value: 1);
                }
            }
            else
            {
                Debug.Log("Cannot physicalize or dephysicalize a robot. Remove XdeRobot first");
            }
        }

        /// <summary>
        /// Each top selected entity and every descendant from GetDeepChildren goes through
        /// TryToDephysicalize. PHYSICS and ACTUATOR features are then removed in bulk, and the
        /// entity types of the collected rigid bodies are restored.
        /// </summary>
        private void DeepRemovePhysics()
        {
            List<SceneEntity> removedEntities = new List<SceneEntity>();

            foreach (SceneEntity entity in m_application.DataModel.Selection.HighestSelectedEntities())
            {
                if (TryToDephysicalize(entity))
                {
                    removedEntities.Add(entity);
                }

                foreach (Entity deepChild in entity.GetDeepChildren())
                {
                    if (TryToDephysicalize(deepChild))
                    {
                        removedEntities.Add(deepChild as SceneEntity);
                    }
                }
            }

            m_application.DataModel.Managers.RigidBodies.RemoveFeature(0, removedEntities, Feature.PHYSICS);
            m_application.DataModel.Managers.RigidBodies.RemoveFeature(0, removedEntities, Feature.ACTUATOR);
            m_application.DataModel.RestoreEntityType(removedEntities);
        }

        private void RemovePhysicsInternal(IEnumerable<Entity> p_entities)
        {
            List<SceneEntity> removedRobotEntities = new List<SceneEntity>();
            foreach (SceneEntity entity in p_entities)
            {
                if (TryToDephysicalize(entity))
                {
                    removedRobotEntities.Add(entity);
                }
            }
            m_application.DataModel.Managers.RigidBodies.RemoveFeature(0, removedRobotEntities, Feature.PHYSICS);
            m_application.DataModel.RestoreEntityType(removedRobotEntities);
        }

        /// <summary>
        /// The result depends only on entity type: rigid bodies return true after being
        /// re-physicalized with NONE and having any actuator removed. Models lose their
        /// XdeMeshCollider but return false, so they are not restored or stripped of features by
        /// the callers.
        /// </summary>
        private bool TryToDephysicalize(Entity p_entity)
        {
            if (p_entity.EntityType == EntityType.RIGIDBODY)
            {
                var entity = p_entity as SceneEntity;
                // Physicalizing with PartType.NONE is how the physics is removed from the target.
                PhysicalizeObject(KinematicsManager.PartType.NONE, entity);
                if (p_entity.HasFeature(Feature.ACTUATOR))
                {
                    RemoveActuator(p_entity as SceneEntity);
                }
                return true;
            }
            else if (p_entity.EntityType == EntityType.MODEL)
            {
                var meshColliders = (p_entity as SceneEntity).ScenePart.GetComponent<XdeMeshCollider>();
                if (meshColliders != null)
                {
                    // DestroyImmediate removes the component right away instead of at the end of
                    // the frame.
                    Object.DestroyImmediate(meshColliders);
                }
            }
            return false;
        }

        /// <summary>
        /// The controller is attached to the transform first, then the ACTUATOR feature is
        /// registered for the single entity.
        /// </summary>
        private void AddActuator(SceneEntity p_entity)
        {
            KinematicsManager.AddControllerToTarget(p_entity.ScenePart.transform);
            m_manager.AddFeature(new List<SceneEntity>() { p_entity }, Feature.ACTUATOR);
        }

        private void RemoveActuator(SceneEntity p_entity)
        {
            KinematicsManager.RemoveControllerFromTarget(p_entity.ScenePart.transform);
            m_manager.RemoveFeature(0, new List<SceneEntity>() { p_entity }, Feature.ACTUATOR);
        }

        /// <summary>
        /// Runs for every ACTUATOR removal the manager reports, including those made by
        /// RemoveActuator and DeepRemovePhysics. Each entity is cast to SceneEntity by the foreach.
        /// </summary>
        private void OnComponentRemoved(int p_index, IEnumerable<Entity> p_entities, Feature p_feature)
        {
            if (p_feature == Feature.ACTUATOR)
            {
                foreach (SceneEntity entity in p_entities)
                {
                    KinematicsManager.RemoveControllerFromTarget(entity.ScenePart.transform);
                }
            }
        }
    }
}
