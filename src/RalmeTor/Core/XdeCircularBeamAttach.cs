using UnityEngine;
using Zenject;
using xde_types.core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Attaches a node of a beam (or wire) to a rigid body. The node is given by the mode: the
    /// first or last node, an index, a proportion of the length, or the node closest to the body.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Circular Beam Attach")]
    public class XdeCircularBeamAttach : XdeBehaviour
    {
        [Inject]
        private UCCircularBeamAttach m_component;

        public XdeRigidBody body;

        public beam_attach_mode mode = beam_attach_mode.closest;

        // Used only if mode = node_index
        public int nodeId;

        // Used only if mode = proportion, between 0 (first node) and 1 (last node)
        [Range(0, 1)]
        public float proportion;

        /// <summary>
        /// Node index computed by the beam when it is configured
        /// </summary>
        [ReadOnly]
        public int computedIndex = -1;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public xde.client.core.BeamAttach Component { get { return m_component.ClientComponent; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }
    }
}
