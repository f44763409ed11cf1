/*
 * Unity component for a fixed joint. Dependency injection supplies a UCFixedJoint, and the
 * injected Register hook attaches this behaviour to it only while the object is enabled in the
 * hierarchy. Position requests go to that component's client as a normalized displacement. For
 * editor resolution, a second, separate component is built on demand.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;
using Zenject;

using xde;
using xde.unity;
using xde.unity.math;

using xde_client = xde.client;

using RalmeTor.Core.Component;

namespace RalmeTor.Core {
	/// <summary>
	/// Game component that represents a fixed joint in space.
	/// It creates a CoreFixedJoint of the engine. This component is also part of the XDE_Core service.
	/// </summary>
	[AddComponentMenu("XDE/Joints/Xde Fixed Joint")]
	public class XdeFixedJoint : XdeJoint, IXdeEditorBehaviour
	{
		[Inject]
		private UCFixedJoint m_component;

		private UCFixedJoint m_component_for_resolve = null;

		public override IUnityComponent UnityComponent { get { return m_component; } }

		[Inject]
		private void Register ()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour (this);
				// Passes the component to the base joint only after this behaviour has been
				// registered on it.
				Register (m_component);
			}
		}

		public UCFixedJoint Component {
			get {
				return m_component;
			}
		}

		public override bool IsAlwaysReduced ()
		{
			return false;
		}

		void Reset ()
		{
			base.Reset();
		}

		/// <summary>
		/// Fire-and-forget wrapper; callers that need to know when the call completes should await
		/// SetPositionAsync instead.
		/// </summary>
		public async void SetPosition (Displacement value)
		{
			await SetPositionAsync (value);
		}

		public async Task SetPositionAsync (Displacement value)
		{
			// Does nothing while no client exists.
			if (m_component != null && m_component.ClientComponent != null)
			{
				await m_component.ClientComponent.call_setPositionAsync (value.CastAndNormalize());
			}
		}

		#region IXdeEditorBehaviour
		public UCFixedJoint ComponentForResolve { get { return m_component_for_resolve; } }

		public override xde_client.IClientComponent GetClientComponentForResolve ()
		{
			// Reads the component made by GetComponentForResolve, so that method must run first.
			return m_component_for_resolve.ClientComponent;
		}

		public IUnityEditorComponent GetComponentForResolve ()
		{
			m_component_for_resolve = new UCFixedJoint ();
			m_component_for_resolve.RegisterBehaviour (this);
			return m_component_for_resolve;
		}
		#endregion
	}
}
