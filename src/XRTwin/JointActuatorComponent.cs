/*
 * Runs an inspector panel that edits the actuator settings of one or more selected rigid-body
 * entities together. On activation it gathers each entity's actuator handler and binds the
 * coupling-mode enum editor and the target and gain float editors to that handler array. Which of
 * the three editor groups is visible follows the coupling mode the handlers share. That visibility
 * is recomputed when the mode editor reports a change, whenever the rigid-body manager raises a
 * data update, and at the end of each activation. Start subscribes to the remove button and the
 * manager event, and OnDestroy removes both subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTEditor;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class JointActuatorComponent : XRTwin.UI.Inspector.InspectorEditor
    {
        [SerializeField] private XRApplication m_application = null;
        [SerializeField] private Button m_openContextMenu = null;
        [SerializeField] private Button m_removeComponent = null;

        /// <summary>
        /// Selection index stored at activation and handed back to the rigid-body manager when the
        /// actuator feature is removed.
        /// </summary>
        private int m_index;

        [Header("Commune Actuator")]
        [SerializeField]
        private EnumEditor m_controlMode = null;

        # region Actuator Position

        [Header("Position Actuator")]
        [SerializeField] private GameObject m_positionActuator = null;
        [SerializeField] private FloatEditor m_targetPositionPA = null;
        [SerializeField] private FloatEditor m_positionGainPA = null;
        [SerializeField] private FloatEditor m_currentPositionPA = null;

        # endregion
        
        # region Actuator Velocity

        [Header("Velocity Actuator")]
        [SerializeField] private GameObject m_velocityActuator = null;
        [SerializeField] private FloatEditor m_targetSpeedPV = null;
        [SerializeField] private FloatEditor m_speedGainPV = null;
        [SerializeField] private FloatEditor m_currentSpeedPV = null;

        # endregion
        
        # region Actuator Position Velocity
        
        [Header("Position+Velocity Actuator")]
        [SerializeField] private GameObject m_positionVelocityActuator = null;
        [SerializeField] private FloatEditor m_targetPositionPVA = null;
        [SerializeField] private FloatEditor m_positionGainPVA = null;
        [SerializeField] private FloatEditor m_targetSpeedPVA = null;
        [SerializeField] private FloatEditor m_speedGainPVA = null;
        [SerializeField] private FloatEditor m_currentPositionPVA = null;
        [SerializeField] private FloatEditor m_currentSpeedPVA = null;

        # endregion

        [SerializeField] private ComponentBehaviour m_componentBehaviour = null;

        /// <summary>
        /// Activated entities cast to rigid bodies; Cast throws if any activated entity is not one.
        /// </summary>
        private Data.RigidBodyEntity[] m_rbEntities;
        
        /// <summary>
        /// One handler per selected entity, in selection order; every float and enum editor is
        /// bound to this same array.
        /// </summary>
        private Data.ActuatorHandler[] m_rigidBodyHandler;
        
        /// <summary>
        /// Reference handler whose mode the others are compared against; it stays null until an
        /// activation with at least one entity.
        /// </summary>
        private Data.ActuatorHandler m_firstRigidBodyHandler = null;
        
        protected override void OnActivation(IEnumerable<Data.SceneEntity> p_entities, int p_index)
        {
            // Reuses the sequence directly when it already is an array, so it is not enumerated
            // twice.
            Data.Entity[] entities = p_entities as Data.Entity[] ?? p_entities.ToArray();

            if (entities.Length != 0)
            {
                m_index = p_index;
                m_rbEntities = entities.Cast<Data.RigidBodyEntity>().ToArray();

                m_rigidBodyHandler = m_rbEntities.Select(p_rigidBodyEntity => p_rigidBodyEntity.ActuatorHandler).ToArray();
                
                // First cannot throw here because the length check above guarantees at least one
                // handler.
                m_firstRigidBodyHandler = m_rigidBodyHandler.First();
                
                // Passing OnActuatorModeChanged as the callback makes a mode edit swap the visible
                // group straight away.
                m_controlMode.Init(m_rigidBodyHandler, m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, Data.ActuatorHandler.CouplingMode>((p_x) => p_x.ActuatorMode), null, string.Empty, null, null, OnActuatorModeChanged);
                
                // Position

                m_targetPositionPA.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity=>p_rigidBodyEntity.Position));
                
                m_positionGainPA.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity=>p_rigidBodyEntity.ProportionalGain));

                // Velocity

                m_targetSpeedPV.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity => p_rigidBodyEntity.Velocity), "TargetPoss");
                m_speedGainPV.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity => p_rigidBodyEntity.DerivedGain));
                
                // Position+Velocity

                m_targetPositionPVA.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity=>p_rigidBodyEntity.Position));
                m_positionGainPVA.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity=>p_rigidBodyEntity.ProportionalGain));

                // Velocity and DerivedGain are likewise shared with the velocity-only group.
                m_targetSpeedPVA.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity => p_rigidBodyEntity.Velocity));
                m_speedGainPVA.Init(m_rigidBodyHandler, Strong.MemberInfo<Data.ActuatorHandler, float>(p_rigidBodyEntity => p_rigidBodyEntity.DerivedGain));
            }

            // Attaches actuator-feature options to the context-menu button.
            new ComponentOption(m_application, Data.Feature.ACTUATOR, m_openContextMenu);

            // Runs even when the entity list was empty, using handlers from an earlier
            // activation when they are set.
            OnActuatorModeChanged();

            // Enabled mode is set last, after the visible group has been chosen.
            m_componentBehaviour.SetMode(true);
        }

        private void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_application.DataModel.Managers.RigidBodies.EntitiesDataUpdated += OnDataChanged;
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
            m_application.DataModel.Managers.RigidBodies.EntitiesDataUpdated -= OnDataChanged;
        }

        /// <summary>
        /// Removes the actuator feature from the entities of the most recent activation, not from
        /// whatever is selected at click time.
        /// </summary>
        private void RemoveComponent()
        {
            m_application.DataModel.Managers.RigidBodies.RemoveFeature(m_index, m_rbEntities, Data.Feature.ACTUATOR);
        }

        protected override void OnDeactivation() => m_componentBehaviour.SetMode(false, Theme.Grey);
        
        /// <summary>
        /// A restricted panel gets the same grey, disabled look as a deactivated one; lifting the
        /// restriction falls back to SetMode's defaults.
        /// </summary>
        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
                m_componentBehaviour.SetMode(false, Theme.Grey);
            else
                m_componentBehaviour.SetMode();
        }

        private void OnActuatorModeChanged()
        {
            // Does nothing while no activation has populated the handlers (an empty selection
            // leaves them null).
            if (m_firstRigidBodyHandler == null)
                return;
            Data.ActuatorHandler.CouplingMode actuatorMode = m_firstRigidBodyHandler.ActuatorMode;
            
            // With mixed modes, for example one handler in POSITION and another in VELOCITY, the
            // method returns and leaves the current group visibility unchanged.
            if (!m_rigidBodyHandler.All(p_rigidBody => p_rigidBody.ActuatorMode == m_firstRigidBodyHandler.ActuatorMode))
                return;
            
            // Each handled mode shows exactly one of the three groups and hides the other two.
            switch (actuatorMode)
            {
                case Data.ActuatorHandler.CouplingMode.POSITION:
                    m_positionActuator.SetActive(true);
                    m_velocityActuator.SetActive(false);
                    m_positionVelocityActuator.SetActive(false);
                    break;

                case Data.ActuatorHandler.CouplingMode.VELOCITY:
                    m_positionActuator.SetActive(false);
                    m_velocityActuator.SetActive(true);
                    m_positionVelocityActuator.SetActive(false);
                    break;

                case Data.ActuatorHandler.CouplingMode.POSITION_VELOCITY:
                    
                    m_positionActuator.SetActive(false);
                    m_velocityActuator.SetActive(false);
                    m_positionVelocityActuator.SetActive(true);
                    break;
                
                // Any other mode leaves the previous panel visibility untouched rather than hiding
                // all three groups.
                default:
                    return;
            }
        }

        /// <summary>
        /// Fires on any rigid-body update and ignores which entity changed, so every update
        /// rechecks the selected handlers' modes.
        /// </summary>
        private void OnDataChanged(Data.SceneEntity p_entity)
        {
            OnActuatorModeChanged();
        }
    }
}
