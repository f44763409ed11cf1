/*
 * Binds this Transform to one Kinect joint. It always registers at injection under its current
 * device, body and joint ids, and KinectManager then writes its pose and trackingState.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Kinect/Kinect Transform")]
	public class KinectTransform : MonoBehaviour
	{
		public int deviceId;

		public int bodyId;

		public int jointId;
	
		public bool absolute = false;

		public Transform baseFrame;

		[System.NonSerialized]
		public int trackingState;

		[Inject]
		KinectManager m_manager;

		[Inject]
		void PostInject()
		{
			m_manager.Register(this);
		}

		void OnDestroy()
		{
			if (m_manager != null) {
				m_manager.Unregister(this);
			}
		}
	}
}
