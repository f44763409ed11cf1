/*
 * Drives a robot's joints through a remote PD controller. Configure collects one scale per
 * reducible hinge or prismatic joint, copies the behaviour's gains and start-enable flags into the
 * controller's parameters, and sizes the desired-state buffers to the scale count. Write then
 * scales the behaviour's desired position and velocity into those buffers. SetGains and
 * EnableControl push changes at run time.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde_types;
using System.Threading.Tasks;

namespace RalmeTor.Robots.Component
{
    public class UCRobotPDController : UnityComponent<xde.client.robots.RobotPDController, XdeRobotPDController>
	{
		public bool Created {get {return m_icc != null;}}
		
        public override void Configure()
        {
			// The list is reset here so that a repeated Configure does not append to scales left
			// over from an earlier call.
			scales = new System.Collections.Generic.List<double>();
			var r = m_behaviour.robot;

            for (int i = 0; i < r.robotBodies.Length; ++i)
            {
				XdeJoint joint = r.robotBodies[i].body.GetComponent<XdeJoint>();
				// Bodies with no joint, or whose joint cannot be reduced, get no scale. A
				// reducible joint that is neither hinge nor prismatic is skipped too, so scales
				// can be shorter than robotBodies.
				if (joint == null || !joint.CanBeReduced)
				{
					continue;
				}
				var hinge = joint as XdeHingeJoint;
				if (hinge != null)
				{
					scales.Add(hinge.Scale);
				}
				else
				{
					var slider = joint as XdePrismaticJoint;
					if (slider != null)
					{
						scales.Add(slider.Scale);
					}
				}
			}

			m_icc.robot = r.Component;
			m_icc.p_derived_gain = new xde_types.vector_double();
			m_icc.p_derived_gain.data = new XSMList<double>(m_behaviour.derivedGain.Length);
			for (int i = 0; i < m_behaviour.derivedGain.Length; ++i ) {
				m_icc.p_derived_gain.data.Add( m_behaviour.derivedGain[i] );
			}
			m_icc.p_proportional_gain = new xde_types.vector_double();
			m_icc.p_proportional_gain.data = new XSMList<double>(m_behaviour.proportionalGain.Length);
			for (int i = 0; i < m_behaviour.proportionalGain.Length; ++i ) {
				m_icc.p_proportional_gain.data.Add( m_behaviour.proportionalGain[i] );
			}

			m_icc.p_enable_at_start = new xde_types.vector_bool();
			m_icc.p_enable_at_start.data = new XSMList<bool>(m_behaviour.enableOnStart.Length);
			for (int i = 0; i < m_behaviour.enableOnStart.Length; ++i ) {
				m_icc.p_enable_at_start.data.Add( m_behaviour.enableOnStart[i] );
			}

			// Both buffers are filled with zeros so that Write can assign by index instead of
			// adding, and each holds exactly scales.Count entries.
			desired_state.data = new XSMList<double>(scales.Count);
			desired_velocity.data = new XSMList<double>(scales.Count);
			for (int i = 0; i < scales.Count; ++i)
			{
				desired_state.data.Add(0.0);
				desired_velocity.data.Add(0.0);
			}
		}

		public async Task SetGains(double[] proportionalGain, double[] derivedGain) 
		{
			// Overwrites the configured gain lists in place by index without growing them, then
			// sends both lists.
			for (int i = 0; i < proportionalGain.Length; ++i ) {
				m_icc.p_proportional_gain.data[i] = proportionalGain[i];
			}
			for (int i = 0; i < derivedGain.Length; ++i ) {
				m_icc.p_derived_gain.data[i] = derivedGain[i];
			}
			await m_icc.call_set_gainsAsync(m_icc.p_proportional_gain, m_icc.p_derived_gain);
		}
		
		private xde_types.vector_double desired_state = new xde_types.vector_double();
		private xde_types.vector_double desired_velocity = new xde_types.vector_double();
		private System.Collections.Generic.List<double> scales = new System.Collections.Generic.List<double>();


		public override void Write()
		{
			if (m_icc == null)
			{
				return;
			}
			for (int i = 0; i < scales.Count; ++i)
			{
				// Unlike UCRobotMove, values are multiplied by the scale: a desired position of
				// 0.5 on a joint with scale 2 is written as 1.0. desiredPosition and
				// desiredVelocity need at least scales.Count entries.
				desired_state.data[i] = scales[i] * m_behaviour.desiredPosition[i];
			}
			for (int i = 0; i < scales.Count; ++i)
			{
				desired_velocity.data[i] = scales[i] * m_behaviour.desiredVelocity[i];
			}
			m_icc.write_desired_state(desired_state, false);
			m_icc.write_desired_velocity(desired_velocity, false);
		}

		public async Task EnableControl(bool[] value)
		{
			if (m_icc != null)
			{
				xde_types.vector_bool v = new xde_types.vector_bool();
				v.data = new XSMList<bool>(value.Length);
				for (int i = 0; i < value.Length; ++i)
				{
					v.data.Add(value[i]);
				}
				await m_icc.call_enableAsync(v);
			}
		}
		
    }
}
