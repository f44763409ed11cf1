/*
 * Wraps a two-hinge serial joint. Configure and ConfigureInNoPlayMode both go through
 * ConfigureJoint, passing true in play mode and false outside it. Outside play mode,
 * CreateInNoPlayModeAsync must create the component before ConfigureInNoPlayMode runs. The Joint
 * and JointScale properties let monitors and controllers reach the joint through
 * ISerialHingeComponent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
//--- remote ICC ----
using static RalmeTor.Core.XdeSuperBehaviour;


namespace RalmeTor.Core.Component
{
	/// <summary>
	/// Allows only one instance per GameObject and requires an XdeJointChild2 on the same object.
	/// </summary>
	[UnityEngine.DisallowMultipleComponent]
    [UnityEngine.RequireComponent(typeof(XdeJointChild2))]
    public class UCSerialHinge2 : UnityComponent<xde.client.core.SerialHinge2, XdeSerialHinge2>, ISerialHingeComponent, IUnityEditorComponent
    {
        public xde.client.core.Joint Joint { get { return m_icc; } }
        /// <summary>
        /// A scale of 1 means monitors and controllers pass positions and velocities through
        /// unchanged.
        /// </summary>
        public virtual float JointScale { get { return 1; } }
        public override void Configure()
        {
            this.ConfigureJoint(true);
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, Dictionary<xde.client.IClientComponent, SubReference> map)
        {
            // The as cast yields null if the component is of another type, and that null is passed
            // on.
            xde.client.core.SerialHinge2 ssc_hinge2 = component as xde.client.core.SerialHinge2;
            JointComponent.ConfigureBehaviour(behaviour as XdeSerialHinge2, ssc_hinge2, map);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // Creation is synchronous; the completed task only satisfies the interface signature.
            m_icc = (xde.client.core.SerialHinge2)client.CreateComponent(xde.client.core.SerialHinge2.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            this.ConfigureJoint(false);
        }

    }
}
