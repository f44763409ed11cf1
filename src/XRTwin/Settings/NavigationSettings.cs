/*
 * Drives the navigation-scheme dropdown from a serialized list of NavigationDatas entries, and the
 * list order fixes the dropdown indices. On enable it rebuilds the options from that list, selects
 * the entry matching the stored ApplicationSettings.Navigation and shows only that entry's
 * controls panel. A user selection sets the settings' Navigation field and raises
 * NavigationChanged, which ApplicationSettingsPage forwards to the settings controller for saving.
 */
using GARTATRO.XRSuite.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;

namespace XRTwin.Settings
{
    public class NavigationSettings : MonoBehaviour
    {
        #region Variables

        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private List<NavigationDatas> m_navigationDatas;

        [SerializeField]
        private Button m_infoButton;

        [SerializeField]
        private TMP_Dropdown m_navigationsDropdown;

        #endregion

        #region Events

        /// <summary>
        /// This event is raised with the modified settings on each user selection. The initial
        /// selection made in OnEnable does not raise it.
        /// </summary>
        public event ApplicationSettingsPage.ApplicationSettingsChanged NavigationChanged;

        #endregion

        #region Properties

        public NavigationSoftware CurrentValue
        {
            // Option i was built from m_navigationDatas[i], which is what makes this lookup valid.
            // Reordering one without the other breaks the mapping.
            get => m_navigationDatas[m_navigationsDropdown.value].NavigationSoftware;
        }

        #endregion

        #region Unity methods

        void OnEnable()
        {
            ApplicationSettings _settings = m_application.SettingsController.ApplicationSettings;
            InitNavigationDropdown();
            SetDropdownToNavigation(_settings.Navigation);
            // The listener is attached after the initial selection, so restoring the stored value
            // does not go through OnDropdownValueChanged.
            m_navigationsDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
            m_infoButton.onClick.AddListener(OnClickInfo);
        }

        void OnDisable()
        {
            m_navigationsDropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
            m_infoButton.onClick.RemoveListener(OnClickInfo);
        }

        #endregion

        #region Methods

        private void InitNavigationDropdown()
        {
            // Clearing first keeps the options a one-to-one copy of the list on every enable,
            // instead of appending duplicates.
            m_navigationsDropdown.ClearOptions();

            List<TMP_Dropdown.OptionData> _optionList = new List<TMP_Dropdown.OptionData>();

            foreach (NavigationDatas _navigationData in m_navigationDatas)
            {
                _optionList.Add(new TMP_Dropdown.OptionData(_navigationData.Name, _navigationData.Icon));
            }

            m_navigationsDropdown.AddOptions(_optionList);
        }

        private void OnDropdownValueChanged(int p_dropdownValue)
        {
            // The dropdown index is used directly as the list index, which depends on the ordering
            // built in InitNavigationDropdown.
            NavigationDatas _navigationData = m_navigationDatas[p_dropdownValue];

            DisplayNavigationControls(_navigationData.NavigationSoftware);

            ApplicationSettings _settings = m_application.SettingsController.ApplicationSettings;
            _settings.Navigation = _navigationData.NavigationSoftware;

            NavigationChanged?.Invoke(_settings);
        }

        private void SetDropdownToNavigation(NavigationSoftware p_navigation)
        {
            try
            {
                // FindIndex returns the first matching entry, or -1 when no entry has that
                // software. Any exception thrown here is logged below rather than stopping
                // OnEnable.
                m_navigationsDropdown.value =
                    m_navigationDatas.FindIndex((x) => x.NavigationSoftware == p_navigation);

                DisplayNavigationControls(p_navigation);
            }
            catch (Exception _e)
            {
                Debug.LogError(_e);
            }
        }

        /// <summary>
        /// Active GameObject associated to the navigation given in argument and desactive others
        /// </summary>
        private void DisplayNavigationControls(NavigationSoftware p_navigation)
        {
            for (int i = 0; i < m_navigationDatas.Count; i++)
            {
                // If several entries share the software, all of their panels are shown. If none
                // match, every panel is hidden.
                m_navigationDatas[i].ControlsDetails.SetActive(m_navigationDatas[i].NavigationSoftware == p_navigation);
            }
        }
        private void OnClickInfo()
        {
            // Opens the fixed documentation page with the system's default handler.
            Application.OpenURL("https://documentation.example/xrtwin/");
        }

        #endregion
    }
}
