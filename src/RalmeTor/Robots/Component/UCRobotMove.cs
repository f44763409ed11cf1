/*
 * Sends joint-space motion requests to a group of robots and reports whether they are moving.
 * Configure gathers the components of the enabled robots and their joint scales in matching order.
 * MoveJAsync divides each target by its joint's scale before sending it, and Read copies the
 * remote moving flag into the public field.
 */
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.client.robots;
using System.Collections.Generic;
using xde_types;

namespace RalmeTor.Robots.Component
{
		public class UCRobotMove :
		UnityComponent<RobotMove, XdeRobotMove> {

		XdeScene scene;

		public bool moving = false;
		List<double> jointScales;

		public override void Configure()
		{
			scene = UnityEngine.Object.FindObjectOfType<XdeScene>();
			// A new list is built on each Configure, so robots disabled since an earlier call are
			// not kept.
			m_icc.robots = new System.Collections.Generic.List<xde.client.robots.Robot>() ;
			foreach (XdeRobot r in m_behaviour.robots)
			{
				if (XdeBehaviour.EnabledInHierarchy (r)) {
					m_icc.robots.Add (r.Component);
				}
			}
			// Scales come from the enabled robots only, in the same order as the registered robots'
			// joints.
			jointScales = new List<double>();
			foreach (XdeRobot r in m_behaviour.robots) {
				if (XdeBehaviour.EnabledInHierarchy (r)) {
					jointScales.AddRange ((r.UnityComponent as UCRobot).JointScales);
				}
			}

			if (m_behaviour.trajectory != null)
			{
				UnityEngine.Debug.LogWarning("[" + m_behaviour.name + "] The trajectory component is now useless and can be removed", m_behaviour);
			}
		}

		public override void Destroy()
		{
			moving = false;
		}

		public override void Read()
		{
			m_icc.read_moving(ref moving);
		}

		public async Task MoveJAsync(double[] pos, double timing)
		{
			if( m_icc != null)
			{
				// A duration shorter than one scene time step is raised to it: 0.001 with a step
				// of 0.01 becomes 0.01.
				if (timing < scene.timeStep)
				{
					timing = scene.timeStep;
				}
				xde_types.vector_double v = new xde_types.vector_double();
				v.data = new XSMList<double>(pos.Length);
				for (int i = 0; i < pos.Length; ++i)
				{
					// pos must not be longer than jointScales. A target of 90 on a joint with
					// scale 2 is sent as 45.
					v.data.Add(pos[i] /jointScales[i]);
				}
				await m_icc.call_moveJ_durationAsync(v, timing);
			}
		}
		public async Task MoveJAsync(double[] pos, double acc, double vel)
		{
			if( m_icc != null)
			{
				xde_types.vector_double v = new xde_types.vector_double();
				v.data = new XSMList<double>(pos.Length);
				for (int i = 0; i < pos.Length; ++i)
				{
					v.data.Add(pos[i] / jointScales[i]);
				}
				await m_icc.call_moveJ_velocityAsync(v, acc, vel);
			}
		}

		public async Task AbortMotionAsync()
		{
			if (m_icc != null)
			{
				await m_icc.call_abort_motionAsync();
			}
		}
	}
}
