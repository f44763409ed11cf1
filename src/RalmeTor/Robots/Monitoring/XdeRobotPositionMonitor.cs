/*
 * Inspector component that names the robot to monitor and exposes its current joint positions,
 * which UCRobotPositionMonitor.Read fills in.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Component;
using Zenject;

namespace RalmeTor.Robots.Monitoring
{
	[AddComponentMenu("XDE/Robots/Xde Robot Position Monitor")]
	public class XdeRobotPositionMonitor :
	XdeBehaviour {

		[Inject]
		UCRobotPositionMonitor m_component;
		
		public XdeRobot robot;

		[ReadOnly]
		[Tooltip("Position of the robot (degrees or meters)")]
		public double[] currentPosition;

		/// <summary>
		/// Zenject calls this after injection; a disabled monitor is never registered.
		/// </summary>
		[Inject]
		void Register()
		{
			if (EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}
		public override IUnityComponent UnityComponent {
			get {
				return m_component;
			}
		}

		public void OnEnable() {}
		
		/// <summary>
		/// Defaults robot to the XdeRobot on the same GameObject.
		/// </summary>
		void Reset()
		{
			robot = GetComponent<XdeRobot>();
		}
	}
}
