/*
 * Builds and wires the dialogs for group sessions: creating and hosting a session, joining one as
 * a client, the shared lobby, the leave/close confirmation and the notice shown when the host
 * stops. CreateNewSessionDialog stores the create-session content in a field, which
 * LinkHostLobbyCreation, CreateSession and the host state handlers then use, so it must run before
 * them. Submitting a form stores a host or client request on the network data model and then
 * switches the application's network mode. Cancelling a lobby never closes it directly: it opens a
 * confirmation whose OK closes the lobby and returns to SOLO mode.
 */
using System;
using System.Linq;
using GARTATRO.RuntimeEditor;
using Network;
using XRTwin.Network.UI;
using XRTwin.Utilities;

namespace XRTwin.Network
{
    public class NetworkDialogService
    {
        /// <summary>
        /// Set only by the host lobby path; it stays null for clients, which LeaveLobby relies on.
        /// </summary>
        private XRApplication m_application;
        private Dialog m_hostLobbyDialog;
        /// <summary>
        /// Set by CreateNewSessionDialog and read by the host-side handlers.
        /// </summary>
        private CreateSessionDialog m_createSessionDialog;

        public NetworkDialogService(XRApplication p_application)
        {
            m_application = p_application;
        }

        public Dialog CreateSessionStoppedDialog(Action p_okAction)
        {
            // OK and cancel run the same callback, so however the notice is dismissed the caller's
            // action runs once. The cancel button is hidden and given an empty label.
            var dialog = m_application.WindowManager.CreateDialogWindow("session-stopped");
            dialog.HeaderText = "Close group session";
            var warningDialog = dialog.GetDialogContent<WarningDialog>().FirstOrDefault();
            warningDialog.Init(null, "Ok", string.Empty, "The host stopped the group session", "You have been disconnected and will be \nredirected on the home page shortly");
            warningDialog.GetComponent<UnityEngine.RectTransform>().RefreshContentFitter();
            dialog.IsCancelVisible = false;
            dialog.CancelAction = (p_dialog, args) => p_okAction?.Invoke();
            dialog.OkAction = (p_dialog, args) => p_okAction?.Invoke();
            return dialog;
        }

        //Called by client
        public Dialog CreateClientLobbyDialog(Action<ClientData> p_updateSelfClientData, CommsController p_commsController)
        {
            // Unlike the host lobby, no OK action is set, so a client cannot start the
            // collaboration from here.
            var dialog = m_application.WindowManager.CreateDialogWindow("lobby-layout");
            dialog.CancelAction = CloseLobbyDialog;

            var lobbyPlayerDialog = dialog.GetComponentInChildren<LobbyPlayersDialogContent>();
            lobbyPlayerDialog.TryUpdateSelfClientData = p_updateSelfClientData;

            var lobbyChatDialog = dialog.GetComponentInChildren<LobbyChatDialogContent>();
            lobbyChatDialog.Initialize(p_commsController);
            return dialog;
        }

        public Dialog CreateHostLobbyDialog(Action<ClientData> p_updateSelfClientData, CommsController p_commsController)
        {
            // Closes the create-session form before the lobby opens, so only one of the two is
            // shown.
            if (m_createSessionDialog != null)
            {
                m_createSessionDialog.Close();
            }
            m_hostLobbyDialog = m_application.WindowManager.CreateDialogWindow("lobby-layout");
            // Only the host's lobby OK issues the start command to the application.
            m_hostLobbyDialog.OkAction = (p_dialog, args) => m_application.OnExecuteCommand("startcollab");
            m_hostLobbyDialog.CancelAction = CloseLobbyDialog;
            var lobbyPlayerDialog = m_hostLobbyDialog.GetComponentInChildren<LobbyPlayersDialogContent>();
            lobbyPlayerDialog.TryUpdateSelfClientData = p_updateSelfClientData;
            
            var lobbyChatDialog = m_hostLobbyDialog.GetComponentInChildren<LobbyChatDialogContent>();
            lobbyChatDialog.Initialize(p_commsController);
            return m_hostLobbyDialog;
        }

        /// <summary>
        /// Also handed to the create-session dialog as its connected-state cancel callback.
        /// </summary>
        private void CloseLobbyDialog(Dialog p_lobbyDialog, DialogCancelArgs p_args)
        {
            // Keeps the lobby open; it closes only if the confirmation's OK reaches LeaveLobby.
            p_args.Cancel = true;
            var dialog = m_application.WindowManager.CreateDialogWindow("confirmation-destructive");
            WarningDialog warningDialog = dialog.GetDialogContent<WarningDialog>().FirstOrDefault();
            string dialogTitle, description, subDescription, okText;
            // The wording depends on the current mode: a host closes the session for everyone, any
            // other mode only leaves.
            if (m_application.CurrentNetworkMode == NetworkMode.HOST)
            {
                dialogTitle    = "Close session";
                description    = "Are you sure you want to close the group session?";
                subDescription = "All viewers that are currently logged in\nthe group session will be disconnected";
                okText         = "Close session";
            }
            else
            {
                dialogTitle    = "Leave session";
                description    = "Are you sure you want to leave?";
                subDescription = "You will be disconnected from\nthe group session";
                okText         = "Leave session";
            }
            dialog.HeaderText = dialogTitle;
            warningDialog.Init(null, okText, "Cancel", description,subDescription);
            dialog.OkAction = (_, _) => LeaveLobby(p_lobbyDialog);
        }

        private void LeaveLobby(Dialog p_dialog)
        {
            // Closing with no result skips the cancel action, which would otherwise reopen this
            // confirmation.
            p_dialog.Close();
            if (m_hostLobbyDialog != null)
            {
                m_hostLobbyDialog.Close();
            }
            // Returning to SOLO mode is the step that disconnects.
            m_application.SwitchNetworkMode(NetworkMode.SOLO);
        }

        // Called by the host
        public Dialog CreateNewSessionDialog(XRTwinProjectManager p_project, ClientEvent p_clientEvent)
        {
            var dialog = m_application.WindowManager.CreateDialogWindow("createsession");
            dialog.HeaderText = "Session log-in";

            m_createSessionDialog = dialog.GetDialogContent<CreateSessionDialog>().FirstOrDefault();
            m_createSessionDialog.CreateSessionClicked += () => CreateSession(p_project);
            // These state handlers update the form while hosting proceeds; the Closed handler
            // below removes them, so repeated dialogs do not stack handlers.
            m_application.NetworkModeMachine[NetworkMode.CONNECTING].Entered += HostEnterConnectingState;
            m_application.NetworkModeMachine[NetworkMode.HOST].Entered += HostEnterConnectedState;
            p_clientEvent.ConnectionRefused += m_createSessionDialog.ShowError;

            dialog.Closed += (p_dialog, p_args) =>
            {
                m_application.NetworkModeMachine[NetworkMode.CONNECTING].Entered -= HostEnterConnectingState;
                m_application.NetworkModeMachine[NetworkMode.HOST].Entered -= HostEnterConnectedState;
                p_clientEvent.ConnectionRefused -= m_createSessionDialog.ShowError;
            };

            return dialog;
        }

        public void LinkHostLobbyCreation(Action<ClientData> p_updateSelfClientData, CommsController p_commsController)
        {
            // Adds one more handler on each call, so it should run once per create-session dialog,
            // after CreateNewSessionDialog.
            m_createSessionDialog.JoinLobbyClicked += () => CreateHostLobbyDialog(p_updateSelfClientData,p_commsController);
        }


        // Called by the client
        public Dialog CreateJoinSessionDialog(ClientEvent p_clientEvent)
        {
            var dialog = m_application.WindowManager.CreateDialogWindow("joinsession");
            JoinSessionDialog l_joinSessionDialog = dialog.Content.GetComponent<JoinSessionDialog>();
            l_joinSessionDialog.JoinSessionClicked += JoinSession;
            p_clientEvent.ConnectionSucceedeed += l_joinSessionDialog.OnConnectionSucceeded;
            p_clientEvent.ConnectionRefused += l_joinSessionDialog.ShowError;

            // Unsubscribing here keeps connection events from reaching a closed dialog.
            dialog.Closed += (p_joinDialog, p_args) =>
            {
                p_clientEvent.ConnectionSucceedeed -= l_joinSessionDialog.OnConnectionSucceeded;
                p_clientEvent.ConnectionRefused -= l_joinSessionDialog.ShowError;
            };

            return dialog;
        }

        private void CreateSession(XRTwinProjectManager p_project)
        {
            // If validation fails, no request is stored and the mode stays unchanged.
            if (!m_createSessionDialog.Validate())
            {
                return;
            }
            
            // Device is narrowed to a byte for the request.
            m_application.NetworkDataModel.SetHostRequest(HostRequest.CreateRelay("dtls", m_createSessionDialog.Username,(byte)m_createSessionDialog.Device, p_project.CurrentProjectID, m_createSessionDialog.Password));
            
            m_application.SwitchNetworkMode(NetworkMode.HOST);
        }

        private void JoinSession(JoinSessionDialog p_dialog)
        {
            if (!p_dialog.Validate())
            {
                return;
            }

            m_application.NetworkDataModel.SetClientRequest(ClientRequest.CreateRelay("dtls", p_dialog.SessionId, p_dialog.Username, (byte)p_dialog.Device, p_dialog.Password));
            // The form shows its connecting state before the mode switch; later connection events
            // then report success or an error.
            p_dialog.EnterConnectingState();
            m_application.SwitchNetworkMode(NetworkMode.CLIENT);
        }

        private void HostEnterConnectingState() => m_createSessionDialog.OnConnecting();
        private void HostEnterConnectedState() => m_createSessionDialog.OnConnected(m_application.NetworkDataModel.JoinCode, CloseLobbyDialog);
    }
}
