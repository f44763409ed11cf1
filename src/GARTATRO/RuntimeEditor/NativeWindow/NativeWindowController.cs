/*
 * Handles the window buttons: close quits the application, maximize toggles full screen, and
 * minimize only records the state, which maximize clears again.
 */
using UnityEngine;

namespace GARTATRO.RuntimeEditor.NativeWindow
{
    /// <summary>
    /// The application's own window: close, minimize, and maximize (toggling full screen).
    /// </summary>
    public class NativeWindowController : MonoBehaviour
    {
        /// <summary>
        /// This is read live from Screen, so a full-screen change made elsewhere shows here too.
        /// </summary>
        public bool IsFullScreen => Screen.fullScreen;
        public bool IsMinimized { get; private set; }

        protected virtual void Start()
        {
            IsMinimized = false;
        }

        public virtual void CloseWindow()
        {
            Application.Quit();
        }

        public virtual void MinimizeWindow()
        {
            IsMinimized = true;
        }

        public virtual void MaximizeWindow()
        {
            IsMinimized = false;
            Screen.fullScreen = !Screen.fullScreen;
        }
    }
}
