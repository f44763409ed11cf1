/*
 * A modal form collects a session id, password, username and display device (desktop or VR), and
 * reports a join attempt through JoinSessionClicked. After that the subscriber drives the dialog
 * by calling EnterConnectingState, then ShowError or OnConnectionSucceeded. Both of those stop the
 * spinner animation that EnterConnectingState creates, so they expect it to have run first.
 */
using System;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace XRTwin.Network.UI
{
	public class JoinSessionDialog : DialogContent
	{
		/// <summary>
		/// Raised with this dialog so the subscriber can read SessionId, Password, Username and
		/// Device. The dialog does not call Validate itself before raising it.
		/// </summary>
		public event Action<JoinSessionDialog> JoinSessionClicked;

		[SerializeField] private GameObject m_description;
		[SerializeField] private GameObject m_loggingFeedback;
		[SerializeField] private RectTransform m_spinner;
		[SerializeField] private Button m_settingsButton;
		[SerializeField] private StringEditor m_sessionIdEditor;
		[SerializeField] private StringEditor m_passwordEditor;
		[SerializeField] private StringEditor m_usernameEditor;
		[SerializeField] private GameObject m_sessionIdError;
		[SerializeField] private GameObject m_usernameError;
		[SerializeField] private Toggle m_desktopLandmark;
		[SerializeField] private Toggle m_VrLandmark;
		[SerializeField] private XRButton m_cancelButton;
		[SerializeField] private XRButton m_joinButton;
		[SerializeField] private GameObject m_error;
		[SerializeField] private TextMeshProUGUI m_errorText;
		[SerializeField] private UIControl m_control;

		private UIAnimation m_spinnerAnimation;
		/// <summary>
		/// Starts as DESKTOP in InitDialog and changes only when one of the landmark toggles is
		/// switched on.
		/// </summary>
		private PlayerDevice.DisplayDevice m_device;

		public string SessionId { get; set; }
		public string Password { get; set; }
		public string Username { get; set; }
		public PlayerDevice.DisplayDevice Device => m_device;

		protected override void InitDialog()
		{
			Password = String.Empty;
			// The username field is prefilled with the operating-system account name.
			Username = Environment.UserName;
			m_device = PlayerDevice.DisplayDevice.DESKTOP;
			
			// Each editor is bound to its property through a strongly typed member expression
			// rather than a member-name string.
			m_sessionIdEditor.Init(this, 
				Battlehub.Utils.Strong.MemberInfo<JoinSessionDialog, string>(p_joinSessionDialog => p_joinSessionDialog.SessionId),
				String.Empty);

			m_passwordEditor.Init(this,
				Battlehub.Utils.Strong.MemberInfo<JoinSessionDialog, string>(p_joinSessionDialog => p_joinSessionDialog.Password),
				String.Empty);

			m_usernameEditor.Init(this,
				Battlehub.Utils.Strong.MemberInfo<JoinSessionDialog, string>(p_joinSessionDialog => p_joinSessionDialog.Username),
				String.Empty);

			// Only the switch-on transition is handled, so turning a toggle off leaves m_device
			// unchanged.
			m_desktopLandmark.onValueChanged.AddListener((p_isOn) =>
			{
				if (p_isOn)
					m_device = PlayerDevice.DisplayDevice.DESKTOP;
			});
			
			m_VrLandmark.onValueChanged.AddListener((p_isOn) =>
			{
				if (p_isOn)
					m_device = PlayerDevice.DisplayDevice.VR;
			});

			m_joinButton.onClick.AddListener(OnJoinSessionClicked);
			m_cancelButton.onClick.AddListener(() =>
			{
				m_parent.Close(true);
			});
		}

		/// <summary>
		/// Both checks always run, so both error markers can show at once. The editors' input text
		/// is read directly, not the properties. For example, a session id "AB12C" has 5 characters
		/// and fails because exactly 6 are required. A username of spaces is not empty, so it
		/// passes.
		/// </summary>
		public bool Validate()
		{
			bool isValid = true;
			m_sessionIdError.SetActive(false);
			m_usernameError.SetActive(false);
			
			if (m_sessionIdEditor.Input.text.Length != 6)
			{
				isValid = false;
				m_sessionIdError.SetActive(true);
			}
			
			if (String.IsNullOrEmpty(m_usernameEditor.Input.text))
			{
				isValid = false;
				m_usernameError.SetActive(true);
			}
			
			return isValid;
		}
		
		public void EnterConnectingState()
		{
			// Hides the error and description and shows the connecting feedback. Controls are
			// disabled and the close button is locked, so the form cannot change while connecting.
			m_error.SetActive(false);
            m_description.SetActive(false);
			m_loggingFeedback.SetActive(true);
			
			m_control.SetState(false);

			m_parent.IsCloseButtonInteractable = false;
			
			// A new looping animation is created on every call. The track turns the spinner by
			// -360 degrees and restarts continuously.
			m_spinnerAnimation = new UIAnimation(UIAnimation.PlayMode.LoopRestart, UIAnimation.RepeatMode.Continuous);
			
			m_spinnerAnimation.AddTrack(p_parameters =>
			{
				return CreateRotationAnimation(p_parameters, -360);
			});

			m_spinnerAnimation.Run(null);
		}
		
		public void ShowError(XRTwin.Error.Code p_code)
		{
			// Restores the editable form with the error message shown, and re-enables the join
			// button for another attempt.
			m_errorText.text = XRTwin.Error.GetErrorMessage(p_code);
			m_error.SetActive(true);
            m_description.SetActive(true);

			m_control.SetState(true);
            m_parent.IsCloseButtonInteractable = true;

            m_spinnerAnimation.Stop();
			m_loggingFeedback.SetActive(false);
            m_joinButton.SetInteractable(true);
		}
		
		public void OnConnectionSucceeded()
		{
			m_spinnerAnimation.Stop();
			m_parent.Close(true);
		}

		private void OnJoinSessionClicked()
		{
			JoinSessionClicked?.Invoke(this);
		}
		
		private Battlehub.Utils.FloatAnimationInfo CreateRotationAnimation(UIAnimation.Parameters p_parameters, float p_zRot)
		{
			// Animates the spinner's Z rotation from its current value to p_zRot over 0.5 seconds
			// with linear easing, applied through UIAnimation.RotateZ on this track.
			return new Battlehub.Utils.FloatAnimationInfo(m_spinner.localRotation.z, p_zRot,
				0.5f, Battlehub.Utils.FloatAnimationInfo.EaseLinear,
				p_parameters.animation.CreateCallback<float>(UIAnimation.RotateZ, p_parameters.track), m_spinner
			);
		}
	}
}
