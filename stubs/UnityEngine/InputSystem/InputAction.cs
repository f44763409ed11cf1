// Stand-in for Unity's Input System package: InputAction, an action as state. No device feeds it; a test or
// the start program drives it with Simulate, which runs the started / performed / canceled callbacks as the
// package does for a control that actuates and returns to rest.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public class InputAction
    {
        object m_Value;
        int m_PressFrame = -1, m_ReleaseFrame = -1;

        /// <summary>
        /// Unity's third parameter is a binding path, followed by interactions and processors with
        /// expectedControlType last; here the third parameter is the control type and no binding is
        /// made.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
        }

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; internal set; }
        public InputBinding? bindingMask { get; set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase => enabled ? m_Phase : InputActionPhase.Disabled;
        InputActionPhase m_Phase = InputActionPhase.Waiting;
        public InputControl[] controls { get; set; } = new InputControl[0];

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() { enabled = true; }

        public void Disable()
        {
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed) Simulate(null);
            enabled = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (m_Value is TValue v) return v;
            if (typeof(TValue) == typeof(float) && m_Value is bool b) return (TValue)(object)(b ? 1f : 0f);
            // A stored value of another type gives default here; the package throws
            // InvalidOperationException when the requested type does not match the control's value
            // type.
            return default(TValue);
        }

        public bool IsPressed() { return enabled && Magnitude(m_Value) > 0.5f; }
        public bool WasPressedThisFrame() { return m_PressFrame == Time.frameCount; }
        public bool WasReleasedThisFrame() { return m_ReleaseFrame == Time.frameCount; }
        public bool triggered => WasPressedThisFrame();

        /// <summary>
        /// Stand-in only: the bound control now reads p_value (null or zero is rest). Ignored while disabled.
        /// </summary>
        public void Simulate(object p_value)
        {
            if (!enabled) return;
            m_Value = p_value;
            if (Magnitude(p_value) > 0f)
            {
                if (m_Phase == InputActionPhase.Waiting)
                {
                    m_PressFrame = Time.frameCount;
                    m_Phase = InputActionPhase.Started;
                    started?.Invoke(new CallbackContext(this));
                }
                // Any non-zero value performs here, Button actions too; the package performs a
                // Button only once its press point is reached.
                m_Phase = InputActionPhase.Performed;
                performed?.Invoke(new CallbackContext(this));
            }
            else if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
            {
                m_ReleaseFrame = Time.frameCount;
                m_Phase = InputActionPhase.Canceled;
                canceled?.Invoke(new CallbackContext(this));
                m_Phase = InputActionPhase.Waiting;
            }
            else if (type == InputActionType.PassThrough)
            {
                performed?.Invoke(new CallbackContext(this));
            }
        }

        static float Magnitude(object value)
        {
            switch (value)
            {
                case null: return 0f;
                case bool b: return b ? 1f : 0f;
                case float f: return Mathf.Abs(f);
                case int i: return Mathf.Abs(i);
                case Vector2 v2: return v2.magnitude;
                case Vector3 v3: return v3.magnitude;
                default: return 1f;
            }
        }

        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputActionPhase m_Phase;

            internal CallbackContext(InputAction action) { m_Action = action; m_Phase = action.m_Phase; time = Time.realtimeSinceStartup; }

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            public double time { get; }
            public InputControl control => m_Action.controls.Length > 0 ? m_Action.controls[0] : null;
            public TValue ReadValue<TValue>() where TValue : struct { return m_Action.ReadValue<TValue>(); }
            public bool ReadValueAsButton() { return Magnitude(m_Action.m_Value) > 0.5f; }
        }
    }
}
