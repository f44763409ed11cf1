/*
 * Shows a runtime editor dialog for inspecting the joint currently targeted by the ObjectManager
 * and editing its PD controller. Opening the dialog subscribes to the manager's target and
 * selection-mode events, and each event rebuilds every panel from the manager's current target.
 * The add, remove and mode buttons change the controller and then refresh the panels. The value
 * fields parse the typed text and send it to KinematicsManager without refreshing. Prismatic
 * positions and velocities are scaled by m_distanceUnit for display and divided by it on input;
 * hinge values pass through unchanged.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using RalmeTor.Core;

namespace XRTwin.Physics.UI
{
    /// <summary>
    /// Relies on the dialog host to supply m_parent before InitDialog runs; the UI button and field
    /// events in the scene call the public On* methods.
    /// </summary>
    public class MonitorDialog : GARTATRO.RuntimeEditor.DialogContent
    {
        /// <summary>
        /// Found once in Awake and used without a null check, so the scene must contain an
        /// ObjectManager before this dialog is enabled.
        /// </summary>
        private ObjectManager m_objectManager = null;
        /// <summary>
        /// Display factor for prismatic values only. With 1000, a stored desired position of 0.25
        /// is shown as "250", and typing "250" sends 250 / 1000 = 0.25 back.
        /// </summary>
        private float m_distanceUnit;
        /// <summary>
        /// NumberStyles.Number with the invariant culture accepts a sign, a '.' decimal point, ','
        /// group separators and surrounding spaces, but no exponent. So "1,000.5" parses to 1000.5
        /// and "1e3" is rejected.
        /// </summary>
        private NumberStyles m_numberStyle;
        private CultureInfo m_cultureInfo;

        [SerializeField]
        private GameObject m_targetPanel = null;

        [SerializeField]
        private GameObject m_controllerPanel = null;
        [SerializeField]
        private GameObject m_controllerNonePanel = null;
        [SerializeField]
        private GameObject m_controllerValidPanel = null;
        [SerializeField]
        private GameObject m_controllerPositionPanel = null;
        [SerializeField]
        private GameObject m_controllerPositionHingePanel = null;
        [SerializeField]
        private GameObject m_controllerPositionPrismaticPanel = null;
        [SerializeField]
        private GameObject m_controllerVelocityPanel = null;
        [SerializeField]
        private GameObject m_controllerVelocityHingePanel = null;
        [SerializeField]
        private GameObject m_controllerVelocityPrismaticPanel = null;

        [SerializeField]
        private Text m_targetName = null;
        [SerializeField]
        private Text m_targetInfo = null;

        [SerializeField]
        private Dropdown m_controllerMode = null;
        [SerializeField]
        private InputField m_desiredPositionValueHinge = null;
        [SerializeField]
        private InputField m_desiredPositionValuePrismatic = null;
        [SerializeField]
        private InputField m_proportionalGainValue = null;
        [SerializeField]
        private InputField m_desiredVelocityValueHinge = null;
        [SerializeField]
        private InputField m_desiredVelocityValuePrismatic = null;
        [SerializeField]
        private InputField m_derivedGainValue = null;

		#region Unity Callbacks

        private void Awake()
        {
            m_objectManager = GameObject.FindObjectOfType<ObjectManager>();
            m_distanceUnit = 1000f;
            m_numberStyle = NumberStyles.Number;
            m_cultureInfo = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Unity runs Awake before OnEnable, so m_objectManager is set here. The immediate refresh
        /// makes a reopened dialog show the current target rather than the state from when it was
        /// last closed.
        /// </summary>
        private void OnEnable()
        {
            m_objectManager.TargetChanged += RefreshPanels;
            m_objectManager.SelectionModeChanged += RefreshSelectionMode;
            RefreshPanels();
        }

        /// <summary>
        /// Unsubscribes so that a closed dialog no longer reacts to target changes.
        /// </summary>
        private void OnDisable()
        {
            m_objectManager.TargetChanged -= RefreshPanels;
            m_objectManager.SelectionModeChanged -= RefreshSelectionMode;
        }

        #endregion // Unity callbacks

        #region Dialog Methods

        /// <summary>
        /// The dialog has a single Close button and no cancel; edits are applied as they are made.
        /// </summary>
        protected override void InitDialog()
        {
            m_parent.OkText     = "Close";
            m_parent.IsOkVisible     = true;
            m_parent.IsCancelVisible = false;
        }

        #endregion // Dialog Methods

        #region Refresh Methods

        /// <summary>
        /// A selection-mode change can show or hide whole panels, so the full refresh runs.
        /// </summary>
        private void RefreshSelectionMode()
        {
            RefreshPanels();
        }

        private void RefreshPanels()
        {
            RefreshPanels(m_objectManager.CurrentTarget, m_objectManager.SecondaryTarget, m_objectManager.SelectMode);
        }

        /// <summary>
        /// p_secondaryTarget is accepted but not passed to either panel refresh.
        /// </summary>
        private void RefreshPanels(Transform p_target, Transform p_secondaryTarget, ObjectManager.SelectionMode p_selectionMode)
        {
            RefreshTargetPanel    (p_target, p_selectionMode);
            RefreshControllerPanel(p_target, p_selectionMode);
        }

        private void RefreshTargetPanel(Transform p_target, ObjectManager.SelectionMode p_selectionMode)
        {
            // Outside Normal mode the target panel stays visible, but its name and info texts keep
            // whatever they showed last.
            if(p_selectionMode != ObjectManager.SelectionMode.Normal)
            {
                m_targetPanel.SetActive(true);
            }
            else
            {
                m_targetPanel.SetActive(p_target != null);
                m_targetName.text = p_target == null ? "" : p_target.name;
                // The info text is empty for a unit joint. It shows the warning for anything else,
                // including a null target.
                m_targetInfo.text = KinematicsManager.IsPartUnitJoint(p_target) ? "" : "Target must be either REVOLUTE or PRISMATIC to enable controller functionalities";
            }
        }

        private void RefreshControllerPanel(Transform p_target, ObjectManager.SelectionMode p_selectionMode)
        {
            // Outside Normal mode the controller panel is hidden, and none of its fields are
            // updated.
            if(p_selectionMode != ObjectManager.SelectionMode.Normal)
            {
                m_controllerPanel.SetActive(false);
            }
            else
            {
                m_controllerPanel.SetActive(KinematicsManager.IsPartUnitJoint(p_target));

                XdeUnitJointPDController l_controller;
                // The none and valid sub-panels are mutually exclusive, so exactly one of them is
                // active.
                bool l_isValid = KinematicsManager.IsPartControllerValid(p_target, out l_controller);
                m_controllerNonePanel.SetActive(!l_isValid);
                m_controllerValidPanel.SetActive(l_isValid);

                var l_mode = KinematicsManager.GetPartControllerMode(p_target);
                // The cast assumes the dropdown's option order matches the coupling_mode enum
                // values; OnSetControllerMode casts the index back the same way. POSITION_VELOCITY
                // turns on both the position and velocity panels.
                m_controllerMode.value = (int) l_mode;
                m_controllerPositionPanel.SetActive(l_mode == xde_types.core.coupling_mode.POSITION || l_mode == xde_types.core.coupling_mode.POSITION_VELOCITY);
                m_controllerVelocityPanel.SetActive(l_mode == xde_types.core.coupling_mode.VELOCITY || l_mode == xde_types.core.coupling_mode.POSITION_VELOCITY);

                // Writing with the invariant NumberFormat matches the culture used for parsing, so
                // a displayed value can be parsed back unchanged.
                m_proportionalGainValue.text = KinematicsManager.GetPartControllerProportionalGain(p_target).ToString(CultureInfo.InvariantCulture.NumberFormat);
                m_derivedGainValue.text = KinematicsManager.GetPartControllerDerivedGain(p_target).ToString(CultureInfo.InvariantCulture.NumberFormat);

                var l_type = KinematicsManager.GetPartType(p_target);
                m_controllerPositionHingePanel.SetActive(l_type == KinematicsManager.PartType.HINGE);
                m_controllerPositionPrismaticPanel.SetActive(l_type == KinematicsManager.PartType.PRISMATIC);
                m_controllerVelocityHingePanel.SetActive(l_type == KinematicsManager.PartType.HINGE);
                m_controllerVelocityPrismaticPanel.SetActive(l_type == KinematicsManager.PartType.PRISMATIC);

                // Both the hinge and prismatic fields are always filled; only the sub-panels
                // matching the part type are visible.
                m_desiredPositionValuePrismatic.text = (m_distanceUnit * KinematicsManager.GetPartControllerDesiredPosition(p_target)).ToString(CultureInfo.InvariantCulture.NumberFormat);
                m_desiredVelocityValuePrismatic.text = (m_distanceUnit * KinematicsManager.GetPartControllerDesiredVelocity(p_target)).ToString(CultureInfo.InvariantCulture.NumberFormat);
                m_desiredPositionValueHinge.text = (KinematicsManager.GetPartControllerDesiredPosition(p_target)).ToString(CultureInfo.InvariantCulture.NumberFormat);
                m_desiredVelocityValueHinge.text = (KinematicsManager.GetPartControllerDesiredVelocity(p_target)).ToString(CultureInfo.InvariantCulture.NumberFormat);
            }
        }

        #endregion // Refresh Methods

        #region Controller Callbacks

        /// <summary>
        /// Adding or removing a controller changes which panels are valid, so the panels are
        /// refreshed after the call.
        /// </summary>
        public void OnAddController()
        {
            KinematicsManager.AddControllerToTarget(m_objectManager.CurrentTarget);
            RefreshPanels();
        }

        public void OnRemoveController()
        {
            KinematicsManager.RemoveControllerFromTarget(m_objectManager.CurrentTarget);
            RefreshPanels();
        }

        /// <summary>
        /// The refresh shows or hides the position and velocity panels for the newly selected mode.
        /// </summary>
        public void OnSetControllerMode()
        {
            KinematicsManager.SetTargetControllerMode(m_objectManager.CurrentTarget, (xde_types.core.coupling_mode)m_controllerMode.value);
            RefreshPanels();
        }

        /// <summary>
        /// If parsing fails, nothing is sent, and the field keeps the rejected text until the next
        /// refresh.
        /// </summary>
        public void OnSetControllerDesiredPositionHinge()
        {
            double l_value;
            if( double.TryParse(m_desiredPositionValueHinge.text, m_numberStyle, m_cultureInfo, out l_value))
            {
                KinematicsManager.SetTargetControllerDesiredPosition(m_objectManager.CurrentTarget, l_value);
            }
        }

        /// <summary>
        /// Reverses the display scaling; for example, "50" becomes 50 / 1000 = 0.05.
        /// </summary>
        public void OnSetControllerDesiredPositionPrismatic()
        {
            double l_value;
            if( double.TryParse(m_desiredPositionValuePrismatic.text, m_numberStyle, m_cultureInfo, out l_value))
            {
                KinematicsManager.SetTargetControllerDesiredPosition(m_objectManager.CurrentTarget, l_value / m_distanceUnit);
            }
        }

        public void OnSetControllerDesiredVelocityHinge()
        {
            double l_value;
            if( double.TryParse(m_desiredVelocityValueHinge.text, m_numberStyle, m_cultureInfo, out l_value))
            {
                KinematicsManager.SetTargetControllerDesiredVelocity(m_objectManager.CurrentTarget, l_value);
            }
        }

        /// <summary>
        /// Uses the same division by m_distanceUnit as the prismatic position field.
        /// </summary>
        public void OnSetControllerDesiredVelocityPrismatic()
        {
            double l_value;
            if( double.TryParse(m_desiredVelocityValuePrismatic.text, m_numberStyle, m_cultureInfo, out l_value))
            {
                KinematicsManager.SetTargetControllerDesiredVelocity(m_objectManager.CurrentTarget, l_value / m_distanceUnit);
            }
        }

        /// <summary>
        /// The gains are sent without scaling for both hinge and prismatic joints.
        /// </summary>
        public void OnSetControllerProportionalGain()
        {
            double l_value;
            if( double.TryParse(m_proportionalGainValue.text, m_numberStyle, m_cultureInfo, out l_value))
            {
                KinematicsManager.SetTargetControllerProportionalGain(m_objectManager.CurrentTarget, l_value);
            }
        }

        public void OnSetControllerDerivedGain()
        {
            double l_value;
            if( double.TryParse(m_derivedGainValue.text, m_numberStyle, m_cultureInfo, out l_value))
            {
                KinematicsManager.SetTargetControllerDerivedGain(m_objectManager.CurrentTarget, l_value);
            }
        }

        #endregion // Controller Callbacks
    }
}
