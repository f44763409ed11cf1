/*
 * Bridges a hinge joint behaviour to its simulation component m_icc in both directions. Configure
 * and ConfigureInNoPlayMode both go through ConfigureInternal, which turns the behaviour's
 * geometry into the parent's frame and its angles into radians. ConfigureBehaviour copies the
 * values back, turning radians into degrees. In no-play mode, CreateInNoPlayModeAsync must run
 * before ConfigureInNoPlayMode, because ConfigureInternal writes to m_icc without a null check.
 * The runtime setters and SetChildBodyPosition do nothing, or report success, when m_icc is null.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using Joint = xde.client.core.Joint;
using HingeJoint = xde.client.core.HingeJoint;

namespace RalmeTor.Core.Component
{

    /// <summary>
    /// Bridges a hinge joint behaviour to its simulation component; the setup mirrors the helical
    /// joint, but limits sit inside p_limits.
    /// </summary>
    public class UCHingeJoint : UnityComponent<HingeJoint, XdeHingeJoint>, IUnitJointComponent, IUnityEditorComponent
    {
        public Joint Joint => m_icc;
        public UnitJoint UnitJoint => m_icc;
        public override void Configure()
        {
            ConfigureInternal(true);
        }
        /// <summary>
        /// Fills every geometry, angle, limit, damping, friction and weld field of m_icc. It
        /// dereferences m_icc and m_behaviour without checks, so both must already exist.
        /// </summary>
        private void ConfigureInternal(bool playMode)
        {
            // The shared joint setup runs first, and the hinge-specific fields are written after
            // it.
            JointComponent.ConfigureJoint(this, playMode);

            // With no configuration transform, the axis and center are taken as already given in
            // the parent's local frame, or in world space when there is no parent.
            if (m_behaviour.configurationTransform == null)
            {
                m_icc.p_axis = m_behaviour.axis;
                if (m_behaviour.parentBody != null)
                {
                    // Parent-local center, scaled by the parent's world scale, is used when there
                    // is no configuration transform.
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = m_behaviour.center;
                }
            }
            else
            {
                //world param
                Vector3 a = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
                // TransformDirection ignores position and scale, while TransformPoint applies the
                // full transform. For example, an unrotated, unit-scale transform at (1,0,0) maps
                // center (0,1,0) to (1,1,0) but leaves the axis unchanged.
                Vector3 c = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);

                if (m_behaviour.parentBody != null)
                {
                    // World center goes into the parent frame and is then rescaled; the axis is
                    // only rotated back.
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(c);
                    // Example: a parent at the origin with lossyScale (2,2,2) and no rotation
                    // turns c = (1,1,0) into (0.5,0.5,0) through InverseTransformPoint, and this
                    // line scales it back to (1,1,0).
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                    m_icc.p_axis = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * a;
                }
                else
                {
                    m_icc.p_axis = a;
                    m_icc.p_center = c;
                }
            }

            // All angles here are converted from degrees to radians; for example, 180 becomes
            // about 3.1416.
            m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;
            m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
            m_icc.p_initial_velocity = Mathf.Deg2Rad * m_behaviour.initialVelocity;
            // The min and max limits are converted separately, and nothing here checks that min is
            // not above max.
            m_icc.p_limits.use_max_limit = m_behaviour.useMax;
            m_icc.p_limits.max_limit = Mathf.Deg2Rad * m_behaviour.maxValue;
            m_icc.p_limits.use_min_limit = m_behaviour.useMin;
            m_icc.p_limits.min_limit = Mathf.Deg2Rad * m_behaviour.minValue;
            // Damping and friction are passed on as given, with no unit conversion.
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;
            m_icc.p_use_friction = m_behaviour.useFriction;
            m_icc.p_dry_friction_limit = m_behaviour.friction;
            m_icc.p_weld_at_start = m_behaviour.weldedAtStart;
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, System.Collections.Generic.Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var clientHj = component as HingeJoint;

            // After this shared copy, the behaviour's configurationTransform is set to null. The
            // axis and center copied back are then read by ConfigureInternal as parent-frame
            // values.
            JointComponent.ConfigureBehaviour(behaviour as XdeHingeJoint, clientHj, map);

            (behaviour as XdeHingeJoint).configurationTransform = null;
            (behaviour as XdeHingeJoint).axis = clientHj.p_axis;
            (behaviour as XdeHingeJoint).center = clientHj.p_center;
            (behaviour as XdeHingeJoint).referenceAngle = Mathf.Rad2Deg * (float)clientHj.p_reference_angle;
            (behaviour as XdeHingeJoint).initialAngle = Mathf.Rad2Deg * (float)clientHj.p_initial_angle;
            (behaviour as XdeHingeJoint).useMax = clientHj.p_limits.use_max_limit;
            (behaviour as XdeHingeJoint).useMin = clientHj.p_limits.use_min_limit;
            (behaviour as XdeHingeJoint).useDamping = clientHj.p_use_damping;
            (behaviour as XdeHingeJoint).useFriction = clientHj.p_use_friction;
            (behaviour as XdeHingeJoint).maxValue = Mathf.Rad2Deg * (float)clientHj.p_limits.max_limit;
            (behaviour as XdeHingeJoint).minValue = Mathf.Rad2Deg * (float)clientHj.p_limits.min_limit;
            (behaviour as XdeHingeJoint).damping = (float)clientHj.p_damping;
            (behaviour as XdeHingeJoint).friction = (float)clientHj.p_dry_friction_limit;
            (behaviour as XdeHingeJoint).weldedAtStart = clientHj.p_weld_at_start;
        }

        /// <summary>
        /// Weld and Unweld are no-ops until the simulation component exists.
        /// </summary>
        public async Task Weld()
        {
            if (m_icc != null)
            {
                await m_icc.call_weldAsync();
            }
        }
        public async Task Unweld()
        {
            if (m_icc != null)
            {
                await m_icc.call_unweldAsync();
            }
        }

        public async Task<bool> SetUseMin(bool value)
        {
            // A missing simulation component counts as success.
            return m_icc == null || await m_icc.call_setUseMinAsync(value);
        }

        public async Task<bool> SetMinValue(float value)
        {
            // Degrees in, radians sent; e.g. 90 gives about 1.5708.
            return m_icc == null || await m_icc.call_setMinValueAsync(Mathf.Deg2Rad * value);
        }

        public async Task<bool> SetUseMax(bool value)
        {
            return m_icc == null || await m_icc.call_setUseMaxAsync(value);
        }

        /// <summary>
        /// Like SetMinValue, this returns true when m_icc is null; otherwise it returns the result
        /// of the remote call.
        /// </summary>
        public async Task<bool> SetMaxValue(float value)
        {
            return m_icc == null || await m_icc.call_setMaxValueAsync(Mathf.Deg2Rad * value);
        }

        /// <summary>
        /// The value is in degrees; the float Deg2Rad factor is widened to double, so 45 is sent as
        /// about 0.7854.
        /// </summary>
        public async Task SetPosition(double value)
        {
            if (m_icc != null)
            {
                await m_icc.call_setPositionAsync(Mathf.Deg2Rad * value);
            }
        }

        public async Task SetVelocity(double value)
        {
            if (m_icc != null)
            {
                await m_icc.call_setVelocityAsync(Mathf.Deg2Rad * value);
            }

        }

        /// <summary>
        /// Takes a world pose and sends it expressed in the parent body's frame when the parent is
        /// enabled; otherwise the pose is sent unchanged.
        /// </summary>
        public async Task SetChildBodyPosition(Displacementd childBodyPos)
        {
            if (m_icc==null) {
                return;
            }

            // The pose starts as the given world pose, so it is sent unchanged when the parent
            // check fails.
            Displacementd childBodyPosInParentNodeFrame = childBodyPos;

            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody))
            {
                // Multiplying by the inverse of the parent's world displacement turns world
                // coordinates into the parent frame.
                childBodyPosInParentNodeFrame = Displacementd.FromTransformWorld(m_behaviour.parentBody.transform).inverse * childBodyPosInParentNodeFrame;
            }

            // The pose sent is in the parent frame only when the parent body is enabled in the
            // hierarchy.
            await m_icc.call_setChildBodyPositionAsync(childBodyPosInParentNodeFrame);
        }

        /// <summary>
        /// Creates the client component synchronously and returns a task that is already complete.
        /// </summary>
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (HingeJoint)client.CreateComponent(HingeJoint.Type);
            return Task.FromResult(0);
        }
        /// <summary>
        /// Uses the same configuration as play mode, except that false is passed to
        /// JointComponent.ConfigureJoint.
        /// </summary>
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
