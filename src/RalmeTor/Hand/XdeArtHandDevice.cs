using System.Net.NetworkInformation;
using xde;
using xde.client;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Component;
using RalmeTor.Core.Device;
using RalmeTor.Hand;
using RalmeTor.Hand.Component;
using RalmeTor.Hand.Device;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Hand
{	
	#region XdeArtHandDevice
	/// <summary>
	/// Hand device to access Skeleton of a ART.
	/// Can be used to add an ART Hand in the Simulation.
	/// </summary>
	[AddComponentMenu("XDE/Hand/ART Hand Device")]
	public class XdeArtHandDevice : XdeSkeletonDevice
	{
		/// <summary>
		/// ART Hand Identifier.
		/// </summary>
		public int handId = 1;

		/// <summary>
		/// Injected before Register runs.
		/// </summary>
		[Inject]
		UCArtHandDevice m_art;

		[Inject]
		private void Register ()
		{
			// Unlike the other devices, registration is not gated on EnabledInHierarchy, so
			// inactive ART devices also register.
			m_art.RegisterBehaviour(this);
			m_component = m_art;
		}
	}
	#endregion
}
