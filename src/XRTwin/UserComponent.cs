/*
 * Inspector for a selected player entity. It binds the name editor to the entity's UserHandler.
 * For human players it also binds height, weight and avatar mode, and ends each height or weight
 * edit by sending both values to the PlayerController. A calibrate toggle starts calibration or
 * detaches the user, and the controller's PlayerCalibrationChanged event keeps its state and label
 * in sync while the component is enabled. Activation, deactivation and restriction changes switch
 * the component's theme and the toggle's visibility.
 */
using Interact.Ergonomics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace XRTwin
{
    public class UserComponent : UI.Inspector.InspectorEditor
    {
        [UnityEngine.SerializeField]
        private XRApplication m_application;
        [UnityEngine.SerializeField]
        private GARTATRO.RuntimeEditor.StringEditor m_name;
        [UnityEngine.SerializeField]
        private GARTATRO.RuntimeEditor.FloatEditor m_height;
        [UnityEngine.SerializeField]
        private GARTATRO.RuntimeEditor.FloatEditor m_weight;
        [UnityEngine.SerializeField]
        private Battlehub.RTEditor.EnumEditor m_visualization;
        [UnityEngine.SerializeField]
        private GARTATRO.XRSuite.UI.XRToggle m_calibrate;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject m_ergo;
        [UnityEngine.SerializeField]
        private GARTATRO.RuntimeEditor.ComponentBehaviour m_componentBehaviour;

        private Data.UserHandler m_userHandler;
        private Data.PlayerEntity m_playerEntity;
        private PlayerController m_playerController;

        /// <summary>
        /// Resolves the controller once, before the first subscription. Every subscription here is
        /// removed in OnDisable, so repeated enable and disable cycles do not stack handlers.
        /// </summary>
        private void OnEnable()
        {
            if (m_playerController == null)
                m_playerController = Battlehub.RTCommon.IOC.Resolve<PlayerController>();
            m_calibrate.onValueChanged.AddListener(OnCalibrationChanged);
            m_playerController.PlayerCalibrationChanged += SetCalibrateButtonLabel;
        }
        private void OnDisable()
        {
            m_calibrate.onValueChanged.RemoveListener(OnCalibrationChanged);
            m_playerController.PlayerCalibrationChanged -= SetCalibrateButtonLabel;
        }
        /// <summary>
        /// Only the first PlayerEntity is used, and Cast throws if any entity is not one. ApplyMode
        /// runs after the name binding so the calibrate toggle matches the current mode.
        /// </summary>
        protected override void OnActivation(IEnumerable<Data.SceneEntity> p_entities, int p_index)
        {
            Data.Entity[] sceneEntities = (p_entities as Data.SceneEntity[]) ?? p_entities.ToArray();
            if (sceneEntities.Length > 0)
            {
                Data.PlayerEntity[] playerEntities = sceneEntities.Cast<Data.PlayerEntity>().ToArray();
                m_playerEntity = playerEntities.FirstOrDefault();
                m_userHandler = m_playerEntity.UserHandler;
                m_name.Init(m_userHandler, Battlehub.Utils.Strong.MemberInfo((Data.UserHandler p_user) => p_user.Name));
                ApplyMode(m_application.ApplicationModeMachine.CurrentState.Mode);
                if (m_playerController.PlayerIsHuman)
                {
                    m_ergo.SetActive(true);
                    // Each end of an edit sends both the current height and weight, so editing one
                    // value also reapplies the other.
                    m_height.Init(m_userHandler, m_userHandler, Battlehub.Utils.Strong.MemberInfo((Data.UserHandler p_transform) => p_transform.Height), null, string.Empty,onEndEdit: () => m_playerController.UpdateUserAsync(m_playerEntity.ScenePart, m_userHandler.Height, m_userHandler.Weight));
                    m_weight.Init(m_userHandler, m_userHandler, Battlehub.Utils.Strong.MemberInfo((Data.UserHandler p_transform) => p_transform.Weight), null, string.Empty,onEndEdit: () => m_playerController.UpdateUserAsync(m_playerEntity.ScenePart, m_userHandler.Height, m_userHandler.Weight));
                    m_visualization.Init(m_userHandler, Battlehub.Utils.Strong.MemberInfo((Data.UserHandler p_transform) => p_transform.AvatarMode));
                }
                else
                    m_ergo.SetActive(false);

            }
            // Runs even when no entities were passed, so the panel always gets the app appearance
            // and the dark theme on activation.
            m_application.ApplyUiAppearance(transform);
            m_componentBehaviour.SetMode(true, GARTATRO.RuntimeEditor.Theme.Dark);
        }

        /// <summary>
        /// The calibrate toggle is visible only in SIMULATION mode with a human player.
        /// OnRestrictionChanged can later override this visibility.
        /// </summary>
        public override void ApplyMode(XRApplicationMode p_mode)
        {
            if (p_mode == XRApplicationMode.SIMULATION && m_playerController.PlayerIsHuman)
            {
                m_calibrate.gameObject.SetActive(true);
                SetCalibrationValue();
            }
            else
            {
                m_calibrate.gameObject.SetActive(false);
            }
        }
        private void SetCalibrationValue()
        {
            SetCalibrateButtonLabel();
        }

        /// <summary>
        /// Turning the toggle on launches calibration with a default CallbackContext. Turning it
        /// off detaches the entity chosen in OnActivation.
        /// </summary>
        private void OnCalibrationChanged(bool p_isCalibrating)
        {
            if (p_isCalibrating)
                m_playerController.LaunchCalibrateAndAttach(new InputAction.CallbackContext());
            else
                m_playerController.DetachUser(m_playerEntity);
        }
        /// <summary>
        /// While calibration has started, the toggle is off and labelled "Calibrate"; otherwise it
        /// is on and labelled "Detach". SetOnWithoutNotify keeps OnCalibrationChanged from firing
        /// and launching or detaching again.
        /// </summary>
        private void SetCalibrateButtonLabel()
        {
            bool start = CalibrationManager.CalibrationStarted;
            m_calibrate.SetOnWithoutNotify(!start);
            m_calibrate.Label = start ?"Calibrate":"Detach";
        }

        protected override void OnDeactivation() => m_componentBehaviour.SetMode(false, GARTATRO.RuntimeEditor.Theme.Light);
        /// <summary>
        /// Restricted mode uses the light theme and shows the calibrate toggle. Unrestricted mode
        /// uses the dark theme and hides it.
        /// </summary>
        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, GARTATRO.RuntimeEditor.Theme.Light);
                m_calibrate.gameObject.SetActive(true);
            }
            else
            {
                m_componentBehaviour.SetMode(true, GARTATRO.RuntimeEditor.Theme.Dark);
                m_calibrate.gameObject.SetActive(false);
            }
        }
    }
}
