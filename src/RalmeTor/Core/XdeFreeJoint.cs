using System;
using System.Threading.Tasks;

using UnityEngine;
using Zenject;
using xde.unity.math;

using xde;
using xde.unity;

using xde_math = xde.unity.math;
using xde_client = xde.client;

using RalmeTor.Core.Component;

namespace RalmeTor.Core {
	/// <summary>
	/// Game component that represents a free joint in space with 7 DOFs.
	/// It creates a CoreFreeJoint of the engine. This component is also part of the XDE_Core service.
	/// 
	/// Depends on:
	///      - XdeRigidBody
	///      
	/// </summary>
	[AddComponentMenu("XDE/Joints/Xde Free Joint")]
	public class XdeFreeJoint : XdeJoint, IXdeEditorBehaviour, IXdeStateLoader
	{
		[Inject]
		private UCFreeJoint m_component;
		/// <summary>
		/// Cached copy of the last velocity sent through SetVelocityAsync or loaded by ApplyState;
		/// it is not read back from the engine.
		/// </summary>
		public Twist velocity;

		private UCFreeJoint m_component_for_resolve = null;

		public override IUnityComponent UnityComponent { get { return m_component; } }

		[Inject]
		void Register()
		{
			if(XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
				Register (m_component);
			}
		}

		public UCFreeJoint Component { 
			get {
				return m_component;
			}
		}

		public void Reset()
		{
			base.Reset();
		}

		/// <summary>
		/// Set the position
		/// </summary>
		public async void SetPosition (Displacement value)
		{
			await SetPositionAsync (value);
		}

		/// <summary>
		/// Set the absolute position asynchronously.
		/// </summary>
		/// <returns>The set position async.</returns>
		/// <param name="value">Value.</param>
		public async Task SetPositionAsync (Displacement value)
		{
			if (m_component != null && m_component.ClientComponent != null)
			{
				await m_component.ClientComponent.call_setPositionAsync(value.CastAndNormalize());
			}
		}

		/// <summary>
		/// Set the velocity. This function override the current body velocity.
		/// </summary>
		public async void SetVelocity (Twist value)
		{
			await SetVelocityAsync(value);
		}

		/// <summary>
		/// Set the velocity aynchronously. This functions override the current body velocity.
		/// </summary>
		/// <param name="value">Value.</param>
		public async Task SetVelocityAsync(Twist value)
		{
			// The field is updated even when no client component exists, so the value survives
			// until the engine side is created.
			velocity = value;
			if (m_component != null && m_component.ClientComponent != null)
			{
				await m_component.ClientComponent.call_setVelocityAsync(value);
			}
		}
		#region IXdeEditorBehaviour
		public UCFreeJoint ComponentForResolve { get { return m_component_for_resolve; } }

		public override xde_client.IClientComponent GetClientComponentForResolve ()
		{
			return m_component_for_resolve.ClientComponent;
		}

		public IUnityEditorComponent GetComponentForResolve ()
		{
			m_component_for_resolve = new UCFreeJoint ();
			m_component_for_resolve.RegisterBehaviour (this);
			return m_component_for_resolve;
		}
		#endregion

		#region IXdeStateLoader

		/// <summary>
		/// Only an exact Twist type is accepted; any other object leaves the velocity untouched and
		/// returns false. With apply_velocity false the stored velocity is reset to a zero Twist.
		/// </summary>
		public bool ApplyState (object o, bool apply_velocity)
		{
			if (o.GetType () == typeof(Twist)) {
				if (apply_velocity) {
					xde.unity.math.Twist tmp = (Twist)o;
					this.velocity = tmp;
				} else {
					this.velocity = new Twist ();
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the deserializer's result so callers can step through a buffer holding several
		/// states; ApplyState's bool result is ignored.
		/// </summary>
		public int ApplySerializedState (byte[] src, int offset, bool apply_velocity)
		{
			Twist d = new Twist ();
			int result = xde_types.xde_twistd.deserialize (src, ref d, offset);
			ApplyState (d, apply_velocity);
			return result;
		}
		#endregion
	}
}
