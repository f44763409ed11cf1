/*
 * Reads a robot's joint positions from the remote monitor and stores them in the behaviour's
 * currentPosition array, each multiplied by its joint's scale.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Monitoring;

namespace RalmeTor.Robots.Component
{
    public class UCRobotPositionMonitor : UnityComponent<xde.client.robots.RobotPositionMonitor, XdeRobotPositionMonitor>
    {

		public override void Configure()
		{
			if (XdeBehaviour.EnabledInHierarchy (m_behaviour.robot)) {
				m_icc.robot = m_behaviour.robot.Component;
				jointScales = (m_behaviour.robot.UnityComponent as UCRobot).JointScales;
			}
			else {
				// jointScales stays empty in this case, so Read produces an empty array.
				Debug.LogError("[" + m_behaviour.name + "] RobotPositionMonitor does no refer to a valid robot", m_behaviour);
			}
		}

		xde_types.vector_double state = new xde_types.vector_double();

		List<double> jointScales = new List<double>();

		void Convert (xde_types.vector_double inData, ref double[] outData)
		{
			int size = jointScales.Count;
			// The output array is reused when its length already matches and reallocated
			// otherwise. The ref lets the new array replace the behaviour's field.
			if (outData == null || outData.Length != size) {
				outData = new double[size];
			}
			for( int i = 0; i < size; ++i ) {
				outData[i] = inData.data[i] * jointScales[i];
			}
		}

		public override void Read()
		{
			if (!XdeBehaviour.EnabledInHierarchy (m_behaviour)) {
				return;
			}
			m_icc.read_position(ref state );
			Convert(state, ref m_behaviour.currentPosition);
		}

    }
}
