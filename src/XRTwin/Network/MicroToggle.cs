/*
 * Microphone toggle widget that keeps a local enabled flag, swaps the icon sprite to match, and
 * raises ValueChanged when the user flips the toggle. Updates made from code go through
 * SetToggleWithoutNotify, which changes the flag, the toggle and the icon without raising the
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.Network
{
	using GARTATRO.RuntimeEditor;
	
	public class MicroToggle : MonoBehaviour
	{
		#region Serialised Fields
		[SerializeField] private Toggle m_toggle;
		[SerializeField] private UIControl m_control;
		[SerializeField] private Image m_icon;

		[SerializeField] private Sprite m_microEnabled;
		[SerializeField] private Sprite m_microDisabled;
		#endregion

		#region Private Fields
		private bool m_isMicroEnabled;
		#endregion

		#region Events
		public event Action<bool> ValueChanged;
		#endregion

		private void Awake()
		{
			// User changes are routed through EnableMicro, so the flag, the icon and the event
			// stay in step.
			m_toggle.onValueChanged.AddListener(EnableMicro);
		}

		public void EnableMicro(bool p_value)
		{
			m_isMicroEnabled = p_value;
			this.RefreshAppearance();
			OnValueChanged(p_value);
		}

		public void RefreshAppearance()
		{
			m_icon.sprite = m_isMicroEnabled ? m_microEnabled : m_microDisabled;
		}

		public void SetControlState(bool p_value) => m_control.SetState(p_value);

		public void SetToggleWithoutNotify(bool p_value)
		{
			m_isMicroEnabled = p_value;
			m_toggle.SetIsOnWithoutNotify(p_value);
			this.RefreshAppearance();
		}

		/// <summary>
		/// Removes every ValueChanged subscriber at once.
		/// </summary>
		public void Reset()
		{
			ValueChanged = null;
		}
		
		private void OnValueChanged(bool p_value)
		{
			ValueChanged?.Invoke(p_value);
		}
	}
}
