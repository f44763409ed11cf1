/*
 * Panel with two dropdowns that list the voice service's speakers and microphones, plus a row of
 * bars showing the local user's audio level. Initialize supplies the service and the user; without
 * it the refreshes and handlers have nothing to read. The lists are built in Initialize and
 * rebuilt whenever a dropdown is pressed, so devices attached later appear. Picking an option maps
 * its text back to a device and asks the service to select it by index. Close hides the panel and
 * then raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    public class AudioSettings : MonoBehaviour
    {
        [SerializeField]
        private Button m_closeButton = null;

        [SerializeField]
        private TMP_Dropdown m_speakers = null;
        [SerializeField]
        private SelectableListener m_speakersListener = null;

        [SerializeField]
        private TMP_Dropdown m_micros = null;
        [SerializeField]
        private SelectableListener m_microsListener = null;

        /// <summary>
        /// Needs at least 11 entries, because ShowAudioEnergy lights indices 0 to 10.
        /// </summary>
        [SerializeField]
        private List<UITint> m_soundBars = null;

        [SerializeField]
        private UIControl m_uiControl = null;

        private IVoiceService m_commsHandler = null;
        private IVoiceUser m_voiceUser = null;

        /// <summary>
        /// Number of bars currently lit, so each update only retints the bars whose state changed.
        /// </summary>
        private int m_lastNbrBars = 0;

        public event Action Closed;

        #region Unity API

        void Start()
        {
            m_speakersListener.PointerDown += OnOpenSpeaker;
            m_microsListener.PointerDown += OnOpenMicros;

            m_speakers.onValueChanged.AddListener(OnSpeakerSelected);
            m_micros.onValueChanged.AddListener(OnMicroSelected);

            m_closeButton.onClick.AddListener(Close);
        }

        void OnDestroy()
        {
            m_speakersListener.PointerDown -= OnOpenSpeaker;
            m_microsListener.PointerDown -= OnOpenMicros;

            m_speakers.onValueChanged.RemoveListener(OnSpeakerSelected);
            m_micros.onValueChanged.RemoveListener(OnMicroSelected);

            m_closeButton.onClick.RemoveListener(Close);

            m_voiceUser.AudioEnergyChanged -= ShowAudioEnergy;
        }

        #endregion

        #region Public API

        public void Initialize(IVoiceService p_commsHandler, IVoiceUser p_voiceUser, UIAppearance p_uiAppearance)
        {
            m_commsHandler = p_commsHandler;

            m_voiceUser = p_voiceUser;
            // Level updates start only once Initialize has run.
            m_voiceUser.AudioEnergyChanged += ShowAudioEnergy;
            UIControl.InitControls(new List<UIControl> { m_uiControl }, p_uiAppearance);

            RefreshSpeakers();
            RefreshMicros();
        }
        #endregion

        #region Private API

        private void OnOpenSpeaker(PointerEventData p_data)
        {
            RefreshSpeakers();
        }

        private void OnOpenMicros(PointerEventData p_data)
        {
            RefreshMicros();
        }

        private void ShowAudioEnergy()
        {
            // Maps the energy range [0.2, 0.7] onto [0, 1]. For example, an energy of 0.45 gives
            // (0.45 - 0.2) / 0.5 = 0.5, and 0.5 × 11 = 5.5, which truncates to 5 lit bars. Any
            // energy of 0.7 or more lights all 11.
            float l_energy = (Mathf.Clamp((float)m_voiceUser.AudioEnergy, .2f, .7f) - .2f) / .5f;
            int l_nbrBars = 11;
            int l_nbrBarsToEnable = (int)(l_energy * l_nbrBars);

            var l_deltaNbrBars = l_nbrBarsToEnable - m_lastNbrBars;
            if (l_deltaNbrBars == 0)
                return;

            // Get bars changes bounds (need to revert iteration if decreasing)
            int l_rangeStart, l_rangeEnd;
            // Always +1 or -1; the early return above rules out a zero delta, so the division is
            // safe.
            int l_rangeIncrement = l_deltaNbrBars / Mathf.Abs(l_deltaNbrBars);
            string l_barsNextType;
            if (l_rangeIncrement > 0)
            {
                // Growing from 2 to 5 bars walks indices 2, 3 and 4 and gives them the lit tint
                // name.
                l_rangeStart = m_lastNbrBars;
                l_rangeEnd = l_rangeStart + Mathf.Abs(l_deltaNbrBars);
                l_barsNextType = "custom_accentuation";
            }
            else
            {
                // Shrinking starts at the highest lit index: from 5 to 2 bars it walks indices 4,
                // 3 and 2 and gives them the disabled tint name.
                l_rangeStart = m_lastNbrBars - 1;
                l_rangeEnd = l_rangeStart - Mathf.Abs(l_deltaNbrBars);
                l_barsNextType = "text_disabled";
            }

            for (int i = l_rangeStart; i != l_rangeEnd; i += l_rangeIncrement)
            {
                m_soundBars[i].Name = l_barsNextType;
            }

            m_lastNbrBars = l_nbrBarsToEnable;
        }

        private void RefreshSpeakers()
        {
            m_speakers.ClearOptions();

            List<string> l_speakersNames = m_commsHandler.OutputDevices.Select(p_device => p_device.name).ToList();
            m_speakers.AddOptions(l_speakersNames);

            int l_selectedSpeakerIndex = m_commsHandler.OutputDevices.IndexOf(m_commsHandler.SelectedOutputDevice);
            // SetValueWithoutNotify keeps the rebuild from firing onValueChanged, which would
            // otherwise call OnSpeakerSelected and reselect a device.
            m_speakers.SetValueWithoutNotify(l_selectedSpeakerIndex);
        }

        private void RefreshMicros()
        {
            m_micros.ClearOptions();

            List<string> l_microphoneNames = m_commsHandler.InputDevices.Select(p_device => p_device.name).ToList();
            m_micros.AddOptions(l_microphoneNames);

            var l_selectedMicroIndex = m_commsHandler.InputDevices.IndexOf(m_commsHandler.SelectedInputDevice);
            m_micros.SetValueWithoutNotify(l_selectedMicroIndex);
        }

        private void OnSpeakerSelected(int p_index)
        {
            // The device is matched by its displayed name, so when several devices share a name
            // the first one in the list is selected.
            string l_optionSelected = m_speakers.options[p_index].text;

            CommsOutputDevice l_speaker =
                m_commsHandler.OutputDevices.FirstOrDefault(p_speaker => p_speaker.name == l_optionSelected);

            // IsValid separates a real match from the default that FirstOrDefault returns when no
            // name matches.
            if (l_speaker.IsValid())
            {
                int l_index = m_commsHandler.OutputDevices.IndexOf(l_speaker);
                m_commsHandler.SelectSpeaker(l_index);
                return;
            }

            Debug.LogError($"Speaker not found : {l_optionSelected}");
        }

        private void OnMicroSelected(int p_index)
        {
            string l_optionSelected = m_micros.options[p_index].text;

            CommsInputDevice l_micro =
                m_commsHandler.InputDevices.FirstOrDefault(p_micro => p_micro.name == l_optionSelected);

            if (l_micro.IsValid())
            {
                int l_index = m_commsHandler.InputDevices.IndexOf(l_micro);
                m_commsHandler.SelectMicrophone(l_index);
                return;
            }

            Debug.LogError($"Micro not found : {l_optionSelected}");
        }

        public void Close()
        {
            // The panel is deactivated before Closed is raised, so listeners already see it
            // hidden.
            gameObject.SetActive(false);
            OnClose();
        }

        private void OnClose()
        {
            Closed?.Invoke();
        }
        #endregion
    }
}
