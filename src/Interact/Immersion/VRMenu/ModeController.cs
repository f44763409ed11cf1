/*
 * Switches the player menu between modes and tells the active mode when navigation starts or
 * stops. Start looks up any navigation controllers left unassigned, then registers each configured
 * mode that has a button. It then enables the starting mode. EnableMode is the single path for
 * changing m_activeMode. It disables the previous mode and every mode's input map before enabling
 * the new mode and its map. Update polls the navigation controllers each frame and passes only
 * start/stop transitions to the active mode.
 */
using Interact.Immersion.Modes;
using Interact.Immersion.Navigation;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.VRMenu
{
    public partial class ModeController : MonoBehaviour
    {
        [Header("Modes")]
        [SerializeField]
        private Mode m_startingMode;
        [SerializeField]
        private Mode[] m_modes;

        [Header("Inputs")]
        [SerializeField]
        private InputActionAsset m_menuInputs;

        [Header("Navigation (Optional)")]
        [SerializeField]
        private FlyController m_flyController;
        [SerializeField]
        private TeleportController m_teleportController;
        [SerializeField]
        private ElevatorController m_elevatorController;
        [SerializeField]
        private WalkController m_walkController;

        private Mode m_activeMode;
        /// <summary>
        /// Holds the previous frame's navigation state so Update can detect transitions. It is
        /// reset to false while no mode is active, so a mode enabled during movement gets
        /// OnNavigationStart on the next frame.
        /// </summary>
        private bool m_wasNavigating;
        private bool m_isMenuHovered;

        public event Action<Mode> ModeChanged;

        public ActiveControllerTracker.Controller ActiveController { get; set; }

        public Mode ActiveMode => m_activeMode;

        void Start()
        {
            // Each navigation controller is optional; any left unassigned is looked up under the
            // owning PlayerInfo.
            if (m_flyController == null) m_flyController = GetComponentInParent<PlayerInfo>()?.GetComponentInChildren<FlyController>();
            if (m_walkController == null) m_walkController = GetComponentInParent<PlayerInfo>()?.GetComponentInChildren<WalkController>();
            if (m_teleportController == null) m_teleportController = GetComponentInParent<PlayerInfo>()?.GetComponentInChildren<TeleportController>();
            if (m_elevatorController == null) m_elevatorController = GetComponentInParent<PlayerInfo>()?.GetComponentInChildren<ElevatorController>();
            foreach (Mode type in m_modes)
            {
                RegisterMenuMode(type);
            }
            // Runs after registration so the starting mode's button is already wired. A null
            // starting mode leaves every mode's input map disabled and raises no ModeChanged.
            EnableMode(m_startingMode);
        }

        void Update()
        {
            if (ActiveMode != null)
            {
                // Teleport counts through IsActive rather than IsMoving. A controller that is
                // still null after Start counts as not navigating.
                bool isNavigating = (m_flyController && m_flyController.IsMoving) || 
                    (m_walkController && m_walkController.IsMoving) || 
                    (m_elevatorController && m_elevatorController.IsMoving) || 
                    (m_teleportController && m_teleportController.IsActive);
                // Fires OnNavigationStart or OnNavigationStop only on a change, not every frame.
                if(isNavigating != m_wasNavigating)
                {
                    if (isNavigating)
                    {
                        ActiveMode.OnNavigationStart();
                    }
                    if(!isNavigating)
                    {
                        ActiveMode.OnNavigationStop();
                    }
                }
                m_wasNavigating = isNavigating;
            }
            else
                m_wasNavigating = false;
        }

        public void PauseMode()
        {
            m_isMenuHovered = true;
            if (m_activeMode != null)
            {
                m_activeMode.PauseMode();
            }
        }

        public void ResumeMode(ActiveControllerTracker.Controller p_controller)
        {
            m_isMenuHovered = false;
            if (m_activeMode != null)
            {
                m_activeMode.ResumeMode(p_controller);
            }
        }

        /// <summary>
        /// Disables the active mode and every mode's inputs, then enables p_mode and its input map.
        /// </summary>
        public void EnableMode(Mode p_mode)
        {
            if (m_activeMode != null)
            {
                m_activeMode.DisableMode();
            }
            // Clearing every mode's map first means that, among the configured modes, only the new
            // mode's map stays enabled after the switch.
            DisableAllModesInputs();
            // Assigned before the null check, so EnableMode(null) leaves no active mode. Update
            // then stops forwarding navigation events.
            m_activeMode = p_mode;
            if (p_mode == null)
            {
                return;
            }
            m_menuInputs.FindActionMap(p_mode.InputMapName, false)?.Enable();
            p_mode.EnableMode();
            OnModeChanged(p_mode);
        }

        private void RegisterMenuMode(Mode p_mode)
        {
            // A mode without a button is neither wired to a click nor registered with this
            // controller.
            if (p_mode.Button)
            {
                // The lambda captures p_mode, so each button enables its own mode. Clicking the
                // button of the mode that is already active disables it and then enables it again.
                p_mode.Button.onClick.AddListener(() => EnableMode(p_mode));
                p_mode.RegisterController(this);
            }
        }

        private void DisableAllModesInputs()
        {
            foreach(Mode mode in m_modes)
            {
                // Passing false returns null instead of throwing for a mode with no matching
                // action map.
                m_menuInputs.FindActionMap(mode.InputMapName, false)?.Disable();
            }
        }

        private void OnModeChanged(Mode p_mode)
        {
            // Subscribers only ever receive a non-null mode, because EnableMode returns before
            // this call when p_mode is null.
            ModeChanged?.Invoke(p_mode);
        }
    }
}
