/*
 * Links a Unity helical joint behaviour to its client joint. ConfigureInternal copies editor
 * settings to the client joint, converting degrees to radians and expressing axis and center
 * relative to the parent body, and ConfigureBehaviour copies a client joint back into a behaviour
 * in degrees. Outside play mode CreateInNoPlayModeAsync must create the client joint before
 * ConfigureInNoPlayMode, which dereferences it. The async methods forward weld, limit, position
 * and velocity commands and do nothing while no client joint exists.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using Joint = xde.client.core.Joint;

namespace RalmeTor.Core.Component
{

    public class UCHelicalJoint : UnityComponent<HelicalJoint, XdeHelicalJoint>, IUnitJointComponent, IUnityEditorComponent
    {
        public Joint Joint => m_icc;
        public UnitJoint UnitJoint => m_icc;
        public override void Configure()
        {
            ConfigureInternal(true);
        }
        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // Without a configuration transform, axis and center are used as given and the center
            // is only multiplied component-wise by the parent's lossy scale, e.g. center (0.5, 0,
            // 0) with scale (2, 1, 1) becomes (1, 0, 0).
            if (m_behaviour.configurationTransform == null)
            {
                m_icc.p_axis = m_behaviour.axis;
                if (m_behaviour.parentBody != null)
                {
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
                Vector3 c = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);

                if (m_behaviour.parentBody != null)
                {
                    // InverseTransformPoint removes the parent's position, rotation and scale, and
                    // the following Scale restores the scale, so the center is parent-relative but
                    // in world-sized units, matching the branch above; the axis is a direction and
                    // gets only the inverse rotation.
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(c);
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                    m_icc.p_axis = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * a;
                }
                else
                {
                    m_icc.p_axis = a;
                    m_icc.p_center = c;
                }
            }

            m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;

            m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
            m_icc.p_initial_velocity = Mathf.Deg2Rad * m_behaviour.initialVelocity;

            // Runs before lead is read below, so whatever CorrectDeprecation changes on the
            // behaviour is in place when p_h is computed; a non-zero lead suppresses the warning
            // even when h is set.
            if (m_behaviour.h != 0.0 && m_behaviour.lead == 0.0)
            {
                Debug.LogWarning(m_behaviour.name + "'s HelicalJoint : use of 'h' is deprecated, use 'lead' instead",m_behaviour.gameObject);
                m_behaviour.CorrectDeprecation();
            }
            // Lead is scaled by 0.001 and divided by 2π to give a per-radian pitch, e.g. lead 10
            // gives 0.01 / 6.2832 ≈ 0.0015915, and lead 0 gives 0.
            m_icc.p_h = m_behaviour.lead * 0.001 / (2.0 * Math.PI);
            m_icc.p_use_max_limit = m_behaviour.useMax;
            m_icc.p_max_limit = Mathf.Deg2Rad * m_behaviour.maxValue;
            m_icc.p_use_min_limit = m_behaviour.useMin;
            m_icc.p_min_limit = Mathf.Deg2Rad * m_behaviour.minValue;
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_damping = m_behaviour.damping;
            m_icc.p_use_friction = m_behaviour.useFriction;
            m_icc.p_dry_friction_limit = m_behaviour.friction;
            m_icc.p_weld_at_start = m_behaviour.weldedAtStart;
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, System.Collections.Generic.Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // Assumes component is a HelicalJoint and behaviour an XdeHelicalJoint; otherwise an
            // as-cast yields null and the first member access throws.
            var clientHj = component as HelicalJoint;

            JointComponent.ConfigureBehaviour(behaviour as XdeHelicalJoint, clientHj, map);

            (behaviour as XdeHelicalJoint).axis = clientHj.p_axis;
            (behaviour as XdeHelicalJoint).center = clientHj.p_center;

            (behaviour as XdeHelicalJoint).referenceAngle = Mathf.Rad2Deg * (float)clientHj.p_reference_angle;

            (behaviour as XdeHelicalJoint).initialAngle = Mathf.Rad2Deg * (float)clientHj.p_initial_angle;
            (behaviour as XdeHelicalJoint).useMax = clientHj.p_use_max_limit;
            (behaviour as XdeHelicalJoint).useMin = clientHj.p_use_min_limit;
            (behaviour as XdeHelicalJoint).useDamping = clientHj.p_use_damping;
            (behaviour as XdeHelicalJoint).useFriction = clientHj.p_use_friction;
            (behaviour as XdeHelicalJoint).maxValue = Mathf.Rad2Deg * (float)clientHj.p_max_limit;
            (behaviour as XdeHelicalJoint).minValue = Mathf.Rad2Deg * (float)clientHj.p_min_limit;
            (behaviour as XdeHelicalJoint).damping = (float)clientHj.p_damping;
            (behaviour as XdeHelicalJoint).friction = (float)clientHj.p_dry_friction_limit;
            (behaviour as XdeHelicalJoint).weldedAtStart = clientHj.p_weld_at_start;
        }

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

        /// <summary>
        /// The || short-circuit makes each limit setter report true when no client joint exists,
        /// otherwise the client's answer; angles arrive in degrees and are sent in radians, e.g. 90
        /// becomes about 1.5708.
        /// </summary>
        public async Task<bool> SetUseMin(bool value)
        {
            return m_icc == null || await m_icc.call_setUseMinAsync(value);
        }

        public async Task<bool> SetMinValue(float value)
        {
            return m_icc == null || await m_icc.call_setMinValueAsync(Mathf.Deg2Rad * value);
        }

        public async Task<bool> SetUseMax(bool value)
        {
            return m_icc == null || await m_icc.call_setUseMaxAsync(value);
        }

        public async Task<bool> SetMaxValue(float value)
        {
            return m_icc == null || await m_icc.call_setMaxValueAsync(Mathf.Deg2Rad * value);
        }

        /// <summary>
        /// Takes degrees and sends radians; like Weld and Unweld it does nothing before the client
        /// joint is created.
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
        /// Creates the client joint synchronously and returns an already completed task.
        /// </summary>
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (HelicalJoint)client.CreateComponent(HelicalJoint.Type);
            return Task.FromResult(0);
        }
        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
