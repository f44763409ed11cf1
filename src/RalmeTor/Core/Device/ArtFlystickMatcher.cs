/*
 * Fires configured method callbacks when a flystick button reaches a chosen state. After injection
 * the matcher registers with ArtManager under its id. The manager then replaces buttons and the
 * joystick fields on each tick, and OnDestroy unregisters the matcher. Once per frame, Update
 * checks every callback against buttons and then copies buttons into m_prevButtons, so the edge
 * states Down and Up fire once and not on two frames in a row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.UI;
using Zenject;

namespace RalmeTor.Core.Device
{
    [AddComponentMenu("XDE/Device/ART Flystick Matcher")]
    public class ArtFlystickMatcher : MonoBehaviour
    {
        /// <summary>
        /// One binding: buttonCode indexes buttons, eventCode is the state that must be seen there,
        /// and cbMatch is called when it is.
        /// </summary>
        [Serializable]
        public class ArtFlystickCallback
        {
            [SerializeField]
            public RalmeTor.Core.UI.MethodCaller cbMatch;
            public int buttonCode;
            public ArtFlystickButtonState eventCode;
        }
        public enum ArtFlystickButton
        {
            None = -1,
            Trigger = 0,
            Button_1 = 1,
            Button_2 = 2,
            Button_3 = 3,
            Button_4 = 4,
            Button_5 = 5,
            Button_6 = 6,
            Button_7 = 7,
            Button_8 = 8,
        }

        public enum ArtFlystickButtonState
        {
            Down,
            Pressed,
            Up,
            Released,
            Error,
        }
        [Inject]
        private ArtManager m_manager;
        /// <summary>
        /// Matched against flystick_id in tracking frames. It is read when the matcher registers at
        /// injection, so changing it afterwards leaves the matcher under its old id.
        /// </summary>
        public int id = 1;
        public List<ArtFlystickButtonState> buttons = new List<ArtFlystickButtonState>();
        public ArtFlystickCallback[] m_callbacks;
        private readonly List<ArtFlystickButtonState> m_prevButtons = new List<ArtFlystickButtonState>();

        [ReadOnly]
        public float joystickX;
        [ReadOnly]
        public float joystickY;

        [Inject]
        private void PostInject()
        {
            m_manager.Register(this);
        }

        void OnDestroy()
        {
            if (m_manager != null)
            {
                m_manager.Unregister(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            for(int i = 0; i < m_callbacks.Length; ++i)
            {
                int code = m_callbacks[i].buttonCode;
                // Down and Up are edges, so they fire only if the previous frame held a different
                // state for that button. Example: buttons[0] stays Down for two frames because no
                // new tracking frame arrived; the first frame fires, and the second sees
                // m_prevButtons[0] == Down and skips. Pressed and Released fire on every frame
                // they hold. A buttonCode at or past buttons.Count never fires.
                bool edge = m_callbacks[i].eventCode == ArtFlystickButtonState.Down || m_callbacks[i].eventCode == ArtFlystickButtonState.Up;
                if (code < buttons.Count &&
                    m_callbacks[i].eventCode == buttons[code] &&
                    !(edge && code < m_prevButtons.Count && m_prevButtons[code] == buttons[code]))
                    m_callbacks[i].cbMatch.Call();
            }
            // Copies the states into this matcher's own list, so the manager later replacing
            // buttons does not change the snapshot used on the next frame.
            m_prevButtons.Clear();
            m_prevButtons.AddRange(buttons);
        }
    }
}
