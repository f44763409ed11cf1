namespace Interact.Immersion.DesktopNavigation
{
    #pragma warning disable
    using System;
    using UnityEngine;
    using UnityEngine.InputSystem;
    using static Interact.Immersion.DesktopNavigation.Navigation;
    #pragma warning restore

    /// <summary>
    /// Handler for the slerp goto action.
    /// </summary>
    public class SlerpGotoHandler : ITickableHandler, INavigationHandler
    {
        /// <summary>
        /// The owning Navigation drops this handler from its tick list when this event fires.
        /// </summary>
        public event Action<ITickableHandler> Completed;

        private Action m_onCompleted;

        private Transform m_rootCamera;

        private Target m_target;

        private float m_elapsed;

        private float m_duration;

        // * Start quaternion for the slerp.
        private Quaternion m_from;

        // * End quaternion for the slerp.
        private Quaternion m_to;

        public void Initialize(Transform p_rootCamera, Target p_target, NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            m_target     = p_target;
        }

        /// <summary>
        /// A time of zero or less applies the rotation at once and runs the callback, without
        /// setting up the animation; the caller only adds the handler to the tick list when the
        /// time is positive.
        /// </summary>
        public void DoSlerpGoTo(Quaternion p_from, Quaternion p_to, float p_time, Action p_onCompleted)
        {
            m_onCompleted = p_onCompleted;
            if (p_time > 0)
            {
                m_duration = p_time;
                m_from     = p_from;
                m_to       = p_to;
                m_elapsed  = 0;
            }
            else
            {
                ApplyQuaternion(p_to);
                m_onCompleted?.Invoke();
            }
        }

        public void Navigate(InputAction.CallbackContext p_context) { }

        public void UpdateNavigation()
        {
            // The elapsed value is normalized: it runs from 0 to 1 over the duration, so with a
            // duration of 0.5 s and a 60 fps frame it grows by about 0.033 per tick.
            m_elapsed += Time.deltaTime / m_duration;

            // * We slerp two quaternions and apply relational eased value of the elapsed time.
            Quaternion rot = Quaternion.Slerp(m_from, m_to, Focus.EaseOutCubic(m_elapsed));

            ApplyQuaternion(rot);

            // The last frame can overshoot 1, so EndGoto reapplies the exact end rotation.
            if (m_elapsed >= 1)
            {
                EndGoto();
            }
        }

        /// <summary>
        /// Orbits the camera around the target: it keeps the current camera-to-target distance,
        /// puts the camera behind the target along the new rotation, and then places the target
        /// again along the new forward at the stored Distance.
        /// </summary>
        private void ApplyQuaternion(Quaternion p_to)
        {
            Vector3 dir = Vector3.back * (m_rootCamera.position - m_target.Position).magnitude;

            m_rootCamera.position = m_target.Position + (p_to * dir);
            m_rootCamera.rotation = p_to;

            m_target.Position = m_rootCamera.position + (m_rootCamera.forward * m_target.Distance);
        }

        private void EndGoto()
        {
            ApplyQuaternion(m_to);
            // The callback is cleared before it runs, so a later end cannot call it twice and a
            // goto chained in it keeps its own callback and is ticked again.
            Action l_onCompleted = m_onCompleted;
            m_onCompleted = null;
            Completed?.Invoke(this);
            l_onCompleted?.Invoke();
        }
    }
}
