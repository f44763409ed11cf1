/*
 * Maps a point-on-line joint's Unity settings onto its client component and wraps its remote
 * position and velocity calls. The axis and center are taken as given when no configuration
 * transform is set. When one is set, they are first moved from its local space into world space
 * and then, if there is a parent body, into parent-relative form. In editor mode,
 * CreateInNoPlayModeAsync must assign m_icc before ConfigureInNoPlayMode runs.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
    using xde_generic_jp = xde_types.core.generic_joint_position;

    public class UCPointOnLineJoint : UnityComponent<xde.client.core.PointOnLineJoint, XdePointOnLineJoint>, IJointComponent, IUnityEditorComponent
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
            // The shared joint setup runs first, and the line-specific fields are written after
            // it.
            JointComponent.ConfigureJoint(this, playMode);

            // In this branch the behaviour's axis and center are used without any transform; only
            // the center picks up the parent's lossyScale.
            if (m_behaviour.configurationTransform == null)
            {
                m_icc.p_axis = (xde.unity.math.Vector3d)m_behaviour.axis;
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = (xde.unity.math.Vector3d)Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = (xde.unity.math.Vector3d)m_behaviour.center;
                }
            }
            else
            {
                // Both the axis direction and the center point are interpreted in the
                // configuration transform's local space.
                Vector3 w_axis = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
                Vector3 w_center = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);
                if (m_behaviour.parentBody != null)
                {
                    // The center is converted to parent-local space and then multiplied by the
                    // parent's lossyScale, which restores world units. For an unrotated parent at
                    // the origin with scale 3, a world point of (6,0,0) gives (2,0,0) and then
                    // (6,0,0).
                    m_icc.p_center = (xde.unity.math.Vector3d)m_behaviour.parentBody.transform.InverseTransformPoint(w_center);
                    m_icc.p_center = (xde.unity.math.Vector3d)Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, (Vector3)m_icc.p_center);
                    // The axis is only un-rotated by the parent, not scaled.
                    m_icc.p_axis = (xde.unity.math.Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * w_axis);
                }
                else
                {
                    m_icc.p_axis = (xde.unity.math.Vector3d)w_axis;
                    m_icc.p_center = (xde.unity.math.Vector3d)w_center;
                }
            }

            m_icc.p_use_damping = m_behaviour.useDamping;
            // The first damping slot is always 0, and the second carries translationDamping.
            m_icc.p_damping = (xde.unity.math.Vector2d)new Vector2(0, m_behaviour.translationDamping);
            m_icc.p_reference_position = m_behaviour.referencePosition;
            m_icc.p_initial_position = m_behaviour.initialPosition;
            // The initial rotational velocity is converted from degrees to radians per component.
            m_icc.p_initial_rot_velocity = (xde.unity.math.Vector3d)(Mathf.Deg2Rad * m_behaviour.initialRotVelocity);
            m_icc.p_initial_trans_velocity = m_behaviour.initialTransVelocity;
            // Prismatic limits are copied flag by flag, so a min or max value only takes effect
            // when its use flag is set.
            m_icc.p_limitsP.use_min_limit = m_behaviour.useMinPrismatic;
            m_icc.p_limitsP.min_limit = m_behaviour.minValuePrismatic;
            m_icc.p_limitsP.use_max_limit = m_behaviour.useMaxPrismatic;
            m_icc.p_limitsP.max_limit = m_behaviour.maxValuePrismatic;
        }
        #endregion
        #region IJointComponent Implementation
        public async Task<xde_generic_jp> GetPosition()
        {
            // Without a client component, a default-valued generic joint position is returned
            // instead of calling out.
            if (m_icc == null) return xde_types.core.xde_generic_joint_position.default_value();
            return await m_icc.call_getPositionAsync();
        }
        public async Task SetPosition(double tpos, Quaternion rpos)
        {
            if (m_icc == null) return;
            // The translation goes in tx, and the rotation is normalized before its x, y, z and w
            // are copied into rx to rw.
            var pos = xde_types.core.xde_generic_joint_position.default_value();
            pos.tx = tpos;
            xde.unity.math.Quaterniond q = xde.unity.math.Quaterniond.CastAndNormalize(rpos);
            pos.rx = q.x;
            pos.ry = q.y;
            pos.rz = q.z;
            pos.rw = q.w;
            await m_icc.call_setPositionAsync(pos);
        }
        public async Task SetVelocity(double tvel, Vector3 rvel)
        {
            if (m_icc == null) return;
            var vel = xde_types.core.xde_generic_joint_velocity.default_value();
            vel.tx = tvel;
            // The rotational velocity is converted from degrees to radians per second, so
            // (180,0,0) becomes about (3.1416,0,0). The translational value tvel is passed as
            // given.
            Vector3 rvel_rad = Mathf.Deg2Rad * rvel;
            vel.rx = rvel_rad.x;
            vel.ry = rvel_rad.y;
            vel.rz = rvel_rad.z;
            await m_icc.call_setVelocityAsync(vel);
        }
        #endregion
        #region IUnityEditorComponent Overrides
        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.core.PointOnLineJoint)client.CreateComponent(xde.client.core.PointOnLineJoint.Type);
            return Task.FromResult<int>(0);
        }
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
        #endregion
    }
}
