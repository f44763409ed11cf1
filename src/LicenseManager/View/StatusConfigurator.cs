/*
 * Switches a prefab between its NORMAL, WARNING and ERROR looks by passing a State to a serialized
 * PrefabConfigurator, which reads its states from an inspector-edited PrefabState list.
 * LicenseBanner drives it from license status reasons.
 */
using GARTATRO.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LicenseManager.View
{
    public class StatusConfigurator : MonoBehaviour
    {
        public enum State
        {
            NORMAL,
            WARNING,
            ERROR,
        }

        [SerializeField]
        private PrefabConfigurator m_configurator;

        /// <summary>
        /// Reapplying the current state whenever the inspector changes keeps the edited prefab
        /// showing the selected look.
        /// </summary>
        private void OnValidate()
        {
            m_configurator.ApplyState(m_configurator.CurrentState);
        }

        public void ApplyState(State p_value)
        {
            m_configurator.ApplyState(p_value);
        }

        [Serializable]
        public class PrefabState : ConfigurationState<State>
        {
        }

        [Serializable]
        public class PrefabConfigurator : PrefabConfigurator<State>
        {
            [SerializeField]
            private List<PrefabState> m_states;
            public override IEnumerable<IConfigurationState<State>> States
            {
                get
                {
                    return m_states;
                }
            }
        }
    }
}
