using System.Threading.Tasks;
using System.Linq;
using xde;
using xde.unity.math;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using Zenject;
using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{	
	#region XdeLeapSmartAttach
	/// <summary>
	/// Leap Motion Smart Attach.
	/// </summary>
	[AddComponentMenu("XDE/Leap Motion/Leap Smart Attach")]
	public class XdeLeapSmartAttach : XdeBehaviour
	{
		[Inject]
		UCLeapSmartAttach m_leap;
		/// <summary>
		/// Injected component; null only if injection has not run.
		/// </summary>
		public override IUnityComponent UnityComponent { get { return m_leap; } }

		[Inject]
		private void Register ()
		{
			// Inactive behaviours are not registered, so later calls act on an unregistered
			// component.
			if (EnabledInHierarchy(this))
				m_leap.RegisterBehaviour(this);
		}

		/// <summary>
		/// Enables at start.
		/// Allow to enable the Smart Attach when the Sim starts.
		/// </summary>
		public bool enableAtStart = true;

		/// <summary>
		/// The tracker which is dedicated to spot the hand in its field of action.
		/// </summary>
		public XdeSkeletonTracker infieldTracker = null;

		/// <summary>
		/// Attachs the timer.
		/// </summary>
		[HideInInspector]
		public float attachTimer = 0.5f;

		/// <summary>
		/// Detach policy.
		/// Detaches the hand when not visible according to identifier and distance.
		/// </summary>
		[HideInInspector]
		public bool detachWhenNotVisible = false;

		/// <summary>
		/// Detach policy.
		/// Detaches the hand when blocked according to identifier and distance.
		/// </summary>
		[HideInInspector]
		public bool detachWhenBlocked = false;

		/// <summary>
		/// Detach timer.
		/// </summary>
		[HideInInspector]
		public float detachTimer = 0.5f;

		/// <summary>
		/// Detach policy.
		/// Anti-blocking distance from the Infield Tracker to detach.
		/// </summary>
		[HideInInspector]
		public float antiblockingDistance = 1f;

		/// <summary>
		/// The tracker which is dedicated to spot the hand in its outfield action.
		/// </summary>
		[HideInInspector]
		public XdeSkeletonTracker outfieldTracker = null;

		void Reset()
		{
			// Defaults to a tracker on the same GameObject; this is null if there is none.
			infieldTracker = this.GetComponent<XdeSkeletonTracker>();
		}

		/// <summary>
		/// Enable the Smart Attach of the XDE Leap Skeleton.
		/// Depends of the policies set.
		/// Can be called manually also.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		public async void Enable(bool enable)
		{
			// Fire-and-forget wrapper; exceptions from EnableAsync are not observed by the caller.
			await EnableAsync(enable);
		}

		/// <summary>
		/// Enable the Smart Attach of the XDE Leap Skeleton.
		/// Depends of the policies set.
		/// Can be called manually also.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		public async Task EnableAsync(bool enable)
		{
			// Does nothing when no component was injected.
			if (m_leap != null)
				await m_leap.Enable(enable);
		}
	}
	#endregion
}
