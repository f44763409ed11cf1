/*
 * Unity component describing a force sensor between two rigid bodies, with force and torque
 * limits, a stiffness matrix and a coupling center set in the inspector. The injected component
 * receives this behaviour only while the object is enabled in the hierarchy.
 */
using UnityEngine;
using Zenject;

 using xde;
using xde.unity;

using RalmeTor.Core.Component;
using xde.unity.math;
using xde.unity.utils;

namespace RalmeTor.Core {
	/// <summary>
	/// Describe a force sensor between two rigid bodies.
	/// </summary>
	
	[AddComponentMenu("XDE/Bodies/Xde Force Sensor")]
	public class XdeForceSensor : XdeBehaviour
	{
		[Inject]
		private UCForceSensor m_component;

		public UCForceSensor Component { 
			get {
				return m_component;
			}
		}

		public override IUnityComponent UnityComponent { get { return m_component; } }

		[TooltipAttribute("Force limitation")]
		public Vector3 maxForce = new Vector3(100, 100, 100);
		[TooltipAttribute("Torque limitation")]
		public Vector3 maxTorque = new Vector3(100, 100, 100);

		public XdeRigidBody targetRigidBody1;
		public XdeRigidBody targetRigidBody2;

		[TooltipAttribute("stiffness matrix")]
		public Matrix6s stiffnessMatrix;

		[TooltipAttribute("center of proportionnal coupling application")]
		public Transform centerOfCoupling;

		[Inject]
		void Register(){
			if(XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour (this);
			}
		}

		void Reset()
		{
			// Only the first body gets a default, taken from a rigid body on the same object; a
			// body already set is kept.
			if(targetRigidBody1 == null)
			{
				targetRigidBody1 = GetComponent<XdeRigidBody>();
			}
		}
	}
}
