/*
 * Binds a free joint behaviour to its client component through the same JointComponent helper as
 * other joints. In play mode it also sends the behaviour's initial velocity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenject;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    public class UCFreeJoint : UnityComponent<FreeJoint, XdeFreeJoint>,
        IJointComponent,
        IUnityEditorComponent
    {

        public Joint Joint
        {
            get { return m_icc; }
        }

        public override void Configure()
        {
            JointComponent.ConfigureJoint(this, true);
            // Velocity is set after the common joint configuration; the editor path does not send
            // it.
            m_icc.p_velocity = m_behaviour.velocity;
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var fj = component as FreeJoint;
            JointComponent.ConfigureBehaviour(behaviour as XdeFreeJoint, fj, map);
        }

        /// <summary>
        /// Virtual, so subclasses can change how the editor component is created; the returned task
        /// is already completed.
        /// </summary>
        public virtual Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (FreeJoint)client.CreateComponent(FreeJoint.Type);
            return Task.FromResult(0);
        }

        public virtual void ConfigureInNoPlayMode()
        {
            JointComponent.ConfigureJoint(this, false);
        }
    }
}
