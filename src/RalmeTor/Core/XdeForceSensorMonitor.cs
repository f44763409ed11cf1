using UnityEngine;
using Zenject;

using xde;
using xde.unity;

using RalmeTor.Core.Component;

using xde.unity.math;
using xde.unity.utils;


namespace RalmeTor.Core
{
	/// <summary>
	/// Game component that describe a force sensor monitor.
	/// It create a CoreForceSensorMonitor, that update its wrench value after each physics step.
	/// 
	/// Depends on :
	///     - XdeForceSensor
	/// </summary>
	
	[AddComponentMenu("XDE/Bodies/Xde Force Sensor Monitor")]
	public class XdeForceSensorMonitor : XdeBehaviour
	{
		[Inject]
		private UCForceSensorMonitor m_component;
		public override IUnityComponent UnityComponent { get { return m_component; } }

		public XdeForceSensor forceSensor;
		#region IXdePhysicsBehaviour
		/// <summary>
		/// Read-only in the inspector; the value is written from outside this class.
		/// </summary>
		[ReadOnly] public Wrench wrench;

		#endregion

		public UCForceSensorMonitor Component { 
			get {
				return m_component;
			}
		}

		[Inject]
		void Register(){
			if(XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour (this);
			}
		}

		/// <summary>
		/// Picks up an XdeForceSensor on the same game object only if none is set.
		/// </summary>
		void Reset()
		{
			if(forceSensor == null)
			{
				forceSensor = GetComponent <XdeForceSensor>();
			}
		}
	}
}
