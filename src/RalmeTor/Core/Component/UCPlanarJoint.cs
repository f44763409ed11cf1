/*
 * Maps a planar joint's Unity-side settings onto its simulation client component and forwards
 * position and velocity requests to it. Play mode goes through Configure and editor mode through
 * ConfigureInNoPlayMode, and both run the same ConfigureInternal. In editor mode,
 * CreateInNoPlayModeAsync must run first, because ConfigureInternal writes to m_icc without a null
 * check. The runtime accessors return a default or do nothing while no client component exists.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
    public class UCPlanarJoint : UnityComponent<xde.client.core.PlanarJoint, XdePlanarJoint>, IJointComponent, IUnityEditorComponent
    {
        #region Implementation of IJointComponent
        public xde.client.core.Joint Joint => m_icc;
        #endregion
        #region Overriden Methods
        public override void Configure()
        {
            ConfigureInternal(true);
        }
        private void ConfigureInternal(bool playMode)
        {
            // The shared joint setup runs before any planar-specific value is written.
            JointComponent.ConfigureJoint(this, playMode);

            // Without a configuration transform, the joint frame is the behaviour's own transform.
            // Its local forward axis becomes plane axis U and its local right axis becomes V.
            var tr_config = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;
            Vector3 w_axisU = tr_config.TransformDirection(Vector3.forward);
            Vector3 w_axisV = tr_config.TransformDirection(Vector3.right);
            Vector3 w_center = tr_config.position;
            // With a parent body, the center and axes are given relative to that parent. Otherwise
            // they stay in world space.
            if (m_behaviour.parentBody != null)
            {
                // InverseTransformPoint divides out the parent's scale, and the Scale call on the
                // next line multiplies it back in. With the parent at the origin, unrotated and
                // scaled 2, a world center of (4,0,0) becomes (2,0,0) and then (4,0,0). The result
                // is a parent-relative offset in world units.
                m_icc.p_center = (xde.unity.math.Vector3d)m_behaviour.parentBody.transform.InverseTransformPoint(w_center);
                m_icc.p_center = (xde.unity.math.Vector3d)Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, (Vector3)m_icc.p_center);
                // Axes are only un-rotated, not scaled, so they keep their world length.
                m_icc.p_axisU = (xde.unity.math.Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * w_axisU);
                m_icc.p_axisV = (xde.unity.math.Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * w_axisV);
            }
            else
            {
                m_icc.p_axisU = (xde.unity.math.Vector3d)w_axisU;
                m_icc.p_axisV = (xde.unity.math.Vector3d)w_axisV;
                m_icc.p_center = (xde.unity.math.Vector3d)w_center;
            }

            // Only the x and y components are used, as the two in-plane coordinates.
            Vector2 refPos = new Vector2(m_behaviour.referencePositions.x, m_behaviour.referencePositions.y);
            m_icc.p_reference_positions = (xde.unity.math.Vector2d)refPos;
            Vector2 initPos = new Vector2(m_behaviour.initialPositions.x, m_behaviour.initialPositions.y);
            m_icc.p_initial_positions = (xde.unity.math.Vector2d)initPos;
            Vector2 initVel = new Vector2(m_behaviour.initialTransVelocity.x, m_behaviour.initialTransVelocity.y);
            m_icc.p_initial_transVelocity = (xde.unity.math.Vector2d)initVel;
            // Angles arrive in degrees and are stored in radians, so 90 becomes about 1.5708.
            m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;
            m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
            m_icc.p_initial_rotVelocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
            m_icc.p_use_damping = m_behaviour.useDamping;
            // The three damping slots are linear, linear and angular.
            m_icc.p_damping = (xde.unity.math.Vector3d)new Vector3(m_behaviour.linearDamping, m_behaviour.linearDamping, m_behaviour.angularDamping);
        }
        #endregion
        #region IJointComponent Implementation
        public async Task<Vector3> GetPosition()
        {
            if (m_icc == null) return Vector3.zero;
            return (Vector3)await m_icc.call_getPositionsAsync();
        }
        public async Task SetPosition(Vector3 value)
        {
            if (m_icc == null) return;
            await m_icc.call_setPositionsAsync((xde.unity.math.Vector3d)value);
        }
        public async Task SetVelocity(Vector3 value)
        {
            if (m_icc == null) return;
            await m_icc.call_setVelocityAsync((xde.unity.math.Vector3d)value);
        }
        #endregion
        #region IUnityEditorComponent Overrides
        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.core.PlanarJoint)client.CreateComponent(xde.client.core.PlanarJoint.Type);
            // The component is created synchronously, so the returned task is already complete.
            return Task.FromResult<int>(0);
        }
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
        #endregion
    }
}
