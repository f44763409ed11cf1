/*
 * Shows the web service controller settings of the selected entities, with position fields,
 * velocity fields or both, depending on the actuator coupling mode of the first rigid-body entity.
 * Activation collects the subscriber handlers and keeps the first one. If any selected entity is a
 * RigidBodyEntity, it takes that entity's rigid-body and actuator handlers, subscribes to
 * coupling-mode changes and initialises the sections for the current mode. Each Init method builds
 * unit options by part type, binds the editors, then derives the unit from the stored scale. The
 * unit-change callbacks write the scale back from the unit and show the scale field only for the
 * custom unit.
 */
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static RalmeTor.Studio.KinematicsManager;
using XRTwin.Data;
using XRTwin.UI.Inspector;
using XRTwin.Utilities;

namespace XRTwin
{
    public class XRSubscriberControllerComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;        
        [SerializeField]
        private Button m_openContextMenu;
        [SerializeField]
        private Button m_removeComponent;       
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("Controller")]
        [SerializeField]
        private GameObject m_controller;

        [Header("Position")]
        [SerializeField]
        private GameObject m_positionProperties;
        [SerializeField]
        private GameObject m_scalePosition;
        [SerializeField]
        private StringEditor m_controllerPositionPointer;       
        [SerializeField]
        private OptionsEditorUnit m_controllerPositionUnit;
        [SerializeField]
        private FloatEditor m_controllerPositionScale;

        [Header("Velocity")]
        [SerializeField]
        private GameObject m_velocityProperties;
        [SerializeField]
        private GameObject m_scaleVelocity;
        [SerializeField]
        private StringEditor m_controllerVelocityPointer; 
        [SerializeField]
        private OptionsEditorUnit m_controllerVelocityUnit;
        [SerializeField]
        private FloatEditor m_controllerVelocityScale;

        private int m_index;
        private WebserviceController m_webserviceController;
        private SceneEntity[] m_entities;
        private NetworkSubscriberHandler[] m_subHandler;
        /// <summary>
        /// First entry of m_subHandler; unit derivation and the unit callbacks read and write only
        /// this handler, while the editors are bound to the whole array.
        /// </summary>
        private NetworkSubscriberHandler m_subscriberHandler;
        /// <summary>
        /// Both this and m_rigidBodyHandler come from the first RigidBodyEntity in selection order
        /// and are set only when m_hasRigidBodyEntity is true.
        /// </summary>
        private ActuatorHandler m_actuatorHandler;
        private RigidBodyHandler m_rigidBodyHandler;
        /// <summary>
        /// Rebuilt on every Init call and passed to UnitConvertor, which picks the unit matching
        /// the stored scale from these options.
        /// </summary>
        private Battlehub.RTEditor.RangeOptions.Option[] m_positionOptions;
        private Battlehub.RTEditor.RangeOptions.Option[] m_velocityOptions;
        /// <summary>
        /// Guards the unsubscribe in OnDeactivation, because the actuator handler is only
        /// subscribed when a rigid-body entity was selected.
        /// </summary>
        private bool m_hasRigidBodyEntity;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)        
        {  
            m_webserviceController = (WebserviceController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));
            var entities = p_entities as SceneEntity[] ?? p_entities.ToArray();
            
            // An empty selection changes nothing here: no binding, no context option and no theme
            // switch.
            if (entities.Length > 0)
            {
                m_index = p_index;
                m_entities = entities.ToArray(); 
                m_subHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkSubscriberHandler).ToArray();
                m_subscriberHandler = m_subHandler.FirstOrDefault();

                List<RigidBodyEntity> rigidBodyEntities = new List<RigidBodyEntity>();

                // Keeps selection order, so the handlers taken below belong to the first
                // rigid-body entity selected.
                foreach (Entity entity in entities)
                {
                    if (entity is RigidBodyEntity)
                    {
                        rigidBodyEntities.Add(entity as RigidBodyEntity);
                    }
                }

                m_hasRigidBodyEntity = rigidBodyEntities.Count > 0;

                if (m_hasRigidBodyEntity)
                {
                    m_rigidBodyHandler = rigidBodyEntities.Select(p_rigidBodyEntity => p_rigidBodyEntity.RigidBodyHandler).ToArray().FirstOrDefault();
                    m_actuatorHandler = rigidBodyEntities.Select(p_rigidBodyEntity => p_rigidBodyEntity.ActuatorHandler).ToArray().FirstOrDefault();
                    // Paired with the removal in OnDeactivation; while the panel is active, a mode
                    // change rebuilds the visible sections through OnCouplingModeChanged.
                    m_actuatorHandler.CouplingModeChanged += OnCouplingModeChanged;

                    // POSITION shows only position fields and VELOCITY only velocity fields. Any
                    // other mode shows and initialises both, matching the default branch of
                    // OnCouplingModeChanged.
                    if (m_actuatorHandler.ActuatorMode == ActuatorHandler.CouplingMode.POSITION)
                    {
                        InitControllerPosition();
                        m_positionProperties.SetActive(true);
                        m_velocityProperties.SetActive(false);
                    }
                    else if (m_actuatorHandler.ActuatorMode == ActuatorHandler.CouplingMode.VELOCITY)
                    {
                        InitControllerVelocity();
                        m_positionProperties.SetActive(false);
                        m_velocityProperties.SetActive(true);
                    }
                    else
                    {
                        InitControllerPosition();
                        InitControllerVelocity();
                        m_positionProperties.SetActive(true);
                        m_velocityProperties.SetActive(true);
                    }
                }

                new ComponentOption(m_application, Feature.WS_CONTROLLER, m_openContextMenu);
                m_componentBehaviour.SetMode(true, Theme.Light);
            }
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
            // Uses the flag from the last non-empty activation to decide whether a subscription
            // exists to remove.
            if(m_hasRigidBodyEntity)
            m_actuatorHandler.CouplingModeChanged -= OnCouplingModeChanged;
        }

        private void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }

        private void RemoveComponent()
        {
            m_webserviceController.RemoveWSController(m_entities);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Dark);
            }
            else
            {
                m_componentBehaviour.SetMode(true, Theme.Light);
            }
        }

        private void InitControllerPosition()
        {
            // Rebuilt each time because the part type or coupling mode may have changed since the
            // last call.
            m_positionOptions = null;

            // HINGE gets angular units (rad, deg); every other part type gets linear units (m,
            // mm). Both lists end with a custom entry.
            if (m_rigidBodyHandler.PartType == PartType.HINGE)
            {
                m_positionOptions = new Battlehub.RTEditor.RangeOptions.Option[] {
                new Battlehub.RTEditor.RangeOptions.Option("rad", UnitType.RADIAN),
                new Battlehub.RTEditor.RangeOptions.Option("deg", UnitType.DEGREE),
                new Battlehub.RTEditor.RangeOptions.Option("custom", UnitType.CUSTOM)
                };
            }
            else
            {
                m_positionOptions = new Battlehub.RTEditor.RangeOptions.Option[] {
                new Battlehub.RTEditor.RangeOptions.Option("m", UnitType.METERS),
                new Battlehub.RTEditor.RangeOptions.Option("mm", UnitType.MILIMETERS),
                new Battlehub.RTEditor.RangeOptions.Option("custom", UnitType.CUSTOM)
                };
            }

            // The option list is assigned before Init binds the unit editor to the
            // ControllerPositionUnit property.
            m_controllerPositionUnit.Options = m_positionOptions;
            m_controllerPositionPointer.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ControllerPositionPointer));
            m_controllerPositionScale.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ControllerPositionScale));
            // PositionUnitChanged is handed to the unit editor as its change callback.
            m_controllerPositionUnit.Init(m_subHandler, m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_x) => p_x.ControllerPositionUnit), null, string.Empty, null, null, PositionUnitChanged, true);

            // Runs after binding, so the unit shown is derived from the scale already stored on
            // the handler rather than from a previously stored unit.
            InitPositionUnit();
        }

        private void InitPositionUnit()
        {
            // Reads m_positionOptions, so InitControllerPosition must have built it first; the
            // part type lets the convertor treat hinge and linear scales differently.
            UnitType unit = UnitConvertor.FromScaleToPositionUnit(m_subscriberHandler.ControllerPositionScale, m_positionOptions, m_rigidBodyHandler.PartType);
            // Written only to the first handler, and the scale field stays hidden unless no listed
            // unit fits the scale and CUSTOM comes back.
            m_subscriberHandler.ControllerPositionUnit = unit;

            if (unit == UnitType.CUSTOM)
            {
                m_scalePosition.SetActive(true);
            }
            else
            {
                m_scalePosition.SetActive(false);
            }
        }

        private void InitControllerVelocity()
        {
            m_velocityOptions = null;

            // Same split as for position: hinges get rad/sec and deg/sec, other parts m/sec and
            // mm/sec, each list followed by custom.
            if (m_rigidBodyHandler.PartType == PartType.HINGE)
            {
                m_velocityOptions = new Battlehub.RTEditor.RangeOptions.Option[] {
                new Battlehub.RTEditor.RangeOptions.Option("rad/sec", UnitType.RADIAN_PER_SEC),
                new Battlehub.RTEditor.RangeOptions.Option("deg/sec", UnitType.DEGREE_PER_SEC),
                new Battlehub.RTEditor.RangeOptions.Option("custom", UnitType.CUSTOM)
                };
            }
            else
            {
                m_velocityOptions = new Battlehub.RTEditor.RangeOptions.Option[] {
                new Battlehub.RTEditor.RangeOptions.Option("m/sec", UnitType.METERS_PER_SEC),
                new Battlehub.RTEditor.RangeOptions.Option("mm/sec", UnitType.MILIMETERS_PER_SEC),
                new Battlehub.RTEditor.RangeOptions.Option("custom", UnitType.CUSTOM)
                };
            }

            m_controllerVelocityUnit.Options = m_velocityOptions;
            m_controllerVelocityPointer.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ControllerVelocityPointer));
            m_controllerVelocityScale.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ControllerVelocityScale));
            // VelocityUnitChanged is handed to the unit editor as its change callback.
            m_controllerVelocityUnit.Init(m_subHandler, m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_x) => p_x.ControllerVelocityUnit), null, string.Empty, null, null, VelocityUnitChanged, true);

            InitVelocityUnit();
        }

        private void InitVelocityUnit()
        {
            // Depends on m_velocityOptions having been built in InitControllerVelocity just
            // before.
            UnitType unit = UnitConvertor.FromScaleToVelocityUnit(m_subscriberHandler.ControllerVelocityScale, m_velocityOptions, m_rigidBodyHandler.PartType);
            m_subscriberHandler.ControllerVelocityUnit = unit;

            if (unit == UnitType.CUSTOM)
            {
                m_scaleVelocity.SetActive(true);
            }
            else
            {
                m_scaleVelocity.SetActive(false);
            }
        }

        /// <summary>
        /// Called through the actuator handler's CouplingModeChanged event. Here the sections are
        /// toggled before initialising, and each newly shown section gets fresh options and a unit
        /// derived from its current scale.
        /// </summary>
        private void OnCouplingModeChanged(ActuatorHandler.CouplingMode p_couplingMode)
        {
            switch (p_couplingMode)
            {
                case ActuatorHandler.CouplingMode.POSITION:
                    m_positionProperties.SetActive(true);
                    m_velocityProperties.SetActive(false);
                    InitControllerPosition();
                    break;

                case ActuatorHandler.CouplingMode.VELOCITY:
                    m_positionProperties.SetActive(false);
                    m_velocityProperties.SetActive(true);
                    InitControllerVelocity();
                    break;

                default:
                    m_positionProperties.SetActive(true);
                    m_velocityProperties.SetActive(true);
                    InitControllerPosition();
                    InitControllerVelocity();
                    break;
            }
        }

        /// <summary>
        /// Visibility is set first. Then the scale is overwritten from the chosen unit, so picking
        /// CUSTOM also replaces the scale with whatever FromPositionUnitToScale returns for it
        /// before the user edits the now visible scale field.
        /// </summary>
        private void PositionUnitChanged()
        {
            if (m_subscriberHandler.ControllerPositionUnit == UnitType.CUSTOM)
            {
                m_scalePosition.SetActive(true);
            }
            else
            {
                m_scalePosition.SetActive(false);
            }

            // Only the first handler's scale is written, even though the scale editor is bound to
            // every selected handler.
            m_subscriberHandler.ControllerPositionScale = UnitConvertor.FromPositionUnitToScale(m_subscriberHandler.ControllerPositionUnit);
        }

        /// <summary>
        /// Mirrors PositionUnitChanged for velocity: shows the scale field only for CUSTOM, then
        /// resets the first handler's velocity scale from the chosen unit.
        /// </summary>
        private void VelocityUnitChanged()
        {
            if (m_subscriberHandler.ControllerVelocityUnit == UnitType.CUSTOM)
            {
                m_scaleVelocity.SetActive(true);
            }
            else
            {
                m_scaleVelocity.SetActive(false);
            }

            m_subscriberHandler.ControllerVelocityScale = UnitConvertor.FromVelocityUnitToScale(m_subscriberHandler.ControllerVelocityUnit);
        }
    }
}
