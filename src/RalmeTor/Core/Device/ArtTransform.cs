/*
 * Holds the ART body, hand and finger ids and placement settings for one GameObject, and hands
 * itself to the injected ArtManager. It registers at injection only when enabled in the hierarchy,
 * and unregisters on destroy.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Device/ART Transform")]
	public class ArtTransform : MonoBehaviour
	{
		[HideInInspector]
		[Tooltip("Body id from Dtrack")]
		public int bodyId = 1;

		[HideInInspector]
		[Tooltip("Hand id from Dtrack")]
		public int handId = 1;

		[HideInInspector]
		[Tooltip("1 = palm, 2-6 = finger tips")]
		public int fingerId = 1;

		public xde_types.art_device type;

		[HideInInspector]
		[Tooltip("If unchecked, Transform will ve placed wrt to Unity parent." +
			" Else, Transform will be placed wrt to baseFrame.")]
		public bool absolute = false;

		[HideInInspector]
		[Tooltip("Referential of the ART system in absolute mode")]
		public Transform baseFrame;

		[System.NonSerialized]
		public bool quality = false;

		[Inject]
		ArtManager m_manager;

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

		/// <summary>
		/// Unregisters while the old bodyId is still set, then registers under the new one; throws
		/// if called before injection.
		/// </summary>
		public void UpdateBodyId(int newBodyId)
		{
			m_manager.Unregister(this);
			bodyId = newBodyId;
			m_manager.Register(this);
		}
	}
}
