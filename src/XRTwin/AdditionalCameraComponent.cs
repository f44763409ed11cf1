/*
 * Drives the inspector panel for one or more selected virtual cameras, binding the display type,
 * mode, projected screen and field of view editors to every selected camera's
 * AdditionalCameraHandler. The preview toggles and the display type checks read only the first
 * handler. OnActivation must run before Start, because Start reads that first handler to seed the
 * on and off toggles and the monitor dropdown. The dropdown lists every monitor except the primary
 * one, and choosing a monitor pushes its bounds to all handlers through SetDisplayInfo. Display
 * type edits call back into BeforeSwitchingDisplayType and SwitchDisplayType, which stop the
 * preview and swap the virtual and physical panels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using ModestTree;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;
using Button = UnityEngine.UI.Button;
using Screen = System.Windows.Forms.Screen;

namespace XRTwin
{
    public class AdditionalCameraComponent : InspectorEditor
    {
        [SerializeField] private XRApplication m_application;
        [SerializeField] private RangeEditor m_fieldOfView;
        [SerializeField] private Battlehub.RTEditor.EnumEditor m_displayType;
        [SerializeField] private Battlehub.RTEditor.EnumEditor m_displayMode;
        [SerializeField] private ObjectEditor m_projectedScreen;
        
        [SerializeField] private GameObject m_virtualDisplay;
        [SerializeField] private GameObject m_physicalDisplay;
        [SerializeField] private TMP_Dropdown m_display;
        [SerializeField] private Toggle m_on;
        [SerializeField] private Toggle m_off;
        [SerializeField] private GameObject m_noDisplay;
        [SerializeField] private GameObject m_displayGb;
        
        [SerializeField] private Button m_openContextMenu;

        private Entity[] m_targets;
        private AdditionalCameraHandler[] m_additionCameraHandlers;
        private AdditionalCameraHandler m_additionalCameraHandler;
        /// <summary>
        /// Maps a dropdown index to the pixel bounds of a non-primary monitor; key 0 is the first
        /// such monitor.
        /// </summary>
        private Dictionary<int, Rectangle> m_screens;

        [SerializeField] private ComponentBehaviour m_componentBehaviour;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // An incoming Entity[] is reused as is and any other sequence is copied, so the later
            // Cast and First work on a fixed array.
            m_targets = p_entities as Entity[] ?? p_entities.ToArray();
            if (m_targets.Length <= 0) return;

            // Every target must be a VirtualCameraEntity; Cast throws InvalidCastException on the
            // first one that is not.
            VirtualCameraEntity[] l_virtualCameraEntities = m_targets.Cast<VirtualCameraEntity>().ToArray();

            m_additionCameraHandlers = l_virtualCameraEntities.Select(p_virtualCamera => p_virtualCamera.AdditionalCameraHandler).ToArray();
            // The first handler stands for the whole selection wherever a single state is read,
            // such as preview mode, display type and the selected monitor.
            m_additionalCameraHandler = m_additionCameraHandlers.First();

            m_displayType.Init(m_additionCameraHandlers, m_additionCameraHandlers, Strong.MemberInfo((AdditionalCameraHandler p_x) => p_x.DisplayType), null, "Display type", BeforeSwitchingDisplayType,null ,SwitchDisplayType);
            m_displayMode.Init(m_additionCameraHandlers, Strong.MemberInfo((AdditionalCameraHandler p_x) => p_x.DisplayMode), "Mode");
            m_projectedScreen.Init(m_additionCameraHandlers, Strong.MemberInfo((AdditionalCameraHandler p_x) => p_x.ProjectedPlan), string.Empty);
            m_fieldOfView.Init(m_additionCameraHandlers, Strong.MemberInfo((AdditionalCameraHandler p_x) => p_x.Fov), string.Empty);

            new ComponentOption(m_application, Feature.CAMERA, m_openContextMenu);
            m_componentBehaviour.SetMode(true);
        }

        private void Start()
        {
            // Data updates on virtual cameras, such as a paste, re-run SwitchDisplayType so the
            // shown panel follows the first handler's current display type.
            m_application.DataModel.Managers.VirtualCameras.EntitiesDataUpdated += OnAdditionalCameraPasted;
            m_on.SetIsOnWithoutNotify(m_additionalCameraHandler.IsInPreviewMode);
            m_off.SetIsOnWithoutNotify(!m_additionalCameraHandler.IsInPreviewMode);

            m_on.onValueChanged.AddListener(p_isOn =>
            {
                // An event for the toggle turning off, or turning on while a preview already runs,
                // does nothing; otherwise the chosen monitor's bounds are sent first so the
                // preview opens on that monitor.
                if (p_isOn == false || m_additionalCameraHandler.IsInPreviewMode) return;
                SetDisplayInfo(m_display.value);
                m_additionalCameraHandler.ShowPreviews();
            });
            m_off.onValueChanged.AddListener(p_isOn =>
            {
                if (p_isOn == false) return;
                m_additionalCameraHandler.KillPreview();
            });

            m_screens = new Dictionary<int, Rectangle>();
            FetchScreens();
            m_display.ClearOptions();
            // Labels count from 1: with a primary and two other monitors, keys 0 and 1 become
            // "Display 1" and "Display 2".
            foreach (int i in m_screens.Keys)
            {
                m_display.options.Add(new TMP_Dropdown.OptionData { text = $"Display {i + 1}" });
            }

            // The listener is added after this assignment, so restoring the stored monitor does
            // not run OnDisplayChanged and stop the preview.
            m_display.value = m_additionalCameraHandler.DisplaySelected;
            m_display.onValueChanged.AddListener(OnDisplayChanged);

            SwitchDisplayType();
        }

        private void OnDestroy()
        {
            m_application.DataModel.Managers.VirtualCameras.EntitiesDataUpdated -= OnAdditionalCameraPasted;
            m_on.onValueChanged.RemoveAllListeners();
            m_off.onValueChanged.RemoveAllListeners();
            m_display.onValueChanged.RemoveAllListeners();
        }

        private void FetchScreens()
        {
            m_screens = new Dictionary<int, Rectangle>();
            // With a single monitor this set is empty, so the selector is hidden and the
            // no-display notice shown.
            IEnumerable<Screen> l_screens = Screen.AllScreens.Except(new[] { Screen.PrimaryScreen });
            if (l_screens.Any())
            {
                m_displayGb.SetActive(true); 
                m_noDisplay.SetActive(false);
            }
            else
            {
                m_displayGb.SetActive(false); 
                m_noDisplay.SetActive(true);
            }
            // Keys follow the order of Screen.AllScreens, so dropdown index i maps to the i-th
            // non-primary monitor.
            for (int i = 0; i < l_screens.Count(); i++)
            {
                m_screens.Add(i, l_screens.ElementAt(i).Bounds);
            }
        }

        private void OnDisplayChanged(int p_index)
        {
            FetchScreens();
            SetDisplayInfo(p_index);
            // The running preview is stopped here so the toggles match the handler's state and a
            // later on event opens the preview on the newly chosen monitor.
            m_additionalCameraHandler.KillPreview();
            // Set without notify so the off listener does not call KillPreview a second time.
            m_off.SetIsOnWithoutNotify(true);
        }

        private void SetDisplayInfo(int p_index)
        {
            // An index with no monitor, for example when no secondary monitor is attached, leaves
            // every handler unchanged.
            if (m_screens.TryGetValue(p_index, out Rectangle l_screen))
            {
                foreach (AdditionalCameraHandler l_camera in m_additionCameraHandlers)
                {
                    l_camera.UpdateDisplay(p_index, l_screen.Width, l_screen.Height, l_screen.X, l_screen.Y);
                }
            }
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.RESTRICT);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.RESTRICT);
            }
            else
            {
                m_componentBehaviour.SetMode();
            }
        }

        #region Handling Type of display

        /// <summary>
        /// When the first handler's type is physical, the preview is stopped and both toggles reset
        /// silently; otherwise the projected screen is removed.
        /// </summary>
        private void BeforeSwitchingDisplayType()
        {
            if (m_additionalCameraHandler.DisplayType == AdditionalCamera.DisplayType.PHYSICAL)
            {
                m_additionalCameraHandler.KillPreview();
                m_on.SetIsOnWithoutNotify(false);
                m_off.SetIsOnWithoutNotify(true);
            }
            else
            {
                m_projectedScreen.Remove();
            }
        }

        /// <summary>
        /// For the virtual type any preview is stopped and the virtual panel shown; for any other
        /// type the physical panel is shown and the selected monitor's bounds are sent to every
        /// handler.
        /// </summary>
        private void SwitchDisplayType()
        {
            if (m_additionalCameraHandler.DisplayType == AdditionalCamera.DisplayType.VIRTUAL)
            {
                m_additionalCameraHandler.KillPreview();
                m_virtualDisplay.SetActive(true);
                m_physicalDisplay.SetActive(false);
            }
            else
            {
                m_virtualDisplay.SetActive(false);
                m_physicalDisplay.SetActive(true);
                SetDisplayInfo(m_display.value);
            }
        }

        private void OnAdditionalCameraPasted(SceneEntity p_entity)
        {
            SwitchDisplayType();
        }

        #endregion
    }
}
