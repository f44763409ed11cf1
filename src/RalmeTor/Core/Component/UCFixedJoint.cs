/*
 * Binds a fixed joint behaviour to its client component. Play-mode and editor configuration both
 * go through the shared JointComponent helper, with the boolean telling the two paths apart.
 * ConfigureBehaviour maps a client component back onto the behaviour.
 */
using System;
using System.Collections.Generic;
using Zenject;
using xde.client.core;
using System.Threading.Tasks;
using xde.client;

namespace RalmeTor.Core.Component
{
    public class UCFixedJoint : UnityComponent<FixedJoint, XdeFixedJoint>,
        IJointComponent,
        IUnityEditorComponent
    {

        /// <summary>
        /// Exposes the client component as the generic Joint, for code that handles any joint type.
        /// </summary>
        public Joint Joint
        {
            get
            {
                return m_icc;
            }
        }

        public override void Configure()
        {
            JointComponent.ConfigureJoint(this, true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var fix = component as FixedJoint;
            JointComponent.ConfigureBehaviour(behaviour as XdeFixedJoint, fix, map);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            // In the editor the component is created synchronously and returned as an already
            // completed task.
            m_icc = (FixedJoint)client.CreateComponent(FixedJoint.Type);
            return Task.FromResult(0);
        }
        
        public void ConfigureInNoPlayMode()
        {
            JointComponent.ConfigureJoint(this, false);
        }
    }
}
