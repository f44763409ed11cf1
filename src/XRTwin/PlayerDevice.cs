using System;
using UnityEngine;

namespace XRTwin
{
	/// <summary>
	/// Player device descriptions.
	/// </summary>
	[Serializable]
	public class PlayerDevice
	{
		/// <summary>
		/// Presentation device
		/// </summary>
		[Serializable]
		public enum DisplayDevice
		{
			/// <summary>
			/// Display in the desktop
			/// </summary>
			DESKTOP = 1,

			/// <summary>
			/// Display in the virtual reality
			/// </summary>
			VR = 2,
		}

		/// <summary>
		/// Manipulation device
		/// </summary>
		[Flags]
		public enum ManipulationDevice
		{
			/// <summary>
			/// No hand device (mouse and keyboard)
			/// </summary>
			NONE = 0,

			/// <summary>
			/// Controller manipulation
			/// </summary>
			CONTROLLERS = 1,

			/// <summary>
			/// LEAP finger tracker
			/// </summary>
			LEAP = 2,

			/// <summary>
			/// MANUS data glove
			/// </summary>
			MANUS = 4
		}

		/// <summary>
		/// Body tracking device
		/// </summary>
		[Flags]
		public enum BodyTracker
		{
			/// <summary>
			/// No body tracking
			/// </summary>
			NONE = 0,

			/// <summary>
			/// Body manipulation via VIVE Tracker
			/// </summary>
			VIVE_TRACKER = 1,

			/// <summary>
			/// Body manipulation via Neuron suit
			/// </summary>
			NEURON = 2,

			/// <summary>
			/// Body manipulation via Telvinix MVN Analyze Pro
			/// </summary>
			TELVINIX = 4
		}
	}
}
