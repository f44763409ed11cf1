/*
 * Receives the converted velocity twist of one user's OpenVR device from OpenVRManager on each
 * tick the sensor is connected with a valid pose, and keeps the last value otherwise. It registers
 * at injection only when enabled in the hierarchy, and its key fields must not change while it is
 * registered.
 */
using UnityEngine;
using Zenject;
using xde.unity.math;
using RalmeTor.Core.Device;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Device/OpenVR Velocity")]
	public class OpenVRVelocity : MonoBehaviour
	{
		[Tooltip("Id of the user (related to the OpenVR server id)")]
		public int userId;

		[Tooltip("Device type (hmd, controller, tracker)")]
		public xde_types.openvr_device type;

		[HideInInspector]
		[Tooltip("Tracker id (id-th launched tracker). Used when type is set to 'tracker_id'. Starts at 0.")]
		public int trackerId;

		[HideInInspector]
		[Tooltip("Tracker role defined in SteamVR. Used when type is set to 'tracker_role'.")]
		public xde_types.openvr_role trackerRole;

		[ReadOnly]
		public Twist velocity;

		[Inject]
		OpenVRManager m_manager;

		[Inject]
		void PostInject()
		{
			if (XdeBehaviour.EnabledInHierarchy(this)) {
				m_manager.Register(this);
			}
		}

		void OnDestroy()
		{
			if (m_manager != null) {
				m_manager.Unregister(this);
			}
		}
	}
}
