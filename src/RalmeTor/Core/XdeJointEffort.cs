using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Applies an effort to the target unit joint, sent through the component's Write.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Joint Effort")]
    public class XdeJointEffort : XdeBehaviour
    {
        [Inject]
        UCJointEffort m_component;

        public XdeUnitJoint targetJoint;

        public double effort;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        void Reset()
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }

        /// <summary>
        /// This method can be called even if there is no server
        /// because it's expected to be quick and the server is
        /// often waiting for the results of this write to be read,
        /// which would create a dead lock.
        /// </summary>
        /// <param name="value"></param>
        public void WriteEffort(double value)
        {
            effort = value;
            m_component.Write();
        }
    }
}
