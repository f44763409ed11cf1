/*
 * Binds a ball-joint panel's center and rotation-damping editors to the selected rigid-body
 * handlers. Its pick-axis toggle reports each on/off change to a callback supplied by the owner.
 */
using GARTATRO.RuntimeEditor;
using XRTwin.Data;
using Battlehub.RTEditor;
using System;
using UnityEngine;
using UnityEngine.UI;
using static Battlehub.Utils.Strong;

namespace XRTwin
{
	public class BallJoint : PhysicsJoint
	{
		[Header("Ball Joint")]

		[SerializeField]
		private Vector3Editor m_center;

		[SerializeField]
		private FloatEditor m_rotationDampingValue;

		[SerializeField]
		private Toggle m_pickAxis;

		/// <summary>
		/// Drops every listener on the toggle, including the one added by SetCanPickCallback.
		/// </summary>
		public override void OnDestroy()
		{
			m_pickAxis.onValueChanged.RemoveAllListeners();
		}

		public override void Initialize(RigidBodyHandler[] p_rigidBodyHandlers, RigidBodyHandler p_firstRigidBodyHandler, Action<object> p_focusOnClick)
		{
			m_center.Init(p_rigidBodyHandlers, MemberInfo((RigidBodyHandler x) => x.Center));
			m_rotationDampingValue.Init(p_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_x) => p_x.RotationDampingValue));

		}

		/// <summary>
		/// Each call adds one more listener, so two calls would invoke the callback twice per
		/// change.
		/// </summary>
		public void SetCanPickCallback(Action<Toggle, bool> p_canPick)
		{
			m_pickAxis.onValueChanged.AddListener(p_isOn => p_canPick(m_pickAxis, p_isOn));
		}
	}
}
