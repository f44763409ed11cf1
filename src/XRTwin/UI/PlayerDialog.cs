using System.Linq;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI
{
    /// <summary>
    /// Dialog class for choosing a player with different type of devices.
    /// </summary>
    public class PlayerDialog : DialogContent
    {
        /// <summary>
        /// Different tabs.
        /// </summary>
        private enum Pannel
        {
            /// <summary>
            /// Panel order on the mannequin is head (display), hands (manipulation), then body
            /// (body tracking); m_currentPanel stores 1, 2 and 3 for these.
            /// </summary>
            DISPLAY_ITEM,
            MANIPULATION_ITEM,
            BODYTRACKING_ITEM
        }

        /// <summary>
        /// The application instance.
        /// </summary>
        [SerializeField] private XRApplication m_application;

        /// <summary>
        /// The item containing all the libraries.
        /// </summary>
        [SerializeField] private PlayerLibrary m_item;

        /// <summary>
        /// The messages.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_message;

        /// <summary>
        /// The left arrow.
        /// </summary>
        [SerializeField] private Button m_leftArrow;

        /// <summary>
        /// The right arrow.
        /// </summary>
        [SerializeField] private Button m_rightArrow;

        /// <summary>
        /// The library item template.
        /// </summary>
        [SerializeField] private LibraryItem m_libraryItemPrefab;

        /// <summary>
        /// The items parent.
        /// </summary>
        [SerializeField] private Transform m_itemsParent;

        /// <summary>
        /// The toggle group.
        /// </summary>
        [SerializeField] private ToggleGroup m_toggleGroup;

        /// <summary>
        /// The mannequin head image.
        /// </summary>
        [Header("Head")]
        [SerializeField] private Image m_headImage;

        /// <summary>
        /// The head outline.
        /// </summary>
        [SerializeField] private GameObject m_headOutline;

        /// <summary>
        /// The head over.
        /// </summary>
        [SerializeField] private GameObject m_headOver;

        /// <summary>
        /// The left hand image.
        /// </summary>
        [Header("Hand")]
        [SerializeField] private Image m_leftHandImage;

        /// <summary>
        /// The right hand image.
        /// </summary>
        [SerializeField] private Image m_rightHandImage;

        /// <summary>
        /// The left hand outline.
        /// </summary>
        [SerializeField] private GameObject m_leftHandOutline;

        /// <summary>
        /// The left hand over.
        /// </summary>
        [SerializeField] private GameObject m_leftHandOver;

        /// <summary>
        /// The right hand outline.
        /// </summary>
        [SerializeField] private GameObject m_rightHandOutline;

        /// <summary>
        /// The right hand over.
        /// </summary>
        [SerializeField] private GameObject m_rightHandOver;

        /// <summary>
        /// The body add info.
        /// </summary>
        [Header("Body")]
        [SerializeField] private GameObject m_bodyAdd;

        /// <summary>
        /// The body image.
        /// </summary>
        [SerializeField] private Image m_bodyImage;

        /// <summary>
        /// The body outline.
        /// </summary>
        [SerializeField] private GameObject m_bodyOutline;

        /// <summary>
        /// The body over.
        /// </summary>
        [SerializeField] private GameObject m_bodyOver;

        /// <summary>
        /// The left arrow image color.
        /// </summary>
        [SerializeField] private Image m_leftArrowImage;

        /// <summary>
        /// The right arrow image color.
        /// </summary>
        [SerializeField] private Image m_RightArrowImage;

        /// <summary>
        /// The activated color.
        /// </summary>
        [SerializeField] private Color m_activatedColor;

        /// <summary>
        ///  The disabled color.
        /// </summary>
        [SerializeField] private Color m_disabledColor;

        /// <summary>
        ///  The enabled color.
        /// </summary>
        [SerializeField] private Color m_enabledColor;

        /// <summary>
        /// The desabled arrow color.
        /// </summary>
        [SerializeField] private Color m_disabledArrowColor;

        /// <summary>
        /// The ok button text.
        /// </summary>
        [SerializeField] private string m_okText;

        /// <summary>
        /// The cancel button text.
        /// </summary>
        [SerializeField] private string m_cancelText;

        /// <summary>
        /// The current panel.
        /// </summary>
        private int m_currentPanel;

        /// <summary>
        /// The selected display device.
        /// </summary>
        private PlayerDevice.DisplayDevice m_selectedDisplayDevice;

        /// <summary>
        /// The selected manipulation device.
        /// </summary>
        private PlayerDevice.ManipulationDevice m_selectedManipulationDevice;

        /// <summary>
        /// The selected body tracking device
        /// </summary>
        private PlayerDevice.BodyTracker m_selectedBodyTrackingDevice;

        /// <summary>
        /// Is the user allow to use ergo ?
        /// </summary>
        private bool m_canUseErgo;

        /// <summary>
        /// Raised when OK button is clicked.
        /// </summary>
        public event System.Action<PlayerRule> OkButtonClicked;

        /// <summary>
        /// Raised when CANCEL button is clicked.
        /// </summary>
        public event System.Action CancelButtonClicked;

        /// <summary>
        /// Initialize the dialog.
        /// </summary>
        protected override void InitDialog()
        {
            // The OK and Cancel buttons are only shown when a text is set in the inspector; an
            // empty text leaves the parent's visibility as it is.
            if (!string.IsNullOrEmpty(m_okText))
            {
                m_parent.IsOkVisible = true;
                m_parent.OkText = m_okText;
            }

            if (!string.IsNullOrEmpty(m_cancelText))
            {
                m_parent.IsCancelVisible = true;
                m_parent.CancelText = m_cancelText;
            }

            // The OK event is raised before Close so listeners read the selection while the dialog
            // still exists.
            m_parent.OkAction = (p_sender, p_agrs) =>
            {
                OnOkButtonClicked();
                Close();
            };

            m_parent.CancelAction = (p_sender, p_agrs) =>
            {
                OnCancelButtonClicked();
                Close();
            };
            // Init runs after the parent callbacks are wired, so the first panel is built with the
            // devices set by Initialize if that was called before.
            Init();
        }

        /// <summary>
        /// Shows the first panel and listens to the arrows.
        /// </summary>
        void Init()
        {
            // The display panel is always the first one shown, whatever devices were passed in.
            SwitchToPannel(Pannel.DISPLAY_ITEM);
            m_leftArrow.onClick.AddListener(GotoLeftPanel);
            m_rightArrow.onClick.AddListener(GotoRightPanel);
        }

        /// <summary>
        /// Called once at the end of the frame when the component is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // RemoveAllListeners also drops any listener added to these arrows outside this class.
            m_leftArrow.onClick.RemoveAllListeners();
            m_rightArrow.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Initialize the fields.
        /// </summary>
        /// <param name="p_currentDisplayDevice">The current display device.</param>
        /// <param name="p_currentManipulationDevice">The current manipulation device.</param>
        /// <param name="p_currentBodyTrackingDevice">The current body tracking device.</param>
        /// <param name="p_canUseErgo"> The flag telling if the player can use ergo.</param>
        public void Initialize(PlayerDevice.DisplayDevice p_currentDisplayDevice, PlayerDevice.ManipulationDevice p_currentManipulationDevice,
            PlayerDevice.BodyTracker p_currentBodyTrackingDevice, bool p_canUseErgo)
        {
            m_selectedDisplayDevice = p_currentDisplayDevice;
            m_selectedManipulationDevice = p_currentManipulationDevice;
            // Without the licence the body tracker is forced to NONE, so a previously saved
            // tracker is dropped and will be returned as NONE on OK.
            m_selectedBodyTrackingDevice = p_canUseErgo ? p_currentBodyTrackingDevice : PlayerDevice.BodyTracker.NONE;
            m_canUseErgo = p_canUseErgo;
        }

        /// <summary>
        /// Updates the state of the left arrow button.
        /// </summary>
        private void DisabledLeftButton()
        {
            m_leftArrowImage.color = m_disabledArrowColor;
        }

        /// <summary>
        /// Updates the state of the left arrow button.
        /// </summary>
        private void EnableLeftButton()
        {
            m_leftArrowImage.color = Color.white;
        }

        /// <summary>
        /// Updates the state of the right arrow button.
        /// </summary>
        private void EnableRightButton()
        {
            m_RightArrowImage.color = Color.white;
        }

        /// <summary>
        /// Updates the state of the right arrow button.
        /// </summary>
        private void DisabledRightButton()
        {
            m_RightArrowImage.color = m_disabledArrowColor;
        }

        /// <summary>
        /// Called when head is clicked.
        /// </summary>
        public void SelectedHead()
        {
            // Items of the previous panel are destroyed before the new ones are instantiated;
            // Destroy is deferred to the end of the frame, so both sets coexist for one frame.
            CleanItems();
            SwitchToPannel(Pannel.DISPLAY_ITEM);
            DisabledLeftButton();
        }

        /// <summary>
        /// Called when hand is clicked.
        /// </summary>
        public void SelectedHand()
        {
            // The hand and body panels are only reachable with a VR display; for any other display
            // the click does nothing.
            if (m_selectedDisplayDevice == PlayerDevice.DisplayDevice.VR)
            {
                CleanItems();
                SwitchToPannel(Pannel.MANIPULATION_ITEM);
                EnableLeftButton();
            }
        }

        /// <summary>
        /// Called when body tracking device is clicked.
        /// </summary>
        public void SelectedBodyTracking()
        {
            if (m_selectedDisplayDevice == PlayerDevice.DisplayDevice.VR)
            {
                // The body panel is skipped when no player template matches the current display
                // and hand devices with a body tracker.
                if (IsPlayerHasTrackers() == false)
                {
                    return; // No body tracking device allowed or no tracker in the project
                }

                CleanItems();
                SwitchToPannel(Pannel.BODYTRACKING_ITEM);
                DisabledRightButton();
            }
        }

        /// <summary>
        /// Switches to the input panel.
        /// </summary>
        /// <param name="p_pannel">The panel to switch to.</param>
        private void SwitchToPannel(Pannel p_pannel)
        {
            // Outlines are updated first; the per-panel branches below then recolour hands and
            // body from the current selection.
            UpdateOutline(p_pannel);
            switch (p_pannel)
            {
                case Pannel.DISPLAY_ITEM:
                    UpdateLabel("Choose your display device");
                    m_currentPanel = 1;
                    // May reset the hand and body selections to NONE when the display is not VR.
                    UpdateHandMannequinUI();

                    // Color the body if there is a body tracking device
                    if (m_selectedBodyTrackingDevice != PlayerDevice.BodyTracker.NONE)
                    {
                        UpdatedBodyColor(m_activatedColor);
                    }
                    else
                    {
                        UpdateBodyMannequinUI();
                    }

                    foreach (PlayerLibrary.DisplayDeviceDescriptor element in m_item.DisplayDeviceDescriptors)
                    {
                        LibraryItem libraryItem = Instantiate(m_libraryItemPrefab, m_itemsParent);
                        // Display and hand choices must keep one toggle on; body tracking allows
                        // none, which maps to BodyTracker.NONE.
                        m_toggleGroup.allowSwitchOff = false;
                        ConfigureButton(libraryItem, element, m_toggleGroup, m_selectedDisplayDevice == element.DisplayDevice);
                    }

                    break;

                case Pannel.MANIPULATION_ITEM:
                    UpdateLabel("Choose your hand tracking device");
                    m_currentPanel = 2;

                    // Color the body if there is a body tracking device
                    if (m_selectedBodyTrackingDevice != PlayerDevice.BodyTracker.NONE)
                    {
                        UpdatedBodyColor(m_activatedColor);
                    }
                    else
                    {
                        UpdateBodyMannequinUI();
                    }

                    foreach (PlayerLibrary.ManipulationDeviceDescriptor element in m_item.ManipulationDeviceDescriptors)
                    {
                        LibraryItem libraryItem = Instantiate(m_libraryItemPrefab, m_itemsParent);
                        m_toggleGroup.allowSwitchOff = false;
                        ConfigureButton(libraryItem, element, m_toggleGroup, m_selectedManipulationDevice == element.ManipulationDevice);
                    }

                    break;

                case Pannel.BODYTRACKING_ITEM:
                    UpdateLabel("Choose your body tracking device");
                    m_currentPanel = 3;
                    UpdatedBodyAdd(false);
                    // Allow all body trackers
                    var copiedBodyTrackerDescriptors = new System.Collections.Generic.List<PlayerLibrary.BodyTrackerDescriptor>();

                    foreach (PlayerLibrary.BodyTrackerDescriptor element in m_item.BodyTrackerDescriptors)
                    {
                        copiedBodyTrackerDescriptors.Add(element);
                    }

                    foreach (PlayerLibrary.BodyTrackerDescriptor element in copiedBodyTrackerDescriptors)
                    {
                        LibraryItem libraryItem = Instantiate(m_libraryItemPrefab, m_itemsParent);
                        m_toggleGroup.allowSwitchOff = true;
                        ConfigureButton(libraryItem, element, m_toggleGroup, m_selectedBodyTrackingDevice == element.BodyTrackerDevice);
                    }

                    break;
            }

            // Needed for having a correct UI
            m_application.ApplyUiAppearance(m_itemsParent);
        }

        /// <summary>
        /// Updates the outline of the mannequin.
        /// </summary>
        /// <param name="p_pannel">The panel.</param>
        private void UpdateOutline(Pannel p_pannel)
        {
            // Exactly one mannequin part is outlined at a time; the others show their hover object
            // instead.
            UpdatedHeadOutline(p_pannel == Pannel.DISPLAY_ITEM);
            UpdatedHandOutline(p_pannel == Pannel.MANIPULATION_ITEM);
            UpdatedBodyOutline(p_pannel == Pannel.BODYTRACKING_ITEM);
        }

        /// <summary>
        /// Updated the head outline.
        /// </summary>
        /// <param name="p_status">if set to <c>true</c> [p status].</param>
        private void UpdatedHeadOutline(bool p_status)
        {
            m_headOutline.SetActive(p_status);
            m_headOver.SetActive(!p_status);
        }

        /// <summary>
        /// Updated the hand outline.
        /// </summary>
        /// <param name="p_status">if set to <c>true</c> [p status].</param>
        private void UpdatedHandOutline(bool p_status)
        {
            if (p_status)
            {
                m_leftHandOutline.SetActive(true);
                m_rightHandOutline.SetActive(true);
                m_leftHandOver.SetActive(false);
                m_rightHandOver.SetActive(false);
            }
            else
            {
                m_leftHandOutline.SetActive(false);
                m_rightHandOutline.SetActive(false);
                m_leftHandOver.SetActive(true);
                m_rightHandOver.SetActive(true);
            }
        }

        /// <summary>
        /// Updated the body outline.
        /// </summary>
        /// <param name="p_status">if set to <c>true</c> [p status].</param>
        private void UpdatedBodyOutline(bool p_status)
        {
            m_bodyOutline.SetActive(p_status);
            m_bodyOver.SetActive(!p_status);
        }

        /// <summary>
        /// Determines whether the player has trackers.
        /// </summary>
        /// <returns><c>true</c> if the player has trackers; otherwise, <c>false</c>.</returns>
        private bool IsPlayerHasTrackers()
        {
            // Check if a template with the selected devices uses a body tracker
            return m_item.PlayerTemplates.Where(p_item => p_item.PlayerRule.DisplayDevice == m_selectedDisplayDevice && p_item.PlayerRule.ManipulationDevice == m_selectedManipulationDevice)
                    .Any(p_data => p_data.PlayerRule.BodyTracker != PlayerDevice.BodyTracker.NONE);
        }

        /// <summary>
        /// Cleans the items.
        /// </summary>
        private void CleanItems()
        {
            // Destroy is deferred, so iterating the children while destroying them does not change
            // the collection during the loop.
            if (m_itemsParent.childCount != 0)
            {
                foreach (Transform transform in m_itemsParent.transform)
                {
                    Destroy(transform.gameObject);
                }
            }
        }

        /// <summary>
        /// Configures the button.
        /// </summary>
        /// <param name="p_libraryItem">The library item.</param>
        /// <param name="p_item">The item.</param>
        /// <param name="p_toggleGroup">The toggle group.</param>
        /// <param name="p_isOn">if set to <c>true</c> [p is on].</param>
        private void ConfigureButton(LibraryItem p_libraryItem, PlayerLibrary.DisplayDeviceDescriptor p_item, ToggleGroup p_toggleGroup, bool p_isOn)
        {
            // Setting isOn before AddListener keeps the initial state from running
            // SetSelectedItem.
            Toggle toggle = p_libraryItem.Toggle as Toggle;
            p_libraryItem.Image.sprite = p_item.Image;
            p_libraryItem.Label.text = p_item.Title;
            toggle.group = p_toggleGroup;
            toggle.isOn = p_isOn;
            toggle.onValueChanged.AddListener(delegate (bool p_value)
            {
                if (p_value)
                {
                    SetSelectedItem(p_item);
                }
            });
        }

        /// <summary>
        /// Configures the button.
        /// </summary>
        /// <param name="p_libraryItem">The library item.</param>
        /// <param name="p_item">The item.</param>
        /// <param name="p_toggleGroup">The toggle group.</param>
        /// <param name="p_isOn">if set to <c>true</c> [p is on].</param>
        private void ConfigureButton(LibraryItem p_libraryItem, PlayerLibrary.ManipulationDeviceDescriptor p_item, ToggleGroup p_toggleGroup, bool p_isOn)
        {
            Toggle toggle = p_libraryItem.Toggle as Toggle;
            p_libraryItem.Image.sprite = p_item.Image;
            p_libraryItem.Label.text = p_item.Title;
            toggle.group = p_toggleGroup;
            toggle.isOn = p_isOn;
            toggle.onValueChanged.AddListener(delegate (bool p_value)
            {
                if (p_value)
                {
                    SetSelectedItem(p_item);
                }
            });
        }

        /// <summary>
        /// Configures the button.
        /// </summary>
        /// <param name="p_libraryItem">The library item.</param>
        /// <param name="p_item">The item.</param>
        /// <param name="p_toggleGroup">The toggle group.</param>
        /// <param name="p_isOn">if set to <c>true</c> [p is on].</param>
        private void ConfigureButton(LibraryItem p_libraryItem, PlayerLibrary.BodyTrackerDescriptor p_item, ToggleGroup p_toggleGroup, bool p_isOn)
        {
            Toggle toggle = p_libraryItem.Toggle as Toggle;
            p_libraryItem.Image.sprite = p_item.Image;
            p_libraryItem.Label.text = p_item.Title;
            toggle.group = p_toggleGroup;
            toggle.isOn = p_isOn;
            // Turning a body tracker off clears the selection to NONE, since this group allows
            // switching everything off; the body colour follows the toggle either way.
            toggle.onValueChanged.AddListener(delegate (bool p_value)
            {
                // Toggles of a body panel being left stay in the shared group until destroyed.
                if (m_currentPanel != 3)
                {
                    return;
                }

                if (p_value)
                {
                    SetSelectedItem(p_item);
                }
                else
                {
                    m_selectedBodyTrackingDevice = PlayerDevice.BodyTracker.NONE;
                }

                UpdatedBodyColor(p_value ? m_activatedColor : m_enabledColor);
            });
            // Without the licence the item is set to the disabled state and its tooltip explains
            // why; with it the tooltip is turned off and emptied.
            p_libraryItem.GetComponent<UIControl>().SetState(m_canUseErgo);
            Tooltip toolTip = p_libraryItem.GetComponent<Tooltip>();
            toolTip.enabled = m_canUseErgo == false;
            toolTip.Text = m_canUseErgo ? string.Empty : "Upgrade your licence to access this feature";
        }

        /// <summary>
        /// Sets the selected item.
        /// </summary>
        /// <param name="p_library">The library.</param>
        private void SetSelectedItem(PlayerLibrary.DisplayDeviceDescriptor p_library)
        {
            m_selectedDisplayDevice = p_library.DisplayDevice;
            bool isVR = m_selectedDisplayDevice == PlayerDevice.DisplayDevice.VR;

            // Choosing a display resets the hand device: CONTROLLERS for VR, NONE
            // otherwise, discarding any earlier hand choice.
            m_selectedManipulationDevice = isVR ? PlayerDevice.ManipulationDevice.CONTROLLERS : PlayerDevice.ManipulationDevice.NONE;

            // Hands are updated before the body because the body check uses the hand device set
            // just above.
            UpdateHandMannequinUI();
            UpdateBodyMannequinUI();
        }

        /// <summary>
        /// Sets the selected item.
        /// </summary>
        /// <param name="p_library">The library.</param>
        private void SetSelectedItem(PlayerLibrary.ManipulationDeviceDescriptor p_library)
        {
            m_selectedManipulationDevice = p_library.ManipulationDevice;
            // A new hand device can change which templates match, so body availability is
            // rechecked and may clear the body tracker.
            UpdateBodyMannequinUI();
        }

        /// <summary>
        /// Sets the selected item.
        /// </summary>
        /// <param name="p_library">The library.</param>
        private void SetSelectedItem(PlayerLibrary.BodyTrackerDescriptor p_library)
        {
            m_selectedBodyTrackingDevice = p_library.BodyTrackerDevice;
            UpdatedBodyAdd(false);
        }

        /// <summary>
        /// Updates the label.
        /// </summary>
        /// <param name="p_string">The p string.</param>
        private void UpdateLabel(string p_string)
        {
            m_message.text = p_string;
        }

        /// <summary>
        /// Updated the hand color.
        /// </summary>
        /// <param name="p_color">Color.</param>
        private void UpdatedHandColor(Color p_color)
        {
            m_leftHandImage.color = p_color;
            m_rightHandImage.color = p_color;
        }

        /// <summary>
        /// Updated the body color.
        /// </summary>
        /// <param name="p_color">Color.</param>
        private void UpdatedBodyColor(Color p_color)
        {
            m_bodyImage.color = p_color;
        }

        /// <summary>
        /// Updateds the body add.
        /// </summary>
        /// <param name="p_status">if set to <c>true</c> [p status].</param>
        private void UpdatedBodyAdd(bool p_status)
        {
            m_bodyAdd.SetActive(p_status);
        }

        /// <summary>
        /// Non-VR displays clear both the hand and body selections, so a non-VR rule always has
        /// NONE for both.
        /// </summary>
        private void UpdateHandMannequinUI()
        {
            if (m_selectedDisplayDevice == PlayerDevice.DisplayDevice.VR)
            {
                UpdatedHandColor(m_activatedColor);
                m_leftHandOver.SetActive(true);
                m_rightHandOver.SetActive(true);
                EnableRightButton();
            }
            else
            {
                m_selectedBodyTrackingDevice = PlayerDevice.BodyTracker.NONE;
                m_selectedManipulationDevice = PlayerDevice.ManipulationDevice.NONE;
                UpdatedHandColor(m_disabledColor);
                UpdatedBodyColor(m_disabledColor);
                UpdatedBodyAdd(false);
                m_leftHandOver.SetActive(false);
                m_rightHandOver.SetActive(false);
                DisabledRightButton();
            }
        }

        /// <summary>
        /// When no matching template has a body tracker, the body selection is cleared and the
        /// right arrow is disabled.
        /// </summary>
        private void UpdateBodyMannequinUI()
        {
            if (IsPlayerHasTrackers())
            {
                m_bodyOver.SetActive(true);
                UpdatedBodyColor(m_enabledColor);
                UpdatedBodyAdd(true);
                EnableRightButton();
            }
            else
            {
                m_selectedBodyTrackingDevice = PlayerDevice.BodyTracker.NONE;
                m_bodyOver.SetActive(false);
                UpdatedBodyColor(m_disabledColor);
                UpdatedBodyAdd(false);
                DisabledRightButton();
            }
        }

        /// <summary>
        /// Gotoes the right panel.
        /// </summary>
        private void GotoRightPanel()
        {
            // From panel 1 the right arrow goes to hands; from 2 or 3 it asks for the body panel,
            // which is guarded against a non-VR display or no trackers.
            if (m_currentPanel == 1)
            {
                SelectedHand();
            }
            else
            {
                SelectedBodyTracking();
            }
        }

        /// <summary>
        /// Gotoes the left panel.
        /// </summary>
        private void GotoLeftPanel()
        {
            // From panel 3 the left arrow goes back to hands; from 1 or 2 it goes to the head.
            if (m_currentPanel == 3)
            {
                SelectedHand();
            }
            else
            {
                SelectedHead();
            }
        }

        /// <summary>
        /// Called when the OK button is clicked.
        /// </summary>
        private void OnOkButtonClicked()
        {
            // The rule is built from the current selections, which the mannequin updates have
            // already forced to NONE where a device is not available.
            PlayerRule playerBase = new PlayerRule(m_selectedDisplayDevice, m_selectedManipulationDevice, m_selectedBodyTrackingDevice);

            if (OkButtonClicked != null)
            {
                OkButtonClicked(playerBase);
            }
        }

        /// <summary>
        /// Called when the CANCEL button is clicked.
        /// </summary>
        private void OnCancelButtonClicked()
        {
            if (CancelButtonClicked != null)
            {
                CancelButtonClicked();
            }
        }
    }
}
