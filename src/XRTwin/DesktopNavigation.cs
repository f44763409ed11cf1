/*
 * Unity component that owns a DesktopNavigationController and drives it every frame. Awake builds
 * one navigation scheme per supported NavigationSoftware value, starts the controller on the UNITY
 * scheme and creates a ConfigurationManager that shares it. The component and its inputs then stay
 * disabled until EnableNavigationController is called. Start applies the current application
 * settings and follows later changes by swapping the active scheme. TrySetCamera ties camera
 * switches to ConfigurationManager, so a desktop camera gets either its saved focal setup or its
 * mode's default. The component also answers the "focus" command by framing the current selection.
 */
using Battlehub.RTCommon;
using Interact.Immersion.DesktopNavigation;
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using UnityEngine;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Settings;

namespace XRTwin
{
    public class DesktopNavigation : MonoBehaviour, ICommandHandler
    {
        public const string FOCUS_CMD = "focus";
        [SerializeField]
        private MainEditor m_mainEditor;

        [SerializeField]
        private SettingsController m_settingsController;

        [SerializeField]
        private CursorSkinController m_cursorSkinController;

        [SerializeField]
        private Interact.Immersion.DesktopNavigation.Navigation.NavigationCursors m_cursors;

        #region Public Properties
        /// <summary>
        /// Must be assigned before FocusSelection runs, because GetSelectionBounds calls it without
        /// a null check.
        /// </summary>
        public Func<Transform[]> GetSelectedTransform { get; set; }

        /// <summary>
        /// These properties and the events below forward to the controller, which exists only after
        /// Awake.
        /// </summary>
        public bool Orthographic {
            get {
                return m_navigationController.Orthographic;
            }
            set {
                m_navigationController.Orthographic = value;
            }
        }

        public Transform RootCamera {
            get {
                return m_navigationController.RootCamera;
            }
        }

        public Target Target {
            get {
                return m_navigationController.Target;
            }
        }

        public bool IsNavigating {
            get {
                return m_navigationController.IsNavigating;
            }
        }

        public ConfigurationManager Configuration {
            get {
                return m_configurationManager;
            }
        }
        #endregion

        #region Public Event
        /// <summary>
        /// Adding and removing forward to the controller, so subscribers attach directly to its
        /// event.
        /// </summary>
        public event Action<bool> OnPanChanged {
            add {
                m_navigationController.OnPanChanged += value;
            }
            remove {
                m_navigationController.OnPanChanged -= value;
            }
        }

        public event Action<bool> OnOrbitalChanged {
            add {
                m_navigationController.OnOrbitalChanged += value;
            }
            remove {
                m_navigationController.OnOrbitalChanged -= value;
            }
        }
        #endregion

        #region ICommandHandler Implementation
        public string[] Commands
        {
            get
            {
                return new string[] { FOCUS_CMD };
            }
        }
        #endregion

        private DesktopNavigationController m_navigationController;
        /// <summary>
        /// Scheme instances are created once and reused. A settings change only switches which one
        /// the controller uses.
        /// </summary>
        private Dictionary<NavigationSoftware, Interact.Immersion.DesktopNavigation.Navigation> m_navigations;

        private ConfigurationManager m_configurationManager;

        private void Awake()
        {
            m_navigations = new Dictionary<NavigationSoftware, Interact.Immersion.DesktopNavigation.Navigation>
            {
                { NavigationSoftware.UNITY, new UnityNavigation() },
                { NavigationSoftware.CATIA, new CatiaNavigation() },
                { NavigationSoftware.INVENTOR, new InventorNavigation() },
                { NavigationSoftware.REVIT, new RevitNavigation() },
                { NavigationSoftware.SOLIDWORKS, new SolidworksNavigation() },
                { NavigationSoftware.SKETCHUP, new SketchupNavigation() },
            };

            Target target = new Target();
            m_navigationController = new DesktopNavigationController(m_navigations[NavigationSoftware.UNITY], target, m_cursors);
            m_configurationManager = new ConfigurationManager(m_navigationController);

            // Because the component starts disabled, Update does not drive navigation until
            // EnableNavigationController turns both the inputs and the component on.
            DisableNavigationController();
        }

        private void Start()
        {
            // Applies the settings already in effect before subscribing, since the event reports
            // only later changes.
            OnApplicationSettingsChanged(m_settingsController.ApplicationSettings);

            m_settingsController.ApplicationSettingsChanged += OnApplicationSettingsChanged;
            m_navigationController.OnPanChanged += m_cursorSkinController.OnPanChange;
            m_navigationController.OnOrbitalChanged += m_cursorSkinController.OnOrbitChange;
        }

        private void OnDestroy()
        {
            m_navigationController.DisableNavigation();
            m_settingsController.ApplicationSettingsChanged -= OnApplicationSettingsChanged;
            m_navigationController.OnPanChanged -= m_cursorSkinController.OnPanChange;
            m_navigationController.OnOrbitalChanged -= m_cursorSkinController.OnOrbitChange;
        }

        #region ICommandHandler Implementation
        public bool Validate(MenuItemValidationArgs p_args)
        {
            // Only the focus command is reported as available. Any other command is refused.
            if(p_args.Command.Equals(FOCUS_CMD)) {
                return true;
            }
            return false;
        }

        public void Execute(string p_cmd)
        {
            if(p_cmd.Equals(FOCUS_CMD))
                FocusSelection();
        }
        #endregion

        public bool TrySetCamera(CameraData p_cameraData)
        {
            // The outgoing camera's live setup is stored before the switch, so returning to that
            // camera later can restore it.
            m_configurationManager.SaveCurrentNavigationConfig();
            if(p_cameraData.ViewType == ViewType.DESKTOP) {
                // The mode's default is used unless this camera was marked for restore and a
                // matching saved setup exists. When none matches, TryGetCameraConfiguration
                // returns false and the default stays in place.
                ConfigurationManager.NavigationConfig config = m_configurationManager.GetDefaultNavigationConfig(p_cameraData.Mode);

                if(m_configurationManager.DoesCameraNeedsReconfig(p_cameraData)) {
                    Tuple<Role, Mode, ViewType> cameraID = new Tuple<Role, Mode, ViewType>(p_cameraData.Role, p_cameraData.Mode, p_cameraData.ViewType);
                    ConfigurationManager.NavigationConfig savedConfig;
                    if(m_configurationManager.TryGetCameraConfiguration(cameraID, out savedConfig)) {
                        config = savedConfig;
                        Debug.Log("**-- Apply camera config(" + cameraID + ") config : " + config.ToString());
                    }
                }
                // The new camera becomes current before the controller receives its transform.
                m_configurationManager.SetCurrentCamera(p_cameraData);
                // FOCAL_POINT configs pass a world position and FOCAL_LENGTH configs pass a
                // distance, each to the matching SetCamera overload.
                if(config.Mode == ConfigurationManager.NavigationSetMode.FOCAL_POINT) {
                    m_navigationController.SetCamera(p_cameraData.Body.transform, config.FocalPoint);
                } else {
                    m_navigationController.SetCamera(p_cameraData.Body.transform, config.FocalLength);
                }

                return true;
            }
            // Non-desktop cameras are refused here, leaving the controller and the current camera
            // unchanged.
            return false;
        }

        public void Focus(Bounds p_bounds, float p_time = 0.1f)
        {
            m_navigationController.Focus(p_bounds, p_time);
        }

        public void FocusSelection()
        {
            Focus(GetSelectionBounds());
        }

        public void EnableNavigationController()
        {
            EnableNavigationInputs();
            this.enabled = true;
        }

        public void DisableNavigationController()
        {
            DisableNavigationInputs();
            this.enabled = false;
        }

        public void EnableNavigationInputs()
        {
            m_navigationController.EnableNavigation();
        }

        public void DisableNavigationInputs()
        {
            m_navigationController.DisableNavigation();
        }

        public void Goto(Vector3 p_position, bool p_keepFocus = false, float p_time = 0.1f, Action p_onCompleted = null)
        {
            m_navigationController.Goto(p_position, p_keepFocus, p_time, p_onCompleted);
        }

        public void SlerpGoto(Quaternion p_from, Quaternion p_to, float p_time = 0.1f, Action p_onCompleted = null)
        {
            m_navigationController.SlerpGoto(p_from, p_to, p_time, p_onCompleted);
        }

        void Update()
        {
            m_navigationController.UpdateNavigation();
            // Copies the navigating state to the editor tools every frame.
            m_mainEditor.Tools.IsViewing = m_navigationController.IsNavigating;
        }

        private Bounds GetSelectionBounds()
        {
            return Interact.Immersion.DesktopNavigation.Focus.CalculateBounds(GetSelectedTransform());
        }

        private void OnApplicationSettingsChanged(ApplicationSettings p_settings)
        {
            NavigationSoftware navigationSoftware = p_settings.Navigation;

            // A NavigationSoftware value outside the six registered in Awake makes the indexer
            // throw KeyNotFoundException.
            Interact.Immersion.DesktopNavigation.Navigation navigation = m_navigations[navigationSoftware];

            m_navigationController.SetNavigation(navigation);
        }
    }
}
