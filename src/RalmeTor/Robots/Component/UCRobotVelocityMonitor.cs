/*
 * Reads a robot's joint velocities from the remote monitor and stores them in the behaviour's
 * currentVelocity array, each multiplied by its joint's scale.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Monitoring;
using xde_types;

namespace RalmeTor.Robots.Component
{
    public class UCRobotVelocityMonitor : UnityComponent<xde.client.robots.RobotVelocityMonitor, XdeRobotVelocityMonitor>
    {
	
		public override void Configure()
		{
			if (XdeBehaviour.EnabledInHierarchy (m_behaviour.robot)) {
				m_icc.robot = m_behaviour.robot.Component;
				jointScales = (m_behaviour.robot.UnityComponent as UCRobot).JointScales;
			}
			else {
				Debug.LogError("[" + m_behaviour.name + "] RobotVelocityMonitor does no refer to a valid robot", m_behaviour);
			}
		}

		xde_types.vector_double velocity = new xde_types.vector_double();
		
		List<double> jointScales = new List<double>();

		void Convert (xde_types.vector_double inData, ref double[] outData)
		{
			// The output is sized by the incoming vector rather than by jointScales, so each
			// received value needs a scale at the same index. The array is reused when its length
			// already matches.
			if (outData == null || outData.Length != inData.data.Count) {
				outData = new double[inData.data.Count];
			}
			int size = inData.data.Count;
			for( int i = 0; i < size; ++i ) {
				outData[i] = inData.data[i] * jointScales[i];
			}
		}

		public override void Read ()
		{
			// A disabled behaviour keeps its last velocity.
			if (!XdeBehaviour.EnabledInHierarchy (m_behaviour)) {
				return;
			}
			m_icc.read_velocity (ref velocity);
			Convert (velocity, ref m_behaviour.currentVelocity);
		}
    }
}
