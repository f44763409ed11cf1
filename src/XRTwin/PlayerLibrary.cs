using System;
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin
{
	/// <summary>
	/// Library of player information.
	/// </summary>
	[CreateAssetMenu(fileName = "PlayerLibrary", menuName = "XRTwin/Library/Players", order = 1)]
	public class PlayerLibrary : ScriptableObject
	{
		/// <summary>
		/// Display device descriptor.
		/// </summary>
		[Serializable]
		public struct DisplayDeviceDescriptor
		{
			/// <summary>
			/// Image representing the display device.
			/// </summary>
			[SerializeField]
			private Sprite m_image;

			/// <summary>
			/// Image representing the display device.
			/// </summary>
			public Sprite Image => m_image;

			/// <summary>
			/// Title of the display device.
			/// </summary>
			[SerializeField]
			private string m_title;

			/// <summary>
			/// Title of the display device.
			/// </summary>
			public string Title => m_title;

			/// <summary>
			/// Target display device.
			/// </summary>
			[SerializeField]
			private PlayerDevice.DisplayDevice m_displayDevice;

			/// <summary>
			/// Target display device.
			/// </summary>
			public PlayerDevice.DisplayDevice DisplayDevice => m_displayDevice;
		}

		/// <summary>
		/// Manipulation device descriptor.
		/// </summary>
		[Serializable]
		public struct ManipulationDeviceDescriptor
		{
			/// <summary>
			/// Image representing the manipulation device.
			/// </summary>
			[SerializeField]
			private Sprite m_image;

			/// <summary>
			/// Image representing the manipulation device.
			/// </summary>
			public Sprite Image => m_image;

			/// <summary>
			/// Title of the manipulation device.
			/// </summary>
			[SerializeField]
			private string m_title;

			/// <summary>
			/// Title of the manipulation device.
			/// </summary>
			public string Title => m_title;

			/// <summary>
			/// Target manipulation device.
			/// </summary>
			[SerializeField]
			private PlayerDevice.ManipulationDevice m_manipulationDevice;

			/// <summary>
			/// Target manipulation device.
			/// </summary>
			public PlayerDevice.ManipulationDevice ManipulationDevice => m_manipulationDevice; 
		}

		/// <summary>
		/// Body tracker descriptor.
		/// </summary>
		[Serializable]
		public struct BodyTrackerDescriptor
		{
			/// <summary>
			/// Image representing the body tracker.
			/// </summary>
			[SerializeField]
			private Sprite m_image;

			/// <summary>
			/// Image representing the body tracker.
			/// </summary>
			public Sprite Image => m_image;

			/// <summary>
			/// Title of the body tracker
			/// </summary>
			[SerializeField]
			private string m_title;

			/// <summary>
			/// Title of the body tracker.
			/// </summary>
			public string Title => m_title;

			/// <summary>
			/// Target body tracker device.
			/// </summary>
			[SerializeField]
			private PlayerDevice.BodyTracker m_bodyTrackerDevice;

			/// <summary>
			/// Target body tracker device.
			/// </summary>
			public PlayerDevice.BodyTracker BodyTrackerDevice => m_bodyTrackerDevice;
		}

		/// <summary>
		/// Player description.
		/// </summary>
		[Serializable]
		public class PlayerDesc
		{
			/// <summary>
			/// Height of the player.
			/// </summary>
			public float m_height = 1.7f;

			/// <summary>
			/// Mass of the player.
			/// </summary>
			public float m_mass = 60.0f;
		}

		/// <summary>
		/// Player template information.
		/// </summary>
		[Serializable]
		public class PlayerTemplate
		{
			/// <summary>
			/// Rule for his player template.
			/// </summary>
			[SerializeField]
			private PlayerRule m_playerRule;

			/// <summary>
			/// Rule for his player template.
			/// </summary>
			public PlayerRule PlayerRule => m_playerRule;

			/// <summary>
			/// Player GameObject template.
			/// </summary>
			[SerializeField]
			private GameObject m_player;

			/// <summary>
			/// Player GameObject template.
			/// </summary>
			public GameObject Player => m_player;

			/// <summary>
			/// Player description.
			/// </summary>
			[SerializeField]
			private PlayerDesc m_playerDesc;

			/// <summary>
			/// Player description.
			/// </summary>
			public PlayerDesc PlayerDesc => m_playerDesc;
		}

		/// <summary>
		/// Display device descriptions.
		/// </summary>
		[SerializeField]
		private List<DisplayDeviceDescriptor> m_displayDeviceDescriptors;

		/// <summary>
		/// Display device descriptions.
		/// </summary>
		public IEnumerable<DisplayDeviceDescriptor> DisplayDeviceDescriptors => m_displayDeviceDescriptors;

		/// <summary>
		/// Manipulation device descriptions.
		/// </summary>
		[SerializeField]
		private List<ManipulationDeviceDescriptor> m_manipulationDeviceDescriptors;

		/// <summary>
		/// Manipulation device descriptions.
		/// </summary>
		public IEnumerable<ManipulationDeviceDescriptor> ManipulationDeviceDescriptors => m_manipulationDeviceDescriptors;

		/// <summary>
		/// Body tracker descriptors.
		/// </summary>
		[SerializeField]
		private List<BodyTrackerDescriptor> m_bodyTrackerDescriptors;

		/// <summary>
		/// Body tracker descriptors.
		/// </summary>
		public IEnumerable<BodyTrackerDescriptor> BodyTrackerDescriptors => m_bodyTrackerDescriptors;

		/// <summary>
		/// Player templates.
		/// </summary>
		[SerializeField]
		private List<PlayerTemplate> m_playerTemplates;

		/// <summary>
		/// Player templates.
		/// </summary>
		public IEnumerable<PlayerTemplate> PlayerTemplates => m_playerTemplates;
	}
}
