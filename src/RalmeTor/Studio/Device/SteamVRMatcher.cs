/*
 * Runs user-configured callbacks from a table of SteamVR-style controller button states, and
 * builds a help text listing them. Awake seeds one state per button. Update calls the state-update
 * steps and then fires every callback whose button is in the requested state. ToString and Display
 * render the title plus one line per callback.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using RalmeTor.Core.UI;

namespace RalmeTor.Studio.Device
{
    [AddComponentMenu("XDE/Device/SteamVR Matcher")]
    public class SteamVRMatcher : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the integer value of SteamVRButton. Update skips any callback whose button
        /// index falls outside this list.
        /// </summary>
        [HideInInspector] public List<SteamVRButtonState> buttons = new List<SteamVRButtonState>();

        [HideInInspector] [Tooltip("Name of the section in the help (optional)")]
        public string title;

        private float axisThreshold = 0.5f;

        [HideInInspector] public SteamVRCallback[] m_callbacks;

        public override string ToString()
        {
            // A disabled matcher yields an empty string, so Display then draws an empty label.
            if (!enabled) return "";

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(title)) sb.AppendLine(title);
            foreach (var cb in m_callbacks) sb.AppendLine(cb.ToString());
            return sb.ToString();
        }

        public void Display()
        {
            // GUILayout calls are only valid during OnGUI, so this must be invoked from there.
            GUILayout.Label(ToString());
        }

        // Use this for initialization
        private void Awake()
        {
            // Adds seven entries, indices 0 through 6, one per SteamVRButton value from Trigger to
            // DpadRight, all starting as Released.
            for (var i = 0; i <= 6; i++) buttons.Add(SteamVRButtonState.Released);
        }

        private void UpdateButtonStates()
        {
        }

        private void UpdateAxisStates()
        {
        }

        public enum SteamVRButton
        {
            Trigger,
            Touchpad,
            Grip,
            DpadUp,
            DpadDown,
            DpadLeft,
            DpadRight
        }

        public enum SteamVRButtonState
        {
            Down,
            Pressed,
            Up,
            Released,
            Error
        }

        [System.Serializable]
        public class SteamVRCallback
        {
            public SteamVRButton buttonCode;
            public SteamVRButtonState eventCode;

            [SerializeField] public MethodCaller cbMatch;

            public override string ToString()
            {
                // The line holds the button and the handler, separated by a tab. eventCode is not
                // shown.
                return buttonCode + "\t" + cbMatch;
            }
        }

        private void Start()
        {
            Debug.LogWarning(
                "Warning ! You must add STEAM_VR_OLD or STEAM_VR scripting define symbol (Player Settings -> Other Settings) to use the SteamVRMatcher.");
        }

        private void Update()
        {
            UpdateButtonStates();
            UpdateAxisStates();

            // A match compares states, not transitions. A callback asking for Released fires on
            // every frame the stored state stays Released.
            for (var i = 0; i < m_callbacks.Length; i++)
                if ((int)m_callbacks[i].buttonCode < buttons.Count &&
                    m_callbacks[i].eventCode == buttons[(int)m_callbacks[i].buttonCode])
                    m_callbacks[i].cbMatch.Call();
        }
    }
}
