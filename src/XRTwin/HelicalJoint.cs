/*
 * Builds an inspector panel that edits screw-joint settings on one or more RigidBodyHandler
 * objects at once: center, axis, screw thread value, optional axis limits, initial angle, optional
 * rotation damping and friction, and a weld flag. Initialize binds each widget to one handler
 * member across all given handlers. Each optional-value toggle carries a callback that reads the
 * first handler's flag and value, then enables or disables the matching float editor. The weld
 * widget is bound separately by InitWeldAtStart or InitWeldMode, and OnDestroy clears the
 * listeners that SetCanPickCallback adds.
 */
using GARTATRO.RuntimeEditor;

using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using XRTwin.Data;

namespace XRTwin
{
    public class HelicalJoint : PhysicsJoint
    {
        [SerializeField] private Vector3Editor m_center = default;
        [SerializeField] private Vector3Editor m_axis = default;
        [SerializeField] private Toggle m_pickAxis = default;
        [SerializeField] private FloatEditor m_screwThread = default;
        [SerializeField] private BoolEditor m_useAxisMinValue = default;
        [SerializeField] private FloatEditor m_axisMinValue = default;
        [SerializeField] private BoolEditor m_useAxisMaxValue = default;
        [SerializeField] private FloatEditor m_axisMaxValue = default;
        [SerializeField] private FloatEditor m_initialAngle = default;
        [SerializeField] private BoolEditor m_useRotationDamping = default;
        [SerializeField] private FloatEditor m_rotationDampingValue = default;
        [SerializeField] private BoolEditor m_useRotationFriction = default;
        [SerializeField] private FloatEditor m_rotationFrictionValue = default;
        [SerializeField] private BoolEditor m_welded = default;

        /// <summary>
        /// Removes every listener on the pick-axis toggle, including all those added by
        /// SetCanPickCallback.
        /// </summary>
        public override void OnDestroy()
        {
            m_pickAxis.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// The toggle callbacks below read only p_firstRigidBodyHandler, while the editors
        /// themselves are bound to the whole array. p_focusOnClick is not used in this method.
        /// </summary>
        public override void Initialize(RigidBodyHandler[] p_rigidBodyHandlers, RigidBodyHandler p_firstRigidBodyHandler, Action<object> p_focusOnClick)
        {
            m_center.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.Center));
            m_axis.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.Axis));
            m_screwThread.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.ScrewValue));
            // The last argument is a callback that reads the first handler's current flag and
            // minimum. With several handlers selected, the dependent editor's state and value
            // follow only that first handler.
            m_useAxisMinValue.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseAxisMinValue), null, null, null, null, () => OnUseAxisMinValue(p_firstRigidBodyHandler.UseAxisMinValue, p_firstRigidBodyHandler.MinAxisValue));
            m_axisMinValue.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.MinAxisValue));
            // Sets the minimum editor's starting enabled state from the first handler's flag. The
            // maximum editor gets the same treatment further down.
            m_axisMinValue.SetState(p_firstRigidBodyHandler.UseAxisMinValue);
            m_useAxisMaxValue.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseAxisMaxValue), null, null, null, null, () => OnUseAxisMaxValue(p_firstRigidBodyHandler.UseAxisMaxValue, p_firstRigidBodyHandler.MaxAxisValue));
            m_axisMaxValue.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.MaxAxisValue));
            m_axisMaxValue.SetState(p_firstRigidBodyHandler.UseAxisMaxValue);
            m_initialAngle.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.InitialAngle));
            // Follows the same pattern as the axis limits: the toggle's callback drives the
            // damping value editor from the first handler's damping flag and value.
            m_useRotationDamping.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseRotationDamping), null, null, null, null, () => OnUseRotationDamping(p_firstRigidBodyHandler.UseRotationDamping, p_firstRigidBodyHandler.AxisDampingValue));
            m_rotationDampingValue.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.AxisDampingValue));
            m_useRotationFriction.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseFriction), null, null, null, null, () => OnUseRotationFriction(p_firstRigidBodyHandler.UseFriction, p_firstRigidBodyHandler.AxisFrictionValue));
            m_rotationFrictionValue.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.AxisFrictionValue));
        }

        /// <summary>
        /// Each call adds another listener, so after two calls every toggle change invokes
        /// p_canPick twice. Passing m_pickAxis lets the receiver tell which toggle fired.
        /// </summary>
        public void SetCanPickCallback(Action<Toggle, bool> p_canPick)
        {
            m_pickAxis.onValueChanged.AddListener(delegate (bool p_isOn)
            {
                p_canPick.Invoke(m_pickAxis, p_isOn);
            });
        }

        /// <summary>
        /// Binds the shared weld editor to WeldAtStart. InitWeldMode binds the same editor to
        /// IsWeld instead.
        /// </summary>
        public override void InitWeldAtStart(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            m_welded.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.WeldAtStart));
        }

        public override void InitWeldMode(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            m_welded.Init(p_rigidBodyHandlers, Battlehub.Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.IsWeld));
        }

        #region UI Methods
        /// <summary>
        /// The value is pushed only when the limit is in use. For example, with p_isUsed false and
        /// p_value 5, the editor is disabled and keeps whatever value it showed before.
        /// </summary>
        private void OnUseAxisMinValue(bool p_isUsed, float p_value)
        {
            m_axisMinValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_axisMinValue.SetValue(p_value);
            }
        }

        /// <summary>
        /// Mirrors OnUseAxisMinValue for the upper limit: it enables or disables the editor and
        /// writes the value only when enabled.
        /// </summary>
        private void OnUseAxisMaxValue(bool p_isUsed, float p_value)
        {
            m_axisMaxValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_axisMaxValue.SetValue(p_value);
            }
        }

        /// <summary>
        /// Works the same way for damping: a disabled editor is left showing its previous value.
        /// </summary>
        private void OnUseRotationDamping(bool p_isUsed, float p_value)
        {
            m_rotationDampingValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_rotationDampingValue.SetValue(p_value);
            }
        }

        /// <summary>
        /// Works the same way for friction, driven by the first handler's UseFriction and
        /// AxisFrictionValue.
        /// </summary>
        private void OnUseRotationFriction(bool p_isUsed, float p_value)
        {
            m_rotationFrictionValue.SetState(p_isUsed);
            if (p_isUsed)
            {
                m_rotationFrictionValue.SetValue(p_value);
            }
        }
        #endregion
    }
}
