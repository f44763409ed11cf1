/*
 * Wraps a PrefabConfigurator keyed by NetworkMode so the create-session dialog can switch its
 * layout by calling ApplyState with CONNECTING, HOST or SOLO. The nested serializable types let
 * the list of per-mode states be stored and edited on the component.
 */
using GARTATRO.Tools;
using System.Collections.Generic;
using UnityEngine;
using XRTwin.Network;

namespace XRTwin.Network.UI
{
    public class CreateSessionDialogConfigurator : MonoBehaviour
    {
        [System.Serializable]
        public class NetworkState : ConfigurationState<NetworkMode>
        {

        }

        [System.Serializable]
        public class DialogConfigurator : PrefabConfigurator<NetworkMode>
        {
            [SerializeField]
            List<NetworkState> m_states;
            public override IEnumerable<IConfigurationState<NetworkMode>> States => m_states;
        }


        [SerializeField]
        DialogConfigurator m_configurator = default;

        /// <summary>
        /// Unity calls OnValidate when inspector values change, so the current state is reapplied
        /// and the prefab reflects edits at once.
        /// </summary>
        private void OnValidate()
        {
            m_configurator.ApplyState(m_configurator.CurrentState);
        }

        public void ApplyState(NetworkMode p_value)
        {            
            m_configurator.ApplyState(p_value);
        }
    }
}
