/*
 * Inspector panel for prismatic-joint settings that binds each editor widget to a property on
 * every selected RigidBodyHandler. Initialize wires the editors, and each toggle editor gets a
 * late callback. After a value is applied, that callback enables or disables its paired value
 * field and refreshes it from the first handler. The mimic toggle switches between the mimic group
 * and the non-mimic group. The weld editor is bound by InitWeldAtStart or InitWeldMode, and
 * whichever runs last decides which property it edits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using GARTATRO.RuntimeEditor;
using Battlehub.RTEditor;
using Battlehub.Utils;

namespace XRTwin
{
    public class PrismaticJoint : PhysicsJoint
    {
        #region Serialized

        /**************************************/

        [SerializeField] Vector3Editor m_axis = default;

        /// <summary>
        /// Changes to this toggle are forwarded to the callback given to SetCanPickCallback, and
        /// OnDestroy removes them.
        /// </summary>
        [SerializeField] Toggle m_pickAxis = default;

        /// <summary>
        /// Its value decides whether m_isMimic or m_isNotMimic is shown.
        /// </summary>
        [SerializeField] BoolEditor m_mimicOtherPrismaticJoint = default;

        /// <summary>
        /// Each use flag below is paired with the value editor that follows it, and that value
        /// editor is enabled only while the flag is on.
        /// </summary>
        [Header("Is Not Mimic Prismatic Joint")]
        [SerializeField] GameObject m_isNotMimic = default;
        [SerializeField] BoolEditor m_useAxisMinValue = default;
        [SerializeField] FloatEditor m_axisMinValue = default;
        [SerializeField] BoolEditor m_useAxisMaxValue = default;
        [SerializeField] FloatEditor m_axisMaxValue = default;
        [SerializeField] FloatEditor m_initialPosition = default;
        [SerializeField] BoolEditor m_useTranslationDamping = default;
        [SerializeField] FloatEditor m_translationDampingValue = default;
        [SerializeField] BoolEditor m_useTranslationFriction = default;
        [SerializeField] FloatEditor m_translationFrictionValue = default;
        [SerializeField] BoolEditor m_welded = default;

        [Header("Is Mimic Hinge Joint")]
        [SerializeField] GameObject m_isMimic = default;
        [SerializeField] ObjectEditor m_controllingPrismaticJoint = default;
        [SerializeField] FloatEditor m_multiplicationFactor = default;
        [SerializeField] FloatEditor m_offset = default;
        /**************************************/

        #endregion

        #region Overriden Methods
        /**************************************/

        public override void OnDestroy()
        {
            // This clears every listener on the toggle, including any that were not added through
            // SetCanPickCallback.
            m_pickAxis.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// Every editor binds to all handlers in p_rigidBodyHandlers. The enabled states and values
        /// pushed by the late callbacks are read from p_firstRigidBodyHandler alone.
        /// </summary>
        public override void Initialize(RigidBodyHandler[] p_rigidBodyHandlers, RigidBodyHandler p_firstRigidBodyHandler, Action<object> p_focusOnClick)
        {
            m_mimicOtherPrismaticJoint.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, x => x.IsMimic, onLateValueApplied: () => { ShowMimic(p_firstRigidBodyHandler.IsMimic); });
            // Run once here so the correct group is visible before any edit is made.
            ShowMimic(p_firstRigidBodyHandler.IsMimic);

            m_axis.Init(p_rigidBodyHandlers, x => x.Axis);

            m_useAxisMinValue.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, x => x.UseAxisMinValue,
                onLateValueApplied: () => { OnUseAxisMinValue(p_firstRigidBodyHandler.UseAxisMinValue, p_firstRigidBodyHandler.MinAxisValue); });
            m_axisMinValue.Init(p_rigidBodyHandlers, x => x.MinAxisValue);

            // Sets the initial enabled state from the first handler, and OnUseAxisMinValue updates
            // it after later edits.
            m_axisMinValue.SetState(p_firstRigidBodyHandler.UseAxisMinValue);

            m_useAxisMaxValue.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, x => x.UseAxisMaxValue,
                onLateValueApplied: () => { OnUseAxisMaxValue(p_firstRigidBodyHandler.UseAxisMaxValue, p_firstRigidBodyHandler.MaxAxisValue); });
            m_axisMaxValue.Init(p_rigidBodyHandlers, x => x.MaxAxisValue);
            m_axisMaxValue.SetState(p_firstRigidBodyHandler.UseAxisMaxValue);

            m_initialPosition.Init(p_rigidBodyHandlers, x => x.InitialAngle);

            // Unlike the limit fields, the damping and friction value editors get no SetState call
            // here, so their enabled state is set only when their late callback runs.
            m_useTranslationDamping.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, x => x.UseRotationDamping,
                onLateValueApplied: () => { OnUseRotationDamping(p_firstRigidBodyHandler.UseRotationDamping, p_firstRigidBodyHandler.AxisDampingValue); });
            m_translationDampingValue.Init(p_rigidBodyHandlers, x => x.AxisDampingValue);

            m_useTranslationFriction.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, x => x.UseFriction,
                onLateValueApplied: () => { OnUseRotationFriction(p_firstRigidBodyHandler.UseFriction, p_firstRigidBodyHandler.AxisFrictionValue); });
            m_translationFrictionValue.Init(p_rigidBodyHandlers, x => x.AxisFrictionValue);

            m_controllingPrismaticJoint.Init(p_rigidBodyHandlers, x => x.MimicControllingJoint, null, p_focusOnClick);

            m_multiplicationFactor.Init(p_rigidBodyHandlers, x => x.MultiplicationFactor);
            m_offset.Init(p_rigidBodyHandlers, x => x.Offset);
        }

        /// <summary>
        /// Each call adds another listener, and the callback receives both the toggle itself and
        /// its new state.
        /// </summary>
        public void SetCanPickCallback(Action<Toggle, bool> p_canPick)
        {
            m_pickAxis.onValueChanged.AddListener(delegate (bool p_isOn) { p_canPick.Invoke(m_pickAxis, p_isOn); });
        }

        /// <summary>
        /// Both weld initializers rebind m_welded, the first one to WeldAtStart and the second one
        /// to IsWeld.
        /// </summary>
        public override void InitWeldAtStart(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            m_welded.Init(p_rigidBodyHandlers, p_rigidBodyEntity => p_rigidBodyEntity.WeldAtStart);
        }

        public override void InitWeldMode(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            m_welded.Init(p_rigidBodyHandlers, p_rigidBodyEntity => p_rigidBodyEntity.IsWeld);
        }

        /// <summary>
        /// The two groups are set to opposite states, so exactly one of them is active.
        /// </summary>
        public void ShowMimic(bool p_isMimic)
        {
            m_isMimic.SetActive(p_isMimic);
            m_isNotMimic.SetActive(!p_isMimic);
        }

        /// <summary>
        /// When disabled, the field keeps whatever value it last showed. When enabled, the
        /// handler's value is pushed in; for example, turning the flag on with MinAxisValue 0.5
        /// enables the field and shows 0.5.
        /// </summary>
        private void OnUseAxisMinValue(bool p_isUsed, float p_value)
        {
            m_axisMinValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_axisMinValue.SetValue(p_value);
            }
        }

        private void OnUseAxisMaxValue(bool p_isUsed, float p_value)
        {
            m_axisMaxValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_axisMaxValue.SetValue(p_value);
            }
        }

        /// <summary>
        /// Follows the same pattern as the limit handlers, applied to the damping value field.
        /// </summary>
        private void OnUseRotationDamping(bool p_isUsed, float p_value)
        {
            m_translationDampingValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_translationDampingValue.SetValue(p_value);
            }
        }

        /// <summary>
        /// Follows the same pattern, applied to the friction value field.
        /// </summary>
        private void OnUseRotationFriction(bool p_isUsed, float p_value)
        {
            m_translationFrictionValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_translationFrictionValue.SetValue(p_value);
            }
        }
        /**************************************/
        #endregion
    }
}
