/*
 * Links a Unity rectangular-joint behaviour to a remote joint component. Configuration copies the
 * behaviour's two in-plane axes, reference and initial positions, initial velocity and damping
 * onto m_icc. The async accessors pass position and velocity reads and writes through to that
 * component. Configure serves play mode. Outside play mode, CreateInNoPlayModeAsync must run first
 * to create m_icc, and ConfigureInNoPlayMode then fills it.
 */
using System;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using xde.unity.utils;
using xde_types;

namespace RalmeTor.Core.Component
{
    public class UCRectangularJoint : UnityComponent<RectangularJoint, XdeRectangularJoint>, IJointComponent, IUnityEditorComponent
    {
        public Joint Joint => m_icc;

        public override void Configure() { ConfigureInternal(true); }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // configurationTransform takes precedence when it is set. Its local X and Y
            // directions, turned into world space, become the joint's U and V axes.
            UnityEngine.Transform lT = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;

            UnityEngine.Vector3 lAxisU = lT.TransformDirection(UnityEngine.Vector3.right);
            UnityEngine.Vector3 lAxisV = lT.TransformDirection(UnityEngine.Vector3.up);
            if (m_behaviour.parentBody != null)
            {
                // Multiplying by the inverse of the parent's world rotation expresses each world
                // axis in the parent body's frame. Without a parent body, the axes are sent in
                // world coordinates.
                m_icc.p_axisU = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * lAxisU;
                m_icc.p_axisV = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * lAxisV;
            }
            else
            {
                m_icc.p_axisU = lAxisU;
                m_icc.p_axisV = lAxisV;
            }

            // Only the x and y parts of the behaviour's vectors are kept, because the joint
            // carries one value per axis, U and V.
            UnityEngine.Vector2 reference = new UnityEngine.Vector2(m_behaviour.referencePosition.x, m_behaviour.referencePosition.y);
            m_icc.p_reference_positions = reference;

            UnityEngine.Vector2 initial = new UnityEngine.Vector2(m_behaviour.initialPosition.x, m_behaviour.initialPosition.y);
            m_icc.p_initial_positions = initial;

            UnityEngine.Vector2 velocity = new UnityEngine.Vector2(m_behaviour.initialVelocity.x, m_behaviour.initialVelocity.y);
            m_icc.p_initial_transVelocity = velocity;

            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.linearDamping;
        }

        public async Task<UnityEngine.Vector2> GetPosition()
        {
            // m_icc stays null until the component is created, so the getter returns zero and the
            // setters below do nothing instead of calling out.
            if (m_icc == null)
                return UnityEngine.Vector2.zero;

            return await m_icc.call_getPositionsAsync();
        }

        public async Task SetPosition(UnityEngine.Vector2 value)
        {
            if (m_icc == null)
                return;

            await m_icc.call_setPositionsAsync(value);
        }

        public async Task SetVelocity(UnityEngine.Vector2 value)
        {
            if (m_icc == null)
                return;

            await m_icc.call_setVelocityAsync(value);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (RectangularJoint)client.CreateComponent(RectangularJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(playMode: false);
        }
    }
}
