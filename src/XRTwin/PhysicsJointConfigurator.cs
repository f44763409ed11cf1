/*
 * Forwards a PartType to a serialized JointConfigurator, which picks the configuration state for
 * it from its own serialized list of states. OnValidate reapplies the configurator's current
 * state, so Inspector edits in the editor are reflected at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using RalmeTor.Common;
using static RalmeTor.Studio.KinematicsManager;
using GARTATRO.Tools;

namespace XRTwin
{
    public class PhysicsJointConfigurator : MonoBehaviour
    {
        [SerializeField] private JointConfigurator m_configurator;

        private void OnValidate()
        {
            // Reapplying the current state here keeps the configured prefab in step with values
            // changed in the Inspector.
            m_configurator.ApplyState(m_configurator.CurrentState);
        }

        public void ApplyState(PartType p_value)
        {
            m_configurator.ApplyState(p_value);
        }



        [Serializable]
        public class PhysicsState : ConfigurationState<PartType>
        {
            
        }
    
        [Serializable]
        public class JointConfigurator : PrefabConfigurator<PartType>
        {
            [SerializeField] List<PhysicsState> m_states = default;

            /// <summary>
            /// The base configurator reads its states through this property, which returns the
            /// serialized list itself rather than a copy.
            /// </summary>
            public override IEnumerable<IConfigurationState<PartType>> States => m_states;
        }
    }

}
