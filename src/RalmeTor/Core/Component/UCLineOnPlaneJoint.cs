/*
 * Configures a line-on-plane joint from a Unity transform: the plane's U and V axes come from the
 * transform's right and forward directions, the line axis K is turned within that plane by
 * lineAngleOnPlane, and values are stored relative to the parent body when one is set. Runtime
 * methods pack two translations and two angles into a four-element vector, with angles sent in
 * radians. Outside play mode, CreateInNoPlayModeAsync must run before ConfigureInNoPlayMode.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using Joint = xde.client.core.Joint;

namespace RalmeTor.Core.Component
{

    public class UCLineOnPlaneJoint : UnityComponent<LineOnPlaneJoint, XdeLineOnPlaneJoint>, IJointComponent, IUnityEditorComponent
    {
        public Joint Joint => m_icc;
        public override void Configure()
        {
            ConfigureInternal(true);
        }
        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // get world axes and center from configuration transform
            Transform tr = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;
            Vector3 axisX = tr.TransformDirection(Vector3.right);
            Vector3 axisY = tr.TransformDirection(Vector3.forward);
            Vector3 center = tr.position;

            if (m_behaviour.parentBody != null)
            { // relative

                // The inverse transform strips the parent's scale and Scale restores it, so the
                // center is parent-relative in world-sized units, while the axes get only the
                // inverse rotation.
                m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(center);
                m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                m_icc.p_axisU = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisX;
                m_icc.p_axisV = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisY;
            }
            else
            { // world
                m_icc.p_axisU = axisX;
                m_icc.p_axisV = axisY;
                m_icc.p_center = center;
            }

            // K = cos(a)·U + sin(a)·V, built from the axes just stored so it shares their frame;
            // e.g. 0° gives U, 90° gives V, 45° gives about 0.707·(U + V).
            double ca = Mathf.Cos(Mathf.Deg2Rad * m_behaviour.lineAngleOnPlane);
            double sa = Mathf.Sin(Mathf.Deg2Rad * m_behaviour.lineAngleOnPlane);
            m_icc.p_axisK = new Vector3d(ca * m_icc.p_axisU.x + sa * m_icc.p_axisV.x,
                                        ca * m_icc.p_axisU.y + sa * m_icc.p_axisV.y,
                                        ca * m_icc.p_axisU.z + sa * m_icc.p_axisV.z);

            Vector2d posUV = new Vector2(m_behaviour.referencePositions.x, m_behaviour.referencePositions.y);
            m_icc.p_reference_positions = posUV;
            Vector2d initPos = Vector2.Scale(new Vector2(1, 1), new Vector2(m_behaviour.initialPositions.x, m_behaviour.initialPositions.y));
            m_icc.p_initial_positions = initPos;
            Vector2d initVelPos = Vector2.Scale(new Vector2(1, 1), new Vector2(m_behaviour.initialTransVelocity.x, m_behaviour.initialTransVelocity.y));
            m_icc.p_initial_transVelocity = initVelPos;

            m_icc.p_reference_angles = Mathf.Deg2Rad * m_behaviour.referenceAngles;
            m_icc.p_initial_angles = Mathf.Deg2Rad * m_behaviour.initialAngles;

            m_icc.p_initial_rotVelocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
            m_icc.p_use_damping = m_behaviour.useDamping;
            // Linear damping fills both translation slots and angular damping the third, e.g.
            // linear 5 and angular 2 give (5, 5, 2).
            Vector3d d = new Vector3(m_behaviour.linearDamping, m_behaviour.linearDamping, m_behaviour.angularDamping);
            m_icc.p_damping = d;
        }

        public async Task<Vector4> GetPosition()
        {
            // Returns zero when no client joint exists or the reply does not hold exactly four
            // values; the last two values are returned as received, without conversion to degrees.
            if (m_icc == null) return Vector4.zero;

            vector_double pos = await m_icc.call_getPositionsAsync();
            if (pos.data.Count != 4) return Vector4.zero;
            return new Vector4((float)pos.data[0],
                                (float)pos.data[1],
                                (float)pos.data[2],
                                (float)pos.data[3]);
        }

        public async Task SetPosition(Vector2 tpos, Vector2 rpos)
        {
            if (m_icc == null) return;

            // Layout is the two translations, then the two angles converted to radians;
            // SetVelocity uses the same order.
            vector_double pos = xde_types.xde_vector_double.default_value();
			pos.data.Add(tpos.x);
			pos.data.Add(tpos.y);
			pos.data.Add(Mathf.Deg2Rad*rpos.x);
			pos.data.Add(Mathf.Deg2Rad*rpos.y);

			await m_icc.call_setPositionsAsync(pos);
        }

        public async Task SetVelocity(Vector2 tvel, Vector2 rotvel)
        {
            if (m_icc == null) return;

            vector_double vel = xde_types.xde_vector_double.default_value();
			vel.data.Add(tvel.x);
			vel.data.Add(tvel.y);
			vel.data.Add(Mathf.Deg2Rad*rotvel.x);
			vel.data.Add(Mathf.Deg2Rad*rotvel.y);

			await m_icc.call_setVelocityAsync(vel);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (LineOnPlaneJoint)client.CreateComponent(LineOnPlaneJoint.Type);
            return Task.FromResult(0);
        }
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
