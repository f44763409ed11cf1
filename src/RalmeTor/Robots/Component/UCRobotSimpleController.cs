/*
 * Configures and commands a remote simple robot controller. Configure always links the core, but
 * links the gripper and gripper controller only when they are enabled. The async methods forward
 * gripper, lock and start/stop requests. When the remote component is absent, lock, unlock, start
 * and stop do nothing or return false, while the two setters only report whether the given object
 * is enabled.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Robots.Component
{
    public class UCRobotSimpleController : UnityComponent<xde.client.robots.RobotSimpleController, XdeRobotSimpleController>
	{
        public override void Configure()
        {
			m_icc.core = m_behaviour.core.Component;
			if (XdeBehaviour.EnabledInHierarchy (m_behaviour.gripper)) {
				m_icc.gripper = m_behaviour.gripper.Component;
			}
			if (XdeBehaviour.EnabledInHierarchy (m_behaviour.gripperController)) {
				m_icc.gripper_controller = m_behaviour.gripperController.Component;
			}
			m_icc.p_connect_at_startup = m_behaviour.connectAtStartup;
        }

		public async Task<bool> SetGripper(XdeRobot gripper)
		{
			if (m_icc != null )
			{
				// A null, disabled or component-less gripper is rejected before any remote call,
				// and the method returns false.
				if (gripper == null || !XdeBehaviour.EnabledInHierarchy(gripper) || gripper.Component == null)
				{
					UnityEngine.Debug.LogError("[" + m_behaviour.name + "] XdeRobotSimpleController : The assigned gripper " + (gripper == null ? " is null" : " is disabled"), m_behaviour);
					return false;
				}
				return await m_icc.call_set_gripperAsync(gripper.Component.getId());
			}
			else {
				bool res = XdeBehaviour.EnabledInHierarchy(gripper);
				if (!res) {
					UnityEngine.Debug.LogError("[" + m_behaviour.name + "] XdeRobotSimpleController : The assigned gripper is null", m_behaviour);
				}
				return res;
			}
		}

		public async Task<bool> SetGripperController( XdeGripperController gc)
		{
			if (m_icc != null)
			{
				// A disabled controller, or one without a component, is sent as id -1.
				return await m_icc.call_set_gripper_controllerAsync((XdeBehaviour.EnabledInHierarchy(gc) && gc.Component != null) ? gc.Component.getId() : -1);
			}
			else {
				return XdeBehaviour.EnabledInHierarchy(gc);
			}
		}

		public async Task<bool> UnlockGripper()
		{
			// The result is false both when the remote component is absent and when the remote
			// call reports failure.
			bool res = m_icc != null;
			if (res)
			{
				res = await m_icc.call_unlock_gripperAsync();
			}
			return res;
		}

		public async Task<bool> LockGripper()
		{
			bool res = m_icc != null;
			if (res)
			{
				res = await m_icc.call_lock_gripperAsync();
			}
			return res;
		}

		public async Task StartController()
		{
			if (m_icc != null)
			{
				await m_icc.call_startAsync();
			}
		}

		public async Task StopController()
		{
			if (m_icc != null)
			{
				await m_icc.call_stopAsync();
			}
		}
    }
}
