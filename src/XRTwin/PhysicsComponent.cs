/*
 * Drives the physics inspector for one or more selected rigid-body entities. OnActivation binds
 * the common editors and all five joint panels to the selected handlers, and OnJointTypeChanged
 * chooses the joint layout the configurator shows. Restriction and theme modes are pushed to all
 * panels together. Axis picking works as a loop: a joint panel's toggle calls CanPick, hover
 * events store the closest detected shape and draw its gizmo, and mouse release copies that
 * shape's center and axis into the first handler, then turns the toggle off. Removing physics goes
 * through a confirmation dialog to the physics controller.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using Battlehub.RTEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using XRTwin.Data;
using XRTwin.Physics.UI;
using XRTwin.UI;
using XRTwin.UI.Inspector;
using static Battlehub.Utils.Strong;
using ComponentBehaviour = GARTATRO.RuntimeEditor.ComponentBehaviour;
using Object = UnityEngine.Object;

namespace XRTwin
{
    public class PhysicsComponent : InspectorEditor
    {
        /// <summary>
        /// Pairs a detected shape with the transform of the part it was found on, since
        /// OnSelectShape treats the shape's center and axis as local to that transform.
        /// </summary>
        public class ShapeData
        {
            public Shape m_shape;
            public Transform m_tf;
        }

        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private PhysicsJointConfigurator m_configurator;


        [Header("Common")]
        [SerializeField]
        private FloatEditor m_massValue;

        [SerializeField]
        private BoolEditor m_enableGravity;

        [SerializeField]
        private StringEditor m_jointType;

        [SerializeField]
        private ObjectEditor m_parentType;

        [SerializeField]
        private Button m_jointTypeBtn;

        [Header("Joints")]
        [SerializeField]
        private FreeJoint m_freeJoint;

        [SerializeField]
        private HingeJoint m_hingeJoint;

        [SerializeField]
        private HelicalJoint m_helicalJoint;

        [SerializeField]
        private BallJoint m_ballJoint;

        [SerializeField]
        private PrismaticJoint m_prismaticJoint;

        [Header("")]
        [SerializeField]
        private Button m_removeComponent;

        [SerializeField]
        private Button m_openContextMenu;

        // if Restricted
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        // if Welded
        [SerializeField]
        private ComponentBehaviour m_isWeldBehaviour;

        [SerializeField]
        private GizmoController m_gizmoController;

        /// <summary>
        /// First selected handler; joint type, part type and mimic checks, and the picked center
        /// and axis, use only this one.
        /// </summary>
        private RigidBodyHandler m_firstRigidBodyHandler;
        private int m_index;
        private PhysicsController m_physicsController;

        /// <summary>
        /// One handler per selected entity, in the same order as m_rbEntities, and passed to every
        /// editor and joint panel.
        /// </summary>
        private RigidBodyHandler[] m_rigidBodyHandlers;
        private SceneObjectController m_scene;
        /// <summary>
        /// Set by OnHover and consumed by OnSelectShape; null when the cursor is not over a
        /// registered part with a detectable shape.
        /// </summary>
        private ShapeData m_selectedShape;
        private ShapeDetectionController m_shapeDetectionController;
        /// <summary>
        /// The joint panel toggle currently in pick mode, or null; OnSelectShape switches it off
        /// after a pick.
        /// </summary>
        private Toggle m_toggleAxisUse;

        private UIControl[] m_controls;

        private RigidBodyEntity[] m_rbEntities;

        void Awake()
        {
            // Passing true also collects controls under inactive objects, so hidden joint panels
            // get the appearance too.
            m_controls = GetComponentsInChildren<UIControl>(true);
            UIControl.InitControls(m_controls, m_application.UIAppearance);
        }

        private void Start()
        {
            m_toggleAxisUse = null;

            new ComponentOption(m_application, Feature.PHYSICS, m_openContextMenu);

            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_jointTypeBtn.onClick.AddListener(OpenJointTypeDialog);

            // Every pick-axis toggle reports to CanPick, which records the panel that started the
            // pick.
            m_helicalJoint.SetCanPickCallback(CanPick);
            m_prismaticJoint.SetCanPickCallback(CanPick);
            m_hingeJoint.SetCanPickCallback(CanPick);
            m_ballJoint.SetCanPickCallback(CanPick);

            m_scene = IOC.Resolve<SceneObjectController>();

            ToolsController toolsController = IOC.Resolve<ToolsController>();
            if (toolsController)
            {
                m_shapeDetectionController = toolsController.ShapeDetectionController;
                MouseInteractions mouse = toolsController.GetMouseInteractions(InteractiveTool.PICKSHAPE);
                // Hover supplies candidate shapes and release applies the stored one; both
                // handlers are removed again in OnDestroy.
                mouse.Hover.ActionOnAllHits += OnHover;
                mouse.Release.Action += OnSelectShape;

                m_application.DataModel.Managers.RigidBodies.JointTypeChanged += OnJointTypeChanged;
            }
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
            m_jointTypeBtn.onClick.RemoveAllListeners();
            m_prismaticJoint.OnDestroy();
            m_hingeJoint.OnDestroy();
            m_helicalJoint.OnDestroy();
            m_ballJoint.OnDestroy();

            ToolsController toolsController = IOC.Resolve<ToolsController>();
            if (toolsController)
            {
                MouseInteractions mouse = toolsController.GetMouseInteractions(InteractiveTool.PICKSHAPE);
                mouse.Hover.ActionOnAllHits -= OnHover;
                mouse.Release.Action -= OnSelectShape;
            }

            m_application.DataModel.Managers.RigidBodies.JointTypeChanged -= OnJointTypeChanged;
        }

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index)
        {
            // Matches the exact runtime type, so a subclass of PhysicsController would not be
            // found and the field would be null.
            m_physicsController = (PhysicsController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(PhysicsController));

            // Avoids enumerating the sequence again when the caller already passes an array.
            SceneEntity[] l_entities = p_entities as SceneEntity[] ?? p_entities.ToArray();
            if (l_entities.Length != 0)
            {
                m_index = p_index;
                // Cast throws if any selected entity is not a RigidBodyEntity.
                m_rbEntities = l_entities.Cast<RigidBodyEntity>().ToArray();
                m_rigidBodyHandlers = m_rbEntities.Select(p_rigidBodyEntity => p_rigidBodyEntity.RigidBodyHandler).ToArray();
                m_firstRigidBodyHandler = m_rigidBodyHandlers.First();

                m_enableGravity.Init(m_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidbodyHandler) => p_rigidbodyHandler.EnableGravity), "Enable gravity");
                m_massValue.Init(m_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidbodyHandler) => p_rigidbodyHandler.MassValue));
                m_jointType.Init(m_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_x) => p_x.JointType));
                m_parentType.Init(m_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidbodyHandler) => p_rigidbodyHandler.PartParent), null, FocusOnClick);

                // The free joint gets no focus callback; the other four panels receive
                // FocusOnClick.
                m_freeJoint.Initialize(m_rigidBodyHandlers, m_firstRigidBodyHandler, null);
                m_hingeJoint.Initialize(m_rigidBodyHandlers, m_firstRigidBodyHandler, FocusOnClick);
                m_prismaticJoint.Initialize(m_rigidBodyHandlers, m_firstRigidBodyHandler, FocusOnClick);
                m_helicalJoint.Initialize(m_rigidBodyHandlers, m_firstRigidBodyHandler, FocusOnClick);
                m_ballJoint.Initialize(m_rigidBodyHandlers, m_firstRigidBodyHandler, FocusOnClick);
            }

            // Chooses the visible joint layout from the handlers just bound.
            InitUi();

            SetMode(true, Theme.Mimic);
        }

        /// <summary>
        /// Binds the welded toggles to WeldAtStart; used when editing is not restricted.
        /// </summary>
        private void InitWeldAtStart()
        {
            m_freeJoint.InitWeldAtStart(m_rigidBodyHandlers);
            m_hingeJoint.InitWeldAtStart(m_rigidBodyHandlers);
            m_prismaticJoint.InitWeldAtStart(m_rigidBodyHandlers);
            m_helicalJoint.InitWeldAtStart(m_rigidBodyHandlers);
        }

        /// <summary>
        /// Binds the welded toggles to the live IsWeld property; used when editing is restricted.
        /// </summary>
        private void InitWeldMode()
        {
            m_freeJoint.InitWeldMode(m_rigidBodyHandlers);
            m_hingeJoint.InitWeldMode(m_rigidBodyHandlers);
            m_prismaticJoint.InitWeldMode(m_rigidBodyHandlers);
            m_helicalJoint.InitWeldMode(m_rigidBodyHandlers);
        }

        private void OnHover(UniversalRaycastHit[] p_universalRaycastHits)
        {
            if (m_gizmoController != null)
            {
                // Reacts only when the mouse moved this frame, so a still cursor keeps the current
                // gizmo and candidate.
                if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                {
                    // Several hits can arrive at once; the nearest by distance decides.
                    UniversalRaycastHit l_hit = p_universalRaycastHits.OrderBy(p_hit => p_hit.distance).FirstOrDefault();

                    // Clears the previous candidate first, so a release over empty space or a part
                    // without a shape applies nothing.
                    m_selectedShape = null;
                    m_gizmoController.RemoveAllGizmos();

                    // Scene parts are keyed by GameObject instance ID; hits on objects not
                    // registered as parts are ignored.
                    if (l_hit.transform && m_application.DataModel.SceneParts.TryGetValue(l_hit.transform.gameObject.GetInstanceID(), out SceneEntity l_sceneEntity))
                    {
                        Shape l_shape = m_shapeDetectionController.GetClosestShape(l_sceneEntity, l_hit);

                        if (l_shape == null)
                            return;

                        Transform l_transform = l_sceneEntity.ScenePart.transform;

                        m_selectedShape = new ShapeData { m_tf = l_transform, m_shape = l_shape };

                        Gizmo l_gizmo = ShapeUtility.GetGizmoFromShape(l_shape, l_transform, true, false);
                        // Casting to object makes this a plain reference null test rather than any
                        // overloaded equality.
                        if (l_gizmo as object != null)
                        {
                            m_gizmoController.DrawGizmo(l_gizmo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like OnHover, but outlines every shape found on the hit mesh, using the mesh filter's
        /// transform, and never sets m_selectedShape.
        /// </summary>
        private void OnHoverDrawAllShapeOfMesh(UniversalRaycastHit[] p_universalRaycastHits)
        {
            if (m_gizmoController != null)
            {
                if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                {
                    UniversalRaycastHit l_closestHit = p_universalRaycastHits.OrderBy(p_hit => p_hit.distance).FirstOrDefault();

                    if (l_closestHit.transform && l_closestHit.transform.TryGetComponent(out MeshFilter l_meshFilter))
                    {
                        List<Shape> l_shapeList = m_shapeDetectionController.GetAllShapeOfMesh(l_meshFilter.sharedMesh);
                        m_gizmoController.RemoveAllGizmos();

                        foreach (Shape l_shape in l_shapeList)
                        {
                            if (l_shape != null)
                            {
                                Gizmo l_gizmo = ShapeUtility.GetGizmoFromShape(l_shape, l_meshFilter.transform, true, false);
                                if (l_gizmo as object != null)
                                {
                                    m_gizmoController.DrawGizmo(l_gizmo);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches the application between axis picking and normal selection; the toggle is kept
        /// only while on, so OnSelectShape knows which one to reset.
        /// </summary>
        private void CanPick(Toggle p_toggle, bool p_isOn)
        {
            m_toggleAxisUse = p_isOn ? p_toggle : null;
            m_gizmoController.RemoveAllGizmos();
            m_application.OnExecuteCommand(p_isOn ? "pickaxis" : "selection");
        }

        private void OnSelectShape()
        {
            if (m_selectedShape != null)
            {
                // Center and axis are both expressed in the first handler's own transform, which
                // is also stored as ReferenceTransform.
                Transform l_transform = m_firstRigidBodyHandler.TransformHandler.Transform;
                m_firstRigidBodyHandler.ReferenceTransform = l_transform;
                // Maps the shape center from its part's local space to world space, then into the
                // handler's local space.
                Vector3 l_worldPosition = l_transform.InverseTransformPoint(m_selectedShape.m_tf.TransformPoint(m_selectedShape.m_shape.center));
                Vector3 l_lossyScale = l_transform.lossyScale;
                // Multiplying by lossyScale restores the scale removed by InverseTransformPoint:
                // with lossyScale (2,2,2) and no rotation, a center 1 unit along x becomes local
                // 0.5 and is stored as 1.
                m_firstRigidBodyHandler.Center = RoundVector(Vector3.Scale(new Vector3(l_lossyScale.x, l_lossyScale.y, l_lossyScale.z), l_worldPosition));
                // Directions ignore scale, so the axis is not rescaled.
                Vector3 l_shapeAxis = l_transform.InverseTransformDirection(m_selectedShape.m_tf.TransformDirection(m_selectedShape.m_shape.axis));
                m_firstRigidBodyHandler.Axis = RoundVector(l_shapeAxis);
            }

            m_gizmoController.RemoveAllGizmos();
            m_selectedShape = null;

            // Unity's Toggle raises onValueChanged when isOn changes, so this runs CanPick(false),
            // which clears m_toggleAxisUse and returns to the selection command.
            if (m_toggleAxisUse)
            {
                m_toggleAxisUse.isOn = false;
            }
        }

        /// <summary>
        /// Rounds each component to four decimals: 0.123456 becomes 1234.56, then 1235, then
        /// 0.1235. Mathf.Round sends exact halves to the even neighbour.
        /// </summary>
        private Vector3 RoundVector(Vector3 l_vector)
        {
            float acuracy = 10000f;

            l_vector.x = Mathf.Round(l_vector.x * acuracy) / acuracy;
            l_vector.y = Mathf.Round(l_vector.y * acuracy) / acuracy;
            l_vector.z = Mathf.Round(l_vector.z * acuracy) / acuracy;

            return l_vector;

        }

        private void RemoveComponent()
        {
            Dialog l_dialog = m_application.WindowManager.CreateDialogWindow("warning");
            l_dialog.HeaderText = "Dephysicalize";
            // The lambda reads m_rbEntities when OK is pressed, so it acts on whatever selection
            // is current at that moment.
            l_dialog.OkAction = (_, _) => m_physicsController.RemovePhysics(m_rbEntities);
            l_dialog.GetDialogContent<WarningDialog>().FirstOrDefault().Init(m_application.IconLibrary.FetchDialog("warning").icon, "OK", null,
                "Do you want to remove all physical properties from the selected object?", "This action cannot be undone.");
        }

        protected override void OnDeactivation()
        {
            // Only the common behaviour is reset here; the joint panels keep their last mode.
            m_componentBehaviour.SetMode(false, Theme.Maya);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                // Restricted editing binds the welded toggles to IsWeld and passes false with
                // Theme.Maya to all panels.
                InitWeldMode();
                SetMode(false, Theme.Maya);

                // The welded presentation is switched on only while the application is in
                // simulation mode.
                if (m_application.CurrentMode == XRApplicationMode.SIMULATION)
                {
                    SetWeldedMode(true, Theme.Mimic);
                }
            }
            else
            {
                InitWeldAtStart();
                SetMode(true, Theme.Mimic);
            }

            // Hidden or disabled controls are skipped and keep whatever state they had before.
            foreach (UIControl l_control in m_controls)
            {
                if (l_control.isActiveAndEnabled)
                {
                    l_control.SetState(!p_isRestricted);
                }
            }
        }

        private void OpenJointTypeDialog()
        {
            m_physicsController.OpenPartTypeDialog();
        }

        private void FocusOnClick(object p_object)
        {
            // Objects other than a Transform are ignored.
            if (p_object is Transform l_transform)
            {
                SceneEntity l_entity = m_application.DataModel.GetEntityFromObject(l_transform.gameObject);
                m_scene.Focus(l_entity, true);
            }
        }

        private void InitUi()
        {
            OnJointTypeChanged();
        }

        /// <summary>
        /// Applies one mode and theme to the common behaviour and all five joint panels in one
        /// call.
        /// </summary>
        private void SetMode(bool p_restricted, Theme p_theme)
        {
            m_componentBehaviour.SetMode(p_restricted, p_theme);
            m_freeJoint.SetMode(p_restricted, p_theme);
            m_hingeJoint.SetMode(p_restricted, p_theme);
            m_helicalJoint.SetMode(p_restricted, p_theme);
            m_ballJoint.SetMode(p_restricted, p_theme);
            m_prismaticJoint.SetMode(p_restricted, p_theme);
        }

        /// <summary>
        /// Same fan-out as SetMode, but for the welded presentation, starting with
        /// m_isWeldBehaviour.
        /// </summary>
        private void SetWeldedMode(bool p_restricted, Theme p_theme)
        {
            m_isWeldBehaviour.SetMode(p_restricted, p_theme);
            m_freeJoint.SetWeldedMode(p_restricted, p_theme);
            m_hingeJoint.SetWeldedMode(p_restricted, p_theme);
            m_helicalJoint.SetWeldedMode(p_restricted, p_theme);
            m_ballJoint.SetWeldedMode(p_restricted, p_theme);
            m_prismaticJoint.SetWeldedMode(p_restricted, p_theme);
        }

        private void OnJointTypeChanged()
        {
            // The layout follows the first handler only when every selected handler shares its
            // joint type; a mix, such as two of one type and one of another, shows the NONE
            // layout.
            string l_jointName = m_firstRigidBodyHandler.JointType;

            if (m_rigidBodyHandlers.All(p_rigidBody => p_rigidBody.JointType == l_jointName))
            {
                // Applies the part type's layout first; for MIMIC parts a second ApplyState
                // switches to the hinge or prismatic layout and shows that panel's mimic section.
                m_configurator.ApplyState(m_firstRigidBodyHandler.PartType);

                if (m_firstRigidBodyHandler.PartType == KinematicsManager.PartType.MIMIC)
                {
                    if (m_firstRigidBodyHandler.IsMimicHinge)
                    {
                        m_configurator.ApplyState(KinematicsManager.PartType.HINGE);
                        m_hingeJoint.ShowMimic(true);
                    }
                    // Both flags are checked independently, so if both were set the prismatic
                    // layout, applied last, would be the one shown.
                    if (m_firstRigidBodyHandler.IsMimicPrismatic)
                    {
                        m_configurator.ApplyState(KinematicsManager.PartType.PRISMATIC);
                        m_prismaticJoint.ShowMimic(true);
                    }
                }
            }
            else
            {
                m_configurator.ApplyState(KinematicsManager.PartType.NONE);
            }
        }
    }
}
