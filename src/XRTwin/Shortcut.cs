/*
 * Keyboard shortcut set up in the inspector that invokes a UnityEvent when all of its keys are
 * held together. DetectAndExecute is meant to be polled every frame: it checks the keys, applies a
 * cooldown from the last trigger, and then asks CanExecute whether the active window and input
 * focus allow the event to run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace XRTwin
{
    [Serializable]
    public class Shortcut
    {
        #region ATTRIBUTES

        [SerializeField]
        protected string m_name;

        [SerializeField]
        protected List<KeyCode> m_keyCode;


        [SerializeField]
        [Tooltip("Use the same window names as in the MainWindow prefab")]
        protected List<string> m_executingWindows;

        [SerializeField]
        protected UnityEvent m_event;

        [SerializeField]
        private bool m_overrideCooldown;

        [SerializeField]
        private float m_overridedCooldown;

        [SerializeField]
        [Tooltip("Allow this shortcut to execute even when an input field is focused")]
        private bool m_executeWhenInputFocused;

        /// <summary>
        /// Time.time of the last trigger; zero after Reset, so the first press fires once Time.time
        /// passes the cooldown.
        /// </summary>
        protected float m_timestamp;
        #endregion

        #region METHODS

        public void Reset()
        {
            m_timestamp = 0;
        }

        public void DetectAndExecute(ExecutingContext p_currentContext, float p_cooldown = 0.5f)
        {
            float cooldown = m_overrideCooldown ? m_overridedCooldown : p_cooldown;

            // Starts true, so a shortcut with no keys counts as pressed on every frame.
            var detectedKey = true;
            foreach (var key in m_keyCode)
            {
                detectedKey = detectedKey && Input.GetKey(key);
            }

            // Example: cooldown 0.5 and a trigger at 10.0 means the next one can happen only once
            // Time.time is past 10.5.
            if (detectedKey && Time.time > m_timestamp + cooldown)
            {
                // Stamped before the context check, so a press blocked by the window or by input
                // focus still starts the cooldown.
                m_timestamp = Time.time;
                if (CanExecute(p_currentContext))
                {
                    m_event.Invoke();
                }
            }
        }

        private bool CanExecute(ExecutingContext p_currentContext)
        {
            // Both rules must hold: the active window must be listed, and either focused input
            // fields are allowed or none is focused.
            return m_executingWindows.Any(p_executingWindow => string.Equals(p_executingWindow, p_currentContext.ActiveWindow, StringComparison.OrdinalIgnoreCase))
                && (m_executeWhenInputFocused || !p_currentContext.AnyInputFieldFocused);
        }
        #endregion

        #region STRUCTS

        public struct ExecutingContext
        {
            #region PROPERTIES

            public string ActiveWindow;

            public bool AnyInputFieldFocused;
            #endregion

            #region CONSTRUCTORS

            public ExecutingContext(string p_activeWindow, bool p_anyInputFieldFocused)
            {
                ActiveWindow = p_activeWindow;
                AnyInputFieldFocused = p_anyInputFieldFocused;
            }
            #endregion
        }
        #endregion
    }
}
