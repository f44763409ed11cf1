using System;
using System.Threading.Tasks;
using System.Linq;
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
	#region XdeLeapSkeletonDevice
	/// <summary>
	/// Hand device to access Skeleton of a Leap Motion.
	/// Can be used to add a Leap Motion Hand in the Simulation.
	/// </summary>
	[AddComponentMenu("XDE/Leap Motion/Leap Skeleton Device")]
	public class XdeLeapSkeletonDevice : XdeSkeletonDevice
	{
		/// <summary>
		/// Id of the Leap device to connect to.
		/// </summary>
		public int deviceId = 0;

		/// <summary>
		/// The hand side (left/right) of the Leap device.
		/// </summary>
		public xde_types.leap_hands handSide;

		/// <summary>
		/// The Hand Xml Specification file (*.xml) coming from the Leap device.
		/// </summary>
		[HideInInspector]
		public string xmlFileName = "";

		[Inject]
		UCLeapSkeletonDevice m_leap;

		[Inject]
		XdeNetwork.ClientConfig m_config;
		/// <summary>
		/// Zenject calls this after field injection, so m_leap and m_config are already set here.
		/// </summary>
		[Inject]
		private void Register ()
		{
			// Only active behaviours register with the leap component, but m_component is assigned
			// either way.
			if (EnabledInHierarchy(this))
				m_leap.RegisterBehaviour(this);
			m_component = m_leap;
		}

		/// <summary>
		/// Generates the Hand Xml Specification file (*.xml).
		/// Call this method to overwrite the existing file if defined.
		/// </summary>
		public async void GenerateHandXmlFile()
		{		
			// async void lets this be used as a fire-and-forget entry point; exceptions are not
			// observable by the caller.
			await GenerateHandXmlFileAsync();
		}

		/// <summary>
		/// Generates the Hand Xml Specification file (*.xml).
		/// Call this method to overwrite the existing file if defined.
		/// </summary>
		public async Task GenerateHandXmlFileAsync()
		{
			// Only the primary client generates the file; other clients return without doing
			// anything.
			if (m_config.isPrimary)	
				await m_leap.GenerateHandXmlFile(xmlFileName);
		}

		/// <summary>
		/// Updates in the Xsm Component hand the hand side according to the leap one.
		/// Call this method only to update the implementation, not the hand spec!
		/// </summary>
		public async void UpdateHandSide()
		{
			await UpdateHandSideAsync();
		}

		/// <summary>
		/// Updates in the Xsm Component hand the hand side according to the leap one.
		/// Call this method only to update the implementation, not the hand spec!
		/// </summary>
		public async Task UpdateHandSideAsync()
		{
			// As with file generation, non-primary clients never update the hand side.
			if (m_config.isPrimary)	
				await m_leap.UpdateHandSide();
		}
	}
	#endregion
}
