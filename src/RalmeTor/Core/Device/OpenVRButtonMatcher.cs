/*
 * Matches the per-button states that OpenVRManager writes into buttons each tick against
 * serialized callbacks for one user's hand, and calls each callback that matches.
 */
using xde.unity.math;
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenject;
using RalmeTor.Core.Utils;
using RalmeTor.Core.UI;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Device/OpenVR Button Matcher")]
	public class OpenVRButtonMatcher : MonoBehaviour
	{
		[Inject]
		OpenVRManager m_manager;

		public int userId;

		public OpenVRType type;

		public enum OpenVRButton { None = -1, Trigger = 0, Touchpad, Grip };
		public enum OpenVRButtonState { Down, Pressed, Up, Released, Error };
		public List<OpenVRButtonState> buttons = new List<OpenVRButtonState>();

		[Serializable]
		public class OpenVRButtonCallback
		{
			[SerializeField]
			public MethodCaller cbMatch = null;
			public int buttonCode;
			public OpenVRButtonState eventCode;
		}

		public enum OpenVRType { RIGHT_HAND, LEFT_HAND }

		public OpenVRButtonCallback[] m_callbacks;
    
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

		/// <summary>
		/// Runs every frame, so a callback on Pressed or Released keeps firing while that state
		/// lasts. Callbacks whose buttonCode is at or past buttons.Count are skipped, which
		/// includes all of them before the first tick.
		/// </summary>
		void Update()
		{
			for (int i = 0; i < m_callbacks.Length; ++i) {
				if (m_callbacks[i].buttonCode < buttons.Count && m_callbacks[i].eventCode == buttons[m_callbacks[i].buttonCode]) {
					m_callbacks[i].cbMatch.Call();
				}
			}
		}
	}
}
