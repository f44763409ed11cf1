/*
 * Shows the CAD property key/value pairs of the first activated scene entity as a list of rows and
 * writes row edits back to that entity. Activation stores the target and builds one row per map
 * entry from its CAD properties behaviour; deactivation destroys the rows and clears the target.
 * One toggle shows or hides the content. The other switches between the first five properties and
 * all of them by destroying every row and rebuilding the list. Each row's ValueChanged event is
 * routed to OnEntryValueChanged, which pushes the value into the behaviour and logs a warning if
 * the behaviour rejects it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Battlehub.RTEditor;
using Battlehub.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using Object = UnityEngine.Object;

namespace XRTwin
{
    public class CadPropertiesComponent : XRTwin.UI.Inspector.InspectorEditor
    {
        /// <summary>
        /// Rows shown while show-all is off. It is also the map size at which the show-all toggle
        /// becomes visible.
        /// </summary>
        private const int PARTIAL_PROPERTIES_AMOUNT = 5;

        [Header("Configuration")]
        [SerializeField] private CadPropertiesEntry m_entryPrefab;

        [Header("References")]
        [SerializeField] private Transform m_contentRoot;
        [SerializeField] private Transform m_headerSeparator;
        [SerializeField] private Transform m_propertiesRoot;
        [SerializeField] private Toggle m_collapseToggle;

        [Header("Show more")]
        [SerializeField] private Toggle m_showAllToggle;
        [SerializeField] private GameObject m_showAllLabel;
        [SerializeField] private GameObject m_hideLabel;

        /// <summary>
        /// Rows currently instantiated. ClearEntries destroys exactly these, so every created row
        /// must be added here. It is created in Awake so it exists before any activation or toggle
        /// handler runs.
        /// </summary>
        private List<CadPropertiesEntry> m_entryInstances;
        private bool m_showAll;
        private SceneEntity m_target;
        
        private void Awake()
        {
            m_entryInstances = new List<CadPropertiesEntry>();
            m_showAll = false;
        }

        private void Start()
        {
            // Applies the toggle's starting state before subscribing, because the listener only
            // reacts to later changes.
            ToggleCollapse(m_collapseToggle.isOn);
            
            m_collapseToggle.onValueChanged.AddListener(ToggleCollapse);
            m_showAllToggle.onValueChanged.AddListener(ShowMoreToggle);
        }

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // Reuses the sequence when it is already an array instead of copying it.
            SceneEntity[] targets = p_entities as XRTwin.Data.SceneEntity[] ?? p_entities.ToArray();
            // With no entities, the previous target and its rows stay as they are.
            if (targets.Length == 0)
            {
                return;
            }

            m_target = targets[0];
            CreateEntries();
        }

        protected override void OnDeactivation()
        {
            ClearEntries();
            m_target = null;
        }

        private void ToggleCollapse(bool p_value)
        {
            m_contentRoot.gameObject.SetActive(p_value);
            m_headerSeparator.gameObject.SetActive(p_value);
        }

        private void ShowMoreToggle(bool p_value)
        {
            m_showAllLabel.SetActive(!p_value);
            m_hideLabel.SetActive(p_value);

            m_showAll = p_value;

            // Rebuilds from scratch so the row count matches the new mode.
            ClearEntries();
            CreateEntries();
        }

        private void CreateEntries()
        {
            // If the target has no CAD properties behaviour, no rows are created and the show-all
            // toggle keeps its previous visibility.
            if (m_target.TryGetBehaviour(Feature.CAD_PROPERTIES, out CadPropertiesBehaviour l_behaviour))
            {
                Dictionary<string, string> l_map = l_behaviour.BuildMap();

                // Example: with 8 properties, show-all off gives 5 rows and show-all on gives 8.
                // With 3 properties, either mode gives 3 rows.
                int l_maxEntries = m_showAll ? l_map.Count : Math.Min(PARTIAL_PROPERTIES_AMOUNT, l_map.Count);

                // With exactly five properties, the toggle is visible even though all five already
                // fit.
                m_showAllToggle.gameObject.SetActive(PARTIAL_PROPERTIES_AMOUNT <= l_map.Count);

                int l_counter = 0;
                foreach (KeyValuePair<string, string> l_keypair in l_map)
                {
                    CadPropertiesEntry l_entry = Instantiate(m_entryPrefab, m_propertiesRoot);
                    l_entry.SetValues(l_keypair.Key, l_keypair.Value);
                    l_entry.ValueChanged += OnEntryValueChanged;

                    m_entryInstances.Add(l_entry);

                    // Stops once l_maxEntries rows exist. Rows follow the dictionary's enumeration
                    // order.
                    if (++l_counter >= l_maxEntries)
                    {
                        break;
                    }
                }
            }
        }

        private void ClearEntries()
        {
            foreach (CadPropertiesEntry l_entry in m_entryInstances)
            {
                // Destroys the row's whole GameObject. Unity defers the actual destruction until
                // the end of the frame.
                Object.Destroy(l_entry.gameObject);
            }

            m_entryInstances.Clear();
        }

        /// <summary>
        /// The behaviour is looked up again on each edit. The warning is logged only when the
        /// behaviour exists and SetValue returns false. If the behaviour is missing, the edit is
        /// silently dropped.
        /// </summary>
        private void OnEntryValueChanged(CadPropertiesEntry p_entry)
        {
            if (m_target.TryGetBehaviour(Feature.CAD_PROPERTIES, out CadPropertiesBehaviour l_behaviour)
                && !l_behaviour.SetValue(p_entry.Key, p_entry.Value))
            {
                Debug.LogWarning(
                    $"{nameof(CadPropertiesComponent)}::{nameof(OnEntryValueChanged)} : " +
                    $"Could not set value {p_entry.Value} for key {p_entry.Key}");
            }
        }
    }
}
