/*
 * A lobby chat panel mirrors the shared message history into a virtualizing scroll list. It sends
 * typed text by storing it as the local message and executing the "sendlobbymessage" application
 * command. New messages come back through MessageAdded and are appended at the end. Row heights
 * are measured by laying out a hidden dummy item with each message. When the comms controller
 * provides a Vivox service, the audio-settings and microphone toggles follow its ready-to-talk
 * state. Event wiring lives in OnEnable and OnDisable, while Initialize supplies the controller.
 */
using System;
using System.Collections.Generic;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    public class LobbyChatDialogContent : DialogContent
    {
        [SerializeField] private XRApplication m_application;
        [SerializeField] private MessageItem m_messageItemPrefab;
        [SerializeField] private DynamicVirtualizingScrollRect m_historyScrollRect;
        /// <summary>
        /// Used only as a layout template for measuring; it is kept inactive outside
        /// ComputeItemsSize.
        /// </summary>
        [SerializeField] private MessageItem m_dummyMessage;
        [SerializeField] private TMP_InputField m_messageInputText;
        
        [Header("Buttons")]
        [SerializeField] private Button m_messageInputButton;
        [SerializeField] private UIControl m_settingsToggle;

        [SerializeField] private MicroToggle m_microToggle;
        
        /// <summary>
        /// Set by Initialize. EnableMicro and DisplayAudioSettings use it, so Initialize must run
        /// before those.
        /// </summary>
        private global::Network.CommsController m_commsController;

        private void OnEnable()
        {
            m_application.NetworkDataModel.ReadOnlyMessageHistory.MessageAdded += AddMessage;
            m_messageInputText.onValueChanged.AddListener(EditMessage);
            m_messageInputText.onSubmit.AddListener(SubmitMessage);
            m_messageInputButton.onClick.AddListener(SendMessage);
            m_historyScrollRect.ItemDataBinding += OnItemDataBinding;
            // The size callback is assigned rather than added, so OnDisable clears it by setting
            // null.
            m_historyScrollRect.ComputeItemsSize = ComputeItemsSize;
        }

        private void OnDisable()
        {
            m_application.NetworkDataModel.ReadOnlyMessageHistory.MessageAdded -= AddMessage;
            m_messageInputText.onValueChanged.RemoveListener(EditMessage);
            m_messageInputText.onSubmit.RemoveListener(SubmitMessage);
            m_messageInputButton.onClick.RemoveListener(SendMessage);
            m_historyScrollRect.ItemDataBinding -= OnItemDataBinding;
            m_historyScrollRect.ComputeItemsSize = null;
        }
        
        public string Message
        {
            get => m_messageInputText.text;
            set
            {
                m_messageInputText.text = value;
            }
        }
        
        public void Initialize(global::Network.CommsController p_commsController)
        {
            m_commsController = p_commsController;

            // Without a Vivox service, neither the settings toggle nor the microphone toggle is
            // wired up here.
            if (m_commsController.TryGetService(out VivoxService vivoxService))
            {
                vivoxService.VivoxStateChanged += OnVivoxStateChanged;
                // The toggle is set from the current state because the event only reports later
                // changes.
                bool vivoxService_readyToTalk = vivoxService.VivoxState == VivoxStateName.READY_TO_TALK;
                m_settingsToggle.SetState(vivoxService_readyToTalk);
                
                m_settingsToggle.GetComponent<Toggle>().onValueChanged.AddListener(DisplayAudioSettings);
                
                m_commsController.InitializeMicroToggle(m_microToggle);
            }
        }
        
        private void OnVivoxStateChanged(VivoxStateName p_vivoxStateName)
        {
            bool readyToTalk = p_vivoxStateName == VivoxStateName.READY_TO_TALK;
            m_settingsToggle.SetState(readyToTalk);
            m_microToggle.SetControlState(readyToTalk);
        }
        
        private void AddMessage(Message p_message)
        {
            // Appends at index Items.Count, the end of the list. The flag marks the message as the
            // local client's own when ownerId equals CurrentClientId.
            m_historyScrollRect.InsertItem(m_historyScrollRect.Items.Count, new MessageHolder(p_message, p_message.ownerId == m_application.NetworkDataModel.CurrentClientId));
        }
        private void EditMessage(string p_message)
        {
            // Clears the field only when its whole content is a single newline, such as Enter
            // pressed in an empty field. Text like "hi\n" is left untouched.
            if (p_message.Equals("\n"))
            {
                Message = p_message.Replace("\n", string.Empty);
            }
        }
        
        /// <summary>
        /// The submitted text argument is ignored; SendMessage reads the field itself.
        /// </summary>
        private void SubmitMessage(string p_text)
        {
            SendMessage();
        }
        
        private void SendMessage()
        {
            // Empty text sends nothing. The text is captured and the field cleared before the
            // command runs, and LocalMessage is set first so it is in place when the command
            // executes.
            string messageText = Message;
            if (!String.IsNullOrEmpty(messageText))
            {
                Message = String.Empty;
                m_application.NetworkDataModel.ReadOnlyMessageHistory.LocalMessage = new Message(messageText);
                m_application.OnExecuteCommand("sendlobbymessage");
                // Refocuses the input so the next message can be typed at once.
                m_messageInputText.ActivateInputField();
            }
        }
        
        private void OnItemDataBinding(RectTransform p_transform, object p_item)
        {
            // Rows are reused, so a row bound to a null item is hidden instead of being filled.
            p_transform.gameObject.SetActive(p_item != null);
            if (p_item == null)
                return;

            p_transform.GetComponent<MessageItem>().Item = p_item;
        }

        /// <summary>
        /// Returns one size per item, in the same order. For each item the dummy is given that
        /// item, its parent layout is rebuilt immediately, and the dummy's rect width and height
        /// are read. The dummy is enabled only for the duration of the measurement.
        /// </summary>
        private List<ItemSize> ComputeItemsSize(IReadOnlyList<object> p_items)
        {
            List<ItemSize> itemSizes = new List<ItemSize>();
            m_dummyMessage.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate (m_dummyMessage.transform.parent as RectTransform);
            RectTransform dummyRT = m_dummyMessage.transform as RectTransform;
            foreach (var item in p_items)
            {
                m_dummyMessage.Item = item;
                LayoutRebuilder.ForceRebuildLayoutImmediate (m_dummyMessage.transform.parent as RectTransform);
                ItemSize size = new ItemSize
                {
                    width = dummyRT.rect.width,
                    height = dummyRT.rect.height
                };
                itemSizes.Add(size);
            }
            m_dummyMessage.gameObject.SetActive(false);

            return itemSizes;
        }
        
        private void EnableMicro(bool p_value)
        {
            m_commsController.EnableMicro(p_value);
        }
        
        private void DisplayAudioSettings(bool p_value)
        {
            if (p_value == true)
            {
                // Shows the audio settings at a fixed offset of (174, -122, 0) relative to this
                // panel, anchored to the settings toggle. Switching the toggle off hides them.
                m_commsController.DisplayAudioSettings(transform, new Vector3(174, -122, 0), m_settingsToggle);
                return;
            }
            m_commsController.HideAudioSettings();
        }
    }
}
