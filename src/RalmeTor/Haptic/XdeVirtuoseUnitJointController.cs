using Zenject;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Utils;
using System.Threading.Tasks;
using xde.client.core;
using RalmeTor.Haptic.Component;
using RalmeTor.Core.Component;
using xde_types.haptic;

namespace RalmeTor.Haptic
{
	// mimic the XdeGripperController behaviour
	// used to control an hybrid body with the virtuose
	// waiting the real hybrid body support
	[AddComponentMenu("XDE/Manipulation/Xde Virtuose Unit Joint Controller")]
	public class XdeVirtuoseUnitJointController : XdeBehaviour
	{
		[Inject] UCVirtuoseUnitJointController m_component;
		public XdeVirtuose virtuose;
		public XdeUnitJointPDController controller;
		public double closeAngle = 0.8;
		public double openAngle = 0.0;
		public xde_types.haptic.trigger_input triggerSource = xde_types.haptic.trigger_input.ADDITIONAL_AXIS;
		public int triggerIndex = 0;

		/// <summary>
		/// Only behaviours enabled in the hierarchy register with the underlying component.
		/// </summary>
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

		// returns the value used for fully opened gripper
		public double OpenedUnitJointValue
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
		public double ClosedUnitJointValue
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

		/// <summary>
		/// Does nothing for the same controller; otherwise the field changes only when the
		/// component accepts the new controller or no component is injected.
		/// </summary>
		public async Task SetControllerAsync(XdeUnitJointPDController value)
		{
			if (controller == value)
			{
				return;
			}
			var update = (m_component == null);
			if (!update)
			{
				update = await m_component.SetController(value);
			}
			if (update)
			{
				controller = value;
			}
		}
	}
}
