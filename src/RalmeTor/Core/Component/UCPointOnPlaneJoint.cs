/*
 * Maps a point-on-plane joint's Unity settings onto its client component and forwards position and
 * velocity calls to it. The plane frame comes from the configuration transform, or from the
 * behaviour's own transform when none is set. This frame is then made relative to the parent body
 * when one is present. Editor use requires CreateInNoPlayModeAsync to set m_icc before
 * ConfigureInNoPlayMode.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using xde.client;

namespace RalmeTor.Core.Component
{
    public class UCPointOnPlaneJoint : UnityComponent<xde.client.core.PointOnPlaneJoint, XdePointOnPlaneJoint>, IJointComponent, IUnityEditorComponent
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
            JointComponent.ConfigureJoint(this, playMode);

            // Local forward becomes plane axis U and local right becomes axis V, both expressed in
            // world space.
            var tr_config = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;
            Vector3 w_axisU = tr_config.TransformDirection(Vector3.forward);
            Vector3 w_axisV = tr_config.TransformDirection(Vector3.right);
            Vector3 w_center = tr_config.position;
            if (m_behaviour.parentBody != null)
            {
                // The center is turned into a parent-local point and then multiplied by the
                // parent's lossyScale, so the offset is measured in world units along the parent's
                // axes.
                m_icc.p_center = (xde.unity.math.Vector3d)m_behaviour.parentBody.transform.InverseTransformPoint(w_center);
                m_icc.p_center = (xde.unity.math.Vector3d)Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, (Vector3)m_icc.p_center);
                // The axes are only un-rotated by the parent, not scaled.
                m_icc.p_axisU = (xde.unity.math.Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * w_axisU);
                m_icc.p_axisV = (xde.unity.math.Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * w_axisV);
            }
            else
            {
                m_icc.p_axisU = (xde.unity.math.Vector3d)w_axisU;
                m_icc.p_axisV = (xde.unity.math.Vector3d)w_axisV;
                m_icc.p_center = (xde.unity.math.Vector3d)w_center;
            }

            // Only x and y are kept, as the two in-plane coordinates.
            Vector2 refPos = new Vector2(m_behaviour.referencePosition.x, m_behaviour.referencePosition.y);
            m_icc.p_reference_positions = (xde.unity.math.Vector2d)refPos;
            Vector2 initPos = new Vector2(m_behaviour.initialPosition.x, m_behaviour.initialPosition.y);
            m_icc.p_initial_positions = (xde.unity.math.Vector2d)initPos;
            Vector2 initVel = new Vector2(m_behaviour.initialTransVelocity.x, m_behaviour.initialTransVelocity.y);
            m_icc.p_initial_transVelocity = (xde.unity.math.Vector2d)initVel;
            // The initial rotational velocity goes from degrees to radians per component, so 90
            // becomes about 1.5708.
            m_icc.p_initial_rotVelocity = (xde.unity.math.Vector3d)(Mathf.Deg2Rad * m_behaviour.initialRotVelocity);
            m_icc.p_use_damping = m_behaviour.useDamping;
            // Linear damping fills the first slot, and the second slot is always 0.
            m_icc.p_damping = (xde.unity.math.Vector2d)new Vector2(m_behaviour.linearDamping, 0);
        }
        #endregion
        #region IJointComponent Implementation
        public async Task<xde_types.vector_double> GetPosition()
        {
            // Without a client component, a default vector is returned instead of calling out.
            if (m_icc == null) return xde_types.xde_vector_double.default_value();
            return await m_icc.call_getPositionsAsync();
        }
        public async Task SetPosition(xde_types.vector_double value)
        {
            if (m_icc == null) return;
            await m_icc.call_setPositionsAsync(value);
        }
        public async Task SetVelocity(Vector2 tvel, Vector3 rotvel)
        {
            if (m_icc == null) return;
            // The five values are appended in a fixed order: the three rotation components first,
            // then the two in-plane translation components.
            var vel = xde_types.xde_vector_double.default_value();
            vel.data.Add(rotvel.x);
            vel.data.Add(rotvel.y);
            vel.data.Add(rotvel.z);
            vel.data.Add(tvel.x);
            vel.data.Add(tvel.y);
            await m_icc.call_setVelocityAsync(vel);
        }
        #endregion
        #region IUnityEditorComponent Overrides
        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.core.PointOnPlaneJoint)client.CreateComponent(xde.client.core.PointOnPlaneJoint.Type);
            return Task.FromResult<int>(0);
        }
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
        #endregion
    }
}
