/*
 * Copies an XdePrismaticJoint's settings onto the engine's prismatic joint and back again.
 * Configure in play mode and ConfigureInNoPlayMode in the editor both go through
 * ConfigureInternal, which first runs the shared joint setup and then writes the axis, positions,
 * limits, damping, friction, weld flag and initial velocity. ConfigureBehaviour runs the other
 * way, filling a behaviour from an existing engine component. The runtime commands forward to the
 * engine's async calls once it exists. In the editor, CreateInNoPlayModeAsync has to run before
 * ConfigureInNoPlayMode, because ConfigureInternal uses the engine component without a null check.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Wrapper for a single-axis sliding joint; it also copies engine values back into the
    /// behaviour and forwards runtime commands.
    /// </summary>
    public class UCPrismaticJoint : UnityComponent<xde.client.core.PrismaticJoint, XdePrismaticJoint>, IUnitJointComponent, IUnityEditorComponent
    {
        #region IUnitJointComponent Implementation
        /// <summary>
        /// Both properties return the same engine object, exposed once as a generic Joint and once
        /// as a UnitJoint.
        /// </summary>
        public xde.client.core.Joint Joint => m_icc;
        public xde.client.core.UnitJoint UnitJoint => m_icc;
        #endregion
        #region Overriden Methods
        public override void Configure()
        {
            ConfigureInternal(true);
        }
        private void ConfigureInternal(bool playMode)
        {
            // The shared joint setup runs before any prismatic-specific field is written.
            JointComponent.ConfigureJoint(this, playMode);

            // Without a configuration transform the axis is sent exactly as authored.
            if (m_behaviour.configurationTransform == null)
            {
                m_icc.p_axis = (xde.unity.math.Vector3d)m_behaviour.axis;
            }
            else
            {
                // The axis is read as a direction in the configuration transform's local space, so
                // only rotation applies. For example, local (1,0,0) under a 90 degree yaw becomes
                // world (0,0,-1).
                Vector3 w_axis = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
                // With a configuration transform but no parent body, the world-space axis is sent
                // as it is.
                if (m_behaviour.parentBody == null)
                {
                    m_icc.p_axis = (xde.unity.math.Vector3d)w_axis;
                }
                else
                {
                    // A world axis is expressed in the parent's rotation only; scale does not
                    // affect a direction.
                    m_icc.p_axis = (xde.unity.math.Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * w_axis);
                }
            }
            // Positions, limits, damping and friction are passed through with no unit conversion.
            m_icc.p_reference_position = m_behaviour.referencePosition;
            m_icc.p_initial_position = m_behaviour.initialPosition;
            // Each limit value is written whether or not its enable flag is set, so the stored
            // value survives while the limit is switched off.
            m_icc.p_limits.use_max_limit = m_behaviour.useMax;
            m_icc.p_limits.max_limit = m_behaviour.maxValue;
            m_icc.p_limits.use_min_limit = m_behaviour.useMin;
            m_icc.p_limits.min_limit = m_behaviour.minValue;
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;
            m_icc.p_use_friction = m_behaviour.useFriction;
            m_icc.p_dry_friction_limit = m_behaviour.friction;
            m_icc.p_weld_at_start = m_behaviour.weldedAtStart;
            m_icc.p_initial_velocity = m_behaviour.initialVelocity;
        }
        #endregion
        #region AbstractBehaviourComponent Implementation
        /// <summary>
        /// The reverse mapping fills the behaviour from an engine component, narrowing doubles to
        /// float. Initial velocity is not copied back.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, System.Collections.Generic.Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var c = component as xde.client.core.PrismaticJoint;
            // The shared joint fields are filled first through the common helper and the component
            // map; the prismatic fields follow.
            JointComponent.ConfigureBehaviour((behaviour as XdePrismaticJoint), c, map);
            (behaviour as XdePrismaticJoint).axis = (Vector3)c.p_axis;
            (behaviour as XdePrismaticJoint).referencePosition = c.p_reference_position;
            (behaviour as XdePrismaticJoint).initialPosition = c.p_initial_position;
            (behaviour as XdePrismaticJoint).useMax = c.p_limits.use_max_limit;
            (behaviour as XdePrismaticJoint).useMin = c.p_limits.use_min_limit;
            (behaviour as XdePrismaticJoint).maxValue = (float)c.p_limits.max_limit;
            (behaviour as XdePrismaticJoint).minValue = (float)c.p_limits.min_limit;
            (behaviour as XdePrismaticJoint).useDamping = c.p_use_damping;
            (behaviour as XdePrismaticJoint).damping = (float)c.p_damping;
            (behaviour as XdePrismaticJoint).useFriction = c.p_use_friction;
            (behaviour as XdePrismaticJoint).friction = (float)c.p_dry_friction_limit;
            (behaviour as XdePrismaticJoint).weldedAtStart = c.p_weld_at_start;
        }
        #endregion
        #region IUnitJointComponent Implementation
        /// <summary>
        /// Weld, Unweld, SetPosition and SetVelocity quietly do nothing when there is no engine
        /// component and report no result.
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
        public async Task SetPosition(double value)
        {
            if (m_icc != null)
            {
                await m_icc.call_setPositionAsync(value);
            }
        }
        public async Task SetVelocity(double value)
        {
            if (m_icc != null)
            {
                await m_icc.call_setVelocityAsync(value);
            }
        }
        public async Task<bool> SetUseMin(bool value)
        {
            // These setters return true when no engine component exists, and otherwise return the
            // engine's result.
            bool ok = m_icc == null;
            if (!ok) ok = await m_icc.call_setUseMinAsync(value);
            return ok;
        }
        /// <summary>
        /// The same pattern holds here: with no component the method returns true, otherwise it
        /// returns the engine's answer.
        /// </summary>
        public async Task<bool> SetMinValue(float value)
        {
            bool ok = m_icc == null;
            if (!ok) { ok = await m_icc.call_setMinValueAsync(value); }
            return ok;
        }
        public async Task<bool> SetUseMax(bool value)
        {
            bool ok = m_icc == null;
            if (!ok) ok = await m_icc.call_setUseMaxAsync(value);
            return ok;
        }
        public async Task<bool> SetMaxValue(float value)
        {
            bool ok = m_icc == null;
            if (!ok) ok = await m_icc.call_setMaxValueAsync(value);
            return ok;
        }
        /// <summary>
        /// The child pose arrives in world space and is made relative to the parent body only when
        /// that parent is enabled in the hierarchy.
        /// </summary>
        public async Task SetChildBodyPosition(xde.unity.math.Displacementd childBodyPos)
        {
            // Without an engine component nothing is sent.
            if (m_icc == null) return;
            xde.unity.math.Displacementd finalPos = childBodyPos;
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody))
            {
                // Composing the inverse of the parent's world displacement with the world child
                // pose gives the pose in the parent's frame. If the parent is missing or disabled,
                // the world pose is sent unchanged.
                finalPos = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.parentBody.transform).inverse * finalPos;
            }
            await m_icc.call_setChildBodyPositionAsync(finalPos);
        }
        #endregion
        #region IUnityEditorComponent Overrides
        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // The engine component is created directly through the client and stored as m_icc,
            // which the editor configuration then relies on. The returned task is already
            // complete.
            m_icc = (xde.client.core.PrismaticJoint)client.CreateComponent(xde.client.core.PrismaticJoint.Type);
            return Task.FromResult<int>(0);
        }
        public void ConfigureInNoPlayMode()
        {
            // The editor path passes false, which only affects the shared joint setup.
            ConfigureInternal(false);
        }
        #endregion
    }
}
