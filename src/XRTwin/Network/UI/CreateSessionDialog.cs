/*
 * Drives the create-session dialog through its connection steps. It binds the username and
 * password editors to its own properties and tracks which display device toggle was last switched
 * on. The create and join-lobby buttons only raise CreateSessionClicked or JoinLobbyClicked; the
 * dialog does no networking itself. The caller is expected to call OnConnecting, then either
 * OnConnected with the new session id or ShowError. These methods lock and unlock the controls,
 * start or stop the spinner and switch the configurator between the CONNECTING, HOST and SOLO
 * layouts.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using GARTATRO.RuntimeEditor;
using Battlehub.Utils;
using TMPro;
using UnityEngine.UI;
using static XRTwin.PlayerDevice;
namespace XRTwin.Network.UI
{
    public class CreateSessionDialog: DialogContent
    {
        public event Action CreateSessionClicked;
        public event Action JoinLobbyClicked;

        public string SessionId { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
        public DisplayDevice Device => m_device;

        [SerializeField]
        Button m_settingsButton;
        [SerializeField]
        TextMeshProUGUI m_sessionID;
        [SerializeField]
        RectTransform m_spinner;
        [SerializeField]
        StringEditor m_passwordEditor;
        [SerializeField]
        StringEditor m_usernameEditor;
        [SerializeField]
        GameObject m_usernameError;
        [SerializeField]
        UIControl m_toggleStateControl;
        [SerializeField]
        Toggle m_desktopLandmark;
        [SerializeField]
        Toggle m_VrLandmark;
        [SerializeField]
        Button m_createSessionButton;
        [FormerlySerializedAs("m_createSessionUiControl")]
        [SerializeField]
        UIControl m_createSessionBtn;
        [SerializeField]
        Button m_joinLobbyButton;
        [FormerlySerializedAs("m_joinLobbyUiControl")]
        [SerializeField]
        UIControl m_joinLobbyBtn;

        [SerializeField]
        GameObject m_error;
        [SerializeField]
        TextMeshProUGUI m_errorText;

        [SerializeField]
        CreateSessionDialogConfigurator m_configurator;

        UIAnimation m_spinnerAnimation;
        DisplayDevice m_device;

        /// <summary>
        /// Sets the start-up state: creating a session is allowed, and joining the lobby stays
        /// disabled until OnConnected enables it. Username defaults to the operating system account
        /// name, Password to empty and the device to desktop.
        /// </summary>
        protected override void InitDialog()
        {
            m_createSessionBtn.SetState(true);
            m_joinLobbyBtn.SetState(false);

            Username = System.Environment.UserName;
            Password = string.Empty;
            m_device = DisplayDevice.DESKTOP;

            // Binds each editor to the member picked out by the expression, Username or Password,
            // on this dialog instance.
            m_usernameEditor.Init(this, Strong.MemberInfo((CreateSessionDialog x) => x.Username), string.Empty);
            m_passwordEditor.Init(this, Strong.MemberInfo((CreateSessionDialog x) => x.Password), string.Empty);

            // Only a toggle being switched on changes the device; the off event from the other
            // toggle is ignored, so m_device follows whichever toggle was turned on last.
            m_desktopLandmark.onValueChanged.AddListener((p_isOn) =>
            {
                if(p_isOn)
                {
                    m_device = DisplayDevice.DESKTOP;
                }
            });
            m_VrLandmark.onValueChanged.AddListener((p_isOn) =>
            {
                if (p_isOn)
                {
                    m_device = DisplayDevice.VR;
                }
            });

            m_createSessionButton.onClick.AddListener(OnCreateSession);
            m_joinLobbyButton.onClick.AddListener(OnJoinLobby);

        }
        /// <summary>
        /// Checks the text in the username field, not the Username property. The marker is hidden
        /// first so that a corrected name clears it, and it is shown again only while the text is
        /// null or empty.
        /// </summary>
        public bool Validate()
        {
            bool ret = true;
            m_usernameError.SetActive(false);

            if (string.IsNullOrEmpty(m_usernameEditor.Input.text))
            {
                ret = false;
                m_usernameError.SetActive(true);
            }
            return ret;
        }
        /// <summary>
        /// Locks the dialog while the session is being created: the error panel is hidden, and the
        /// close button, settings button, create button and device toggles are all disabled until
        /// OnConnected or ShowError.
        /// </summary>
        public void OnConnecting()
        {
            m_error.SetActive(false);
            m_parent.IsCloseButtonInteractable = false;
            m_settingsButton.interactable = false;
            m_configurator.ApplyState(NetworkMode.CONNECTING);

            m_createSessionBtn.SetState(false);
            m_toggleStateControl.SetState(false);

            m_sessionID.text = "Generating session id";

            // An empty password field is filled with a dash without raising the field's change
            // event, so only the displayed text changes here.
            if (string.IsNullOrEmpty(m_passwordEditor.Input.text))
            {
                m_passwordEditor.Input.SetTextWithoutNotify("-");
            }

            // The spinner animation is created here and nowhere else, so OnConnected and
            // ShowError, which stop it, rely on OnConnecting having run first.
            m_spinnerAnimation = new UIAnimation(UIAnimation.PlayMode.Simultaneously, UIAnimation.RepeatMode.Repeat);
            m_spinnerAnimation.AddTrack((p_parameters) => CreateRotationAnimation(p_parameters, -360.0f));
            m_spinnerAnimation.Run(null);  
        }

        /// <summary>
        /// Unlocks closing, switches the layout to HOST and enables joining the lobby.
        /// p_cancelAction is added to the parent's cancel handlers on every call, so calling this
        /// twice registers it twice.
        /// </summary>
        public void OnConnected(string p_sessionId, DialogAction<DialogCancelArgs> p_cancelAction)
        {
            m_parent.IsCloseButtonInteractable = true;
            m_spinnerAnimation.Stop();
            m_configurator.ApplyState(NetworkMode.HOST);

            m_joinLobbyBtn.SetState(true);

            m_sessionID.text = p_sessionId;

            m_parent.CancelAction += p_cancelAction;
        }
        /// <summary>
        /// Returns the dialog to its pre-connect state after a failure: it shows the message for
        /// p_code, switches the layout to SOLO and re-enables the close, settings and create
        /// controls and the device toggles.
        /// </summary>
        public void ShowError(Error.Code p_code)
        {
            m_errorText.text = Error.GetErrorMessage(p_code);
            m_error.SetActive(true);
            m_configurator.ApplyState(NetworkMode.SOLO);

            m_parent.IsCloseButtonInteractable = true;
            m_settingsButton.interactable = true;
            m_spinnerAnimation.Stop();

            m_createSessionBtn.SetState(true);
            m_toggleStateControl.SetState(true);
        }
        /// <summary>
        /// The null check covers closing before OnConnecting has ever created the spinner
        /// animation.
        /// </summary>
        public void Close()
        {
            if (m_spinnerAnimation != null)
            {
                m_spinnerAnimation.Stop(); 
            }
            m_parent.Close();
        }

        private void OnCreateSession()
        {
            CreateSessionClicked?.Invoke();
        }

        private void OnJoinLobby()
        {
            JoinLobbyClicked?.Invoke();
        }
        /// <summary>
        /// Builds one track that turns the spinner's z rotation from m_spinner.localRotation.z to
        /// p_zRot over 0.5 with linear easing; the Repeat mode chosen in OnConnecting restarts it
        /// until Stop is called.
        /// </summary>
        private FloatAnimationInfo CreateRotationAnimation(UIAnimation.Parameters p_parameters, float p_zRot)
        { 
            return new FloatAnimationInfo(m_spinner.localRotation.z, p_zRot,
                0.5f, AnimationInfo<object, float>.EaseLinear, p_parameters.animation.CreateCallback<float>(UIAnimation.RotateZ, p_parameters.track), m_spinner);
        }
    }
}
