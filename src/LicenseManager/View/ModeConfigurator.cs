/*
 * Switches a prefab between its NODELOCK and SERVER setups by passing the chosen Mode to a
 * serialized PrefabConfigurator. That configurator reads its states from an inspector-edited list
 * of PrefabState entries.
 */
using GARTATRO.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LicenseManager.View
{
    public class ModeConfigurator : MonoBehaviour
    {
        public enum Mode
        {
            NODELOCK,
            SERVER,
        }

        [SerializeField]
        private PrefabConfigurator m_configurator;

        /// <summary>
        /// Unity calls OnValidate in the editor when values change, so the current state is
        /// reapplied and the scene reflects inspector edits.
        /// </summary>
        private void OnValidate()
        {
            m_configurator.ApplyState(m_configurator.CurrentState);
        }

        public void ApplyState(Mode p_value)
        {
            m_configurator.ApplyState(p_value);
        }

        [Serializable]
        public class PrefabState : ConfigurationState<Mode>
        {
        }

        [Serializable]
        public class PrefabConfigurator : PrefabConfigurator<Mode>
        {
            [SerializeField]
            private List<PrefabState> m_states;
            public override IEnumerable<IConfigurationState<Mode>> States
            {
                get
                {
                    return m_states;
                }
            }
        }
    }
}
