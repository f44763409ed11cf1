using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.Modes{

    /// <summary>
    /// An immersion mode, to be controlled by a <see cref="VRMenu.ModeController"/>
    /// </summary>
    public abstract class Mode : MonoBehaviour {
        /// <summary>
        /// Active hand with which we're using the mode.
        /// </summary>
        protected ActiveControllerTracker.Controller m_activeHand;

        /// <summary>
        /// Name of the input map associated to this mode.
        /// </summary>
        public abstract string InputMapName { get; protected set; }

        /// <summary>
        /// UI Button displayed in the VR menu/
        /// </summary>
        [SerializeField]
        private Button m_button = null;
        public Button Button => m_button;

        public ModeController ModeController { get; private set; }
        public void RegisterController(ModeController p_modeController) {
            ModeController = p_modeController;
            // The controller is stored before the hook runs, so overrides can use ModeController.
            OnRegisterController(p_modeController);
        }

        protected virtual void OnRegisterController(ModeController p_modeController) { }

        public void EnableMode() {
            // The object is activated before OnEnableMode so the mode's components are live when
            // it runs; DisableMode uses the reverse order.
            gameObject.SetActive(true);
            IsEnabled = true;
            OnEnableMode();
        }

        public void DisableMode() {
            IsEnabled = false;
            OnDisableMode();
            gameObject.SetActive(false);
        }

        protected virtual void OnEnableMode() { }
        protected virtual void OnDisableMode() { }

        /// <summary>
        /// True if the mode is currently enabled, false otherwise
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// True if the mode is currently in background (the associated menu is released), false otherwise.
        /// </summary>
        public bool IsPaused { get; private set; }

        public void PauseMode() {
            IsPaused = true;
            OnPause();
        }

        public void ResumeMode(ActiveControllerTracker.Controller p_activeController) {
            // The hand is stored before OnResume so overrides can read m_activeHand.
            m_activeHand = p_activeController;
            IsPaused = false;
            OnResume();
        }

        protected virtual void OnPause() { }
        protected virtual void OnResume() { }

        /// <summary>
        /// By default, navigation pauses the mode without setting IsPaused.
        /// </summary>
        public virtual void OnNavigationStart() {
            OnPause();
        }

        public virtual void OnNavigationStop() {
            OnResume();
        }
    }
}
