/*
 * Wraps a three-hinge serial joint. It follows the same lifecycle as the two-hinge version:
 * ConfigureJoint runs with true in play mode and false from ConfigureInNoPlayMode.
 * CreateInNoPlayModeAsync must build the component first when outside play mode. The Joint and
 * JointScale properties expose the joint to monitors and controllers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
//--- remote ICC ----
using static RalmeTor.Core.XdeSuperBehaviour;

namespace RalmeTor.Core.Component
{
    [UnityEngine.DisallowMultipleComponent]
    [UnityEngine.RequireComponent(typeof(XdeJointChild2))]
    public class UCSerialHinge3 : UnityComponent<xde.client.core.SerialHinge3, XdeSerialHinge3>, ISerialHingeComponent, IUnityEditorComponent
    {
        public xde.client.core.Joint Joint { get { return m_icc; } }
        /// <summary>
        /// Unit scale leaves the positions and velocities seen by monitors and controllers
        /// unscaled.
        /// </summary>
        public virtual float JointScale { get { return 1; } }
        public override void Configure()
        {
 
            this.ConfigureJoint(true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, SubReference> map)
        {
            // The as cast turns any other component type into null before it reaches
            // JointComponent.ConfigureBehaviour.
            xde.client.core.SerialHinge3 ssc_hinge3 = component as xde.client.core.SerialHinge3;
            JointComponent.ConfigureBehaviour(behaviour as XdeSerialHinge3, ssc_hinge3, map);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // Creation is synchronous; the completed task only satisfies the interface signature.
            m_icc = (xde.client.core.SerialHinge3)client.CreateComponent(xde.client.core.SerialHinge3.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            this.ConfigureJoint(false);
        }
    }
}
