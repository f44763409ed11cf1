/*
 * A gripper controller tied to a virtuose that reports its open and closed angles to the
 * XdeGripperController base through the value properties. It hands over the client-side
 * GripperController held by the injected UCVirtuoseGripperController. Register passes the
 * behaviour to that component only when it is enabled in the hierarchy.
 */
using Zenject;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Utils;
using xde.client.core;
using RalmeTor.Haptic.Component;
using RalmeTor.Core.Component;
using xde_types.haptic;

namespace RalmeTor.Haptic
{
	[AddComponentMenu("XDE/Manipulation/Xde Virtuose Gripper Controller")]
	public class XdeVirtuoseGripperController : XdeGripperController
	{
		[Inject] UCVirtuoseGripperController m_component;
		public XdeVirtuose virtuose;
		/// <summary>
		/// The defaults are closed 0.8 and open 0.0. The value properties read and write these same
		/// fields.
		/// </summary>
		public double closeAngle = 0.8;
		public double openAngle = 0.0;
		public xde_types.haptic.trigger_input triggerSource = xde_types.haptic.trigger_input.ADDITIONAL_AXIS;
		public int triggerIndex = 0;

		[Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}

		public override Core.Component.IUnityComponent UnityComponent
		{
			get
			{
				return m_component;
			}
		}

		public override xde.client.core.GripperController Component
		{
			get
			{
				// Returns the client object held by the injected component, not the injected
				// component itself.
				return m_component.ClientComponent;
			}
		}


		// returns the value used for fully opened gripper
		public override double OpenedGripperValue
		{
			get
			{
				return openAngle;
			}
			set
			{
				openAngle = value;
			}
		}

		// returns the value used for fully closed gripper
		public override double ClosedGripperValue
		{
			get
			{
				return closeAngle;
			}
			set
			{
				closeAngle = value;
			}
		}


		void OnEnable()
		{
		}
	}
}
