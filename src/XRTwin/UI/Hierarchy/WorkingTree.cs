/*
 * Connects the hierarchy's search box, filter panel, option checkboxes and filter clouds to the
 * application's data model filter. Checking an option adds it to the model and shows its cloud,
 * and unchecking removes both. Closing a cloud unchecks the matching option, which comes back
 * through the same path. Showing the filter panel locks the hierarchy and turns the toggle on, and
 * hiding it reverses both.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using XRTwin.Data;

namespace XRTwin.UI.Hierarchy
{
    public class WorkingTree : MonoBehaviour
    {
        [SerializeField] private XRApplication m_application = null;
        [SerializeField] private ClosablePanel m_filterPanel = null;
        [SerializeField] private OptionPanel m_optionPanel = null;
        [SerializeField] private Toggle m_filterToggle = null;
        [SerializeField] private CloudPanel m_cloudPanel = null;
        [SerializeField] private HierarchyViewController m_hierarchy = null;

        private void Awake()
        {
            m_filterPanel.PanelShowed += (ClosablePanel p_panel) =>
            {
                m_hierarchy.Interactable = false;
                m_filterToggle.isOn = true;
            };

            m_filterPanel.PanelHidden += (ClosablePanel p_panel) =>
            {
                m_hierarchy.Interactable = true;
                m_filterToggle.isOn = false;
            };

            // Setting Library builds each panel's items, which must exist before any EnableFilter
            // or DisableFilter call reaches that panel.
            m_cloudPanel.Library = m_application.IconLibrary;
            // A closed cloud unchecks its option. The checkbox change then raises FilterDisabled,
            // which reaches OnEntityFiltered, removes the option from the model and hides the
            // cloud.
            m_cloudPanel.FilterDisabled += (p_filter) => m_optionPanel.DisableFilter(p_filter);

            m_optionPanel.Library = m_application.IconLibrary;
            m_optionPanel.FilterEnabled += (p_filter) => OnEntityFiltered(p_filter, true);
            m_optionPanel.FilterDisabled += (p_filter) => OnEntityFiltered(p_filter, false);
        }

        public void OnSearchChanged(string p_search)
        {
            m_application.DataModel.Filter.SearchText = p_search;
        }

        public void ToggleFilterPanel(bool p_value)
        {
            if (p_value) m_filterPanel.Show();
            else m_filterPanel.Hide();
        }

        public void ResetEntityFilters()
        {
            // Each checkbox that goes from on to off raises FilterDisabled, so the model and
            // clouds follow the reset.
            m_optionPanel.ResetFilters();
        }

        private void OnEntityFiltered(EntityFilter p_entity, bool p_value)
        {
            if (p_value)
            {
                m_application.DataModel.Filter.AddOption(p_entity);
                m_cloudPanel.EnableFilter(p_entity);
            }
            else
            {
                m_application.DataModel.Filter.RemoveOption(p_entity);
                m_cloudPanel.DisableFilter(p_entity);
            }
        }
    }
}
