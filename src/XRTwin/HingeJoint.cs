/*
 * Builds a hinge-joint inspector panel whose editors are each bound, in Initialize, to one
 * property of RigidBodyHandler over the whole handler array through a strongly typed member-info
 * expression. Each boolean "use" editor gets a callback that rereads the flag and value from the
 * first handler and enables or disables the paired value editor. The mimic flag switches between
 * two groups of child objects: one for a free joint's limits, angle, damping, friction and weld,
 * the other for the controlling joint, factor and offset. The welded editor is bound separately by
 * InitWeldAtStart or InitWeldMode, and the axis-pick toggle reports to a callback registered
 * through SetCanPickCallback.
 */
using GARTATRO.RuntimeEditor;
using System;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using Utils = Battlehub.Utils;

namespace XRTwin
{
    public class HingeJoint : PhysicsJoint
    {
        /// <summary>
        /// Center and axis editors stay visible in both mimic and non-mimic modes, as they sit
        /// outside the two grouped objects.
        /// </summary>
        [SerializeField] private Vector3Editor m_center = default;
        [SerializeField] private Vector3Editor m_axis = default;
        /// <summary>
        /// Plain UI toggle rather than a bound editor; its state reaches callers only through the
        /// listener added in SetCanPickCallback.
        /// </summary>
        [SerializeField] private Toggle m_pickAxis = default;
        [SerializeField] private BoolEditor m_mimicOtherHingeJoint = default;

        /// <summary>
        /// Fields under this header belong to the group shown when the joint is not a mimic.
        /// </summary>
        [Header("Is Not Mimic Hinge Joint")]
        [SerializeField] private GameObject m_isNotMimic = default;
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
        /// Fields under this header belong to the group shown when the joint is a mimic.
        /// </summary>
        [Header("Is Mimic Hinge Joint")]
        [SerializeField] private GameObject m_isMimic = default;
        [SerializeField] private ObjectEditor m_controllingHingeJoint = default;
        [SerializeField] private FloatEditor m_multiplicationFactor = default;
        [SerializeField] private FloatEditor m_offset = default;



        /// <summary>
        /// Removes every listener on the pick toggle, including any added by SetCanPickCallback, so
        /// a destroyed panel no longer calls back.
        /// </summary>
        public override void OnDestroy()
        {
            this.m_pickAxis.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// The first handler acts as the representative whose values drive the show and hide state;
        /// it should be an element of the handler array so its flags reflect the bound edits.
        /// </summary>
        public override void Initialize(Data.RigidBodyHandler[] p_rigidBodyHandlers, Data.RigidBodyHandler p_firstRigidBodyHandler, Action<object> p_focusOnClick)
        {
            // After a change the callback rereads IsMimic from the first handler rather than
            // taking a value argument, then swaps the visible group.
            m_mimicOtherHingeJoint.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.IsMimic), null, null, null, null,
                                        () =>
                                        {
                                            this.ShowMimic(p_firstRigidBodyHandler.IsMimic);
                                        });

            this.m_center.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.Center));
            this.m_axis.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.Axis));
            this.m_useAxisMinValue.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseAxisMinValue), null, null, null, null,
                                        () =>
                                        {
                                            this.OnUseAxisMinValue(p_firstRigidBodyHandler.UseAxisMinValue, p_firstRigidBodyHandler.MinAxisValue);
                                        });
            this.m_axisMinValue.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.MinAxisValue));
            // Sets the starting enabled state from the first handler, since the use-flag callback
            // runs only after later changes.
            this.m_axisMinValue.SetState(p_firstRigidBodyHandler.UseAxisMinValue);
            this.m_useAxisMaxValue.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseAxisMaxValue), null, null, null, null,
                                        () =>
                                        {
                                            this.OnUseAxisMaxValue(p_firstRigidBodyHandler.UseAxisMaxValue, p_firstRigidBodyHandler.MaxAxisValue);
                                        });
            this.m_axisMaxValue.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.MaxAxisValue));
            // Same starting-state step as the minimum: a false UseAxisMaxValue leaves the max
            // field disabled from the start.
            this.m_axisMaxValue.SetState(p_firstRigidBodyHandler.UseAxisMaxValue);
            this.m_initialAngle.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.InitialAngle));

            // Unlike the axis-limit toggles, this editor is given a label text as the fifth
            // argument.
            this.m_useRotationDamping.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseRotationDamping), null, "Rotation damping", null, null,
                           () =>
                           {
                               this.OnUseRotationDamping(p_firstRigidBodyHandler.UseRotationDamping, p_firstRigidBodyHandler.AxisDampingValue);
                           });
            this.m_rotationDampingValue.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.AxisDampingValue));

            this.m_useRotationFriction.Init(p_rigidBodyHandlers, p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.UseFriction), null, "Rotation friction", null, null,
                           () =>
                           {
                               this.OnUseRotationFriction(p_firstRigidBodyHandler.UseFriction, p_firstRigidBodyHandler.AxisFrictionValue);
                           });
            this.m_rotationFrictionValue.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.AxisFrictionValue));
            // Clicking the controlling-joint field passes the object to p_focusOnClick, letting
            // the caller focus it.
            this.m_controllingHingeJoint.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.MimicControllingJoint), focusOnClick: p_focusOnClick);
            this.m_multiplicationFactor.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.MultiplicationFactor));
            this.m_offset.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.Offset));

            this.m_center.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.Center));
            this.m_axis.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_x) => p_x.Axis));
        }
        /// <summary>
        /// Each call adds another listener without removing earlier ones, so calling it twice
        /// invokes both callbacks on every toggle change.
        /// </summary>
        public void SetCanPickCallback(Action<Toggle, bool> p_canPick)
        {
            this.m_pickAxis.onValueChanged.AddListener(p_isOn =>
            {
                p_canPick.Invoke(this.m_pickAxis, p_isOn);
            });
        }

        /// <summary>
        /// Binds the shared welded editor to WeldAtStart; InitWeldMode binds the same editor to
        /// IsWeld instead.
        /// </summary>
        public override void InitWeldAtStart(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            this.m_welded.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo<RigidBodyHandler, bool>((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.WeldAtStart), "Welded");
        }

        public override void InitWeldMode(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            this.m_welded.Init(p_rigidBodyHandlers, Utils.Strong.MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.IsWeld), "Welded");
        }

        /// <summary>
        /// Exactly one of the two groups is active for any input, e.g. true shows m_isMimic and
        /// hides m_isNotMimic.
        /// </summary>
        public void ShowMimic(bool p_isMimic)
        {
            this.m_isMimic.SetActive(p_isMimic);
            this.m_isNotMimic.SetActive(!p_isMimic);
        }

        /// <summary>
        /// Enabling the minimum limit loads the first handler's MinAxisValue into the field;
        /// disabling only greys it out and leaves its shown value untouched.
        /// </summary>
        private void OnUseAxisMinValue(bool p_isUsed, float p_value)
        {
            this.m_axisMinValue.SetState(p_isUsed);

            if (p_isUsed)
                m_axisMinValue.SetValue(p_value, -1);
        }
        /// <summary>
        /// Mirrors OnUseAxisMinValue for the maximum limit, e.g. a true flag with 90 enables the
        /// field and shows 90.
        /// </summary>
        private void OnUseAxisMaxValue(bool p_isUsed, float p_value)
        {
            this.m_axisMaxValue.SetState(p_isUsed);

            if (p_isUsed)
                m_axisMaxValue.SetValue(p_value, -1);
        }
        /// <summary>
        /// Same enable-then-fill pattern for rotation damping, using the first handler's
        /// AxisDampingValue.
        /// </summary>
        private void OnUseRotationDamping(bool p_isUsed, float p_value)
        {
            this.m_rotationDampingValue.SetState(p_isUsed);

            if (p_isUsed)
                m_rotationDampingValue.SetValue(p_value, -1);
        }
        /// <summary>
        /// Same enable-then-fill pattern for rotation friction, using the first handler's
        /// AxisFrictionValue.
        /// </summary>
        private void OnUseRotationFriction(bool p_isUsed, float p_value)
        {
            this.m_rotationFrictionValue.SetState(p_isUsed);

            if (p_isUsed)
                m_rotationFrictionValue.SetValue(p_value, -1);
        }
    }
}
