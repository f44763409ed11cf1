/*
 * Marks a Transform to follow one OpenVR device of one user, placed in world space relative to
 * baseFrame. It registers with OpenVRManager at injection, only when enabled in the hierarchy,
 * under a key built from userId, type, and trackerId or trackerRole.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Device/OpenVR Transform")]
	public class OpenVRTransform : MonoBehaviour
	{

		[Tooltip("Id of the user (related to the OpenVR server id)")]
		public int userId;

		[Tooltip("Device type (hmd, controller, tracker)")]
		public xde_types.openvr_device type;

		[HideInInspector]
		[Tooltip("Tracker id (id-th launched tracker). Used" +
		" when type is set to 'tracker_id'. Starts at 0.")]
		public int trackerId;

		[HideInInspector]
		[Tooltip("Tracker role defined in SteamVR. Used when type" +
		" is set to 'tracker_role'.")]
		public xde_types.openvr_role trackerRole;

		public Transform baseFrame;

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
