/*
 * Dialog content for editing project physics and graphics settings and navigation settings. Three
 * toggles pick which of three panels is shown. InitValues loads a ProjectSettings into the
 * controls, and the two reset buttons copy values from a serialized default ProjectSettings. Apply
 * builds new physics and graphics settings from the controls and raises SettingsApplied with them.
 * Navigation settings, by contrast, are written straight into the application settings.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GARTATRO.RuntimeEditor;
using XRTwin.Settings;


namespace XRTwin.Settings
{
    public class ProjectSettingsDialog : DialogContent
    {
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private Toggle m_physicsToggle;

        [SerializeField]
        private Toggle m_graphicsToggle;

        [SerializeField]
        private Toggle m_navigationToggle;

        [SerializeField]
        private Button m_resetPhysicsSettings;

        [SerializeField]
        private Button m_resetGraphicsSettings;

        [SerializeField]
        private Toggle m_showContactArrows;

        [SerializeField]
        private GameObject m_physicsComponent;

        [SerializeField]
        private GameObject m_graphicsComponent;

        [SerializeField]
        private GameObject m_navigationComponent;

        /// <summary>
        /// The dropdown index is cast to and from PhysicsEnginePreset, so the option order must
        /// match the enum's numeric values.
        /// </summary>
        [SerializeField]
        private TMPro.TMP_Dropdown m_preset;

        [SerializeField]
        private Toggle m_shadows;

        [SerializeField]
        private Toggle m_measureDetail;

        [SerializeField]
        private Toggle m_snapMeasure;

        /// <summary>
        /// Bound in Start to the LOD property, which stores the level of detail as a plain value.
        /// </summary>
        [SerializeField]
        private RangeEditor m_lod;

        [SerializeField]
        private ProjectSettings m_defaultProjectSettings;

        [SerializeField]
        private NavigationSettings m_navigationSettings;

        /// <summary>
        /// Sets a value indicating whether the preset selection is enabled.
        /// </summary>
        /// <value>True if the Preset selection is enabled; otherwise, false.</value>
        public bool SetPresetStatus
        {
            // InitValues enables this only in DESIGN mode.
            set
            {
                m_preset.interactable = value;
            }
        }

        /// <summary>
        /// This property represents the selected preset of the physics engine.
        /// <seealso cref="PhysicsEngineSettings.PhysicsEnginePreset"/>
        /// </summary>
        public int Preset
        {
            get
            {
                return m_preset.value;
            }
            set
            {
                m_preset.value = value;
            }
        }

        public bool ShowContactArrow
        {
            get
            {
                return m_showContactArrows.isOn;
            }
            set
            {
                m_showContactArrows.isOn = value;
            }
        }

        public bool Shadows
        {
            get
            {
                return m_shadows.isOn;
            }
            set
            {
                m_shadows.isOn = value;
            }
        }

        public bool MeasureDetail
        {
            get
            {
                return m_measureDetail.isOn;
            }
            set
            {
                m_measureDetail.isOn = value;
            }
        }

        public bool SnapMeasure
        {
            get
            {
                return m_snapMeasure.isOn;
            }
            set
            {
                m_snapMeasure.isOn = value;
            }
        }

        public float LOD { get; set; }

        public event Action<ProjectSettings> SettingsApplied;

        /// <summary>
        /// base.Start runs first. Each tab toggle change re-runs ToggleUI, and m_lod is bound to
        /// LOD.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            m_physicsToggle.onValueChanged.AddListener(delegate (bool p_data)
            {
                ToggleUI();
            });

            m_graphicsToggle.onValueChanged.AddListener(delegate (bool p_data)
            {
                ToggleUI();
            });

            m_navigationToggle.onValueChanged.AddListener(delegate (bool p_data)
            {
                ToggleUI();
            });

            m_lod.Init(this, this, Battlehub.Utils.Strong.MemberInfo<ProjectSettingsDialog, float>(p_x => p_x.LOD));

            m_resetPhysicsSettings.onClick.AddListener(ResetPhysicsSettings);
            m_resetGraphicsSettings.onClick.AddListener(ResetGraphicsSettings);
            // Setting isOn fires onValueChanged only when the value actually changes, so the
            // explicit ToggleUI call covers a toggle that was already on. ToggleUI checks physics,
            // then graphics, then navigation, so a physics toggle that is still on would win.
            m_navigationToggle.isOn = true;
            ToggleUI();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_preset.onValueChanged.RemoveAllListeners();
            m_showContactArrows.onValueChanged.RemoveAllListeners();
            m_shadows.onValueChanged.RemoveAllListeners();
            m_measureDetail.onValueChanged.RemoveAllListeners();
            m_snapMeasure.onValueChanged.RemoveAllListeners();
            m_resetPhysicsSettings.onClick.RemoveAllListeners();
            m_resetGraphicsSettings.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// The OK button is relabelled "Apply" and runs OnSettingsApplied, and no Cancel button is
        /// shown.
        /// </summary>
        protected override void InitDialog()
        {
            m_parent.IsOkVisible = true;
            m_parent.OkText = "Apply";
            m_parent.OkAction = OnSettingsApplied;
            m_parent.IsCancelVisible = false;
        }

        /// <summary>
        /// Initializes the <see cref="ProjectSettingsDialog"/> with the given <see cref="ProjectSettings"/> object.
        /// </summary>
        /// <param name="p_projectSettings">The initiali settings values.</param>
        public void InitValues(XRApplicationMode p_currentMode, ProjectSettings p_projectSettings)
        {
            // The mode only decides whether the preset can be changed; the other controls are
            // filled regardless of mode.
            SetPresetStatus = (p_currentMode == XRApplicationMode.DESIGN);
            Preset = (int)p_projectSettings.CurrentPhysicsSettings.preset;
            ShowContactArrow = p_projectSettings.CurrentPhysicsSettings.showContactArrows;
            Shadows = p_projectSettings.CurrentGraphicsSettings.shadowsEnabled;
            MeasureDetail = p_projectSettings.CurrentGraphicsSettings.measureDetail;
            SnapMeasure = p_projectSettings.CurrentGraphicsSettings.snapMeasure;
            // LOD is read only when Apply runs.
            LOD = p_projectSettings.CurrentGraphicsSettings.levelOfDetail;
        }

        /// <summary>
        /// If no toggle is on, none of the branches run and the panels keep their current active
        /// state.
        /// </summary>
        private void ToggleUI()
        {
            if (m_physicsToggle.isOn)
            {
                m_physicsComponent.SetActive(true);
                m_graphicsComponent.SetActive(false);
                m_navigationComponent.SetActive(false);
            }
            else if (m_graphicsToggle.isOn)
            {
                m_physicsComponent.SetActive(false);
                m_graphicsComponent.SetActive(true);
                m_navigationComponent.SetActive(false);
            }
            else if (m_navigationToggle.isOn)
            {
                m_physicsComponent.SetActive(false);
                m_graphicsComponent.SetActive(false);
                m_navigationComponent.SetActive(true);
            }
        }

        /// <summary>
        /// Only the controls change; nothing takes effect until Apply.
        /// </summary>
        private void ResetPhysicsSettings()
        {
            m_preset.value = (int)m_defaultProjectSettings.CurrentPhysicsSettings.preset;
            m_showContactArrows.isOn = m_defaultProjectSettings.CurrentPhysicsSettings.showContactArrows;
        }

        /// <summary>
        /// LOD is reset through the property that m_lod is bound to.
        /// </summary>
        private void ResetGraphicsSettings()
        {
            m_shadows.isOn = m_defaultProjectSettings.CurrentGraphicsSettings.shadowsEnabled;
            m_measureDetail.isOn = m_defaultProjectSettings.CurrentGraphicsSettings.measureDetail;
            m_snapMeasure.isOn = m_defaultProjectSettings.CurrentGraphicsSettings.snapMeasure;
            LOD = m_defaultProjectSettings.CurrentGraphicsSettings.levelOfDetail;
        }

        /// <summary>
        /// Physics and graphics values leave this dialog only through SettingsApplied, so with no
        /// subscriber they are discarded. Navigation values are applied immediately through the
        /// settings controller.
        /// </summary>
        private void OnSettingsApplied(Dialog p_sender, DialogCancelArgs p_args)
        {
            ProjectSettings.GraphicsSettings graphicsSettings = new ProjectSettings.GraphicsSettings
            {
                levelOfDetail = LOD,
                measureDetail = m_measureDetail.isOn,
                shadowsEnabled = m_shadows.isOn,
                snapMeasure = m_snapMeasure.isOn
            };

            ProjectSettings.PhysicsSettings physicsSettings = new ProjectSettings.PhysicsSettings
            {
                preset = (PhysicsEngineSettings.PhysicsEnginePreset)m_preset.value,
                showContactArrows = m_showContactArrows.isOn
            };

            // The current application settings are read back, and only Navigation is replaced, so
            // their other values are kept when written back.
            var appSettings = m_application.SettingsController.ApplicationSettings;
            appSettings.Navigation = m_navigationSettings.CurrentValue;
            m_application.SettingsController.SetApplicationSettings(appSettings);

            SettingsApplied?.Invoke(ProjectSettings.CreateFromValues(physicsSettings, graphicsSettings));
        }
    }
}
