/*
 * Abstract base for components that expose a robot and its current joint torques.
 */
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Robots.Monitoring
{
	[AddComponentMenu("XDE/Robots/Xde Robot Torque Monitor")]
	public abstract class XdeRobotTorqueMonitor : XdeBehaviour {

		public abstract XdeRobot Robot { get; }
		
		public abstract double[] CurrentTorque { get; set; }
	}
}
