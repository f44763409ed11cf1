using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;
using Interact.XdeExtension;
using RalmeTor.Core;
using Interact.Simulation;

namespace Interact.Immersion.Navigation
{
    /// <summary>
    /// The class <c>NavigationController</c> is an class allowing to switch between
    /// different navigation types.
    /// </summary>
    public class NavigationController : XdePermissionUser
    {
        /// <value>Class property <c>m_navigationInputs</c> is a reference to
        /// navigation's actions asset file.</value>
        [SerializeField]
        private InputActionAsset m_navigationInputs = null;

        /// <value>Class property <c>m_navigationStrategies</c> is a list of
        /// control action map names, that corresponds to a different type of
        /// navigation.</value>
        [SerializeField]
        [Tooltip("Corresponds to the navigation inputs action maps names")]
        private string[] m_navigationStrategies = null;
        // Only one action map is activated at a time

        /// <value>Class property <c>m_navigationEnabled</c> is set to false when
        /// the navigation type cannot be switched.</value>
        private bool m_navigationEnabled = true;

        /// <value>Class property <c>m_current</c> is the index of current
        /// navigation type, which has its action map enabled.</value>
        private int m_current;

        private TeleportController m_teleportController;

        /// <value>Class property <c>CurrentNavigation</c> allows to know the
        /// active navigation strategy index.</value>
        public int CurrentNavigation
        {
            get
            {
                return m_current;
            }
            set
            {
                m_current = value;
            }
        }

        /// <value>Class property <c>ActiveNavigationStrategy</c> allows to know the
        /// active navigation strategy name.</value>
       public string ActiveNavigationStrategy
        {
            get { return m_navigationStrategies[m_current]; }
        }

        /// <summary>
        /// The event <c>OnNavigationChanged</c> is triggerred when the active
        /// navigation strategy has changed.
        ///</summary>
        public event System.Action OnNavigationChanged;

        // Functions

        /// <summary>
        /// The function <c>Awake</c> initializes the class.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_teleportController = GetComponentInChildren<TeleportController>();
            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        }

        /// <summary>
        /// The function <c>OnSimulationStateChanged</c> enables and disables the
        /// navigation strategies and relative configuration when the simulation
        /// state changes.
        ///</summary>
        private void OnSimulationStateChanged(SIMULATION_STATE p_state)
        {
            // Without permission, simulation state changes leave the input maps as they are.
            if (!CheckPermission()) return;
            if(p_state == SIMULATION_STATE.ACTIVE)
            {
                // Each run starts again on the first strategy, whatever was selected before.
                m_current = 0;
                m_navigationInputs.Enable();
                // Enabling the whole asset turns on every map, so the other strategy maps must be
                // switched off straight after.
                EnableOnlyCurrentStrategy();
                return;
            }
            if(p_state == SIMULATION_STATE.STOPPED)
            {
                // Other states, such as paused, leave the maps unchanged.
                m_navigationInputs.Disable();
            }
        }

        /// <summary>
        /// The function <c>DisableNavigation</c> disables all the navigation
        /// control maps to prevent navigation during scenarios.
        /// and deactivates navigation strategy change.
        ///</summary>
        public void DisableNavigation()
        {
            if(m_navigationEnabled)
            {
                m_navigationEnabled = false;
                // Only the maps listed as strategies are disabled, so other maps in the asset keep
                // working. There is no matching call that sets m_navigationEnabled back to true.
                foreach(InputActionMap map in m_navigationInputs.actionMaps.Where(p_map => m_navigationStrategies.Contains(p_map.name)))
                {
                    map.Disable();
                }
            }
        }

        /// <summary>
        /// The function <c>StopNavigation</c> disables all navigation control maps.
        /// </summary>
        public void StopNavigation()
        {
            if(m_teleportController)
            {
                m_teleportController.IsActive = false;
            }
            // This disables every map in the asset, not only the strategy maps, and leaves
            // m_current unchanged.
            m_navigationInputs.Disable();
        }

        /// <summary>
        /// The function <c>CycleNavigation</c> changes the navigation strategy
        /// (when triggerred). Enables the action map corresponding to the new
        /// navigation strategy.
        ///</summary>
        public void CycleNavigation()
        {
            if (m_navigationEnabled)
            {
                // The index wraps around, so with three strategies it goes 0, 1, 2, 0. An empty
                // list causes a division by zero here.
                m_current = (m_current + 1) % m_navigationStrategies.Length;
                EnableOnlyCurrentStrategy();
                OnNavigationChanged?.Invoke();
            }
        }

        /// <summary>
        /// The function <c>EnableOnlyCurrentStrategy</c> activates only the
        /// navigation strategy corresponding to the current navigation type.
        ///</summary>
        public void EnableOnlyCurrentStrategy()
        {
            foreach(var map in m_navigationInputs.actionMaps)
            {
                // Maps whose names are not in the strategy list are never touched, so the modes
                // stay separate from shared maps.
                if(m_navigationStrategies.Contains(map.name))
                {
                    if(map.name == m_navigationStrategies[m_current])
                    {
                        map.Enable();
                    }
                    else
                    {
                        map.Disable();
                    }
                }
            }
        }
    }
}
