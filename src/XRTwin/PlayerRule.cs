using System;
using UnityEngine;
using XRTwin.Data;


namespace XRTwin
{
	/// <summary>
	/// Player rule specifies how the player is constructed.
	/// </summary>
	[Serializable]
	public class PlayerRule
	{
		/// <summary>
		/// Target display device of this player.
		/// </summary>
		[SerializeField, BinaryField(0)]
		private PlayerDevice.DisplayDevice	m_displayDevice;

		/// <summary>
		/// Target display device of this player.
		/// </summary>
		public PlayerDevice.DisplayDevice	DisplayDevice => m_displayDevice;

		/// <summary>
		/// Target manipulation of this player.
		/// </summary>
		[SerializeField, BinaryField(1)]
		private PlayerDevice.ManipulationDevice	m_manipulationDevice;

		/// <summary>
		/// Target manipulation of this player.
		/// </summary>
		public PlayerDevice.ManipulationDevice ManipulationDevice => m_manipulationDevice;

		/// <summary>
		/// Target body tracker.
		/// </summary>
		[SerializeField, BinaryField(2)]
		private PlayerDevice.BodyTracker m_bodyTracker;

		/// <summary>
		/// Target body tracker.
		/// </summary>
		public PlayerDevice.BodyTracker BodyTracker => m_bodyTracker;

		/// <summary>
		/// Flag for calibration before attach.
		/// </summary>
		[SerializeField, BinaryField(3)]
		private bool m_calibrateBeforeAttach;

		/// <summary>
		/// Flag for calibration before attach.
		/// </summary>
		public bool CalibrateBeforeAttach => m_calibrateBeforeAttach;

		/// <summary>
		/// Leaves the manipulation device and body tracker at NONE, so the rule starts with neither
		/// selected. The display device is set explicitly because that enum has no member valued 0.
		/// </summary>
		public PlayerRule()
		{
			m_displayDevice = PlayerDevice.DisplayDevice.DESKTOP;
			m_calibrateBeforeAttach = true;
		}

		/// <summary>
		/// Calibration before attach defaults to true here as well, so both constructors produce
		/// rules that calibrate unless the serialized value says otherwise.
		/// </summary>
		public PlayerRule(PlayerDevice.DisplayDevice p_displayDevice, PlayerDevice.ManipulationDevice p_manipulationDevice, PlayerDevice.BodyTracker p_bodyTracker)
		{
			m_displayDevice = p_displayDevice;
			m_manipulationDevice = p_manipulationDevice;
			m_bodyTracker = p_bodyTracker;
			m_calibrateBeforeAttach = true;
		}
	}
}
