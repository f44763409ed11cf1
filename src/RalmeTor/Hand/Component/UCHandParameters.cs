/*
 * Mirrors an XdeHandParameters behaviour onto a client HandParameters component, in play mode and
 * also without play mode through CreateInNoPlayModeAsync and ConfigureInNoPlayMode. Configure
 * pushes the side, generator mode, file settings and converted internal parameters to the client.
 * Data flows the other way in ConfigureBehaviour and UpdateParamsAsync, which write client-side
 * internal parameters back into the behaviour.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Hand.Component
{
    public class UCHandParameters : Core.Component.UnityComponent<xde.client.hand.HandParameters, XdeHandParameters>,
                                    IUnityEditorComponent
    {
        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.hand.HandParameters)client.CreateComponent(xde.client.hand.HandParameters.Type);
            // Creation is synchronous, so an already completed task is returned.
            return Task.FromResult<int>(0);
        }

        public override void Configure()
        {
            // The name comes from the Unity instance id; an id of -1234 gives "HP-1234".
            m_icc.p_name = "HP" + m_behaviour.GetInstanceID().ToString();
            m_icc.p_is_left = m_behaviour.isLeft;
            m_icc.p_generator_mode = m_behaviour.generatorMode;
            m_icc.p_xml_file = m_behaviour.xmlFile;
            m_icc.p_drf_file = m_behaviour.drfFile;
            m_icc.p_drf_handId = m_behaviour.drfHandId;
            m_icc.p_internal_params = m_behaviour.internalParams.FromUnityToXsmParams();
        }

        public void ConfigureInNoPlayMode()
        {
            Configure();
        }
        
        public override void ConfigureBehaviour(XdeBehaviour behaviour, 
            xde.client.IClientComponent component, 
            Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var hand_parameters = component as xde.client.hand.HandParameters;
            var hand_param_behaviour = (behaviour as XdeHandParameters);
            // Reverse direction: the client component's internal parameters overwrite the
            // behaviour's, converted back to the Unity form.
            hand_param_behaviour.internalParams.FromXsmToUnityParams(hand_parameters.p_internal_params);
        }

        public async Task UpdateParamsAsync()
        {
            // Does nothing until a client component exists.
            if( m_icc != null )
            {
                // Sends the behaviour's current settings and waits for the client to return
                // recomputed internal parameters, which then replace the behaviour's copy.
                var res = await m_icc.call_updateParamsAsync(m_behaviour.generatorMode,
                               m_behaviour.xmlFile, m_behaviour.drfFile, m_behaviour.drfHandId, m_behaviour.internalParams.FromUnityToXsmParams());
                m_behaviour.internalParams.FromXsmToUnityParams(res);
            }
        }
    }
}
