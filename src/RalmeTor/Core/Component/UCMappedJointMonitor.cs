/*
 * Reads a mapped joint's position through a MappedJointMonitor client component and stores it on
 * the behaviour in the joint's own units. Configure binds the target joint and caches its
 * JointScale. Each Read then divides the raw server value by that cached factor.
 */
using UnityEngine;
using xde;
using xde.unity.math;
using xde.client;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCMappedJointMonitor : UnityComponent<xde.client.core.MappedJointMonitor, XdeMappedJointMonitor>
    {
        /// <summary>
        /// Stays 1 when the target joint was not enabled in the hierarchy during Configure.
        /// </summary>
        float joint_scale = 1.0f;
        double read_position;

        public override void Configure()
        {
            XdeMappedJoint mappedjoint = m_behaviour.targetJoint as XdeMappedJoint;
            if (XdeBehaviour.EnabledInHierarchy(mappedjoint))
            {
                MappedJoint joint = mappedjoint.Joint as MappedJoint;
                joint_scale = mappedjoint.Component.JointScale;
                m_icc.target_joint = joint;
            }
        }

        public override void Read()
        {
            // The raw value is read on every call. Only the write to currentPosition depends on
            // the target joint being enabled.
            m_icc.read_position(ref read_position);
            XdeMappedJoint mappedjoint = m_behaviour.targetJoint;
            if (XdeBehaviour.EnabledInHierarchy(mappedjoint))
            {
                m_behaviour.currentPosition = read_position / joint_scale;
            }
        }
    }
}
