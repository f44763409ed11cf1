// The group session's part of the main scene: the NetworkManager, the controllers that are network objects (the lobby,
// the voice comms, the entities' synchronizer, the players' controller: each on a NetworkObject of the scene, which the
// host spawns), the network palette, and the session's dialogs (create, join, the lobby and its confirmation, the
// session's end). The lobby's commands, which only the lobby's buttons give, are handed on from the start only while
// the lobby shows their button.
using System.Linq;
using GARTATRO.RuntimeEditor;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using XRTwin;
using XRTwin.Network;
using XRTwin.Network.UI;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>
        /// The NetworkManager, the network objects of the scene and the users' colours (before Wire fills the rest); the
        /// user's body is a network player too, which the host spawns for each user of a session.
        /// </summary>
        static void NetworkObjects(GameObject p_body)
        {
            Scene.Add<NetworkObject>(p_body);
            Scene.Add<NetworkPlayer>(p_body);
            Scene.Add<NetworkManager>(Scene.Root("NetworkManager"));
            Scene.Add<NetworkLobbyController>(NetworkObject("NetworkLobby"));
            Scene.Add<NetworkEntitiesSynchronizer>(NetworkObject("NetworkEntities"));
            Scene.Add<PlayerController>(NetworkObject("Players"));
            global::Network.CommsController comms = Scene.Add<global::Network.CommsController>(NetworkObject("Comms"));
            // the voice's audio settings, which the lobby's settings toggle opens: a panel closed by a press outside it
            GameObject audio = Scene.Prefab("audioSettings");
            Scene.Add<RectTransform>(audio);
            Scene.Add<ClosablePanel>(audio);
            Scene.Set(comms, "m_audioSettingsPrefab", Scene.Add<XRTwin.Network.UI.AudioSettings>(audio));
            // the users' colours in a session (designer values)
            Scene.Set(Scene.Asset<UIPalette>(), "m_colors", new[] { ("blue", new Color(0.2f, 0.4f, 0.9f)), ("orange", new Color(1f, 0.55f, 0.1f)), ("green", new Color(0.2f, 0.7f, 0.3f)), ("purple", new Color(0.6f, 0.3f, 0.8f)) }
                .Select(p_color => new ColorInfo { Ref = p_color.Item1, Value = p_color.Item2 }).ToArray());
        }

        static GameObject NetworkObject(string p_name)
        {
            GameObject go = Scene.Root(p_name);
            Scene.Add<NetworkObject>(go);
            return go;
        }

        /// <summary>Typed, a lobby's command is handed on only while the lobby shows its button (the host's start, the chat's send).</summary>
        static bool Shown(string p_command)
        {
            switch (p_command)
            {
                case "startcollab": return Object.FindObjectsOfType<LobbyPlayersDialogContent>().Any(p_lobby => ((Button)Scene.Get(p_lobby, "m_startSessionButton")).isActiveAndEnabled);
                case NetworkLobbyController.SEND_LOBBY_MESSAGE_CMD: return Object.FindObjectsOfType<LobbyChatDialogContent>().Any(p_chat => ((Button)Scene.Get(p_chat, "m_messageInputButton")).isActiveAndEnabled);
                default: return true;
            }
        }

        /// <summary>The session log-in of the host: its user name, password and device, its create and join-lobby buttons, the session's code.</summary>
        static GameObject CreateSessionContent()
        {
            GameObject content = Content<CreateSessionDialog>("createsession");
            CreateSessionDialog dialog = content.GetComponent<CreateSessionDialog>();
            Scene.Set(dialog, "m_usernameEditor", Editor(content, "username"));
            Scene.Set(dialog, "m_passwordEditor", Editor(content, "password"));
            Scene.Set(dialog, "m_usernameError", Hidden(content, "usernameError", "Enter a user name"));
            Devices(dialog, content, "m_toggleStateControl");
            // the create and join-lobby buttons, each with its themed control
            Button create = Labelled<Button>(content, "createSession", "Create session");
            Scene.Set(dialog, "m_createSessionButton", create);
            Scene.Set(dialog, "m_createSessionBtn", Scene.Add<UIControl>(create.gameObject));
            Button join = Labelled<Button>(content, "joinLobby", "Join lobby");
            Scene.Set(dialog, "m_joinLobbyButton", join);
            Scene.Set(dialog, "m_joinLobbyBtn", Scene.Add<UIControl>(join.gameObject));
            Scene.Set(dialog, "m_spinner", Scene.Add<RectTransform>(Scene.Child(content, "spinner")));
            Error(dialog, content);
            return content;
        }

        /// <summary>The join of a viewer: the session's code, password, user name and device, its cancel and join buttons.</summary>
        static GameObject JoinSessionContent()
        {
            GameObject content = Content<JoinSessionDialog>("joinsession");
            JoinSessionDialog dialog = content.GetComponent<JoinSessionDialog>();
            GameObject form = Scene.Child(content, "form");
            Scene.Set(dialog, "m_control", Scene.Add<UIControl>(form));
            Scene.Set(dialog, "m_sessionIdEditor", Editor(form, "sessionId"));
            Scene.Set(dialog, "m_passwordEditor", Editor(form, "password"));
            Scene.Set(dialog, "m_usernameEditor", Editor(form, "username"));
            Scene.Set(dialog, "m_sessionIdError", Hidden(content, "sessionIdError", "The session ID has 6 characters"));
            Scene.Set(dialog, "m_usernameError", Hidden(content, "usernameError", "Enter a user name"));
            Scene.Set(dialog, "m_loggingFeedback", Hidden(content, "loggingFeedback", "Joining the session..."));
            Devices(dialog, form, null);
            Scene.Set(dialog, "m_cancelButton", Labelled<GARTATRO.XRSuite.UI.XRButton>(content, "cancel", "Cancel"));
            Scene.Set(dialog, "m_joinButton", Labelled<GARTATRO.XRSuite.UI.XRButton>(content, "join", "Join"));
            Scene.Set(dialog, "m_spinner", Scene.Add<RectTransform>(Scene.Child(content, "spinner")));
            Error(dialog, content);
            return content;
        }

        /// <summary>The lobby: the users (host and viewers, the local user's menu) and the chat.</summary>
        static GameObject LobbyContent()
        {
            GameObject content = Scene.Prefab("lobby-layout");
            Scene.Add<RectTransform>(content);
            LobbyPlayersDialogContent players = Scene.Add<LobbyPlayersDialogContent>(Scene.Child(content, "players"));
            Scene.Set(players, "m_startSessionButton", Labelled<Button>(players.gameObject, "startSession", "Start session"));
            Scene.Set(players, "m_closeSessionButton", Labelled<Button>(players.gameObject, "closeSession", "Close session"));
            Scene.Set(players, "m_closeButton", Labelled<Button>(players.gameObject, "close", "Close"));
            // a user's line: the name, colour and device, the owner's marker, the toggle of its menu (a dead zone of the menu)
            GameObject item = Scene.Prefab("lobbyPlayerItem");
            Scene.Add<RectTransform>(item);
            Scene.Add<ClosableDeadZone>(Scene.Add<LobbyPlayerItem>(item).gameObject);
            Scene.Set(item.GetComponent<LobbyPlayerItem>(), "m_toggleDeadZone", item.GetComponent<ClosableDeadZone>());
            Scene.Set(players, "m_playerItemPrefab", item.GetComponent<LobbyPlayerItem>());
            // the local user's menu: one toggle per device (its name), one per colour
            GameObject menu = Scene.Prefab("lobbyPlayerMenu");
            Scene.Add<RectTransform>(menu);
            Scene.Add<ClosablePanel>(menu);
            Scene.Set(Scene.Add<LobbyPlayerMenu>(menu), "m_deviceTogglePrefab", Labelled<Toggle>(menu, "deviceToggle", ""));
            Scene.Set(players, "m_playerMenuPrefab", menu.GetComponent<LobbyPlayerMenu>());

            LobbyChatDialogContent chat = Scene.Add<LobbyChatDialogContent>(Scene.Child(content, "chat"));
            Scene.Set(chat, "m_messageInputButton", Labelled<Button>(chat.gameObject, "messageInputButton", "Send"));
            // the history: one message item per message, measured on a hidden one
            GameObject message = Scene.Prefab("messageItem");
            Scene.Set(chat, "m_messageItemPrefab", MessageItem(message));
            GameObject dummy = Scene.Child(chat.gameObject, "dummyMessage");
            dummy.SetActive(false);
            Scene.Set(chat, "m_dummyMessage", MessageItem(dummy));
            GameObject history = Scene.Child(chat.gameObject, "history");
            DynamicVirtualizingScrollRect scroll = Scene.Add<DynamicVirtualizingScrollRect>(history);
            Scene.Set(scroll, "m_itemTemplate", message.GetComponent<RectTransform>());
            Scene.Set(scroll, "m_content", Scene.Add<RectTransform>(Scene.Child(history, "content")));
            Scene.Set(chat, "m_historyScrollRect", scroll);
            // the voice's settings toggle (a dead zone of the settings panel, tinted by its state) and the microphone's toggle
            GameObject settings = Scene.Child(chat.gameObject, "settingsToggle");
            Scene.Add<Toggle>(settings);
            Scene.Add<ClosableDeadZone>(settings);
            Scene.Add<UITint>(settings);
            Scene.Set(chat, "m_settingsToggle", Scene.Add<UIControl>(settings));
            MicroToggle micro = Scene.Add<MicroToggle>(Scene.Child(chat.gameObject, "microToggle"));
            Scene.Set(micro, "m_control", Scene.Add<UIControl>(micro.gameObject));
            Scene.Set(chat, "m_microToggle", micro);
            return content;
        }

        /// <summary>A message of the chat: its author, time and text in a bubble, laid out in rows.</summary>
        static MessageItem MessageItem(GameObject p_item)
        {
            Scene.Add<RectTransform>(p_item);
            MessageItem item = Scene.Add<MessageItem>(p_item);
            Scene.Set(item, "m_layout", Scene.Add<VerticalLayoutGroup>(p_item));
            Scene.Set(item, "m_titleLayout", Scene.Add<HorizontalLayoutGroup>(Scene.Child(p_item, "title")));
            return item;
        }

        /// <summary>A string editor of a dialog: its input on the same object, named after what it holds.</summary>
        static StringEditor Editor(GameObject p_parent, string p_name)
        {
            GameObject go = Scene.Child(p_parent, p_name);
            StringEditor editor = Scene.Add<StringEditor>(go);
            Scene.Set(editor, "m_input", Scene.Add<TMP_InputField>(go));
            return editor;
        }

        /// <summary>A control with its label (a text child).</summary>
        static T Labelled<T>(GameObject p_parent, string p_name, string p_label) where T : Selectable
        {
            GameObject go = Scene.Child(p_parent, p_name);
            T control = Scene.Add<T>(go);
            Scene.Add<TextMeshProUGUI>(Scene.Child(go, "label")).text = p_label;
            if (control is GARTATRO.XRSuite.UI.XRButton button) Scene.Set(button, "m_label", go.GetComponentInChildren<TextMeshProUGUI>());
            return control;
        }

        /// <summary>A marker shown when the dialog asks for it (an error, a wait): hidden, with its text.</summary>
        static GameObject Hidden(GameObject p_parent, string p_name, string p_text)
        {
            GameObject go = Scene.Child(p_parent, p_name);
            Scene.Add<TextMeshProUGUI>(Scene.Child(go, "text")).text = p_text;
            go.SetActive(false);
            return go;
        }

        /// <summary>The display devices of a session dialog: the desktop's and the VR's toggles of one group, the desktop's on.</summary>
        static void Devices(DialogContent p_dialog, GameObject p_parent, string p_controlField)
        {
            GameObject devices = Scene.Child(p_parent, "devices");
            ToggleGroup group = Scene.Add<ToggleGroup>(devices);
            if (p_controlField != null) Scene.Set(p_dialog, p_controlField, Scene.Add<UIControl>(devices));
            foreach ((string field, string label) in new[] { ("m_desktopLandmark", "Desktop"), ("m_VrLandmark", "VR") })
            {
                Toggle toggle = Labelled<Toggle>(devices, label, label);
                Scene.Set(toggle, "m_Group", group);
                toggle.SetIsOnWithoutNotify(label == "Desktop");
                Scene.Set(p_dialog, field, toggle);
            }
        }

        /// <summary>A session dialog's refusal: hidden until the connection is refused, with the refusal's text.</summary>
        static void Error(DialogContent p_dialog, GameObject p_content)
        {
            GameObject error = Scene.Child(p_content, "error");
            Scene.Set(p_dialog, "m_errorText", Scene.Add<TextMeshProUGUI>(Scene.Child(error, "errorText")));
            error.SetActive(false);
            Scene.Set(p_dialog, "m_error", error);
        }
    }
}
